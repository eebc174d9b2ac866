/*
 * Converts the mouse position to world coordinates through the main camera.
 */
using UnityEngine;

public static class BlockRaycast {

    public static Vector2 GetWorldCoordinates() {
        return Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }
}
