/// <summary>
/// Ore ids stored as ushort values, where zero means none.
/// </summary>
public enum OreID : ushort {
    None = 0,
    Coal = 3001,
    Iron = 3002
}
