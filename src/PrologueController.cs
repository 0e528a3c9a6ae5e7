/*
 * Plays the prologue cutscene once its space backdrop is loaded, then hands off to the combat
 * tutorial. Awake caches the starting transforms and starts loading the backdrop; when loading
 * finishes it bumps sceneLoadingStage, and the next Update starts the scout ship flight, the
 * camera sweep and the narration sequence. The narration is one serial task list run by the shared
 * TaskRunner, and it also drives the mid-sequence fade to black, the swap from scout ship to
 * battleships, and EndPrologue. Pressing V stops the tweens and restarts all three parts from the
 * cached transforms.
 */
using System.Collections;
using UnityEngine;
using BitBenderGames;
using UnityEngine.UI;

using Svelto.Tasks;

public class PrologueController : MonoBehaviour {
	public GameObject spaceSceneHolder;
	public GameObject battleshipsHolder;

	public GameObject scoutshipHolder;

	public GameObject cameraHolder;
	public GameObject cameraTargetRotation;
	private Quaternion cameraOriginalRotation;

	public CanvasGroup NoticeCanvasGroup;
	public Text noticeLabel;

	public Image fadeBlackImage;

	public float cameraRotateDuration = 30f;
	public float textDuration = 3f;
	public float textDelay = 1f;

	public float battleshipsDuration;
	public float scoutshipsDuration;

	private int sceneLoadingStage = 0;

	private Vector3 initialPosition;
	private Vector3 scoutshipInitialPosition;

	private SerialTaskCollection prologueTextSequence;

	/// <summary>
	/// Caches the battleship and scout positions and the camera rotation before any tween moves
	/// them, because every restart resets to these values.
	/// </summary>
	void Awake() {
		initialPosition = battleshipsHolder.transform.position;
		scoutshipInitialPosition = scoutshipHolder.transform.position;
		cameraOriginalRotation = cameraHolder.transform.rotation;

		SceneLoaderController.Init(isPrologueScene: true);
		SceneLoaderController.ShowLoaderProgress(0f);

		StartCoroutine(InitSpaceScene());
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// The counter reaches 1 only when InitSpaceScene finishes, and it is set back to 0 at
		// once, so this start-up block runs a single time.
		if (sceneLoadingStage == 1) {
			sceneLoadingStage = 0;

			SceneLoaderController.HideLoaderProgress();
			AudioManager.current.play_bgm("zero_gravity3", true);

			battleshipsHolder.SetActive(false);
			StartScoutshipMovement();
			StartPrologueText();
			StartCameraRotation();
		}

		if (Input.GetKeyUp(KeyCode.V)) {
			iTween.Stop(cameraHolder);
			iTween.Stop(scoutshipHolder);
			iTween.Stop(battleshipsHolder);

			battleshipsHolder.SetActive(false);
			StartScoutshipMovement();
			StartPrologueText();
			StartCameraRotation();

			// Clears the black overlay in case a restart happens while the screen is faded out.
			if (fadeBlackImage != null) {
				var canvasRenderer = fadeBlackImage.GetComponent<CanvasRenderer>();
				if (canvasRenderer != null) {
					canvasRenderer.SetAlpha(0f);
				}
			}
		}
	}

	IEnumerator InitSpaceScene() {
		string spaceName = "spacescene_green2";
		yield return StartCoroutine(Utils.GetSpaceSceneAssetBundle(spaceName, spaceSceneHolder, Vector3.zero));

		// Runs only after the asset bundle coroutine has completed, which is what lets Update
		// start the scene.
		sceneLoadingStage++;
	}

	void StartBattleshipsMovement() {
		// Resetting the position before building the target keeps the destination the same on
		// every run: 1000 units ahead of the starting point.
		battleshipsHolder.transform.position = initialPosition;
		battleshipsHolder.SetActive(true);

		Hashtable ht = new Hashtable();
		ht.Add("easeType", "linear");
		ht.Add("position", battleshipsHolder.transform.position + battleshipsHolder.transform.forward * 1000f);
		ht.Add("time", battleshipsDuration);
		iTween.MoveTo(battleshipsHolder, ht);
	}

