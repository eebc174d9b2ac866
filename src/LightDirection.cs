/// <summary>
/// Direction of a light: none, up, down, left or right.
/// </summary>
public enum LightDirection
{
    None,
    Up,
    Down,
    Left,
    Right
}
