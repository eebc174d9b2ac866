// Steps of LightingManager's flood fill: the origin of a light ray, the branch it took and its last step
public enum LightDirection
{
    None,
    Up,
    Down,
    Left,
    Right
}