	void StartScoutshipMovement() {
		scoutshipHolder.transform.position = scoutshipInitialPosition;
		scoutshipHolder.SetActive(true);

		Hashtable ht = new Hashtable();
		ht.Add("easeType", "linear");
		ht.Add("islocal", true);
		ht.Add("position", scoutshipHolder.transform.localPosition + scoutshipHolder.transform.forward * 800);
		ht.Add("time", scoutshipsDuration);
		// iTween calls HideScoutShip by name on this object when the move ends, so renaming that
		// method would stop the ship from being hidden.
		ht.Add("oncomplete", "HideScoutShip");
		ht.Add("oncompletetarget", gameObject);
		iTween.MoveTo(scoutshipHolder, ht);
	}

	void StartCameraRotation() {
		// Resets the camera first so that each sweep covers the same arc to the target orientation
		// over cameraRotateDuration.
		cameraHolder.transform.rotation = cameraOriginalRotation;

		Hashtable ht = new Hashtable();
		ht.Add("easeType", "linear");
		ht.Add("rotation", cameraTargetRotation.transform);
		ht.Add("time", cameraRotateDuration);

		iTween.RotateTo(cameraHolder, ht);
	}

	void StartPrologueText() {
		// Stops any sequence that is already running, so a V restart does not leave two narrations
		// writing to the same label.
		TaskRunner.Instance.Stop();
		prologueTextSequence = new SerialTaskCollection();

		prologueTextSequence.Add(PrologueTextCoroutine("The discovery of sublight drives allowed us to colonize the galaxy.", textDuration));
		prologueTextSequence.Add(DelayCoroutine(textDelay));

		prologueTextSequence.Add(PrologueTextCoroutine("The new frontier offered promise of a new beginning.", textDuration));
		prologueTextSequence.Add(DelayCoroutine(textDelay));

		prologueTextSequence.Add(PrologueTextCoroutine("But after many generations of colonists were born with no connection to our home planet.", textDuration));
		prologueTextSequence.Add(DelayCoroutine(textDelay));

		// A parallel group ends when its longest member ends. The fade only starts a
		// CrossFadeAlpha and returns after one frame, so the text sets how long this step lasts.
		ParallelTaskCollection parallelPrologueText = new ParallelTaskCollection();
		parallelPrologueText.Add(PrologueTextCoroutine("They formed the Red Frontier Alliance (RFA) and broke away from United Terran Federation (UTF).", textDuration));
		parallelPrologueText.Add(FadeToWBlackCouroutine(2.5f));
		prologueTextSequence.Add(parallelPrologueText);
		prologueTextSequence.Add(DelayCoroutine(textDelay));

		// Placed after the fade to black so that the scout ship is swapped for the battleships
		// while the screen is dark.
		prologueTextSequence.Add(Start2ndHalf());

		{
			ParallelTaskCollection parallelPrologueText2 = new ParallelTaskCollection();
			parallelPrologueText2.Add(PrologueTextCoroutine("There has been no contact with the Red Frontier since. Until now...", textDuration));
			parallelPrologueText2.Add(FadeToWBlackCouroutine(2.5f, isFadeInFlag: true));
			prologueTextSequence.Add(parallelPrologueText2);
			prologueTextSequence.Add(DelayCoroutine(textDelay));
		}

		prologueTextSequence.Add(PrologueTextCoroutine("Red Frontier warships captured almost every colony and facility in Terran space in a swift, coordinated assault.", textDuration));
		prologueTextSequence.Add(DelayCoroutine(textDelay));

		prologueTextSequence.Add(PrologueTextCoroutine("UTF high command has sent you to secure a secret weapons facility before it falls into the hands of the Red Frontier.", textDuration));
		prologueTextSequence.Add(DelayCoroutine(textDelay));

		prologueTextSequence.Add(FadeToWBlackCouroutine(3f));

		prologueTextSequence.Add(DelayCoroutine(3f));

		// End Prologue
		prologueTextSequence.onComplete += EndPrologue;

		TaskRunner.Instance.Run(prologueTextSequence);
	}

