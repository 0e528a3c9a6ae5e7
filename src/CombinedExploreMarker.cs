/*
 * A clickable map marker that holds its id, kind and display widgets. A click plays a select sound
 * and passes the marker itself to the explore controller's SelectMarker.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombinedExploreMarker : MonoBehaviour
{
    public long id;

    public MarkerType markerType;
    /// <summary>
    /// The values start at 1, so a markerType left at its default of zero matches none of the named
    /// kinds.
    /// </summary>
    public enum MarkerType
    {
        Base = 1,
        NPC = 2,
        Bounty = 3,
        Node = 4
    };
    //stage fields
    public Text nameText;
    public GameObject guildNameHolder;
    public Text guildNameText;
    public Text infamyText;
    public Text threatLevelText;
    public Image frameImage;
    public Animator frameImageAnimator;
    public Stage stage;
    public Image ratingImage;

    public PlayerCombatFleet pvpMatchUp; //for bounties

    public RawImage markerImage;
    public Image markerLockedImage;

    public Image[] difficultyImages;

    public void OnClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_select_marker", false);
        CombinedExploreController.current.SelectMarker(this);
    }
}
