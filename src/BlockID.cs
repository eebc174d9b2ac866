public enum BlockID : short {
    None = -1,
    Air = 0,
    Dirt = 1,
    Stone = 2,
    Sand = 3,
    Spawner = 2901 // Entity marker in maps, not terrain
}
