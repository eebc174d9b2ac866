using UnityEngine;

// Surface heights of each biome and the wavy biome borders, always the same for the same Planet.seed
public static class BiomeGeneration {

    // GameManager.LoadRegion usa a geracao antes do Planet.Init colocar a semente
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

    /// <summary> Ruido entre 0 e 1 que fecha a volta do planeta (x e x + regionSize dao o mesmo valor) </summary>
    private static float Noise(int x, float scale, float offset) {
        int size = Planet.Instance.regionSize;
        x = ((x % size) + size) % size;

        float a = (Simplex.Generate(x / scale + offset) + 1f) * 0.5f;
        float b = (Simplex.Generate((x - size) / scale + offset) + 1f) * 0.5f;
        float w = (float)x / size;
        return a * (1f - w) + b * w;
    }

    /// <summary> Altura (y do planeta) das colinas do bioma na coluna x </summary>
    public static float SurfaceLayer(BiomeID biome, int x) {
        CheckSeed();
        return Planet.Instance.surfaceLevel + Noise(x, Scale(biome), 0f) * Amplitude(biome);
    }

    /// <summary> Altura do chao na coluna x, com a camada baixa de ondulacoes por cima das colinas </summary>
    public static float SurfaceLayerIncludeLowLayer(BiomeID biome, int x) {
        return SurfaceLayer(biome, x) + Noise(x, 12f, 500f) * LowAmplitude(biome);
    }

    /// <summary> Deslocamento da borda de um bioma na altura y (bordas onduladas) </summary>
    public static int BiomeBorderDisplacement(int y) {
        CheckSeed();
        return Mathf.RoundToInt(Simplex.Generate(y / 25f + 1000f) * 8f);
    }
}
