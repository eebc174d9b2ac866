/*
 * Serializable settings for one ambient range from min to max: sky texture, ambient light, and
 * background and foreground colours and light distance, most paired with a rainy variant.
 */
using UnityEngine;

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