	/// <summary>
	/// Each message takes about 1/3 s to fade in, then duration seconds visible, then about 1/3 s
	/// to fade out. With textDuration 3 that is roughly 3.7 s, before the following textDelay.
	/// </summary>
	IEnumerator PrologueTextCoroutine(string msg, float duration) {
		NoticeCanvasGroup.alpha = 0f;
		noticeLabel.text = msg;

		float currentAlpha = 0f;

		// 1. Text is fading in
		var t = 0f;
		var speed = 3f;

		while (t < 1f) {
			// If anything else has changed the alpha since this coroutine last set it, such as a
			// newer message resetting it to 0, this message gives up so two texts never fight over
			// the label.
			if (currentAlpha != NoticeCanvasGroup.alpha) {
				yield break;
			}

			t += Time.deltaTime * speed;
			// Clamping makes the last frame land exactly on 1, so the alpha matches currentAlpha
			// and the next phase starts from full opacity. At 60 fps, t grows by about 0.05 per
			// frame, which is about 20 frames.
			if (t > 1f) {
				t = 1f;
			}
			NoticeCanvasGroup.alpha = Mathf.Lerp(0f, 1f, t);
			currentAlpha = NoticeCanvasGroup.alpha;

			yield return null;
		}

		// 2. Text is seen
		t = 0f;
		while (t < duration) {
			if (currentAlpha != NoticeCanvasGroup.alpha) {
				yield break;
			}

			t += Time.deltaTime;
			yield return null;
		}

		// 3. Text is fading out
		t = 0f;
		while (t < 1f) {
			if (currentAlpha != NoticeCanvasGroup.alpha) {
				yield break;
			}

			t += Time.deltaTime * speed;
			if (t > 1f) {
				t = 1f;
			}
			NoticeCanvasGroup.alpha = Mathf.Lerp(1f, 0f, t);
			currentAlpha = NoticeCanvasGroup.alpha;

			yield return null;
		}
	}

	IEnumerator Start2ndHalf() {
		iTween.Stop(scoutshipHolder);
		scoutshipHolder.SetActive(false);
		StartBattleshipsMovement();

		yield return null;
	}

	/// <summary>
	/// With isFadeInFlag set, the image starts opaque and clears over fadeDuration; otherwise it
	/// starts clear and turns black. Either way the coroutine returns after one frame while the
	/// crossfade keeps running.
	/// </summary>
	IEnumerator FadeToWBlackCouroutine(float fadeDuration, bool isFadeInFlag = false) {
		if (fadeBlackImage != null) {
			var canvasRenderer = fadeBlackImage.GetComponent<CanvasRenderer>();
			if (canvasRenderer != null) {
				fadeBlackImage.gameObject.SetActive(true);

				if (isFadeInFlag) {
					canvasRenderer.SetAlpha(1f);
					fadeBlackImage.CrossFadeAlpha(0f, fadeDuration, false);
				} else {
					canvasRenderer.SetAlpha(0f);
					fadeBlackImage.CrossFadeAlpha(1f, fadeDuration, false);
				}
			}
		}
		yield return null;
	}

	void HideScoutShip() {
		scoutshipHolder.SetActive(false);
	}

	/// <summary>
	/// Counts scaled frame time. A delay of 0 or less finishes without yielding.
	/// </summary>
	IEnumerator DelayCoroutine(float delay = 0f) {
		float elapsedTime = 0f;
		while (elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	public void EndPrologue() {
		Utils.DebugLog("End Prologue");
		// Stops the runner before the tutorial starts, so no narration step keeps running
		// afterwards.
		TaskRunner.Instance.Stop();

		TutorialController.StartCombatTutorial();
	}
}
