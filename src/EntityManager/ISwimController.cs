namespace EntityManager
{
    public interface ISwimController
    {
        /// <summary>
        /// How deep the entity is in a liquid.
        /// </summary>
        LiquidDeepness GetDeepness();

        bool WantsSwimStroke { get; }

        void SwimStroke();

        float Acceleration { get; }

        float MaxSpeed { get; }
    }
}
