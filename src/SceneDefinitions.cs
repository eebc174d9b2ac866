/*
 * Holds a map-editor flag and exposes the most recently awakened instance statically.
 */
using UnityEngine;

public class SceneDefinitions : MonoBehaviour {

    public bool inMapEditor;

    private static SceneDefinitions instance;
    public static SceneDefinitions Instance { get { return instance; } }

    void Awake() {
        instance = this;
    }
}
