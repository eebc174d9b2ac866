/// <summary>
/// Strength of a hit, either Weak or Strong, with Weak as zero.
/// </summary>
public enum HitPower
{
    Weak,
    Strong
}
