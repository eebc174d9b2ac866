using UnityEngine;

// A background parallax layer of a biome (no sprite = layer hidden)
[System.Serializable]
public class BiomeLayer {
    public Sprite sprite;
    public float yPosition;
}
