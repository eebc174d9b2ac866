/*
 * Holds a radial light tied to a chunk and a 2D position; its color and reach are not stored per
 * instance but are read on each access from the shared LightingManager settings.
 */
using UnityEngine;

public class AmbientLight {

    private LightType type;
    private Chunk chunk;
    private Vector2 position;

    public AmbientLight(Chunk chunk, Vector2 position) {
        this.Type = LightType.Radial;
        this.Chunk = chunk;
        this.Position = position;
    }

    public LightType Type {
        get { return type; }
        set { type = value; }
    }

    public Color Color {
        get { return LightingManager.Instance.ambientLightColor; }
        set { }
    }

    public float MaxDistance {
        get { return LightingManager.Instance.ambientLightMaxDistance; }
        // The empty setter drops the value, so every ambient light follows the global settings.
        set { }
    }

    public Chunk Chunk {
        get { return chunk; }
        set { chunk = value; }
    }

    public Vector2 Position
    {
        get { return position; }
        set { position = value; }
    }

}
