/*
 * A biome layer sprite together with its vertical position.
 */
using UnityEngine;

[System.Serializable]
public class BiomeLayer {
    public Sprite sprite;
    public float yPosition;
}
