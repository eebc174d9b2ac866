/*
 * Where an entity's gravity comes from: planet, physics or custom.
 */
namespace EntityManager
{
    public enum GravityType
    {
        FromPlanet,
        FromPhysics,
        Custom
    }
}
