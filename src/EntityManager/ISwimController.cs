namespace EntityManager
{
    public interface ISwimController
    {
        // How deep the entity is in a liquid
        LiquidDeepness GetDeepness();

        bool WantsSwimStroke { get; }

        void SwimStroke();

        float Acceleration { get; }

        float MaxSpeed { get; }
    }
}
