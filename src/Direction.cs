/// <summary>
/// Six directions plus None: up, down, left, right, forward and backward.
/// </summary>
public enum Direction {
    None,
    Up,
    Down,
    Left,
    Right,
    Fwd,
    Bwd
}
