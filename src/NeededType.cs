/// <summary>
/// Kinds of block need: none, back, indestructible, or back and indestructible.
/// </summary>
public enum NeededType
{
    None,
    BackNeeded,
    NeededIndestructible,
    BackNeededIndestructible
}
