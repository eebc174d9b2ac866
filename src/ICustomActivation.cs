// A world item component that decides itself whether the item can be turned on (e.g. a cooker needs fuel)
public interface ICustomActivation
{
    bool Activate();
    void Deactivate();
}
