using UnityEngine;
using UnityEngine.UI;

public class LanguageText : MonoBehaviour {
    // Variables
    public Text text; // Text component
    public string langCode; // Lang Code

    // Sets the given text to the Text
    public void SetText() {
        text.text = LanguageManager.Instance.GetLanguageString(langCode);
    }

    // Registers the Language Text for live updates
    private void Start() {
        LanguageManager.Instance.RegisterText(this);
    }

    // Deregisters the Language Text
    public void OnDestroy() {
        LanguageManager.Instance.UnregisterText(this);
    }
}
