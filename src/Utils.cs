using System;
using System.Diagnostics;
using UnityEngine;

public static class Utils {

    // Relogio que funciona em qualquer thread e tambem no editor de mapas
    private static readonly Stopwatch clock = Stopwatch.StartNew();

    /// <summary> Chave de um par de indices de chunk </summary>
    public static int ConvertToKey(int x, int y) {
        return (x << 16) | (y & 0xFFFF);
    }

    /// <summary> Chave de uma coordenada que aceita negativos (-32768..32767), inversa de ConvertToCoordSigned </summary>
    public static int ConvertToKeySigned(int x, int y) {
        return (x << 16) | (y & 0xFFFF);
    }

    public static int ConvertToKeySigned(Vector2i coord) {
        return ConvertToKeySigned(coord.x, coord.y);
    }

    public static Vector2i ConvertToCoordSigned(int key) {
        return new Vector2i(key >> 16, (short)(key & 0xFFFF));
    }

    /// <summary> Posicao de value entre min e max, sem limitar a 0..1 </summary>
    public static float Normalize(float value, float min, float max) {
        return (value - min) / (max - min);
    }

    public static bool IsValidUV(UV uv) {
        return uv.width > 0 && uv.height > 0;
    }

    /// <summary> Numero aleatorio sempre igual para a mesma semente, seguro entre threads </summary>
    public static int RandomRangeSeed(int min, int max, int seed) {
        return new System.Random(seed).Next(min, max);
    }

    /// <summary> Valor suave que varia no tempo entre min e max (luzes que piscam), seguro entre threads </summary>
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
