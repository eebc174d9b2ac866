using UnityEngine;

// A rainy cloud layer of the background: `start` is shown first when the rain begins, then `cloud` repeats
[System.Serializable]
public class CloudSprite
{
    public Sprite start;
    public Sprite cloud;
}
