/// <summary>
/// Strong hits knock back and always hurt; weak ones only sometimes interrupt.
/// </summary>
public enum HitPower
{
    Weak,
    Strong
}
