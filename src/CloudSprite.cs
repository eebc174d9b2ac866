/*
 * Pairs a start sprite with a cloud sprite, serializable for Unity's inspector.
 */
using UnityEngine;

[System.Serializable]
public class CloudSprite
{
    public Sprite start;
    public Sprite cloud;
}
