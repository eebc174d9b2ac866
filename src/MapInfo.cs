/// <summary>
/// Name, file path and integer bounds of a map.
/// </summary>
public class MapInfo {
    public string name;
    public string path;
    public Vector2i minBounds;
    public Vector2i maxBounds;
}
