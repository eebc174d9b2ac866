/// <summary>
/// How deep something is in a liquid, from None through Feet and Chest to Head.
/// </summary>
public enum LiquidDeepness {
    None = 0,
    Feet = 1,
    Chest = 2,
    Head = 3
}
