using System.Collections.Generic;
using UnityEngine;

// Texts of one language, stored in Resources/Languages/<language>: keys[i] is shown as texts[i]
public class LanguageTable : ScriptableObject
{
    public List<string> keys = new List<string>();
    public List<string> texts = new List<string>();
}
