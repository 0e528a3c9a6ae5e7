// ===========================================================================
// 	This script controls message canvases.
//	Sets up and initalizes and attaches a canvas to the scene.
//	Attach to an empty game object for control.
// ===========================================================================
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;		// Needed for List support
using LocalizationPackage;

// ===========================================================================
public class MessageControllerInstance : MonoBehaviour
{
    // Delegate
    public delegate void CallBack();

    /// <summary>
    /// Root of the message popup; ShowMessage activates it and Hide deactivates it, and Update
    /// reacts to Escape only while it is active in the hierarchy.
    /// </summary>
    public GameObject containerPanel;
    // PanelGroup Ref
    public CanvasGroup canvasGroup;
    // Button Refs
    public Button closeButton;
    /// <summary>
    /// Shown only for AutoClose messages, alongside the one-second timed close.
    /// </summary>
    public Button overlayCloseButton;
    public Button yesButton;
    public Button noButton;
    public Button downloadButton;
    // ErrorPanel
    public GameObject errorPanel;
    // Label Refs
    public Text label;
    /// <summary>
    /// Type of the message on screen, kept so Update can pick which Escape action applies.
    /// </summary>
    private MessageControllerNew.Type msgType;
    // CallBacks
    protected CallBack confirmCallBackFunction = null;
    /// <summary>
    /// Both callbacks are assigned only when a Confirm message is shown; Confirm and
    /// CancelButtonClick run them after the popup is hidden.
    /// </summary>
    protected CallBack cancelCallBackFunction = null;

    //Buttons Text
    public Text txtYesButton;
    public Text txtNoButton;
    public Text txtDownloadButton;
    public Text txtCloseButton;
    public Text txtErrorForumButton;
    public Text txtErrorCloseButton;

    /// <summary>
    /// Each call first resets the popup to a known state. It makes the group visible and clickable,
    /// sets the text and translated labels, and hides every button and the error panel. The switch
    /// then turns on only the controls that the given type uses.
    /// </summary>
    public void ShowMessage(string msg, MessageControllerNew.Type msgType = MessageControllerNew.Type.Close, CallBack confirmCallBackFunction = null, CallBack cancelCallBackFunction = null)
    {
        // Check that the container panel is active
        if (!containerPanel.activeInHierarchy)
        {
            containerPanel.SetActive(true);
        }


        canvasGroup.alpha = 1.0f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        // Setup Message
        label.text = msg;

        // Update UI texts with translations
        UpdateUITranslations();

        // Deactivate Buttons
        overlayCloseButton.gameObject.SetActive(false);
        closeButton.gameObject.SetActive(false);
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
        downloadButton.gameObject.SetActive(false);
        errorPanel.gameObject.SetActive(false);
        // Check type
        this.msgType = msgType;
        // Drops any pending auto-close from an earlier AutoClose message, so that timer cannot
        // hide this newer message.
        CancelInvoke("FadeOutAndClose");

        switch (msgType)
        {
            case MessageControllerNew.Type.Close:
                closeButton.gameObject.SetActive(true);
                break;
            case MessageControllerNew.Type.NoClose:
                break;
            case MessageControllerNew.Type.Confirm:
                // Setup callBack
                yesButton.gameObject.SetActive(true);
                noButton.gameObject.SetActive(true);
                this.confirmCallBackFunction = confirmCallBackFunction;
                this.cancelCallBackFunction = cancelCallBackFunction;
                break;
            case MessageControllerNew.Type.AutoClose:
                overlayCloseButton.gameObject.SetActive(true);
                // Hides the popup after one second unless a later ShowMessage call cancels it
                // first.
                Invoke("FadeOutAndClose", 1f);
                break;
            case MessageControllerNew.Type.Error:
                // Error messages get a fixed English prefix rather than a translated string, and
                // they show errorPanel in place of the regular buttons.
                msg = "An error has been encountered.\nPlease try again later or visit the forum for help.\nError: " + msg;
                label.text = msg;
                errorPanel.gameObject.SetActive(true);
                break;
            case MessageControllerNew.Type.Download:
                label.text = msg;
                downloadButton.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Hides the yes/no buttons and the popup before the confirm callback runs. A message that the
    /// callback shows on this instance therefore stays up instead of being hidden by this call.
    /// </summary>
    public void Confirm()
    {
        // Hide all buttons
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);

        // Hide system
        Hide();

        if (confirmCallBackFunction != null)
        {
            confirmCallBackFunction();
        }
    }

    // ========================================================================
    /// <summary>
    /// Got to the play store to download new game update
    /// </summary>
    public void DownloadNewVersionButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_menu_select");

        Application.OpenURL("market://details?id=com.example.starbattleships");
    }

    public void CancelButtonClick()
    {
        // Hide all buttons
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);

        // Hiding runs before the cancel callback, so a message it opens on this instance stays
        // on screen.
        HideButtonClick();
        if (cancelCallBackFunction != null)
        {
            cancelCallBackFunction();
        }
    }

    /// <summary>
    /// Called by name from the delayed Invoke in ShowMessage, so renaming it breaks that string
    /// reference. Despite its name it hides the popup at once.
    /// </summary>
    public void FadeOutAndClose()
    {
        Hide();
    }

    public void HideButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_menu_back");

        Hide();
    }

    // ========================================================================
    public void Hide()
    {
        // Zero alpha with interaction and raycasts off stops the invisible group from blocking
        // input. The panel is then deactivated, and MessageControllerNew.Hide is called last.
        canvasGroup.alpha = 0.0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        containerPanel.SetActive(false);
        MessageControllerNew.Hide();
    }

    public void ConfirmButtonClick()
    {
        if (AudioManager.current)
            AudioManager.current.play_sfx("UI/sfx_ui_click");

        Confirm();
    }

    // ========================================================================
    private void Update()
    {
        // Escape acts like the button each type offers. Close, AutoClose and Error hide with the
        // back sound, Confirm cancels and runs its cancel callback, and NoClose and Download
        // ignore it.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (containerPanel.activeInHierarchy)
            {
                switch (msgType)
                {
                    case MessageControllerNew.Type.Close:
                    case MessageControllerNew.Type.AutoClose:
                    case MessageControllerNew.Type.Error:
                        HideButtonClick();
                        break;
                    case MessageControllerNew.Type.NoClose:
                    case MessageControllerNew.Type.Download:
                        break;
                    case MessageControllerNew.Type.Confirm:
                        CancelButtonClick();
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// All labels are set inside one try block. If one lookup or label throws, the remaining labels
    /// keep their previous text and only a warning is logged.
    /// </summary>
    public void UpdateUITranslations()
    {
        // Translations
        try
        {
            txtYesButton.text       = Language.Get("YES", "General");
            txtNoButton.text          = Language.Get("NO", "General");
            txtDownloadButton.text      = Language.Get("DOWNLOAD", "General");
            txtCloseButton.text            = Language.Get("CLOSE", "General");
            txtErrorForumButton.text  = Language.Get("FORUM", "General");
            txtErrorCloseButton.text      = Language.Get("CLOSE", "General");
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogWarning(e);
        }
    }
}
