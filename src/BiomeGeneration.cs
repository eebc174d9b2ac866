using UnityEngine;

public static class BiomeGeneration {

    private static void CheckSeed() {
        if (Simplex.Seed != Planet.Instance.seed)
            Simplex.Seed = Planet.Instance.seed;
    }

    private static float Amplitude(BiomeID biome) {
        switch (biome) {
            case BiomeID.Desert:
                return 8f;
            case BiomeID.Tundra:
                return 24f;
            default:
                return 14f;
        }
    }

    private static float Scale(BiomeID biome) {
        switch (biome) {
            case BiomeID.Desert:
                return 120f;
            case BiomeID.Tundra:
                return 60f;
            default:
                return 80f;
        }
    }

    private static float LowAmplitude(BiomeID biome) {
        return biome == BiomeID.Desert ? 2f : 4f;
    }

    // Noise between 0 and 1 that wraps around the planet
    private static float Noise(int x, float scale, float offset) {
        int size = Planet.Instance.regionSize;
        x = ((x % size) + size) % size;

        float a = (Simplex.Generate(x / scale + offset) + 1f) * 0.5f;
        float b = (Simplex.Generate((x - size) / scale + offset) + 1f) * 0.5f;
        float w = (float)x / size;
        return a * (1f - w) + b * w;
    }

    // Height (planet y) of the biome's hills at column x
    public static float SurfaceLayer(BiomeID biome, int x) {
        CheckSeed();
        return Planet.Instance.surfaceLevel + Noise(x, Scale(biome), 0f) * Amplitude(biome);
    }

    // Ground height at column x, with the low layer of ripples on top of the hills
    public static float SurfaceLayerIncludeLowLayer(BiomeID biome, int x) {
        return SurfaceLayer(biome, x) + Noise(x, 12f, 500f) * LowAmplitude(biome);
    }

    // Offset of a biome's border at height y (wavy borders)
    public static int BiomeBorderDisplacement(int y) {
        CheckSeed();
        return Mathf.RoundToInt(Simplex.Generate(y / 25f + 1000f) * 8f);
    }
}
