// A world item component that can be set on fire (e.g. by lightning)
public interface IFlammable
{
    void SetFire();
}
