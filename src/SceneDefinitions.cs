using UnityEngine;

// Definitions of the current scene (game or map editor)
public class SceneDefinitions : MonoBehaviour {

    public bool inMapEditor;

    // Plain field: also read by the loading threads
    private static SceneDefinitions instance;
    public static SceneDefinitions Instance { get { return instance; } }

    void Awake() {
        instance = this;
    }
}
