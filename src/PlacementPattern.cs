// How a block with several center tiles (Block.tC) picks one
public enum PlacementPattern {
    Checkerboard,
    Random
}
