/*
 * Drives a popup that offers more explore fuel or bounty contracts, either by buying them or by
 * watching a rewarded video. Show sets the texts for the chosen resource and asks the server how
 * many videos were watched today. The video button is enabled only when that reply arrives. A
 * video click checks the daily count and ad availability, posts before_watch to get a video key,
 * then plays the ad. On completion it posts after_watch with that key and the resource type,
 * credits the reply's reward, refreshes the open displays and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class GetMoreController : MonoBehaviour
{
    public static GetMoreController current;
	public GameObject mainPanel;
    public Constants.RESOURCE_TYPE resourceType;
    public Text titleText;
    public Text buyText;
    public Image buyImage;
    public Sprite fuelSprite;
    public Sprite bountySprite;

    public GameObject watchVideoRow;
    public Button watchVideoButton;
    public Text watchVideoText;
    /// <summary>
    /// The key returned by before_watch is sent back with after_watch, which ties both requests to
    /// one viewing.
    /// </summary>
    string currentVideoKey = string.Empty;

    /// <summary>
    /// Both counts start at zero, so until a watched_today reply sets them, watchedToday &gt;=
    /// dailyLimit holds and a video click only shows the try-tomorrow message.
    /// </summary>
    int watchedToday;
    int dailyLimit;

    void Awake()
    {
        current = this;
        Hide();

        watchVideoRow.SetActive(true);
        watchVideoButton.interactable = false;
    }

    public void Show(Constants.RESOURCE_TYPE selectedResourceType)
    {
        resourceType = selectedResourceType;
        // Only the two fuel types are handled. Any other type returns here, so the panel stays
        // hidden and no server call is made.
        switch(resourceType)
        {
           case Constants.RESOURCE_TYPE.EXPLORE_FUEL:
                titleText.text = "Get More Fuel";
                buyText.text = "Buy More Fuel";
                buyImage.sprite = fuelSprite;
                break;
            case Constants.RESOURCE_TYPE.PVP_FUEL:
                titleText.text = "Get More Bounty Contracts";
                buyText.text = "Buy More Bounty Contracts";
                buyImage.sprite = bountySprite;
            break;
            default:
                return;
        }

        VideoAdManager.Instance.Init();

        watchVideoText.text = "Checking...";
        watchVideoButton.interactable = false;
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);

        string endPoint = "ads/video/watched_today";

        // The panel opens right away while this request runs. On error only a log line is printed,
        // so the button stays disabled and keeps showing Checking.
        BgServer.CreatePost(endPoint, form).Subscribe(
            x =>
            {
                VideoWatchedResult(x);
            },

            ex =>
            {
                print(ex + "Error buying credits");
            });

        mainPanel.SetActive(true);
    }

    void VideoWatchedResult(string result)
    {
        print("VideoWatchedResult: " + result);
        JSONObject j = new JSONObject(result);
        // If either field is missing, the earlier counts are kept, but the button is still enabled
        // below.
        if (j.HasField("WatchedToday") && j.HasField("DailyLimit"))
        {
            watchedToday = int.Parse(j.GetField("WatchedToday").ToString());
            dailyLimit = int.Parse(j.GetField("DailyLimit").ToString());
        }
        watchVideoButton.interactable = true;
        watchVideoText.text = "Free"; 
    }

    public void Hide()
	{
		mainPanel.SetActive(false);
	}

    public void BuyMoreButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click", false);
        switch (resourceType)
        {
            case Constants.RESOURCE_TYPE.EXPLORE_FUEL:
                ShopPopupController.ShowBuyMoreExploreFuel();
                break;
            case Constants.RESOURCE_TYPE.PVP_FUEL:
                ShopPopupController.ShowBuyMoreBountyFuel();
                break;
        }
    }

    public void WatchVideoButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click", false);

        // Example: with 3 watched and a limit of 3, the click stops here and neither the ad check
        // nor any server call happens.
        if(watchedToday>=dailyLimit)
        {
            MessageControllerNew.ShowMessage("No videos available. Please try again tomorrow.", MessageControllerNew.Type.Close);
            return;
        }

        print("PlayVideoAd" + VideoAdManager.Instance.IsUnityAdAvailable() + ":" + VideoAdManager.Instance.IsVungleAdAvailable() + ":" + watchedToday + ":" + dailyLimit);
        if (VideoAdManager.Instance.IsUnityAdAvailable() || VideoAdManager.Instance.IsVungleAdAvailable())
        {
            BeforeWatchVideo();
        }
        else
        {
            MessageControllerNew.ShowMessage("No videos available", MessageControllerNew.Type.Close);
        }
    }

    public void BeforeWatchVideo()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);

        string endPoint = "ads/video/before_watch";

        BgServer.CreatePost(endPoint, form, null, true).Subscribe(
            x =>
            {
                beforeWatchVideoRes(x);
            },

            ex =>
            {                
                BgServer.ErrorResponse(ex, "Before watch video", false);
            });
    }

    void beforeWatchVideoRes(string res)
    {
        // When HasError yields null or the reply has no VideoKey, the flow ends here and no ad is
        // played.
        SimpleJSON.JSONNode N = BgServer.HasError(res);
        if (null == N || null == N["VideoKey"])
            return;

        currentVideoKey = N["VideoKey"].Value;
        // AfterWatchVideo is passed as the callback, and it starts the reward request.
        VideoAdManager.Instance.PlayVideoAd(GameState.me.id.ToString(), null, AfterWatchVideo);
    }

    public void AfterWatchVideo()
    {
        // This message has no close button. It stays until afterWatchVideoRes calls
        // MessageControllerNew.Hide.
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("PROCESSING", "General") + "...", MessageControllerNew.Type.NoClose);

        WWWForm form = new WWWForm();

        form.AddField("token", GameState.token);

        form.AddField("video_key", currentVideoKey);

        // This sends the enum's integer value, but what gets credited is decided by RewardType in
        // the reply.
        form.AddField("reward_type", ((int)resourceType).ToString());

        BgServer.CreatePost("ads/video/after_watch", form, null, true).Subscribe(
            x =>
            {
                afterWatchVideoRes(x);
            },

            ex =>
            {
                BgServer.ErrorResponse(ex, "After watch video", true);
            });

    }

    void afterWatchVideoRes(string res)
    {
        // Hiding comes first, so the processing message also closes when the reply turns out to be
        // unusable and the method returns early.
        MessageControllerNew.Hide();
        print(res);
        SimpleJSON.JSONNode N = BgServer.HasError(res);

        if (null == N || null == N["RewardType"] || null == N["AmountGained"])
            return;
        int rewardType = N["RewardType"].AsInt;
        int amountGained = N["AmountGained"].AsInt;


        // Only reward types 2, 3 and 5 change local state and show a message. Any other value
        // credits nothing, yet the displays still refresh and the panel hides.
        switch (rewardType)
        {
            case 2: //explore fuel                
                GameState.me.AddExploreEnergy(amountGained);
                MessageControllerNew.ShowMessage(amountGained + " Fuel added successfully!", MessageControllerNew.Type.AutoClose);
                break;
            case 3: //bounty contract                
                GameState.me.AddPVPEnergy(amountGained);
                MessageControllerNew.ShowMessage(amountGained + " Bounty Contract added successfully!", MessageControllerNew.Type.AutoClose);
                break;
            case 5: //unobtainium
                GameState.me.unobtanium += amountGained;
                MessageControllerNew.ShowMessage(amountGained + " Unobtainium added successfully!", MessageControllerNew.Type.AutoClose);
                break;
        }

        if (ResourcesPanel.current)
        {
            ResourcesPanel.current.UpdateAllDisplay();
        }

        if (CombinedExploreController.current)
            CombinedExploreController.current.UpdateFuelPanels();

        // Taking the count from the reply keeps the next limit check in step with the server.
        // dailyLimit is not refreshed here.
        if (null != N["WatchedToday"])
            watchedToday = N["WatchedToday"].AsInt;

        Hide();
    }
}
