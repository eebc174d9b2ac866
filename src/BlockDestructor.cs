/*
 * Removes every non-air block under a rectangle centred on this transform. It converts the
 * rectangle's world corners to planet cells and clears each cell between them.
 */
using UnityEngine;

public class BlockDestructor : MonoBehaviour
{
    [Tooltip("Width and height of the area, in world units, centered on this transform.")]
    public Vector2 size = new Vector2(1f, 1f);

    private EntityManager.Entity entity;

    // mirrored: the creature faces the side opposite to the one it was made facing
    public void Activate(bool mirrored)
    {
        // The owning entity is found once, on first use.
        if (entity == null)
        {
            entity = GetComponentInParent<EntityManager.Entity>();
        }

        Vector3 center = transform.position;
        if (mirrored)
        {
            // Mirrors the centre across the entity's x: an entity at 10 and this at 11.5 gives
            // 8.5.
            center.x = entity.transform.position.x - (center.x - entity.transform.position.x);
        }

        Vector2i min = Planet.Instance.GetPlanetCoordinates(new Vector2(center.x - size.x * 0.5f, center.y - size.y * 0.5f));
        Vector2i max = Planet.Instance.GetPlanetCoordinates(new Vector2(center.x + size.x * 0.5f, center.y + size.y * 0.5f));
        for (int x = min.x; x <= max.x; x++)
        {
            for (int y = min.y; y <= max.y; y++)
            {
                if (Planet.Instance.GetBlock(x, y) != BlockID.Air)
                {
                    Planet.Instance.RemoveBlock(x, y);
                }
            }
        }
    }
}
