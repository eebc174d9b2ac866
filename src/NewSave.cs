/*
 * Relays UI events to AudioManager's Click and MouseOver, and to MainMenuManager's
 * ShowCharCreation.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewSave : MonoBehaviour {
    public void ClickPlay() {
        AudioManager.Instance.Click();
    }

    public void MouseOver() {
        AudioManager.Instance.MouseOver();
    }

    public void ShowCharCreation() {
        MainMenuManager.Instance.ShowCharCreation();
    }
}
