/// <summary>
/// Coverage kinds stored as ushort IDs; None is 0 and the others run from 4001 to 4005.
/// </summary>
public enum CoverageID : ushort {
    None = 0,
    Grass = 4001,
    PlowedDirt = 4002,
    SnowCoverage = 4003,
    Web = 4004,
    SandCoverage = 4005
}
