/// <summary>
/// Four corner points and a size; Utils.IsValidUV rejects any size not above zero.
/// </summary>
[System.Serializable]
public struct UV {
    public float x1, y1, x2, y2, x3, y3, x4, y4;
    public float width, height;
}
