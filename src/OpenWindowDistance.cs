/*
 * Pairs a Window with a Vector3 position as one value.
 */
using UnityEngine;

public struct OpenWindowDistance {
    public Window window;
    public Vector3 position;

    public OpenWindowDistance(Window window, Vector3 position) {
        this.window = window;
        this.position = position;
    }
}
