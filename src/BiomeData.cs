/*
 * Per-biome settings: background layers, entities that can spawn, and whether rainy clouds appear.
 */
using System.Collections.Generic;
using EntityManager;

[System.Serializable]
public class BiomeData {
    public List<BiomeLayer> layers = new List<BiomeLayer>();
    public List<EntitySpawn> spawns = new List<EntitySpawn>();
    public bool haveRainyClouds;
}
