/*
 * Drives the options slide menu. Show and Hide play its animator states, and four tab handlers
 * switch between the game, video, audio and controls pages. Each handler moves its own tab to the
 * front of the draw order, colors it active and the rest inactive, and enables only its own
 * container. Start selects the game tab, so the menu opens on that page.
 */
using UnityEngine;
using UnityEngine.UI;

public class Options : MonoBehaviour {
    // Variables
    public Button tabGame, tabVideo, tabAudio, tabControls; // Tabs to Switch
    public Image imgTabGame, imgTabVideo, imgTabAudio, imgTabControls; // Image component of the tabs
    public RectTransform gameContainer, videoContainer, audioContainer, controlsContainer; // Containers for the options
    public Animator anim; // Animator for the Slide Menu
    /// <summary>
    /// Both colors default to white, so active and inactive tabs look alike until they are set in
    /// the Inspector.
    /// </summary>
    public Color tabActiveColor = Color.white; // TAB ACTIVE
    public Color tabInactiveColor = Color.white; // TAB INACTIVE

    // Shows the animator
    public void Show() {
        // MainMenuManager.ShowOptions calls this, and MainMenuManager.ShowMainMenu calls Hide when
        // it leaves the Options menu.
        anim.Play("OptionsIntro");
    }

    // Hides the animator
    public void Hide() {
        anim.Play("OptionsOut");
    }

    // Selects the Game Tab
    void Start() {
        // Without this, whichever containers were enabled in the scene would stay visible until a
        // tab is clicked.
        SelectGame();
    }

    // Change Functions
    public void SelectGame() {
        // Later siblings draw on top, so the selected tab goes to the index of this object's last
        // child. The other three are each sent to index 0, so the last one moved ends up first:
        // controls, then audio, then video.
        tabGame.transform.SetSiblingIndex(transform.childCount - 1);
        tabVideo.transform.SetSiblingIndex(0);
        tabAudio.transform.SetSiblingIndex(0);
        tabControls.transform.SetSiblingIndex(0);

        imgTabVideo.color = tabInactiveColor;
        imgTabAudio.color = tabInactiveColor;
        imgTabControls.color = tabInactiveColor;
        imgTabGame.color = tabActiveColor;

        // Exactly one container stays active, and each other Select method keeps the same rule for
        // its own tab.
        videoContainer.gameObject.SetActive(false);
        audioContainer.gameObject.SetActive(false);
        controlsContainer.gameObject.SetActive(false);
        gameContainer.gameObject.SetActive(true);
    }

    public void SelectVideo() {
        tabVideo.transform.SetSiblingIndex(transform.childCount - 1);
        tabAudio.transform.SetSiblingIndex(0);
        tabControls.transform.SetSiblingIndex(0);
        tabGame.transform.SetSiblingIndex(0);

        imgTabVideo.color = tabActiveColor;
        imgTabAudio.color = tabInactiveColor;
        imgTabControls.color = tabInactiveColor;
        imgTabGame.color = tabInactiveColor;

        videoContainer.gameObject.SetActive(true);
        audioContainer.gameObject.SetActive(false);
        controlsContainer.gameObject.SetActive(false);
        gameContainer.gameObject.SetActive(false);
    }

    public void SelectAudio() {
        tabAudio.transform.SetSiblingIndex(transform.childCount - 1);
        tabVideo.transform.SetSiblingIndex(0);
        tabControls.transform.SetSiblingIndex(0);
        tabGame.transform.SetSiblingIndex(0);

        imgTabVideo.color = tabInactiveColor;
        imgTabAudio.color = tabActiveColor;
        imgTabControls.color = tabInactiveColor;
        imgTabGame.color = tabInactiveColor;

        videoContainer.gameObject.SetActive(false);
        audioContainer.gameObject.SetActive(true);
        controlsContainer.gameObject.SetActive(false);
        gameContainer.gameObject.SetActive(false);
    }

    public void SelectControls() {
        tabControls.transform.SetSiblingIndex(transform.childCount - 1);
        tabAudio.transform.SetSiblingIndex(0);
        tabVideo.transform.SetSiblingIndex(0);
        tabGame.transform.SetSiblingIndex(0);

        imgTabVideo.color = tabInactiveColor;
        imgTabAudio.color = tabInactiveColor;
        imgTabControls.color = tabActiveColor;
        imgTabGame.color = tabInactiveColor;

        videoContainer.gameObject.SetActive(false);
        audioContainer.gameObject.SetActive(false);
        controlsContainer.gameObject.SetActive(true);
        gameContainer.gameObject.SetActive(false);
    }
}
