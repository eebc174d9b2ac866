using System;
using System.Diagnostics;
using UnityEngine;

public static class Utils {

    private static readonly Stopwatch clock = Stopwatch.StartNew();

    // Key of a pair of chunk indices
    public static int ConvertToKey(int x, int y) {
        return (x << 16) | (y & 0xFFFF);
    }

    // Key of a coordinate that accepts negatives (-32768..32767), inverse of ConvertToCoordSigned
    public static int ConvertToKeySigned(int x, int y) {
        return (x << 16) | (y & 0xFFFF);
    }

    public static int ConvertToKeySigned(Vector2i coord) {
        return ConvertToKeySigned(coord.x, coord.y);
    }

    public static Vector2i ConvertToCoordSigned(int key) {
        return new Vector2i(key >> 16, (short)(key & 0xFFFF));
    }

    // Position of value between min and max, not clamped to 0..1
    public static float Normalize(float value, float min, float max) {
        return (value - min) / (max - min);
    }

    public static bool IsValidUV(UV uv) {
        return uv.width > 0 && uv.height > 0;
    }

    // Random number, always the same for the same seed, thread-safe
    public static int RandomRangeSeed(int min, int max, int seed) {
        return new System.Random(seed).Next(min, max);
    }

    // Smooth value varying over time between min and max (flickering lights), thread-safe
    public static float RandomPerlinThread(float min, float max, float speed) {
        float t = (float)clock.Elapsed.TotalSeconds * speed;
        return min + (Simplex.Generate(t) + 1f) * 0.5f * (max - min);
    }

    public static int RandomRange(int min, int max) {
        return UnityEngine.Random.Range(min, max);
    }

    public static T GetRandomEnum<T>() where T : struct {
        Array values = Enum.GetValues(typeof(T));
        return (T)values.GetValue(UnityEngine.Random.Range(0, values.Length));
    }

    public static bool IsMouseOnScreen() {
        Vector3 mouse = Input.mousePosition;
        return mouse.x >= 0 && mouse.y >= 0 && mouse.x <= Screen.width && mouse.y <= Screen.height;
    }
}
