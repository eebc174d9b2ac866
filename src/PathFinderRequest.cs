using System.Collections.Generic;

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

    // width/height: the walker's size in cells; maxJump: cells it can jump up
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
