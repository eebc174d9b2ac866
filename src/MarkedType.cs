/// <summary>
/// Kind of a marked block; Normal is its only value.
/// </summary>
public enum MarkedType {
    Normal
}
