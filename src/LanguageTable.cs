/*
 * Language asset made of two parallel lists, keys and texts, paired by index.
 */
using System.Collections.Generic;
using UnityEngine;

public class LanguageTable : ScriptableObject
{
    public List<string> keys = new List<string>();
    public List<string> texts = new List<string>();
}
