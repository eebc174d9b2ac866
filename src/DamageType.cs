/// <summary>
/// Damage kinds a hit can carry; Physical is the only one.
/// </summary>
public enum DamageType
{
    Physical
}
