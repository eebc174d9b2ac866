/*
 * Stores dialogues by id in a ScriptableObject, copying the dictionary into two parallel lists
 * before Unity serializes it and rebuilding it from them afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

[System.Serializable]
public class DialogueDatabase : ScriptableObject, ISerializationCallbackReceiver {

    public Dictionary<string, Dialogue> dialogues = new Dictionary<string, Dialogue>();

    [SerializeField]
    private List<string> _keys = new List<string>();

    [SerializeField]
    private List<Dialogue> _values = new List<Dialogue>();

    public static DialogueDatabase Instance {
        get {
            // Instance loads the saved asset from Resources, creating the folder first, and falls
            // back to a new unsaved instance when none exists.
            if (!Directory.Exists("Assets/Resources/Database")) {
                Directory.CreateDirectory("Assets/Resources/Database");
            }

            DialogueDatabase data = Resources.Load("Database/DialogueDatabase", typeof(DialogueDatabase)) as DialogueDatabase;

            if (data == null) {
                data = CreateInstance<DialogueDatabase>();
            }

            return data;
        }
    }

    public void Add(Dialogue dialogue) {
        // Dictionary.Add throws if another dialogue already uses this id.
        dialogues.Add(dialogue.id, dialogue);
    }

    public void Delete(string key) {
        Delete(dialogues[key]);
    }

    public void Delete(Dialogue dialogue) {
        dialogues.Remove(dialogue.id);
    }

    public void OnBeforeSerialize() {
        _keys.Clear();
        _values.Clear();

        foreach (var kvp in dialogues) {
            _keys.Add(kvp.Key);
            _values.Add(kvp.Value);
        }
    }

    public void OnAfterDeserialize() {
        dialogues = new Dictionary<string, Dialogue>();

        // Pairs are read only up to the shorter list, so an unmatched key or value is dropped.
        for (int i = 0; i != Mathf.Min(_keys.Count, _values.Count); i++)
            dialogues.Add(_keys[i], _values[i]);
    }
}
