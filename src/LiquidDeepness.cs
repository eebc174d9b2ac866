// How deep an entity is in liquid
public enum LiquidDeepness {
    None = 0,
    Feet = 1,
    Chest = 2,
    Head = 3
}
