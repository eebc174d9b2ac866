/*
 * A* search for a walker of width by height cells on the planet grid, inside a square window
 * centred on the start. Each node is a cell plus a jump state, so the walker can rise only a
 * limited number of cells after leaving ground and otherwise falls. Cells are read from Planet on
 * demand and cached per search. Per-node arrays are reused across searches and counted as valid by
 * stamping them with the current search id instead of clearing them. An array-based binary
 * min-heap orders open nodes by a packed f key, and stale heap entries are skipped when popped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Algorithms
{
    public class PathFinderFast
    {
        /// <summary>
        /// Costs are in tenths of a straight step: 14 approximates 10 times the square root of 2,
        /// and heavy diagonals cost 25 so they are taken less often.
        /// </summary>
        private const int StraightCost = 10;
        private const int DiagonalCost = 14;
        private const int HeavyDiagonalCost = 25;
        /// <summary>
        /// Added when PunishChangeDirection is on and a step leaves the direction of the step
        /// before it.
        /// </summary>
        private const int ChangeDirectionCost = 20;

        // What a cell holds for the walker: it passes through empty cells and platforms, stands on platforms and solid blocks
        private const byte CellEmpty = 1;
        private const byte CellPlatform = 2;
        private const byte CellSolid = 3;

        // Left, right, up, down, then the diagonals
        private static readonly int[] moveX = { -1, 1, 0, 0, -1, 1, -1, 1 };
        private static readonly int[] moveY = { 0, 0, 1, -1, 1, 1, -1, -1 };

        private readonly int gridSize;
        /// <summary>
        /// Cached cell kinds for the window, indexed y * gridSize + x; an entry is current only
        /// when its cellStamp equals searchId.
        /// </summary>
        private readonly byte[] cells;
        private readonly int[] cellStamp;

        // Per node (cell and jump state), valid for the search whose id is in the stamps
        private int[] g;
        private int[] parent;
        private int[] openStamp;
        private int[] closeStamp;
        /// <summary>
        /// Raised at each search so that stamps from earlier searches read as stale without
        /// clearing the arrays. It starts at 0, so zero-filled arrays are already stale for the
        /// first search, which has id 1.
        /// </summary>
        private int searchId;

        /// <summary>
        /// Binary min-heap of node ids with their keys, grown by doubling in Push; a node can
        /// appear more than once, the later copies with lower keys.
        /// </summary>
        private int[] heapNode = new int[1024];
        private long[] heapKey = new long[1024];
        private int heapCount;

        private Planet planet;
        /// <summary>
        /// Planet coordinates of window cell (0, 0).
        /// </summary>
        private int originX, originY;
        /// <summary>
        /// Walker size in cells, at least 1 each.
        /// </summary>
        private int width, height;
        // Jump state of a node: 0 on the ground, 1..maxJump cells risen in a jump, fallState when it can only go down
        private int jumpStates, fallState;

        public HeuristicFormula Formula { get; set; }
        public bool Diagonals { get; set; }
        public bool HeavyDiagonals { get; set; }
        public bool PunishChangeDirection { get; set; }
        public bool TieBreaker { get; set; }
        public bool DebugProgress { get; set; }
        public bool DebugFoundPath { get; set; }
        /// <summary>
        /// Multiplies the heuristic in Key; 1 keeps it the plain larger-axis distance, and larger
        /// values make the search greedier.
        /// </summary>
        public int HeuristicEstimate { get; set; }
        /// <summary>
        /// Number of extra straight-step costs added to each upward move; 0 makes climbing cost the
        /// same as walking.
        /// </summary>
        public int JumpWeight { get; set; }
        /// <summary>
        /// Closed-node count past which the search stops and returns null.
        /// </summary>
        public int SearchLimit { get; set; }

        // gridSize: side of the square of cells searched around the start
        public PathFinderFast(int gridSize)
        {
            this.gridSize = gridSize;
            // Cells are allocated once here, while node arrays depend on maxJump and are sized per
            // search in EnsureCapacity.
            cells = new byte[gridSize * gridSize];
            cellStamp = new int[gridSize * gridSize];
            Formula = HeuristicFormula.MaxDXDY;
            HeuristicEstimate = 1;
            SearchLimit = int.MaxValue;
        }

        // Cells from start to end (bottom left of the walker), null if unreachable
        public List<Vector2i> FindPath(Vector2i start, Vector2i end, int width, int height, short maxJump, bool groundTarget)
        {
            try
            {
                // Any exception thrown during the search is logged as a warning and reported like
                // an unreachable end.
                return Search(start, end, width, height, maxJump, groundTarget);
            }
            catch (Exception e)
            {
                // A chunk freed meanwhile: no path this time
                Debug.LogWarning("PathFinderFast: " + e.Message);
                return null;
            }
        }

        private List<Vector2i> Search(Vector2i start, Vector2i end, int width, int height, short maxJump, bool groundTarget)
        {
            searchId++;
            planet = Planet.Instance;
            this.width = Mathf.Max(1, width);
            this.height = Mathf.Max(1, height);
            // With maxJump 3, jumpStates is 5: state 0 is grounded, states 1 to 3 count cells
            // risen and fallState 4 means falling. A negative maxJump acts as 0.
            jumpStates = Mathf.Max(0, (int)maxJump) + 2;
            fallState = jumpStates - 1;
            // The window is centred on the start. An end outside it is rejected by Free, because
            // Cell reads out-of-window cells as solid.
            originX = start.x - gridSize / 2;
            originY = start.y - gridSize / 2;
            // Node arrays only grow, so a search with a smaller maxJump reuses larger arrays.
            EnsureCapacity(gridSize * gridSize * jumpStates);

            int sx = start.x - originX;
            int sy = start.y - originY;
            int ex = end.x - originX;
            int ey = end.y - originY;

            // An end where the walker cannot fit means no path.
            if (!Free(ex, ey))
            {
                return null;
            }
            // With groundTarget the end slides down to the first row where the walker stands on
            // ground, so an end 3 rows above that row moves down 3. If a row below cannot hold the
            // walker, there is no path.
            if (groundTarget)
            {
                while (!OnGround(ex, ey))
                {
                    if (!Free(ex, ey - 1))
                    {
                        return null;
                    }
                    ey--;
                }
            }

            heapCount = 0;
            // A start that stands on something is grounded; otherwise it begins falling and can
            // only move straight or diagonally down.
            int startNode = Node(sx, sy, OnGround(sx, sy) ? 0 : fallState);
            g[startNode] = 0;
            parent[startNode] = -1;
            openStamp[startNode] = searchId;
            Push(startNode, Key(0, sx, sy, ex, ey));

            int closed = 0;
            int found = -1;
            int moves = Diagonals ? 8 : 4;

            while (heapCount > 0)
            {
                int node = Pop();
                // A node can be pushed again each time its cost drops. Only the first pop, which
                // has the lowest key, is expanded, and later copies are skipped.
                if (closeStamp[node] == searchId)
                {
                    continue;
                }
                closeStamp[node] = searchId;
                closed++;

                // Node ids pack (y * gridSize + x) * jumpStates + jump, so these lines invert
                // Node.
                int jump = node % jumpStates;
                int cell = node / jumpStates;
                int x = cell % gridSize;
                int y = cell / gridSize;

                // Reaching the end cell in any jump state ends the search.
                if (x == ex && y == ey)
                {
                    found = node;
                    break;
                }
                // The limit is checked after the goal test, so a goal popped as the node over the
                // limit is still found.
                if (closed > SearchLimit)
                {
                    break;
                }

                for (int m = 0; m < moves; m++)
                {
                    int dx = moveX[m];
                    int dy = moveY[m];

                    // Up only while the jump lasts; sideways only on the ground or in the jump, never while falling
                    if (dy == 1 && jump >= fallState - 1)
                    {
                        continue;
                    }
                    if (dy == 0 && jump == fallState)
                    {
                        continue;
                    }

                    int nx = x + dx;
                    int ny = y + dy;
                    // Free tests the walker's whole body at the new spot.
                    if (!Free(nx, ny))
                    {
                        continue;
                    }
                    // A diagonal also needs both side-adjacent spots free, so the walker cannot
                    // cut a corner.
                    if (dx != 0 && dy != 0 && (!Free(x + dx, y) || !Free(x, y + dy)))
                    {
                        continue;
                    }

                    // Landing anywhere resets the jump and rising off the ground raises it by one.
                    // Any other move in the air, sideways or down, switches to falling.
                    int nextJump;
                    if (OnGround(nx, ny))
                    {
                        nextJump = 0;
                    }
                    else if (dy == 1)
                    {
                        nextJump = jump + 1;
                    }
                    else
                    {
                        nextJump = fallState;
                    }

                    int next = Node(nx, ny, nextJump);
                    if (closeStamp[next] == searchId)
                    {
                        continue;
                    }

                    // Step cost is 10 straight and 14 or 25 diagonal, plus 10 times JumpWeight
                    // when going up. With JumpWeight 2, an up-diagonal costs 14 + 20 = 34.
                    int cost = (dx != 0 && dy != 0) ? (HeavyDiagonals ? HeavyDiagonalCost : DiagonalCost) : StraightCost;
                    if (dy == 1)
                    {
                        cost += JumpWeight * StraightCost;
                    }
                    // The previous step is read back from the parent cell, and a step in another
                    // direction adds 20. The start has parent -1 and pays no penalty.
                    if (PunishChangeDirection && parent[node] >= 0)
                    {
                        int parentCell = parent[node] / jumpStates;
                        if (x - parentCell % gridSize != dx || y - parentCell / gridSize != dy)
                        {
                            cost += ChangeDirectionCost;
                        }
                    }

                    int newG = g[node] + cost;
                    // A neighbour already reached this search at no higher cost is skipped.
                    // Otherwise it is opened again with the new cost, which leaves any older heap
                    // entry stale.
                    if (openStamp[next] == searchId && g[next] <= newG)
                    {
                        continue;
                    }
                    openStamp[next] = searchId;
                    g[next] = newG;
                    parent[next] = node;
                    Push(next, Key(newG, nx, ny, ex, ey));
                }
            }

            if (DebugProgress)
            {
                Debug.Log("PathFinderFast: " + closed + " nodes closed from " + start.x + "," + start.y + " to " + end.x + "," + end.y);
            }
            if (found < 0)
            {
                return null;
            }

            // Follows parent links back to the start, which has parent -1, then reverses. The
            // start comes first and each node gives one planet-coordinate entry.
            List<Vector2i> path = new List<Vector2i>();
            for (int node = found; node >= 0; node = parent[node])
            {
                int cell = node / jumpStates;
                path.Add(new Vector2i(cell % gridSize + originX, cell / gridSize + originY));
            }
            path.Reverse();

            if (DebugFoundPath)
            {
                Debug.Log("PathFinderFast: path of " + path.Count + " cells, cost " + g[found]);
            }
            return path;
        }

        private int Node(int x, int y, int jump)
        {
            // With gridSize 64 and jumpStates 5, cell (2, 1) in jump state 3 is node (64 + 2) * 5
            // + 3 = 333.
            return (y * gridSize + x) * jumpStates + jump;
        }

        // f = g + h; with TieBreaker equal f goes to the node nearer the end
        private long Key(int cost, int x, int y, int ex, int ey)
        {
            // For example, 3 across and 7 up with estimate 1 gives h = 10 * 7 = 70.
            int h = HeuristicEstimate * StraightCost * Mathf.Max(Mathf.Abs(ex - x), Mathf.Abs(ey - y));
            // f is shifted left 24 bits so that h, added in the low bits as a tie break, orders
            // only nodes of equal f while h stays below 2^24.
            return ((long)(cost + h) << 24) + (TieBreaker ? h : 0);
        }

        private byte Cell(int x, int y)
        {
            // Outside the window counts as solid, which keeps the search inside the window.
            if (x < 0 || y < 0 || x >= gridSize || y >= gridSize)
            {
                return CellSolid;
            }
            int i = y * gridSize + x;
            // The first read of a cell in a search fetches it from Planet, and later reads use the
            // cache. IsBlock is tested before IsGround, so a cell that is both counts as solid.
            if (cellStamp[i] != searchId)
            {
                cellStamp[i] = searchId;
                int px = x + originX;
                int py = y + originY;
                cells[i] = planet.IsBlock(px, py) ? CellSolid : (planet.IsGround(px, py) ? CellPlatform : CellEmpty);
            }
            return cells[i];
        }

        // The walker fits with its bottom left at x, y (the row under it stays inside the window)
        private bool Free(int x, int y)
        {
            if (y < 1)
            {
                return false;
            }
            for (int i = 0; i < width; i++)
            {
                for (int k = 0; k < height; k++)
                {
                    if (Cell(x + i, y + k) == CellSolid)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Standing needs just one platform or solid cell under any column of the walker; cells
        /// outside the window read as solid and count too.
        /// </summary>
        private bool OnGround(int x, int y)
        {
            for (int i = 0; i < width; i++)
            {
                if (Cell(x + i, y - 1) != CellEmpty)
                {
                    return true;
                }
            }
            return false;
        }

        private void EnsureCapacity(int nodes)
        {
            // Reallocation drops old contents. Every entry is guarded by openStamp or closeStamp,
            // and fresh zeros never match a searchId of 1 or more.
            if (g == null || g.Length < nodes)
            {
                g = new int[nodes];
                parent = new int[nodes];
                openStamp = new int[nodes];
                closeStamp = new int[nodes];
            }
        }

        private void Push(int node, long key)
        {
            if (heapCount == heapNode.Length)
            {
                // Both arrays are resized together so node and key indices stay aligned.
                Array.Resize(ref heapNode, heapCount * 2);
                Array.Resize(ref heapKey, heapCount * 2);
            }
            // Sift up: parents with larger keys move down into the hole until the new key's slot
            // is found.
            int i = heapCount++;
            while (i > 0)
            {
                int up = (i - 1) / 2;
                if (heapKey[up] <= key)
                {
                    break;
                }
                heapNode[i] = heapNode[up];
                heapKey[i] = heapKey[up];
                i = up;
            }
            heapNode[i] = node;
            heapKey[i] = key;
        }

        private int Pop()
        {
            // Must only run while heapCount > 0. It takes the root, then sifts the last entry down
            // from the top past each smaller child.
            int top = heapNode[0];
            heapCount--;
            int node = heapNode[heapCount];
            long key = heapKey[heapCount];
            int i = 0;
            while (true)
            {
                int child = i * 2 + 1;
                if (child >= heapCount)
                {
                    break;
                }
                if (child + 1 < heapCount && heapKey[child + 1] < heapKey[child])
                {
                    child++;
                }
                if (key <= heapKey[child])
                {
                    break;
                }
                heapNode[i] = heapNode[child];
                heapKey[i] = heapKey[child];
                i = child;
            }
            // When one entry was left, the removed last entry was the root itself, so nothing is
            // written back.
            if (heapCount > 0)
            {
                heapNode[i] = node;
                heapKey[i] = key;
            }
            return top;
        }
    }
}
