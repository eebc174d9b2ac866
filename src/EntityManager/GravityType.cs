namespace EntityManager
{
    // Where an entity's gravity comes from: the planet's value, the physics settings, or its own Gravity.gravity field
    public enum GravityType
    {
        FromPlanet,
        FromPhysics,
        Custom
    }
}
