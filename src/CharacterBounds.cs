/*
 * Keeps a rectangle around an entity, centred horizontally on its transform and raised by bottom.
 * It tests that rectangle against the main camera's view, against a world point, or against one
 * block of a chunk. Min and Max are rebuilt from the transform on every read, so each test uses
 * the entity's current position.
 */
using UnityEngine;

public class CharacterBounds : MonoBehaviour
{
    [Tooltip("Width and height of the entity, in world units.")]
    public Vector2 size = new Vector2(1f, 2f);

    [Tooltip("Height of the bottom of the rectangle above the position of the entity.")]
    public float bottom;

    private Vector2 Min
    {
        get { return new Vector2(transform.position.x - size.x * 0.5f, transform.position.y + bottom); }
    }

    private Vector2 Max
    {
        get { return new Vector2(transform.position.x + size.x * 0.5f, transform.position.y + bottom + size.y); }
    }

    // If the rectangle is inside the view of the main camera grown by margin
    public bool IsVisible(float margin)
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return false;
        }
        // Viewport corners (0,0) and (1,1) give the world-space edges of what the camera shows.
        Vector3 viewMin = cam.ViewportToWorldPoint(Vector3.zero);
        Vector3 viewMax = cam.ViewportToWorldPoint(Vector3.one);
        Vector2 min = Min;
        Vector2 max = Max;

        // Overlap test against the view widened by margin on all four sides; a rectangle that only
        // touches a widened edge still counts as visible.
        return max.x >= viewMin.x - margin && min.x <= viewMax.x + margin
            && max.y >= viewMin.y - margin && min.y <= viewMax.y + margin;
    }

    public bool IsInsideBounds(Vector2 worldPoint)
    {
        Vector2 min = Min;
        Vector2 max = Max;

        return worldPoint.x >= min.x && worldPoint.x <= max.x
            && worldPoint.y >= min.y && worldPoint.y <= max.y;
    }

    // If the block (x, y) of the chunk overlaps the rectangle
    public bool IsInsideBounds(Chunk chunk, int x, int y)
    {
        if (!chunk)
        {
            return false;
        }
        // Blocks are half a unit square. With the chunk at (10, 0), block (3, 4) spans x 11.5 to
        // 12 and y 2 to 2.5.
        Vector2 cellMin = new Vector2(chunk.cachedPosition.x + x * 0.5f, chunk.cachedPosition.y + y * 0.5f);
        Vector2 cellMax = cellMin + new Vector2(0.5f, 0.5f);
        Vector2 min = Min;
        Vector2 max = Max;

        // The comparisons are strict, so a block that only shares an edge with the rectangle does
        // not count, unlike the inclusive world-point test.
        return cellMin.x < max.x && cellMax.x > min.x
            && cellMin.y < max.y && cellMax.y > min.y;
    }
}
