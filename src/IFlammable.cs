/// <summary>
/// Contract for objects that can be set on fire through SetFire.
/// </summary>
public interface IFlammable
{
    void SetFire();
}
