using System.Collections.Generic;

// A path asked of the path-finder thread (GameManager): DoRequest queues it, the thread fills `path` (cells from start
// to end, null when there is none, and until then) and sets isDone. A fresh request counts as done, so a new one may
// be made at once.
public class PathFinderRequest
{
    public Vector2i start;
    public Vector2i end;
    public int width;
    public int height;
    public short maxJump;
    public bool groundTarget;

    public List<Vector2i> path;
    public volatile bool isDone = true;

    /// <summary> Queues the request. width/height: the walker's size in cells (start and end are its bottom left cell);
    /// maxJump: cells it can jump up; groundTarget: the end is taken down to the ground under it</summary>
    public void DoRequest(Vector2i start, Vector2i end, int width, int height, short maxJump, bool groundTarget = true)
    {
        this.start = start;
        this.end = end;
        this.width = width;
        this.height = height;
        this.maxJump = maxJump;
        this.groundTarget = groundTarget;
        // the old path is not followed while the new one is found
        path = null;
        isDone = false;
        GameManager.Instance.PathFinderRequestEnqueue(this);
    }
}
