/// <summary>
/// Three wind strengths in rising order; Weak is the default value.
/// </summary>
public enum WindForce
{
    Weak,
    Normal,
    Strong
}
