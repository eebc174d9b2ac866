/*
 * Event data pairing the current and previous biome. UpdateArgs replaces both values together so a
 * single instance can be refilled and raised again.
 */
using System;

public class BiomeEventArgs : EventArgs
{
    public BiomeEventArgs(BiomeID currentBiome, BiomeID lastBiome)
    {
        CurrentBiome = currentBiome;
        LastBiome = lastBiome;
    }

    public BiomeID LastBiome { get; private set; }

    public BiomeID CurrentBiome { get; private set; }

    public void UpdateArgs(BiomeID currentBiome, BiomeID lastBiome)
    {
        CurrentBiome = currentBiome;
        LastBiome = lastBiome;
    }
}
