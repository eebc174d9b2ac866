/*
 * An integer 2D vector usable as a dictionary key, convertible to Unity's Vector2.
 */
using UnityEngine;

[System.Serializable]
public struct Vector2i {
    public int x;
    public int y;

    public Vector2i(int x, int y) {
        this.x = x;
        this.y = y;
    }

    public static Vector2i operator +(Vector2i a, Vector2i b) {
        return new Vector2i(a.x + b.x, a.y + b.y);
    }

    public static Vector2i operator -(Vector2i a, Vector2i b) {
        return new Vector2i(a.x - b.x, a.y - b.y);
    }

    /// <summary>
    /// Scaling by a float gives a Vector2, e.g. (3, -2) * 0.5 = (1.5, -1).
    /// </summary>
    public static Vector2 operator *(Vector2i a, float d) {
        return new Vector2(a.x * d, a.y * d);
    }

    public static bool operator ==(Vector2i a, Vector2i b) {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Vector2i a, Vector2i b) {
        return a.x != b.x || a.y != b.y;
    }

    public static implicit operator Vector2(Vector2i v) {
        return new Vector2(v.x, v.y);
    }

    public override bool Equals(object obj) {
        return obj is Vector2i && this == (Vector2i)obj;
    }

    public override int GetHashCode() {
        // The hash packs x into the high 16 bits and y into the low 16 bits. It is unique only
        // while both values fit in -32768..32767.
        return Utils.ConvertToKeySigned(x, y);
    }

    public override string ToString() {
        return "(" + x + ", " + y + ")";
    }
}
