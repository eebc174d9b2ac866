/// <summary>
/// How things are placed: in a checkerboard or at random.
/// </summary>
public enum PlacementPattern {
    Checkerboard,
    Random
}
