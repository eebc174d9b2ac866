/*
 * A light placed at a cell inside a chunk, with colour, range and a flicker floor kept as plain
 * properties. The constructor makes a Radial light with no flicker.
 */
using UnityEngine;

public class ArtificialLight {

    private LightType type;
    private Chunk chunk;
    private Vector2 position;
    private Color color;
    private float maxDistance;
    private float minFlicker;

    public ArtificialLight(Chunk chunk, int x, int y, Color color, float maxDistance) {
        this.Type = LightType.Radial;
        this.Chunk = chunk;
        this.Position = new Vector2(x, y);
        this.Color = color;
        this.MaxDistance = maxDistance;
        this.MinFlicker = 0f;
    }

    public LightType Type {
        get { return type; }
        set { type = value; }
    }

    public Color Color {
        get { return color; }
        set { color = value; }
    }

    public float MaxDistance {
        get { return maxDistance; }
        set { maxDistance = value; }
    }

    public float MinFlicker {
        get { return minFlicker; }
        set { minFlicker = value; }
    }

    public Chunk Chunk {
        get { return chunk; }
        set { chunk = value; }
    }

    public Vector2 Position {
        get { return position; }
        set { position = value; }
    }

    /// <summary>
    /// These casts truncate, so positions from the constructor, which are whole numbers, come back
    /// unchanged.
    /// </summary>
    public int chunkPosX {
        get { return (int)position.x; }
    }

    public int chunkPosY {
        get { return (int)position.y; }
    }

}
