// A world item component with its own growth check
public interface ICustomGrow
{
    void GrowCheck();
}
