using UnityEngine;
using UnityEngine.UI;

public class Title : MonoBehaviour {
    // Variables
    public Text text; // Text of the title
    public Animator anim; // Show/Hide Animator

    // Shows the title of the current menu
    public void SetTitle(string title) {
        text.text = title;
        anim.Play("MenuIntro");
    }

    // Hides the title
    public void Out() {
        anim.Play("MenuOut");
    }
}
