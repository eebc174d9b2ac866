/// <summary>
/// A choice between the left and the right side.
/// </summary>
public enum SideDirection {
    Left,
    Right
}
