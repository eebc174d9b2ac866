using System.Collections.Generic;
using UnityEngine;

public class LanguageManager
{
    // Variables
    private SystemLanguage currentLanguage; // Language of the loaded texts
    private Dictionary<string, string> texts = new Dictionary<string, string>(); // Texts of the current language by key
    private List<LanguageText> languageTexts = new List<LanguageText>(); // Texts refreshed when the language changes

    private static LanguageManager instance;
    public static LanguageManager Instance {
        get {
            if(instance == null) {
                instance = new LanguageManager();
                instance.CurrentLanguage = Application.systemLanguage;
            }

            return instance;
        }
    }

    // Loads the texts of the language (English if there are none for it) and refreshes the registered texts
    public SystemLanguage CurrentLanguage {
        get {
            return currentLanguage;
        }
        set {
            LanguageTable table = Resources.Load("Languages/" + value, typeof(LanguageTable)) as LanguageTable;
            if(table == null) {
                value = SystemLanguage.English;
                table = Resources.Load("Languages/" + value, typeof(LanguageTable)) as LanguageTable;
            }

            currentLanguage = value;
            texts.Clear();
            if(table != null) {
                for(int i = 0; i < table.keys.Count && i < table.texts.Count; i++) {
                    texts[table.keys[i]] = table.texts[i];
                }
            }

            for(int i = 0; i < languageTexts.Count; i++) {
                languageTexts[i].SetText();
            }
        }
    }

    // Returns the text for the key, or the key itself if the language has no text for it
    public string GetLanguageString(string key) {
        string text;
        if(key != null && texts.TryGetValue(key, out text)) {
            return text;
        }

        return key;
    }

    public string GetItemName(Item item) {
        string text;
        if(texts.TryGetValue(item.itemName + " Name", out text)) {
            return text;
        }

        return item.itemName;
    }

    public string GetItemDescription(Item item) {
        string text;
        if(texts.TryGetValue(item.itemName + " Description", out text)) {
            return text;
        }

        return item.description;
    }

    // Returns the class of the item (weapon, tool, armor or consumable type), empty if it has none
    public string GetItemClass(Item item) {
        if(item is Weapon) {
            return GetLanguageString((item as Weapon).weaponType.ToString());
        } else if(item is ToolItem) {
            return GetLanguageString((item as ToolItem).toolType.ToString());
        } else if(item is Armor) {
            return GetLanguageString((item as Armor).armorType + " Armor");
        } else if(item is Consumable) {
            return GetLanguageString((item as Consumable).type.ToString());
        }

        return string.Empty;
    }

    // Registers the text for live updates and sets it
    public void RegisterText(LanguageText text) {
        languageTexts.Add(text);
        text.SetText();
    }

    public void UnregisterText(LanguageText text) {
        languageTexts.Remove(text);
    }
}
