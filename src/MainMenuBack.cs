using UnityEngine;

public class MainMenuBack : MonoBehaviour {
    // Variables
    public Animator anim; // Show/Hide Animator
    private Menu target; // Menu the button goes back to

    // Shows the back button, going back to the target menu
    public void ShowBack(Menu target) {
        this.target = target;
        anim.Play("MenuIntro");
    }

    // Called from the BACK button
    public void Back() {
        switch(target) {
            case Menu.MainMenu:
                anim.Play("MenuOut");
                MainMenuManager.Instance.ShowMainMenu();
                break;
            case Menu.SinglePlayerSaves:
                MainMenuManager.Instance.ShowSinglePlayerSaves();
                break;
        }
    }
}
