/// <summary>
/// Contract for objects that run their own growth check, called without arguments.
/// </summary>
public interface ICustomGrow
{
    void GrowCheck();
}
