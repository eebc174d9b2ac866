/*
 * Shows the cInput key bound to keyName as this object's Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class Hotkey : MonoBehaviour {
    public string keyName;
    private Text text;
    private void Start() {
        text = GetComponent<Text>();
        RefreshHotkey();
    }

    public void RefreshHotkey() {
        string keyString = cInput.GetText(keyName);

        if (keyString.StartsWith("Alpha")) {
            // Strips the five-letter "Alpha" prefix, so "Alpha1" displays as "1".
            keyString = keyString.Substring(5);
        }

        text.text = keyString;
    }
}
