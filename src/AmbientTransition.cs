using UnityEngine;

// A key frame of the day/night cycle (Planet.ambientTransitions): from hour `min` to `max` DayNightCicle blends the sky
// and lights from the previous entry to this one; the rainy* values replace the plain ones while it rains
[System.Serializable]
public class AmbientTransition
{
    public float min;
    public float max;

    public Texture skyTexture;

    public Color ambientLight;

    public Color backgroundLight;
    public Color rainyBackgroundLight;

    public Color backgroundColor;
    public Color rainyBackgroundColor;

    public Color lastBackgroundColor;
    public Color rainyLastBackgroundColor;

    public Color foregroundLight;
    public Color rainyForegroundLight;

    public float foregroundLightDistance;
    public float rainyForegroundLightDistance;
}
