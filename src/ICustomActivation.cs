/// <summary>
/// Contract for objects with their own activation, which returns a bool, and deactivation.
/// </summary>
public interface ICustomActivation
{
    bool Activate();
    void Deactivate();
}
