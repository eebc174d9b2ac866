using System.Collections.Generic;
using EntityManager;

// A biome: its background layers, the entities it spawns and whether rain shows clouds
[System.Serializable]
public class BiomeData {
    public List<BiomeLayer> layers = new List<BiomeLayer>();
    public List<EntitySpawn> spawns = new List<EntitySpawn>();
    public bool haveRainyClouds;
}
