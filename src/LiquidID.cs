/// <summary>
/// Liquid ids stored in one byte, where zero means no liquid.
/// </summary>
public enum LiquidID : byte {
    None = 0,
    Water = 1,
    Poison = 2
}
