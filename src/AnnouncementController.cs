/*
 * Fetches this game's announcements for one platform from a web endpoint and pages through them
 * one image at a time in a panel. Show starts a pull; the JSON reply becomes AnnouncementData
 * entries keyed 0 to n-1, and the panel opens on the first. Each Hide advances the index, and the
 * panel closes once the index reaches the count. Clicking the image opens the current entry's
 * link. A pull needs platform, set in Start, and Calbevia.Instance to be present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UniRx;

public class AnnouncementController : MonoBehaviour
{
	public static AnnouncementController current;

	public GameObject mainPanel; 
	public RawImage announcementImage;
	public Button announcementButton;
    /// <summary>
    /// Stays empty until Start runs, so a pull requested earlier returns without sending anything.
    /// </summary>
    string platform = string.Empty;
    int currentAnnouncementIndex;
    int totalAnnouncementCnt;
    /// <summary>
    /// Entries are keyed in the order the JSON children arrive, from 0 to totalAnnouncementCnt-1.
    /// </summary>
    Dictionary<int, AnnouncementData> announcementDict;

    bool isPullingAnnouncement;
    bool isPullingData;

    /// <summary>
    /// When set, one empty reply skips the notice and clears the flag, so later empty replies show
    /// the notice.
    /// </summary>
    public bool isDailyPopup;

    void Start()
    {
		platform = "android";
		current = this;
    }

	void Awake()
    {
		// Setting current here as well means other objects can reach it in their own Start.
		current = this;
    }

    void Update()
    {
    }

	public void ShowButtonClick(){
		// The button stays disabled until EndPull re-enables it.
		if (announcementButton != null) {
			announcementButton.interactable = false;
		}
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		Show ();
	}

	public void HideButtonClick(){
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		Hide ();
	}

	public void AnnouncementImageClick(){
		if (announcementDict == null || 
			announcementDict.ContainsKey (currentAnnouncementIndex) == false) {
			return;
		}
		AnnouncementData announcementData = announcementDict [currentAnnouncementIndex];
		// An entry with an empty link makes the click do nothing.
		if (announcementData.link == string.Empty) {
			return;
		}
		Application.OpenURL (announcementData.link);
	}

	public void Show()
	{
		PullAnnouncements ();
	}

    public void Hide()
    {
		// With 3 entries, the third Hide moves the index to 3, which equals the count, so the
		// panel closes.
		currentAnnouncementIndex++; //ALWAYS MOVE TO THE NEXT
		ShowCurrentAnnouncement ();
    }

	public void PullAnnouncements()
	{
		if (platform == string.Empty) {
			return;
		}

		if (Calbevia.Instance == null) {
			return;
		}

		// Blocks overlapping requests; the flag clears when the request ends.
		if (isPullingData) {
			return;
		}
		isPullingData = true;

		announcementImage.gameObject.SetActive (false);

		string uri = "https://graph.announcements.example/getannouncements/" + 
			Calbevia.Instance.gameId + "/" + platform + "/en";

		// EndPull runs on error, on completion and at the start of parsing, so the flag clears
		// however the stream ends.
		CreateGet (uri)
		.Subscribe (
			x => ProcessAnnoucementData(x), 
			ex => {
				EndPull ();
				BgServer.ErrorResponse(ex, "Error Retrieving Announcements", false);
			},
			() => EndPull ());
	}

	private void EndPull(){
		isPullingData = false;
		if (announcementButton != null) {
			announcementButton.interactable = true;
		}
	}

	void ProcessAnnoucementData(string result){
		EndPull ();
		
		// The same dictionary is reused across pulls and emptied, so entries from a previous reply
		// never remain.
		if (announcementDict == null) {
			announcementDict = new Dictionary<int, AnnouncementData>();
		} else {
			announcementDict.Clear ();
		}
		currentAnnouncementIndex = 0;
		totalAnnouncementCnt = 0;
		
		var N = JSON.Parse(result);
		foreach (var S in N.Childs)
		{
			AnnouncementData announcementData = new AnnouncementData ();
			announcementData.init (S);
			announcementDict.Add (totalAnnouncementCnt, announcementData);
			totalAnnouncementCnt++;
		}

		if (totalAnnouncementCnt == 0) {
			if (isDailyPopup) {
				isDailyPopup = false;
			} else {
				MessageControllerNew.ShowSystemNotice ("There are no announcements", 2f);
			}
			return;
		}

		// The panel only opens and animates if it is hidden; a pull while it is open just restarts
		// at the first entry.
		if (mainPanel.activeInHierarchy == false) {
			mainPanel.SetActive (true);
			GEAnim geAnim = mainPanel.GetComponent<GEAnim> ();
			if (geAnim != null) {
				geAnim.MoveIn ();
			}
		}
		ShowCurrentAnnouncement ();
	}

	/// <summary>
	/// Times out after 30 seconds and retries 5 seconds apart, with a retry count of 3. A
	/// WWWErrorException then ends the stream with no value, so only the completion callback in
	/// PullAnnouncements runs.
	/// </summary>
	private IObservable<string> CreateGet(string uri)
	{
		return 
			ObservableWWW.GetWWW (uri).Timeout (System.TimeSpan.FromSeconds (30)).OnErrorRetry 
			((System.Exception ex) => {
				Debug.Log("OnErrorRetry " + uri);
			}, 3, System.TimeSpan.FromSeconds (5)).CatchIgnore 
			((UniRx.WWWErrorException ex) => {
				Debug.Log (ex.RawErrorMessage);
				if (ex.HasResponse) {
					Debug.Log (ex.StatusCode);
				}
				foreach (KeyValuePair<string, string> entry in ex.ResponseHeaders) {
					Debug.Log (entry.Key + ":" + entry.Value);
				}
			}).Select (www => {
				// The response body text is what reaches ProcessAnnoucementData.
				return www.text;
			});
	}

	public void ShowCurrentAnnouncement(){
		// Also closes the panel when the reply had no entries.
		if (currentAnnouncementIndex >= totalAnnouncementCnt) {
			mainPanel.SetActive (false);
			return;
		}

		if (announcementDict == null || 
			announcementDict.ContainsKey (currentAnnouncementIndex) == false) {
			return;
		}
		AnnouncementData announcementData = announcementDict [currentAnnouncementIndex];
		if (announcementData.imgUrl == string.Empty) {
			return;
		}
		announcementImage.gameObject.SetActive (true);
		if (Calbevia.Instance != null) {
			Calbevia.Instance.GetTexture (announcementImage, announcementData.imgUrl);
		}
	}


}
