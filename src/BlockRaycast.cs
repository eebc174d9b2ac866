using UnityEngine;

// Point of the block plane under the mouse
public static class BlockRaycast {

    public static Vector2 GetWorldCoordinates() {
        return Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }
}
