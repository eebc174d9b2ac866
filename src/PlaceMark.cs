/*
 * Shows a placement preview that snaps to a 0.5-unit grid. The preview is one of three things: a
 * disabled copy of an entity prefab, a flippable sprite, or procedurally built block meshes. Block
 * previews are written into four meshes (front block, back block, coverage, ore) by visiting a
 * dictionary of cells keyed by signed packed grid coordinates. Each cell emits textured quads
 * whose tiles depend on which neighbours in the same dictionary exist and match. Start must run
 * before the sprite and block methods, because it caches the sprite transform and creates the
 * buffers and mesh instances they append to. SetPlace tints and moves the preview, and Hide parks
 * it far away until the next SetPlace.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Expects the four mesh renderers and the sprite renderer to be assigned in the inspector. Each
/// mesh renderer needs a MeshFilter on the same object, because Start reads that filter's mesh.
/// </summary>
public class PlaceMark : MonoBehaviour
{    
    /// <summary>
    /// Tints applied by SetPlace. The item colours go to the sprite, and the block colours go to
    /// both the block and the coverage materials. The back colours go to the back-block material,
    /// and the ore renderer is never tinted.
    /// </summary>
    public Color allowedItemColor;
    public Color unallowedItemColor;
    public Color allowedBlockColor;
    public Color unallowedBlockColor;
    public Color allowedBackColor;
    public Color unallowedBackColor;

    /// <summary>
    /// Per-layer geometry buffers, rebuilt on every SetBlock or SetBlockDictionary call. They are
    /// excluded from Unity serialization and created in Start, so they are null until Start has
    /// run. Every quad appends four vertices and four UVs in the order bottom-left, bottom-right,
    /// top-left, top-right. It then appends six indices through the matching Add*Triangles helper.
    /// </summary>
    [System.NonSerialized]
    public List<Vector3> verticesBlock;
    [System.NonSerialized]
    public List<int> trianglesBlock;
    [System.NonSerialized]
    public List<Vector2> uvsBlock;

    /// <summary>
    /// Back-block buffers, filled only by RenderBackBlock during SetBlockDictionary.
    /// </summary>
    [System.NonSerialized]
    public List<Vector3> verticesBack;
    [System.NonSerialized]
    public List<int> trianglesBack;
    [System.NonSerialized]
    public List<Vector2> uvsBack;

    /// <summary>
    /// Coverage buffers, filled by RenderCoverage with one quad per cell that has coverage.
    /// </summary>
    [System.NonSerialized]
    public List<Vector3> verticesCoverage;
    [System.NonSerialized]
    public List<int> trianglesCoverage;
    [System.NonSerialized]
    public List<Vector2> uvsCoverage;

    /// <summary>
    /// Ore buffers, filled by RenderOre with one full-cell quad per cell that has ore.
    /// </summary>
    [System.NonSerialized]
    public List<Vector3> verticesOre;
    [System.NonSerialized]
    public List<int> trianglesOre;
    [System.NonSerialized]
    public List<Vector2> uvsOre;

    /// <summary>
    /// Mesh instances taken from each renderer's MeshFilter in Start. Each is cleared and refilled
    /// from its buffers whenever the preview geometry is rebuilt.
    /// </summary>
    Mesh meshBlock;
    Mesh meshBack;
    Mesh meshCoverage;
    Mesh meshOre;
    
    /// <summary>
    /// Enabled and disabled by the Set methods so that only the layers belonging to the current
    /// kind of preview are visible.
    /// </summary>
    public MeshRenderer meshRendererBlock;
    public MeshRenderer meshRendererBack;
    public MeshRenderer meshRendererCoverage;
    public MeshRenderer meshRendererOre;
    
    /// <summary>
    /// Draws previews set through SetSprite. Start caches its transform, and SetSide and ToogleSide
    /// mirror that transform.
    /// </summary>
    public SpriteRenderer spriteRenderer;
    Transform spriteTransform;

    /// <summary>
    /// Instance spawned by SetEntity and parented to this object. Every Set method destroys it
    /// first, so an earlier entity preview is removed before another preview is shown.
    /// </summary>
    EntityManager.Entity childEntity;
    
    /// <summary>
    /// Last verdict passed to SetPlace, read back through Allowed.
    /// </summary>
    bool allowed;
    public bool Allowed {
        get { return allowed; }
    }

    // Default side for the sprite to be looking at
    SideDirection defaultSide;

    /// <summary>
    /// Direction the sprite faces now. It is compared with defaultSide to decide whether the x
    /// scale is mirrored.
    /// </summary>
    SideDirection side;
    public SideDirection Side {
        get { return side; }
    }

    /// <summary>
    /// World size of one grid cell, set to 0.5 in Start. The Render methods multiply grid
    /// coordinates by it, so cell (3, -2) starts at local position (1.5, -1.0).
    /// </summary>
    float blockSize;

    /// <summary>
    /// Set by Hide and cleared by SetPlace, so repeated Hide calls skip the transform write.
    /// </summary>
    bool hided;

    /// <summary>
    /// Sets the cell size, caches the sprite transform, and creates each layer's mesh and buffers.
    /// Reading MeshFilter.mesh gives each filter its own mesh instance, so the rebuilds below do
    /// not edit a mesh asset shared with other objects.
    /// </summary>
    void Start()
    {
        blockSize = 0.5f;
        spriteTransform = spriteRenderer.transform;

        meshBlock = meshRendererBlock.GetComponent<MeshFilter>().mesh;
        verticesBlock = new List<Vector3>();
        trianglesBlock = new List<int>();
        uvsBlock = new List<Vector2>();

        meshBack = meshRendererBack.GetComponent<MeshFilter>().mesh;
        verticesBack = new List<Vector3>();
        trianglesBack = new List<int>();
        uvsBack = new List<Vector2>();

        meshCoverage = meshRendererCoverage.GetComponent<MeshFilter>().mesh;
        verticesCoverage = new List<Vector3>();
        trianglesCoverage = new List<int>();
        uvsCoverage = new List<Vector2>();

        meshOre = meshRendererOre.GetComponent<MeshFilter>().mesh;
        verticesOre = new List<Vector3>();
        trianglesOre = new List<int>();
        uvsOre = new List<Vector2>();
    }

    /// <summary>
    /// Shows an entity preview. It hides every sprite and mesh layer, then spawns a fresh copy of
    /// the entity's prefab under this object at its local origin.
    /// </summary>
    public void SetEntity(EntityManager.EntityData entity)
    {
        // Remove any earlier entity preview so that switching previews never leaves an old copy
        // under this object.
        if (childEntity)
            Destroy(childEntity.gameObject);
        
        spriteRenderer.enabled = false;
        meshRendererBlock.enabled = false;
        meshRendererBack.enabled = false;
        meshRendererCoverage.enabled = false;
        meshRendererOre.enabled = false;

        // The instance is created without a parent, then reparented with its local position
        // zeroed, so it sits exactly at the preview's snapped position.
        childEntity = Instantiate(entity.prefab);

        childEntity.transform.SetParent(transform);
        childEntity.transform.localPosition = Vector3.zero;

        // The Entity component and, when present, the BaseMobAI component are disabled so their
        // scripts stop receiving Update calls. The copy only displays and does not act as a live
        // entity or mob.
        childEntity.GetComponent<EntityManager.Entity>().enabled = false;
        EntityManager.BaseMobAI mob = childEntity.GetComponent<EntityManager.BaseMobAI>();
        if (mob)
            mob.enabled = false;
    }

    /// <summary>
    /// Shows an item sprite at the given local offset with no mirroring, and records the facing it
    /// was drawn with. Both defaultSide and side are reset here, so later SetSide and ToogleSide
    /// calls flip relative to this sprite's own natural facing.
    /// </summary>
    public void SetSprite(Sprite sprite, Vector2 position, SideDirection side)
    {
        if (childEntity)
            Destroy(childEntity.gameObject);
        
        // Only the sprite renderer stays visible. Mesh layers from an earlier block preview are
        // hidden, but their meshes keep their data until the next rebuild.
        spriteRenderer.enabled = true;
        meshRendererBlock.enabled = false;
        meshRendererBack.enabled = false;
        meshRendererCoverage.enabled = false;
        meshRendererOre.enabled = false;

        spriteRenderer.sprite = sprite;
        spriteTransform.localPosition = position;
        // Clear any flip left by a previous sprite. Side now equals defaultSide, which the scale
        // rule in SetSide maps to +1.
        spriteTransform.localScale = Vector3.one;

        defaultSide = side;
        this.side = side;
    }

    /// <summary>
    /// Previews a single block by rebuilding only the front layer from one cell at grid (0, 0). A
    /// null dictionary makes RenderBlock treat every neighbour as absent, so every neighbour order
    /// stays 0 and no match is found. The block gets its body, each edge strip that has a valid
    /// tile (provided its orderId is not negative), and corner pieces when the block has them. That
    /// is up to nine quads: 36 vertices and 54 indices.
    /// </summary>
    public void SetBlock(BlockID block)
    {
        if (childEntity)
            Destroy(childEntity.gameObject);
        
        // A single block shows only the front layer; the back, coverage and ore layers are hidden.
        spriteRenderer.enabled = false;
        meshRendererBlock.enabled = true;
        meshRendererBack.enabled = false;
        meshRendererCoverage.enabled = false;
        meshRendererOre.enabled = false;

        // Empty the buffers from any earlier preview, because RenderBlock only appends.
        verticesBlock.Clear();
        trianglesBlock.Clear();
        uvsBlock.Clear();

        // Grid (0, 0) puts the body's bottom-left corner at this object's origin, so the block
        // fills the cell the preview was snapped to.
        RenderBlock(0, 0, (ushort)block, null);

        // Clear first, because assigning fewer vertices than the old triangle list references
        // would be rejected by Unity. Vertices also go in before triangles for the same reason.
        // The UV array must be as long as the vertex array, which the four-per-quad rule
        // guarantees.
        meshBlock.Clear();
        meshBlock.vertices = verticesBlock.ToArray();
        meshBlock.triangles = trianglesBlock.ToArray();
        meshBlock.uv = uvsBlock.ToArray();
        meshBlock.Optimize();
    }

    /// <summary>
    /// Previews a multi-cell selection. Keys are signed packed cell coordinates, and each value
    /// holds the cell's block, back block, coverage and ore. Every layer is rebuilt, and a layer
    /// draws only in cells where its id is above zero. All neighbour lookups use this same
    /// dictionary, so each cell's look depends only on the other cells in the selection.
    /// </summary>
    public void SetBlockDictionary(Dictionary<int, MapBlockData> toPlace)
    {
        if (childEntity)
            Destroy(childEntity.gameObject);
        
        // All four mesh layers are enabled even when the selection has nothing for some of them.
        // Those layers end up with empty meshes after the upload below.
        spriteRenderer.enabled = false;
        meshRendererBlock.enabled = true;

        verticesBlock.Clear();
        trianglesBlock.Clear();
        uvsBlock.Clear();
        meshRendererBack.enabled = true;

        verticesBack.Clear();
        trianglesBack.Clear();
        uvsBack.Clear();

        meshRendererCoverage.enabled = true;

        verticesCoverage.Clear();
        trianglesCoverage.Clear();
        uvsCoverage.Clear();

        meshRendererOre.enabled = true;

        verticesOre.Clear();
        trianglesOre.Clear();
        uvsOre.Clear();

        // Visiting order does not change the drawn result. Each cell reads its neighbours straight
        // from toPlace, and quads from different cells never share vertices.
        foreach(var blockData in toPlace)
        {
            // Decodes the packed key into grid coordinates. The Render methods re-encode neighbour
            // positions with ConvertToKeySigned, so the two conversions must stay inverses of each
            // other.
            Vector2i coords = Utils.ConvertToCoordSigned(blockData.Key);
            MapBlockData mapBlockData = blockData.Value;
            // An id of zero means the layer is empty in this cell, so no quad is emitted for it.
            if (mapBlockData.block > 0)
            {
                RenderBlock(coords.x, coords.y, mapBlockData.block, toPlace);
            }
            if (mapBlockData.backBlock > 0)
            {
                RenderBackBlock(coords.x, coords.y, mapBlockData.backBlock, toPlace);
            }
            if (mapBlockData.coverage > 0)
            {
                RenderCoverage(coords.x, coords.y, (CoverageID)mapBlockData.coverage, toPlace);
            }
            if (mapBlockData.ore > 0)
            {
                RenderOre(coords.x, coords.y, (OreID)mapBlockData.ore, toPlace);
            }
        }

        // Upload each rebuilt layer in the same Clear, vertices, triangles, UV order that SetBlock
        // uses.
        meshBlock.Clear();
        meshBlock.vertices = verticesBlock.ToArray();
        meshBlock.triangles = trianglesBlock.ToArray();
        meshBlock.uv = uvsBlock.ToArray();
        meshBlock.Optimize();

        meshBack.Clear();
        meshBack.vertices = verticesBack.ToArray();
        meshBack.triangles = trianglesBack.ToArray();
        meshBack.uv = uvsBack.ToArray();
        meshBack.Optimize();

        meshCoverage.Clear();
        meshCoverage.vertices = verticesCoverage.ToArray();
        meshCoverage.triangles = trianglesCoverage.ToArray();
        meshCoverage.uv = uvsCoverage.ToArray();
        meshCoverage.Optimize();

        meshOre.Clear();
        meshOre.vertices = verticesOre.ToArray();
        meshOre.triangles = trianglesOre.ToArray();
        meshOre.uv = uvsOre.ToArray();
        meshOre.Optimize();
    }

    /// <summary>
    /// Turns the sprite to face the given side and does nothing if it already faces that way. The x
    /// scale is -1 exactly when the requested side differs from defaultSide. For example, with
    /// defaultSide Right, asking for Left gives scale (-1, 1, 1) and asking for Right gives (1, 1,
    /// 1).
    /// </summary>
    public void SetSide(SideDirection side)
    {
        if (this.side != side)
        {
            this.side = side;
            if (defaultSide == SideDirection.Left)
            {
                spriteTransform.localScale = new Vector3(side == SideDirection.Left ? 1 : -1, 1f, 1f);
            }
            else
            {
                spriteTransform.localScale = new Vector3(side == SideDirection.Left ? -1 : 1, 1f, 1f);
            }
        }
    }

    /// <summary>
    /// Flips the facing unconditionally, then reapplies SetSide's scale rule. Two calls in a row
    /// therefore return the sprite to its starting scale.
    /// </summary>
    public void ToogleSide()
    {
        if (side == SideDirection.Left)
            side = SideDirection.Right;
        else
            side = SideDirection.Left;

        if (defaultSide == SideDirection.Left)
        {
            spriteTransform.localScale = new Vector3(side == SideDirection.Left ? 1 : -1, 1f, 1f);
        }
        else
        {
            spriteTransform.localScale = new Vector3(side == SideDirection.Left ? -1 : 1, 1f, 1f);
        }
    }

    /// <summary>
    /// Records whether placement is allowed, tints the preview and moves it onto the current target
    /// cell. It also clears hided so that a later Hide takes effect again. When white is set, only
    /// the sprite is reset to white; the mesh materials keep whatever tint they had.
    /// </summary>
    public void SetPlace(bool allowed, bool white = false)
    {
        this.allowed = allowed;
        hided = false;

        if (white)
        {
            spriteRenderer.color = Color.white;
        }
        else
        {
            if (allowed)
            {
                spriteRenderer.color = allowedItemColor;
                // Assigning to sharedMaterial changes the material asset itself, so any other
                // renderer sharing that material shows the tint too. The back layer uses material,
                // which gives this renderer its own copy. The coverage layer reuses the block
                // colours.
                meshRendererBlock.sharedMaterial.color = allowedBlockColor;
                meshRendererBack.material.color = allowedBackColor;
                meshRendererCoverage.sharedMaterial.color = allowedBlockColor;
            }
            else
            {
                spriteRenderer.color = unallowedItemColor;
                meshRendererBlock.sharedMaterial.color = unallowedBlockColor;
                meshRendererBack.material.color = unallowedBackColor;
                meshRendererCoverage.sharedMaterial.color = unallowedBlockColor;
            }
        }

        // In the map editor, while a selection is active, the preview is pinned to the selection's
        // origin cell instead of following the mouse. The origin is in grid units, hence the
        // multiply by 0.5. Both branches place the preview at z -50.
        if (SceneDefinitions.Instance.inMapEditor && MapEditor.MapEditorManager.Instance.Selecting)
        {
            Vector2i origin = MapEditor.MapEditorManager.Instance.map.origin;
            transform.position = new Vector3(origin.x * 0.5f, origin.y * 0.5f, -50f);
        }
        else
        {
            // Snaps the mouse's world position down to the 0.5 grid. For x 1.37, floor(2.74) = 2,
            // giving 1.0; for x -0.1, floor(-0.2) = -1, giving -0.5. Flooring rather than
            // truncating keeps negative positions in the cell that contains them.
            Vector2 mouse = BlockRaycast.GetWorldCoordinates();
            transform.position = new Vector3(Mathf.Floor(mouse.x / 0.5f) * 0.5f, Mathf.Floor(mouse.y / 0.5f) * 0.5f, -50f);
        }
    }

    /// <summary>
    /// Moves the preview 20000 units to the left instead of disabling anything, so renderers and
    /// meshes keep their state and the next SetPlace simply moves the preview back. Assigning a
    /// Vector2 sets z to 0.
    /// </summary>
    public void Hide()
    {
        if (!hided)
        {
            hided = true;
            transform.position = new Vector2(-20000f, 0);
        }
    }

    /// <summary>
    /// Appends the front-block quads for cell (x, y). It first records four things for each of the
    /// eight neighbours: whether any entry exists there, whether its front block equals blockID,
    /// whether IsDiagonalBlock reports it as diagonal, and the orderId of its block when that block
    /// is connectable. It then emits either one diagonal quad, or the body tile plus edge strips
    /// and corner pieces that reach outside the cell. A null toPlace means there are no neighbours.
    /// </summary>
    void RenderBlock(int x, int y, ushort blockID, Dictionary<int, MapBlockData> toPlace)
    {
        // Supplies this cell's ore and coverage to the diagonal tests. When the cell is missing
        // from toPlace, its block field is set to blockID. With a null toPlace it keeps the values
        // of a freshly constructed MapBlockData.
        MapBlockData mapBlockData = new MapBlockData();
        if(toPlace != null && !toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y), out mapBlockData)) {
            mapBlockData.block = blockID;
        }

        // Bottom-left corner of the cell in world units, relative to this object.
        float xPos = x * blockSize;
        float yPos = y * blockSize;


        // Tile sizes are divided by 64 and multiplied by blockSize, so 64 units of UV width or
        // height equal one full cell. For example, a strip 16 units high becomes 16 * 0.5 / 64 =
        // 0.125 world units tall.
        int uvDivider = 64;
        UV uv = new UV();

        // The item under blockID is read as a Block, and every later step uses its flags and tile
        // sets.
        Block block = ItemDatabase.Instance.items[blockID] as Block;
        // Plain names mean any entry exists in that neighbour, even one holding only a back block,
        // coverage or ore. The *Match names mean its front block equals blockID. The *Diagonal*
        // names mean IsDiagonalBlock reports that neighbour as drawn diagonally.
        bool up = false;
        bool left = false;
        bool right = false;
        bool down = false;
        bool upLeft = false;
        bool upRight = false;
        bool downLeft = false;
        bool downRight = false;
        bool upLeftMatch = false;
        bool upRightMatch = false;
        bool downLeftMatch = false;
        bool downRightMatch = false;
        bool leftMatch = false;
        bool rightMatch = false;
        bool upMatch = false;
        bool downMatch = false;
        bool upDiagonalLeft = false;
        bool upDiagonalRight = false;
        bool downDiagonalLeft = false;
        bool downDiagonalRight = false;

        // OrderId of each neighbour's front block, left at 0 when the cell is absent, empty or not
        // connectable. An edge or corner is drawn only when no relevant neighbour has a higher
        // order. Between two touching blocks of different orders, only the higher one draws its
        // strip across the seam; equal orders both draw.
        int upOrder = 0;
        int downOrder = 0;
        int leftOrder = 0;
        int rightOrder = 0;
        int upLeftOrder = 0;
        int upRightOrder = 0;
        int downLeftOrder = 0;
        int downRightOrder = 0;

        if (toPlace != null)
        {
            // Diagonal neighbours are used only when choosing inner-corner edge variants. There, a
            // matching neighbour that is itself cut diagonally is treated as not matching.
            upDiagonalLeft = IsDiagonalBlock(x - 1, y + 1, toPlace);
            upDiagonalRight = IsDiagonalBlock(x + 1, y + 1, toPlace);
            downDiagonalLeft = IsDiagonalBlock(x - 1, y - 1, toPlace);
            downDiagonalRight = IsDiagonalBlock(x + 1, y - 1, toPlace);

            MapBlockData auxBlockData;
            // Presence and match are kept apart. The diagonal cases need certain neighbours to be
            // entirely empty, while the edge rules only ask whether the neighbour is the same
            // block.
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out auxBlockData))
            {
                up = true;
                if (blockID == auxBlockData.block)
                    upMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y - 1), out auxBlockData))
            {
                down = true;
                if (blockID == auxBlockData.block)
                    downMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out auxBlockData))
            {
                left = true;
                if (blockID == auxBlockData.block)
                    leftMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out auxBlockData))
            {
                right = true;
                if (blockID == auxBlockData.block)
                    rightMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out auxBlockData))
            {
                upLeft = true;
                if (blockID == auxBlockData.block)
                    upLeftMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out auxBlockData))
            {
                upRight = true;
                if (blockID == auxBlockData.block)
                    upRightMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y - 1), out auxBlockData))
            {
                downLeft = true;
                if (blockID == auxBlockData.block)
                    downLeftMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out auxBlockData))
            {
                downRight = true;
                if (blockID == auxBlockData.block)
                    downRightMatch = true;
            }

            // The same eight cells are looked up again for their order values. Cells with block 0
            // are skipped, so an empty front layer never contributes an order.
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out auxBlockData) && auxBlockData.block > 0)
            {
                Block toCompare = ItemDatabase.Instance.items[auxBlockData.block] as Block;
                // A non-connectable neighbour leaves its order at 0, so it never suppresses this
                // block's edge on that side.
                if (!toCompare.notConnectable)
                    upOrder = toCompare.orderId;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y - 1), out auxBlockData) && auxBlockData.block > 0)
            {
                Block toCompare = ItemDatabase.Instance.items[auxBlockData.block] as Block;
                if (!toCompare.notConnectable)
                    downOrder = toCompare.orderId;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out auxBlockData) && auxBlockData.block > 0)
            {
                Block toCompare = ItemDatabase.Instance.items[auxBlockData.block] as Block;
                if (!toCompare.notConnectable)
                    leftOrder = toCompare.orderId;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out auxBlockData) && auxBlockData.block > 0)
            {
                Block toCompare = ItemDatabase.Instance.items[auxBlockData.block] as Block;
                if (!toCompare.notConnectable)
                    rightOrder = toCompare.orderId;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out auxBlockData) && auxBlockData.block > 0)
            {
                Block toCompare = ItemDatabase.Instance.items[auxBlockData.block] as Block;
                if (!toCompare.notConnectable)
                    upLeftOrder = toCompare.orderId;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out auxBlockData) && auxBlockData.block > 0)
            {
                Block toCompare = ItemDatabase.Instance.items[auxBlockData.block] as Block;
                if (!toCompare.notConnectable)
                    upRightOrder = toCompare.orderId;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y - 1), out auxBlockData) && auxBlockData.block > 0)
            {
                Block toCompare = ItemDatabase.Instance.items[auxBlockData.block] as Block;
                if (!toCompare.notConnectable)
                    downLeftOrder = toCompare.orderId;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out auxBlockData) && auxBlockData.block > 0)
            {
                Block toCompare = ItemDatabase.Instance.items[auxBlockData.block] as Block;
                if (!toCompare.notConnectable)
                    downRightOrder = toCompare.orderId;
            }
        }

        // First diagonal case. It needs a block type with diagonals, no ore and no web coverage in
        // this cell, and no entry at all above, to the left or up-left. The blocks below and to
        // the right must match, and either the bottom-left block matches or the top-corner form is
        // allowed. The four cases are exclusive, and a diagonal replaces the body, edges and
        // corners entirely. IsDiagonalBlock repeats these conditions, so the two must change
        // together.
        if (block.hasDiagonals && mapBlockData.ore == 0 && mapBlockData.coverage != (ushort)CoverageID.Web && !up && !left && downMatch && rightMatch && (block.allowDiagonalOnTopCorner || downLeftMatch) && !upLeft)
        {
            // Bottom right diagonal
            if (block.allowDiagonalOnTopCorner && !downLeftMatch)
                uv = block.dncNW;
            else
                uv = block.dcNW;

            // The quad takes the tile's own size and is anchored at the cell's bottom-right
            // corner, growing left and up. The dnc tile is used only when the bottom-left
            // neighbour does not match and the top-corner allowance alone made this case possible.
            float height = uv.height * blockSize / uvDivider;
            float width = uv.width * blockSize / uvDivider;

            // Platform blocks sit 6 units further along z than other blocks, and within each group
            // a higher orderId gives a lower z. For orderId 3, a normal diagonal lies at -0.03 -
            // 0.995 = -1.025 and a platform one at -0.03 + 5.005 = 4.975.
            if (block.platform)
            {
                verticesBlock.Add(new Vector3(xPos + blockSize - width, yPos, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos + blockSize - width, yPos + height, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos + blockSize, yPos + height, -block.orderId * 0.01f + 5.005f));
            }
            else
            {
                verticesBlock.Add(new Vector3(xPos + blockSize - width, yPos, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos + blockSize - width, yPos + height, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos + blockSize, yPos + height, -block.orderId * 0.01f - 0.995f));
            }
            // Indices are computed from the current vertex count, so this call must come right
            // after the four vertex adds and before any other quad.
            AddBlockTriangles();
            // UV corners follow the vertex order above, which keeps the UV list exactly as long as
            // the vertex list.
            uvsBlock.Add(new Vector2(uv.x1, uv.y1));
            uvsBlock.Add(new Vector2(uv.x2, uv.y2));
            uvsBlock.Add(new Vector2(uv.x3, uv.y3));
            uvsBlock.Add(new Vector2(uv.x4, uv.y4));
        }
        else if (block.hasDiagonals && mapBlockData.ore == 0 && mapBlockData.coverage != (ushort)CoverageID.Web && !up && !right && downMatch && leftMatch && (block.allowDiagonalOnTopCorner || downRightMatch) && !upRight)
        {
            // Bottom left diagonal
            if (block.allowDiagonalOnTopCorner && !downRightMatch)
                uv = block.dncNE;
            else
                uv = block.dcNE;

            // Second case, mirroring the first: nothing above, to the right or up-right, and
            // matching blocks below and to the left. The quad is anchored at the cell's
            // bottom-left corner and grows right and up.
            float height = uv.height * blockSize / uvDivider;
            float width = uv.width * blockSize / uvDivider;

            if (block.platform)
            {
                verticesBlock.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos + width, yPos, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos, yPos + height, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos + width, yPos + height, -block.orderId * 0.01f + 5.005f));
            }
            else
            {
                verticesBlock.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos + width, yPos, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos, yPos + height, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos + width, yPos + height, -block.orderId * 0.01f - 0.995f));
            }
            AddBlockTriangles();
            uvsBlock.Add(new Vector2(uv.x1, uv.y1));
            uvsBlock.Add(new Vector2(uv.x2, uv.y2));
            uvsBlock.Add(new Vector2(uv.x3, uv.y3));
            uvsBlock.Add(new Vector2(uv.x4, uv.y4));
        }
        else if (block.hasDiagonals && mapBlockData.ore == 0 && mapBlockData.coverage != (ushort)CoverageID.Web && !down && !left && upMatch && rightMatch && (block.allowDiagonalOnBottomCorner || upLeftMatch) && !downLeft)
        {
            // Top right diagonal
            if (block.allowDiagonalOnBottomCorner && !upLeftMatch)
                uv = block.dncSW;
            else
                uv = block.dcSW;

            // Third case: nothing below, to the left or down-left, and matching blocks above and
            // to the right. It uses the bottom-corner allowance instead of the top one. The quad
            // is anchored at the cell's top-right corner and grows left and down.
            float height = uv.height * blockSize / uvDivider;
            float width = uv.width * blockSize / uvDivider;

            if (block.platform)
            {
                verticesBlock.Add(new Vector3(xPos + blockSize - width, yPos + blockSize - height, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize - height, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos + blockSize - width, yPos + blockSize, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f + 5.005f));
            }
            else
            {
                verticesBlock.Add(new Vector3(xPos + blockSize - width, yPos + blockSize - height, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize - height, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos + blockSize - width, yPos + blockSize, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f - 0.995f));
            }
            AddBlockTriangles();
            uvsBlock.Add(new Vector2(uv.x1, uv.y1));
            uvsBlock.Add(new Vector2(uv.x2, uv.y2));
            uvsBlock.Add(new Vector2(uv.x3, uv.y3));
            uvsBlock.Add(new Vector2(uv.x4, uv.y4));
        }
        else if (block.hasDiagonals && mapBlockData.ore == 0 && mapBlockData.coverage != (ushort)CoverageID.Web && !down && !right && upMatch && leftMatch && (block.allowDiagonalOnBottomCorner || upRightMatch) && !downRight)
        {
            // Top left diagonal
            if (block.allowDiagonalOnBottomCorner && !upRightMatch)
                uv = block.dncSE;
            else
                uv = block.dcSE;

            // Fourth case: nothing below, to the right or down-right, and matching blocks above
            // and to the left. The quad is anchored at the cell's top-left corner and grows right
            // and down.
            float height = uv.height * blockSize / uvDivider;
            float width = uv.width * blockSize / uvDivider;

            if (block.platform)
            {
                verticesBlock.Add(new Vector3(xPos, yPos + blockSize - height, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos + width, yPos + blockSize - height, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos + width, yPos + blockSize, -block.orderId * 0.01f + 5.005f));
            }
            else
            {
                verticesBlock.Add(new Vector3(xPos, yPos + blockSize - height, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos + width, yPos + blockSize - height, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos + width, yPos + blockSize, -block.orderId * 0.01f - 0.995f));
            }
            AddBlockTriangles();
            uvsBlock.Add(new Vector2(uv.x1, uv.y1));
            uvsBlock.Add(new Vector2(uv.x2, uv.y2));
            uvsBlock.Add(new Vector2(uv.x3, uv.y3));
            uvsBlock.Add(new Vector2(uv.x4, uv.y4));
        }
        else
        {
            // Chooses the body tile when no diagonal applies. With one variant it is used as is.
            // With several, the Random pattern picks one from a generator seeded by the cell key,
            // so the cell shows the same variant on every rebuild. Any other pattern alternates
            // the first two in a checkerboard. C# % keeps the sign, so x = -1, y = 0 gives -1,
            // which still selects index 1.
            if (block.tC.Length > 0)
            {
                if (block.tC.Length == 1)
                {
                    uv = block.tC[0];
                }
                else
                {
                    if(block.placementPatter == PlacementPattern.Random)
                        uv = block.tC[Utils.RandomRangeSeed(0, block.tC.Length, Utils.ConvertToKeySigned(x, y))];
                    else
                        uv = block.tC[(x + y) % 2 == 0 ? 0 : 1];
                }
            }

            // The body covers exactly one cell. Its z is 0.005 higher than the edge strips and
            // corners that follow, which use -1 or +5 instead of -0.995 or +5.005.
            if (block.platform)
            {
                verticesBlock.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f + 5.005f));
                verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f + 5.005f));
            }
            else
            {
                verticesBlock.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f - 0.995f));
                verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f - 0.995f));
            }
            AddBlockTriangles();
            uvsBlock.Add(new Vector2(uv.x1, uv.y1));
            uvsBlock.Add(new Vector2(uv.x2, uv.y2));
            uvsBlock.Add(new Vector2(uv.x3, uv.y3));
            uvsBlock.Add(new Vector2(uv.x4, uv.y4));

            // Top
            if (!upMatch && upOrder <= block.orderId && Utils.IsValidUV(block.tN))
            {
                // Top edge strip, drawn when the block above differs, its order is not higher, and
                // the block has a valid top tile. The i variants cover cases where the up-left and
                // up-right cells match and are not cut diagonally: both, only west, or only east.
                // Each variant is used only if its tile is valid; otherwise the plain top tile is
                // used.
                if (upLeftMatch && !upDiagonalLeft && upRightMatch && !upDiagonalRight && Utils.IsValidUV(block.tNiWE))
                    uv = block.tNiWE;
                else if (upLeftMatch && !upDiagonalLeft && (!upRightMatch || upDiagonalRight) && Utils.IsValidUV(block.tNiW))
                    uv = block.tNiW;
                else if ((!upLeftMatch || upDiagonalLeft) && upRightMatch && !upDiagonalRight && Utils.IsValidUV(block.tNiE))
                    uv = block.tNiE;
                else
                    uv = block.tN;

                // The strip spans the cell's width and rises from the cell's top by the tile's
                // height, overlapping the cell above.
                float height = uv.height * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBlock.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos, yPos + blockSize + height, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize + height, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBlock.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos, yPos + blockSize + height, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize + height, -block.orderId * 0.01f - 1f));
                }
                AddBlockTriangles();
                uvsBlock.Add(new Vector2(uv.x1, uv.y1));
                uvsBlock.Add(new Vector2(uv.x2, uv.y2));
                uvsBlock.Add(new Vector2(uv.x3, uv.y3));
                uvsBlock.Add(new Vector2(uv.x4, uv.y4));
            }

            // Bottom
            if ((!downMatch || block.notConnectable) && downOrder <= block.orderId && Utils.IsValidUV(block.tS))
            {
                // Bottom edge strip below the cell. Like the right edge, it is also drawn for a
                // non-connectable block even when the block below is identical. Its variants
                // mirror the top edge but use the down-left and down-right cells.
                if (downLeftMatch && !downDiagonalLeft && downRightMatch && !downDiagonalRight && Utils.IsValidUV(block.tSiWE))
                    uv = block.tSiWE;
                else if (downLeftMatch && !downDiagonalLeft && (!downRightMatch || downDiagonalRight) && Utils.IsValidUV(block.tSiW))
                    uv = block.tSiW;
                else if ((!downLeftMatch || downDiagonalLeft) && downRightMatch && !downDiagonalRight && Utils.IsValidUV(block.tSiE))
                    uv = block.tSiE;
                else
                    uv = block.tS;


                // The strip hangs below the cell, from yPos - height up to yPos.
                float height = uv.height * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBlock.Add(new Vector3(xPos, yPos - height, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos - height, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBlock.Add(new Vector3(xPos, yPos - height, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos - height, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f - 1f));
                }
                AddBlockTriangles();
                uvsBlock.Add(new Vector2(uv.x1, uv.y1));
                uvsBlock.Add(new Vector2(uv.x2, uv.y2));
                uvsBlock.Add(new Vector2(uv.x3, uv.y3));
                uvsBlock.Add(new Vector2(uv.x4, uv.y4));
            }

            // Left
            if (!leftMatch && leftOrder <= block.orderId && Utils.IsValidUV(block.tW))
            {
                // Left edge strip outside the cell's left side. Its variants depend on the up-left
                // and down-left cells, which sit at the ends of this edge.
                if (upLeftMatch && !upDiagonalLeft && downLeftMatch && !downDiagonalLeft && Utils.IsValidUV(block.tWiNS))
                    uv = block.tWiNS;
                else if (upLeftMatch && !upDiagonalLeft && (!downLeftMatch || downDiagonalLeft) && Utils.IsValidUV(block.tWiN))
                    uv = block.tWiN;
                else if ((!upLeftMatch || upDiagonalLeft) && downLeftMatch && !downDiagonalLeft && Utils.IsValidUV(block.tWiS))
                    uv = block.tWiS;
                else
                    uv = block.tW;


                // The width comes from the tile. The strip extends left of xPos by that width and
                // spans the full cell height.
                float width = uv.width * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBlock.Add(new Vector3(xPos - width, yPos, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos - width, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBlock.Add(new Vector3(xPos - width, yPos, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos - width, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f - 1f));
                }
                AddBlockTriangles();
                uvsBlock.Add(new Vector2(uv.x1, uv.y1));
                uvsBlock.Add(new Vector2(uv.x2, uv.y2));
                uvsBlock.Add(new Vector2(uv.x3, uv.y3));
                uvsBlock.Add(new Vector2(uv.x4, uv.y4));
            }

            // Right
            if ((!rightMatch || block.notConnectable) && rightOrder <= block.orderId && Utils.IsValidUV(block.tE))
            {
                // Right edge strip, also drawn for a non-connectable block next to an identical
                // one. Its variants use the up-right and down-right cells.
                if (upRightMatch && !upDiagonalRight && downRightMatch && !downDiagonalRight && Utils.IsValidUV(block.tEiNS))
                    uv = block.tEiNS;
                else if (upRightMatch && !upDiagonalRight && (!downRightMatch || downDiagonalRight) && Utils.IsValidUV(block.tEiN))
                    uv = block.tEiN;
                else if ((!upRightMatch || upDiagonalRight) && downRightMatch && !downDiagonalRight && Utils.IsValidUV(block.tEiS))
                    uv = block.tEiS;
                else
                    uv = block.tE;

                // The strip extends right of the cell by the tile's width.
                float width = uv.width * blockSize / uvDivider;
                if (block.platform)
                {
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize + width, yPos, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize + width, yPos + blockSize, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize + width, yPos, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize + width, yPos + blockSize, -block.orderId * 0.01f - 1f));
                }
                AddBlockTriangles();
                uvsBlock.Add(new Vector2(uv.x1, uv.y1));
                uvsBlock.Add(new Vector2(uv.x2, uv.y2));
                uvsBlock.Add(new Vector2(uv.x3, uv.y3));
                uvsBlock.Add(new Vector2(uv.x4, uv.y4));
            }

            // Corner top left
            if (block.hasCorners && !upMatch && !leftMatch && !upLeftMatch && upOrder <= block.orderId && leftOrder <= block.orderId && upLeftOrder <= block.orderId)
            {
                // Outer corner piece at the top-left, drawn only for blocks with corners. The
                // cells above, to the left and up-left must all differ, and none may have a higher
                // order. It fills the square beyond the corner that neither the top strip nor the
                // left strip reaches.
                uv = block.tNW;
                float height = uv.height * blockSize / uvDivider;
                float width = uv.width * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBlock.Add(new Vector3(xPos - width, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos - width, yPos + blockSize + height, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos, yPos + blockSize + height, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBlock.Add(new Vector3(xPos - width, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos - width, yPos + blockSize + height, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos, yPos + blockSize + height, -block.orderId * 0.01f - 1f));
                }
                AddBlockTriangles();
                uvsBlock.Add(new Vector2(uv.x1, uv.y1));
                uvsBlock.Add(new Vector2(uv.x2, uv.y2));
                uvsBlock.Add(new Vector2(uv.x3, uv.y3));
                uvsBlock.Add(new Vector2(uv.x4, uv.y4));
            }

            // Corner top right
            if (block.hasCorners && !upMatch && !rightMatch && !upRightMatch && upOrder <= block.orderId && rightOrder <= block.orderId && upRightOrder <= block.orderId)
            {
                // Top-right corner piece, tested against the cells above, to the right and
                // up-right.
                uv = block.tNE;
                float height = uv.height * blockSize / uvDivider;
                float width = uv.width * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize + width, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize + height, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize + width, yPos + blockSize + height, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize + width, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos + blockSize + height, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize + width, yPos + blockSize + height, -block.orderId * 0.01f - 1f));
                }
                AddBlockTriangles();
                uvsBlock.Add(new Vector2(uv.x1, uv.y1));
                uvsBlock.Add(new Vector2(uv.x2, uv.y2));
                uvsBlock.Add(new Vector2(uv.x3, uv.y3));
                uvsBlock.Add(new Vector2(uv.x4, uv.y4));
            }

            // Corner bottom left
            if (block.hasCorners && !downMatch && !leftMatch && !downLeftMatch && downOrder <= block.orderId && leftOrder <= block.orderId && downLeftOrder <= block.orderId)
            {
                // Bottom-left corner piece. This test uses plain !downMatch, so notConnectable
                // does not force corners the way it forces the bottom edge.
                uv = block.tSW;
                float height = uv.height * blockSize / uvDivider;
                float width = uv.width * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBlock.Add(new Vector3(xPos - width, yPos - height, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos, yPos - height, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos - width, yPos, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBlock.Add(new Vector3(xPos - width, yPos - height, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos, yPos - height, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos - width, yPos, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f - 1f));
                }
                AddBlockTriangles();
                uvsBlock.Add(new Vector2(uv.x1, uv.y1));
                uvsBlock.Add(new Vector2(uv.x2, uv.y2));
                uvsBlock.Add(new Vector2(uv.x3, uv.y3));
                uvsBlock.Add(new Vector2(uv.x4, uv.y4));
            }

            // Corner bottom right
            if (block.hasCorners && !downMatch && !rightMatch && !downRightMatch && downOrder <= block.orderId && rightOrder <= block.orderId && downRightOrder <= block.orderId)
            {
                // Bottom-right corner piece, placed beyond the cell's bottom-right corner.
                uv = block.tSE;
                float height = uv.height * blockSize / uvDivider;
                float width = uv.width * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos - height, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize + width, yPos - height, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f + 5f));
                    verticesBlock.Add(new Vector3(xPos + blockSize + width, yPos, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos - height, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize + width, yPos - height, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f - 1f));
                    verticesBlock.Add(new Vector3(xPos + blockSize + width, yPos, -block.orderId * 0.01f - 1f));
                }
                AddBlockTriangles();
                uvsBlock.Add(new Vector2(uv.x1, uv.y1));
                uvsBlock.Add(new Vector2(uv.x2, uv.y2));
                uvsBlock.Add(new Vector2(uv.x3, uv.y3));
                uvsBlock.Add(new Vector2(uv.x4, uv.y4));
            }
        }
    }

    /// <summary>
    /// Back-layer counterpart of RenderBlock. It uses the same neighbour analysis, diagonal cases,
    /// body tile, edges and corners, but matching and order use each cell's backBlock, and quads go
    /// to the back buffers. A dictionary is required here. The ore and web exclusions are absent,
    /// and IsDiagonalBlock is called with isBack, which skips them as well.
    /// </summary>
    void RenderBackBlock(int x, int y, ushort blockID, Dictionary<int, MapBlockData> toPlace)
    {
        MapBlockData mapBlockData;
        toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y), out mapBlockData);

        float xPos = x * blockSize;
        float yPos = y * blockSize;

        int uvDivider = 64;
        UV uv = new UV();

        Block block = ItemDatabase.Instance.items[blockID] as Block;
        bool up = false;
        bool left = false;
        bool right = false;
        bool down = false;
        bool upLeft = false;
        bool upRight = false;
        bool downLeft = false;
        bool downRight = false;
        bool upLeftMatch = false;
        bool upRightMatch = false;
        bool downLeftMatch = false;
        bool downRightMatch = false;
        bool leftMatch = false;
        bool rightMatch = false;
        bool upMatch = false;
        bool downMatch = false;

        // isBack makes IsDiagonalBlock test the neighbours' back blocks, so inner-corner variants
        // on this layer depend only on the back layer.
        bool upDiagonalLeft = IsDiagonalBlock(x - 1, y + 1, toPlace, true);
        bool upDiagonalRight = IsDiagonalBlock(x + 1, y + 1, toPlace, true);
        bool downDiagonalLeft = IsDiagonalBlock(x - 1, y - 1, toPlace, true);
        bool downDiagonalRight = IsDiagonalBlock(x + 1, y - 1, toPlace, true);

        MapBlockData auxBlockData;
        // Presence counts any entry, even one with no back block, so a front-only cell above still
        // rules out a back diagonal.
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out auxBlockData))
        {
            up = true;
            if (blockID == auxBlockData.backBlock)
                upMatch = true;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y - 1), out auxBlockData))
        {
            down = true;
            if (blockID == auxBlockData.backBlock)
                downMatch = true;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out auxBlockData))
        {
            left = true;
            if (blockID == auxBlockData.backBlock)
                leftMatch = true;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out auxBlockData))
        {
            right = true;
            if (blockID == auxBlockData.backBlock)
                rightMatch = true;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out auxBlockData))
        {
            upLeft = true;
            if (blockID == auxBlockData.backBlock)
                upLeftMatch = true;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out auxBlockData))
        {
            upRight = true;
            if (blockID == auxBlockData.backBlock)
                upRightMatch = true;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y - 1), out auxBlockData))
        {
            downLeft = true;
            if (blockID == auxBlockData.backBlock)
                downLeftMatch = true;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out auxBlockData))
        {
            downRight = true;
            if (blockID == auxBlockData.backBlock)
                downRightMatch = true;
        }

        int upOrder = 0;
        int downOrder = 0;
        int leftOrder = 0;
        int rightOrder = 0;
        int upLeftOrder = 0;
        int upRightOrder = 0;
        int downLeftOrder = 0;
        int downRightOrder = 0;

        // Orders come only from neighbours' back blocks; a cell without a back block leaves its
        // order at 0.
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out auxBlockData) && auxBlockData.backBlock > 0)
        {
            Block toCompare = ItemDatabase.Instance.items[auxBlockData.backBlock] as Block;
            if (!toCompare.notConnectable)
                upOrder = toCompare.orderId;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y - 1), out auxBlockData) && auxBlockData.backBlock > 0)
        {
            Block toCompare = ItemDatabase.Instance.items[auxBlockData.backBlock] as Block;
            if (!toCompare.notConnectable)
                downOrder = toCompare.orderId;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out auxBlockData) && auxBlockData.backBlock > 0)
        {
            Block toCompare = ItemDatabase.Instance.items[auxBlockData.backBlock] as Block;
            if (!toCompare.notConnectable)
                leftOrder = toCompare.orderId;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out auxBlockData) && auxBlockData.backBlock > 0)
        {
            Block toCompare = ItemDatabase.Instance.items[auxBlockData.backBlock] as Block;
            if (!toCompare.notConnectable)
                rightOrder = toCompare.orderId;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out auxBlockData) && auxBlockData.backBlock > 0)
        {
            Block toCompare = ItemDatabase.Instance.items[auxBlockData.backBlock] as Block;
            if (!toCompare.notConnectable)
                upLeftOrder = toCompare.orderId;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out auxBlockData) && auxBlockData.backBlock > 0)
        {
            Block toCompare = ItemDatabase.Instance.items[auxBlockData.backBlock] as Block;
            if (!toCompare.notConnectable)
                upRightOrder = toCompare.orderId;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y - 1), out auxBlockData) && auxBlockData.backBlock > 0)
        {
            Block toCompare = ItemDatabase.Instance.items[auxBlockData.backBlock] as Block;
            if (!toCompare.notConnectable)
                downLeftOrder = toCompare.orderId;
        }
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out auxBlockData) && auxBlockData.backBlock > 0)
        {
            Block toCompare = ItemDatabase.Instance.items[auxBlockData.backBlock] as Block;
            if (!toCompare.notConnectable)
                downRightOrder = toCompare.orderId;
        }


        // Diagonal cases as in RenderBlock, without the ore and web conditions, writing into the
        // back buffers.
        if (block.hasDiagonals && !up && !left && downMatch && rightMatch && (block.allowDiagonalOnTopCorner || downLeftMatch) && !upLeft)
        {
            // Bottom right diagonal
            if (block.allowDiagonalOnTopCorner && !downLeftMatch)
                uv = block.dncNW;
            else
                uv = block.dcNW;

            // Anchored at the cell's bottom-right corner and sized by the tile.
            float height = uv.height * blockSize / uvDivider;
            float width = uv.width * blockSize / uvDivider;

            if (block.platform)
            {
                verticesBack.Add(new Vector3(xPos + blockSize - width, yPos, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos + blockSize - width, yPos + height, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos + blockSize, yPos + height, -block.orderId * 0.01f + 5.005f));
            }
            else
            {
                verticesBack.Add(new Vector3(xPos + blockSize - width, yPos, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos + blockSize - width, yPos + height, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos + blockSize, yPos + height, -block.orderId * 0.01f - 0.995f));
            }
            AddBackTriangles();
            uvsBack.Add(new Vector2(uv.x1, uv.y1));
            uvsBack.Add(new Vector2(uv.x2, uv.y2));
            uvsBack.Add(new Vector2(uv.x3, uv.y3));
            uvsBack.Add(new Vector2(uv.x4, uv.y4));
        }
        else if (block.hasDiagonals && !up && !right && downMatch && leftMatch && (block.allowDiagonalOnTopCorner || downRightMatch) && !upRight)
        {
            // Bottom left diagonal
            if (block.allowDiagonalOnTopCorner && !downRightMatch)
                uv = block.dncNE;
            else
                uv = block.dcNE;

            // Anchored at the cell's bottom-left corner.
            float height = uv.height * blockSize / uvDivider;
            float width = uv.width * blockSize / uvDivider;

            if (block.platform)
            {
                verticesBack.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos + width, yPos, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos, yPos + height, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos + width, yPos + height, -block.orderId * 0.01f + 5.005f));
            }
            else
            {
                verticesBack.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos + width, yPos, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos, yPos + height, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos + width, yPos + height, -block.orderId * 0.01f - 0.995f));
            }
            AddBackTriangles();
            uvsBack.Add(new Vector2(uv.x1, uv.y1));
            uvsBack.Add(new Vector2(uv.x2, uv.y2));
            uvsBack.Add(new Vector2(uv.x3, uv.y3));
            uvsBack.Add(new Vector2(uv.x4, uv.y4));
        }
        else if (block.hasDiagonals && !down && !left && upMatch && rightMatch && (block.allowDiagonalOnBottomCorner || upLeftMatch) && !downLeft)
        {
            // Top right diagonal
            if (block.allowDiagonalOnBottomCorner && !upLeftMatch)
                uv = block.dncSW;
            else
                uv = block.dcSW;

            // Anchored at the cell's top-right corner, growing down by the tile's height.
            float height = uv.height * blockSize / uvDivider;
            float width = uv.width * blockSize / uvDivider;

            if (block.platform)
            {
                verticesBack.Add(new Vector3(xPos + blockSize - width, yPos + blockSize - height, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize - height, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos + blockSize - width, yPos + blockSize, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f + 5.005f));
            }
            else
            {
                verticesBack.Add(new Vector3(xPos + blockSize - width, yPos + blockSize - height, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize - height, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos + blockSize - width, yPos + blockSize, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f - 0.995f));
            }
            AddBackTriangles();
            uvsBack.Add(new Vector2(uv.x1, uv.y1));
            uvsBack.Add(new Vector2(uv.x2, uv.y2));
            uvsBack.Add(new Vector2(uv.x3, uv.y3));
            uvsBack.Add(new Vector2(uv.x4, uv.y4));
        }
        else if (block.hasDiagonals && !down && !right && upMatch && leftMatch && (block.allowDiagonalOnBottomCorner || upRightMatch) && !downRight)
        {
            // Top left diagonal
            if (block.allowDiagonalOnBottomCorner && !upRightMatch)
                uv = block.dncSE;
            else
                uv = block.dcSE;

            // Anchored at the cell's top-left corner.
            float height = uv.height * blockSize / uvDivider;
            float width = uv.width * blockSize / uvDivider;

            if (block.platform)
            {
                verticesBack.Add(new Vector3(xPos, yPos + blockSize - height, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos + width, yPos + blockSize - height, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos + width, yPos + blockSize, -block.orderId * 0.01f + 5.005f));
            }
            else
            {
                verticesBack.Add(new Vector3(xPos, yPos + blockSize - height, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos + width, yPos + blockSize - height, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos + width, yPos + blockSize, -block.orderId * 0.01f - 0.995f));
            }
            AddBackTriangles();
            uvsBack.Add(new Vector2(uv.x1, uv.y1));
            uvsBack.Add(new Vector2(uv.x2, uv.y2));
            uvsBack.Add(new Vector2(uv.x3, uv.y3));
            uvsBack.Add(new Vector2(uv.x4, uv.y4));
        }
        else
        {
            // The body variant follows the same rule as the front layer: a single tile, a
            // cell-seeded random pick, or a checkerboard of the first two.
            if (block.tC.Length > 0)
            {
                if (block.tC.Length == 1)
                {
                    uv = block.tC[0];
                }
                else
                {
                    if(block.placementPatter == PlacementPattern.Random)
                        uv = block.tC[Utils.RandomRangeSeed(0, block.tC.Length, Utils.ConvertToKeySigned(x, y))];
                    else
                        uv = block.tC[(x + y) % 2 == 0 ? 0 : 1];
                }
            }

            // Same z formula as the front layer. For a back block with orderId 2, the body sits at
            // -0.02 - 0.995 = -1.015 and its edges at -1.02.
            if (block.platform)
            {
                verticesBack.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f + 5.005f));
                verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f + 5.005f));
            }
            else
            {
                verticesBack.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f - 0.995f));
                verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f - 0.995f));
            }
            AddBackTriangles();
            uvsBack.Add(new Vector2(uv.x1, uv.y1));
            uvsBack.Add(new Vector2(uv.x2, uv.y2));
            uvsBack.Add(new Vector2(uv.x3, uv.y3));
            uvsBack.Add(new Vector2(uv.x4, uv.y4));

            // Top
            if (!upMatch && upOrder <= block.orderId && Utils.IsValidUV(block.tN))
            {
                // Top edge variants for the back layer, judged with back-layer diagonal
                // neighbours.
                if (upLeftMatch && !upDiagonalLeft && upRightMatch && !upDiagonalRight && Utils.IsValidUV(block.tNiWE))
                    uv = block.tNiWE;
                else if (upLeftMatch && !upDiagonalLeft && (!upRightMatch || upDiagonalRight) && Utils.IsValidUV(block.tNiW))
                    uv = block.tNiW;
                else if ((!upLeftMatch || upDiagonalLeft) && upRightMatch && !upDiagonalRight && Utils.IsValidUV(block.tNiE))
                    uv = block.tNiE;
                else
                    uv = block.tN;

                float height = uv.height * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBack.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos, yPos + blockSize + height, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize + height, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBack.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos, yPos + blockSize + height, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize + height, -block.orderId * 0.01f - 1f));
                }
                AddBackTriangles();
                uvsBack.Add(new Vector2(uv.x1, uv.y1));
                uvsBack.Add(new Vector2(uv.x2, uv.y2));
                uvsBack.Add(new Vector2(uv.x3, uv.y3));
                uvsBack.Add(new Vector2(uv.x4, uv.y4));
            }

            // Bottom
            if ((!downMatch || block.notConnectable) && downOrder <= block.orderId && Utils.IsValidUV(block.tS))
            {
                // Bottom edge, also drawn for a non-connectable back block above an identical one.
                if (downLeftMatch && !downDiagonalLeft && downRightMatch && !downDiagonalRight && Utils.IsValidUV(block.tSiWE))
                    uv = block.tSiWE;
                else if (downLeftMatch && !downDiagonalLeft && (!downRightMatch || downDiagonalRight) && Utils.IsValidUV(block.tSiW))
                    uv = block.tSiW;
                else if ((!downLeftMatch || downDiagonalLeft) && downRightMatch && !downDiagonalRight && Utils.IsValidUV(block.tSiE))
                    uv = block.tSiE;
                else
                    uv = block.tS;


                float height = uv.height * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBack.Add(new Vector3(xPos, yPos - height, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos - height, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBack.Add(new Vector3(xPos, yPos - height, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos - height, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f - 1f));
                }
                AddBackTriangles();
                uvsBack.Add(new Vector2(uv.x1, uv.y1));
                uvsBack.Add(new Vector2(uv.x2, uv.y2));
                uvsBack.Add(new Vector2(uv.x3, uv.y3));
                uvsBack.Add(new Vector2(uv.x4, uv.y4));
            }

            // Left
            if (!leftMatch && leftOrder <= block.orderId && Utils.IsValidUV(block.tW))
            {
                // Left edge variants, chosen from the up-left and down-left back cells.
                if (upLeftMatch && !upDiagonalLeft && downLeftMatch && !downDiagonalLeft && Utils.IsValidUV(block.tWiNS))
                    uv = block.tWiNS;
                else if (upLeftMatch && !upDiagonalLeft && (!downLeftMatch || downDiagonalLeft) && Utils.IsValidUV(block.tWiN))
                    uv = block.tWiN;
                else if ((!upLeftMatch || upDiagonalLeft) && downLeftMatch && !downDiagonalLeft && Utils.IsValidUV(block.tWiS))
                    uv = block.tWiS;
                else
                    uv = block.tW;


                float width = uv.width * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBack.Add(new Vector3(xPos - width, yPos, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos - width, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBack.Add(new Vector3(xPos - width, yPos, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos - width, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f - 1f));
                }
                AddBackTriangles();
                uvsBack.Add(new Vector2(uv.x1, uv.y1));
                uvsBack.Add(new Vector2(uv.x2, uv.y2));
                uvsBack.Add(new Vector2(uv.x3, uv.y3));
                uvsBack.Add(new Vector2(uv.x4, uv.y4));
            }

            // Right
            if ((!rightMatch || block.notConnectable) && rightOrder <= block.orderId && Utils.IsValidUV(block.tE))
            {

                // Right edge variants, chosen from the up-right and down-right back cells.
                if (upRightMatch && !upDiagonalRight && downRightMatch && !downDiagonalRight && Utils.IsValidUV(block.tEiNS))
                    uv = block.tEiNS;
                else if (upRightMatch && !upDiagonalRight && (!downRightMatch || downDiagonalRight) && Utils.IsValidUV(block.tEiN))
                    uv = block.tEiN;
                else if ((!upRightMatch || upDiagonalRight) && downRightMatch && !downDiagonalRight && Utils.IsValidUV(block.tEiS))
                    uv = block.tEiS;
                else
                    uv = block.tE;

                float width = uv.width * blockSize / uvDivider;
                if (block.platform)
                {
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize + width, yPos, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize + width, yPos + blockSize, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize + width, yPos, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize + width, yPos + blockSize, -block.orderId * 0.01f - 1f));
                }
                AddBackTriangles();
                uvsBack.Add(new Vector2(uv.x1, uv.y1));
                uvsBack.Add(new Vector2(uv.x2, uv.y2));
                uvsBack.Add(new Vector2(uv.x3, uv.y3));
                uvsBack.Add(new Vector2(uv.x4, uv.y4));
            }


            // Corner top left
            if (block.hasCorners && !upMatch && !leftMatch && !upLeftMatch && upOrder <= block.orderId && leftOrder <= block.orderId && upLeftOrder <= block.orderId)
            {
                // Back-layer corner pieces follow the same three-cell and order rule as the front
                // layer.
                uv = block.tNW;
                float height = uv.height * blockSize / uvDivider;
                float width = uv.width * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBack.Add(new Vector3(xPos - width, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos - width, yPos + blockSize + height, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos, yPos + blockSize + height, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBack.Add(new Vector3(xPos - width, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos - width, yPos + blockSize + height, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos, yPos + blockSize + height, -block.orderId * 0.01f - 1f));
                }
                AddBackTriangles();
                uvsBack.Add(new Vector2(uv.x1, uv.y1));
                uvsBack.Add(new Vector2(uv.x2, uv.y2));
                uvsBack.Add(new Vector2(uv.x3, uv.y3));
                uvsBack.Add(new Vector2(uv.x4, uv.y4));
            }

            // Corner top right
            if (block.hasCorners && !upMatch && !rightMatch && !upRightMatch && upOrder <= block.orderId && rightOrder <= block.orderId && upRightOrder <= block.orderId)
            {
                uv = block.tNE;
                float height = uv.height * blockSize / uvDivider;
                float width = uv.width * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize + width, yPos + blockSize, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize + height, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize + width, yPos + blockSize + height, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize + width, yPos + blockSize, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos + blockSize + height, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize + width, yPos + blockSize + height, -block.orderId * 0.01f - 1f));
                }
                AddBackTriangles();
                uvsBack.Add(new Vector2(uv.x1, uv.y1));
                uvsBack.Add(new Vector2(uv.x2, uv.y2));
                uvsBack.Add(new Vector2(uv.x3, uv.y3));
                uvsBack.Add(new Vector2(uv.x4, uv.y4));
            }

            // Corner bottom left
            if (block.hasCorners && !downMatch && !leftMatch && !downLeftMatch && downOrder <= block.orderId && leftOrder <= block.orderId && downLeftOrder <= block.orderId)
            {
                uv = block.tSW;
                float height = uv.height * blockSize / uvDivider;
                float width = uv.width * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBack.Add(new Vector3(xPos - width, yPos - height, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos, yPos - height, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos - width, yPos, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBack.Add(new Vector3(xPos - width, yPos - height, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos, yPos - height, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos - width, yPos, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos, yPos, -block.orderId * 0.01f - 1f));
                }
                AddBackTriangles();
                uvsBack.Add(new Vector2(uv.x1, uv.y1));
                uvsBack.Add(new Vector2(uv.x2, uv.y2));
                uvsBack.Add(new Vector2(uv.x3, uv.y3));
                uvsBack.Add(new Vector2(uv.x4, uv.y4));
            }

            // Corner bottom right
            if (block.hasCorners && !downMatch && !rightMatch && !downRightMatch && downOrder <= block.orderId && rightOrder <= block.orderId && downRightOrder <= block.orderId)
            {
                uv = block.tSE;
                float height = uv.height * blockSize / uvDivider;
                float width = uv.width * blockSize / uvDivider;

                if (block.platform)
                {
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos - height, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize + width, yPos - height, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f + 5f));
                    verticesBack.Add(new Vector3(xPos + blockSize + width, yPos, -block.orderId * 0.01f + 5f));
                }
                else
                {
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos - height, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize + width, yPos - height, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize, yPos, -block.orderId * 0.01f - 1f));
                    verticesBack.Add(new Vector3(xPos + blockSize + width, yPos, -block.orderId * 0.01f - 1f));
                }
                AddBackTriangles();
                uvsBack.Add(new Vector2(uv.x1, uv.y1));
                uvsBack.Add(new Vector2(uv.x2, uv.y2));
                uvsBack.Add(new Vector2(uv.x3, uv.y3));
                uvsBack.Add(new Vector2(uv.x4, uv.y4));
            }
        }
    }

    /// <summary>
    /// Appends one coverage quad for cell (x, y). The quad is a full-width strip whose height comes
    /// from the chosen tile; it starts coverageObj.offset above the cell's bottom, at z 0. The tile
    /// depends on whether the same coverage continues to the left and right. It also depends on
    /// whether this cell's front block is cut by one of the two upper diagonal shapes; if so, a
    /// diagonal-aware tile is used.
    /// </summary>
    void RenderCoverage(int x, int y, CoverageID coverage, Dictionary<int, MapBlockData> toPlace)
    {
        float xPos = x * blockSize;
        float yPos = y * blockSize;

        int uvDivider = 64;
        UV uv = new UV();

        // The coverage id indexes ItemDatabase directly, and that item is read as a Coverage for
        // its tile sets and offset.
        Coverage coverageObj = ItemDatabase.Instance.items[(ushort)coverage] as Coverage;
        bool up = false;
        bool down = false;
        bool left = false;
        bool right = false;
        bool upLeft = false;
        bool upRight = false;
        bool leftMatch = false;
        bool rightMatch = false;
        bool downLeftMatch = false;
        bool downRightMatch = false;

        bool diagonal = false;
        SideDirection diagonalDirection = SideDirection.Left;

        // SetBlockDictionary calls this for one of its own keys, so this lookup finds the cell.
        MapBlockData mapBlockData;
        toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y), out mapBlockData);
        ushort blockID = mapBlockData.block;
        // Diagonal detection happens only when the cell has a front block. Without one, diagonal
        // stays false and the plain tiles are used.
        if(blockID > 0) {

            Block block = ItemDatabase.Instance.items[blockID] as Block;
            // These flags are looser than RenderBlock's. Up, left, right, upLeft and upRight mean
            // any entry exists, while down and the two lower diagonals count only when the front
            // block matches.
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out mapBlockData))
            {
                up = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y - 1), out mapBlockData) && blockID == mapBlockData.block)
            {
                down = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out mapBlockData))
            {
                left = true;
                if (blockID == mapBlockData.block)
                    leftMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out mapBlockData))
            {
                right = true;
                if (blockID == mapBlockData.block)
                    rightMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out mapBlockData))
            {
                upLeft = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out mapBlockData))
            {
                upRight = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y - 1), out mapBlockData) && blockID == mapBlockData.block)
            {
                downLeftMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out mapBlockData) && blockID == mapBlockData.block)
            {
                downRightMatch = true;
            }

            // Repeats RenderBlock's first two diagonal cases to find which way the block's top is
            // cut. The case with nothing up-left gives Left, and the case with nothing up-right
            // gives Right. RenderBlock's ore and web conditions are not applied here, and the two
            // lower-cut cases are not considered.
            if (block.hasDiagonals)
            {
                if (!up && !left && down && rightMatch && (block.allowDiagonalOnTopCorner || downLeftMatch) && !upLeft)
                {
                    diagonal = true;
                    diagonalDirection = SideDirection.Left;
                }
                else if (!up && !right && down && leftMatch && (block.allowDiagonalOnTopCorner || downRightMatch) && !upRight)
                {
                    diagonal = true;
                    diagonalDirection = SideDirection.Right;
                }
            }
        }

        // Finds the coverage continuing to the left. If the left neighbour has none, the code
        // follows the slope: it uses the up-left cell when that cell is a diagonal block,
        // otherwise the down-left cell. When up-left is diagonal but has no coverage, down-left is
        // not consulted.
        CoverageID leftCoverage = CoverageID.None;
        if(toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out mapBlockData))
        {
            leftCoverage = (CoverageID)mapBlockData.coverage;
        }
        if(leftCoverage == CoverageID.None && IsDiagonalBlock(x-1, y + 1, toPlace))
        {
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out mapBlockData))
            {
                leftCoverage = (CoverageID)mapBlockData.coverage;
            }
        }
        else if(leftCoverage == CoverageID.None && toPlace.TryGetValue(Utils.ConvertToKeySigned(x-1, y - 1), out mapBlockData))
        {
            leftCoverage = (CoverageID)mapBlockData.coverage;
        }

        // Same lookup on the right side, using the up-right and down-right cells.
        CoverageID rightCoverage = CoverageID.None;
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out mapBlockData))
        {
            rightCoverage = (CoverageID)mapBlockData.coverage;
        }
        if (rightCoverage == CoverageID.None && IsDiagonalBlock(x + 1, y + 1, toPlace))
        {
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out mapBlockData))
            {
                rightCoverage = (CoverageID)mapBlockData.coverage;
            }
        }
        else if (rightCoverage == CoverageID.None && toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out mapBlockData))
        {
            rightCoverage = (CoverageID)mapBlockData.coverage;
        }

        // These four branches cover every combination of the two sides, so uv is always assigned.
        // Both sides matching uses the WE tiles, one side uses the W or E tile, and neither uses
        // the C tile. With a diagonal, the Wd* tiles serve the Left cut and the Ed* tiles the
        // Right cut.
        if (leftCoverage == coverage && rightCoverage == coverage)
        {
            if(diagonal)
            {
                if (diagonalDirection == SideDirection.Left)
                    uv = coverageObj.WdWE;
                else
                    uv = coverageObj.EdWE;
            }
            else
            {
                // With several through-tiles, one is picked with UnityEngine.Random seeded by the
                // cell key, so the choice is stable across rebuilds. The previous global random
                // state is restored afterwards, so other code drawing from UnityEngine.Random is
                // not affected by the reseed.
                if (coverageObj.tWE.Length > 1)
                {

                    Random.State auxRndState = Random.state;
                    Random.InitState(Utils.ConvertToKeySigned(x, y));
                    uv = coverageObj.tWE[Random.Range(0, coverageObj.tWE.Length)];
                    Random.state = auxRndState;
                }
                else
                {
                    uv = coverageObj.tWE[0];
                }
            }
        }
        else if (leftCoverage == coverage && rightCoverage != coverage)
        {
            if (diagonal)
            {
                if (diagonalDirection == SideDirection.Left)
                    uv = coverageObj.WdW;
                else
                    uv = coverageObj.EdW;
            }
            else
            {
                uv = coverageObj.tW;
            }
        }
        else if (leftCoverage != coverage && rightCoverage == coverage)
        {
            if (diagonal)
            {
                if (diagonalDirection == SideDirection.Left)
                    uv = coverageObj.WdE;                
                else
                    uv = coverageObj.EdE;
            }
            else
            {
                uv = coverageObj.tE;
            }
        }
        else if (leftCoverage != coverage && rightCoverage != coverage)
        {
            if (diagonal)
            {
                if (diagonalDirection == SideDirection.Left)
                    uv = coverageObj.WdC;
                else
                    uv = coverageObj.EdC;
            }
            else
            {
                uv = coverageObj.tC;
            }
        }

        // Only the height comes from the tile; the width is always one cell.
        float height = uv.height * blockSize / uvDivider;

        // Every coverage quad sits at z 0. The offset shifts the strip vertically relative to the
        // cell's bottom.
        verticesCoverage.Add(new Vector3(xPos, yPos + coverageObj.offset, 0f));
        verticesCoverage.Add(new Vector3(xPos + blockSize, yPos + coverageObj.offset, 0f));
        verticesCoverage.Add(new Vector3(xPos, yPos + height + coverageObj.offset, 0f));
        verticesCoverage.Add(new Vector3(xPos + blockSize, yPos + height + coverageObj.offset, 0f));

        AddCoverageTriangles();
        uvsCoverage.Add(new Vector2(uv.x1, uv.y1));
        uvsCoverage.Add(new Vector2(uv.x2, uv.y2));
        uvsCoverage.Add(new Vector2(uv.x3, uv.y3));
        uvsCoverage.Add(new Vector2(uv.x4, uv.y4));
    }

    /// <summary>
    /// Appends one full-cell ore quad for cell (x, y). The tile is picked by which of the four edge
    /// neighbours hold the same ore id, and tile names list the matching directions (N, S, W, E). A
    /// cell-seeded body tile is used when no neighbour matches or, failing other options, when all
    /// do. Diagonal neighbours are ignored.
    /// </summary>
    void RenderOre(int x, int y, OreID ore, Dictionary<int, MapBlockData> toPlace)
    {
        float xPos = x * blockSize;
        float yPos = y * blockSize;

        Ore oreObj = null;
        oreObj = ItemDatabase.Instance.items[(ushort)ore] as Ore;

        UV uv = new UV();

        // Neighbour ore ids default to None for cells missing from toPlace, so an absent cell
        // counts as not matching.
        OreID up = OreID.None;
        OreID down = OreID.None;
        OreID left = OreID.None;
        OreID right = OreID.None;

        MapBlockData mapBlockData;
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out mapBlockData))
        {
            up = (OreID)mapBlockData.ore;
        }

        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y - 1), out mapBlockData))
        {
            down = (OreID)mapBlockData.ore;
        }

        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out mapBlockData))
        {
            left = (OreID)mapBlockData.ore;
        }

        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out mapBlockData))
        {
            right = (OreID)mapBlockData.ore;
        }

        // This chain covers all sixteen match combinations: none, all, four with three, six with
        // two, and four with one. Isolated ore uses a body variant from tC.
        if (up!= ore && down != ore && left != ore && right != ore)
        {
            // Single-variant ores skip the seeded pick. With several variants, the cell key seeds
            // the choice so the same cell keeps its tile between rebuilds.
            if (oreObj.tC.Length > 1)
                uv = oreObj.tC[Utils.RandomRangeSeed(0, oreObj.tC.Length, Utils.ConvertToKeySigned(x, y))];
            else
                uv = oreObj.tC[0];
        }
        else if (up == ore && down == ore && left == ore && right == ore)
        {
            // Fully surrounded ore prefers the tNSWE variants and falls back to tC when the ore
            // defines none.
            if (oreObj.tNSWE.Length > 0)
            {
                if (oreObj.tNSWE.Length > 1)
                    uv = oreObj.tNSWE[Utils.RandomRangeSeed(0, oreObj.tNSWE.Length, Utils.ConvertToKeySigned(x, y))];
                else
                    uv = oreObj.tNSWE[0];
            }
            else if (oreObj.tC.Length > 1)
                uv = oreObj.tC[Utils.RandomRangeSeed(0, oreObj.tC.Length, Utils.ConvertToKeySigned(x, y))];
            else
                uv = oreObj.tC[0];
        }
        else if (up == ore && down == ore && left == ore && right != ore)
            uv = oreObj.tNSW;
        else if (up == ore && down == ore && left != ore && right == ore)
            uv = oreObj.tNSE;
        else if (up == ore && down != ore && left == ore && right == ore)
            uv = oreObj.tNWE;
        else if (up != ore && down == ore && left == ore && right == ore)
            uv = oreObj.tSWE;
        else if (up == ore && down == ore && left != ore && right != ore)
            uv = oreObj.tNS;
        else if (up == ore && down != ore && left == ore && right != ore)
            uv = oreObj.tNW;
        else if (up == ore && down != ore && left != ore && right == ore)
            uv = oreObj.tNE;
        else if (up != ore && down == ore && left == ore && right != ore)
            uv = oreObj.tSW;
        else if (up != ore && down == ore && left != ore && right == ore)
            uv = oreObj.tSE;
        else if (up != ore && down != ore && left == ore && right == ore)
            uv = oreObj.tWE;
        else if (up == ore && down != ore && left != ore && right != ore)
            uv = oreObj.tN;
        else if (up != ore && down == ore && left != ore && right != ore)
            uv = oreObj.tS;
        else if (up != ore && down != ore && left == ore && right != ore)
            uv = oreObj.tW;
        else if (up != ore && down != ore && left != ore && right == ore)
            uv = oreObj.tE;

        // Any chosen directional tile that is not a valid UV falls back to a body variant. For
        // example, an ore with no valid tNE, matching only above and to the right, is drawn with a
        // tC tile.
        if (!Utils.IsValidUV(uv))
        {
            if (oreObj.tC.Length > 1)
                uv = oreObj.tC[Utils.RandomRangeSeed(0, oreObj.tC.Length, Utils.ConvertToKeySigned(x, y))];
            else
                uv = oreObj.tC[0];
        }

        // Ore quads fill exactly one cell at z 0.
        verticesOre.Add(new Vector3(xPos, yPos, 0f));
        verticesOre.Add(new Vector3(xPos + blockSize, yPos, 0f));
        verticesOre.Add(new Vector3(xPos, yPos + blockSize, 0f));
        verticesOre.Add(new Vector3(xPos + blockSize, yPos + blockSize, 0f));

        AddOreTriangles();
        uvsOre.Add(new Vector2(uv.x1, uv.y1));
        uvsOre.Add(new Vector2(uv.x2, uv.y2));
        uvsOre.Add(new Vector2(uv.x3, uv.y3));
        uvsOre.Add(new Vector2(uv.x4, uv.y4));
    }

    /// <summary>
    /// Indexes the last four vertices as two triangles, (0, 2, 1) and (2, 3, 1) relative to the
    /// quad's first vertex. That is bottom-left, top-left, bottom-right and then top-left,
    /// top-right, bottom-right, both clockwise with x to the right and y up. It must run right
    /// after a quad's four vertices are added. After the first quad the count is 4, giving indices
    /// 0, 2, 1, 2, 3, 1.
    /// </summary>
    void AddBlockTriangles()
    {
        trianglesBlock.Add(verticesBlock.Count - 4);
        trianglesBlock.Add(verticesBlock.Count - 2);
        trianglesBlock.Add(verticesBlock.Count - 3);
        trianglesBlock.Add(verticesBlock.Count - 2);
        trianglesBlock.Add(verticesBlock.Count - 1);
        trianglesBlock.Add(verticesBlock.Count - 3);
    }

    /// <summary>
    /// Same two-triangle pattern for the back buffers.
    /// </summary>
    void AddBackTriangles()
    {
        trianglesBack.Add(verticesBack.Count - 4);
        trianglesBack.Add(verticesBack.Count - 2);
        trianglesBack.Add(verticesBack.Count - 3);
        trianglesBack.Add(verticesBack.Count - 2);
        trianglesBack.Add(verticesBack.Count - 1);
        trianglesBack.Add(verticesBack.Count - 3);
    }

    /// <summary>
    /// Same two-triangle pattern for the coverage buffers.
    /// </summary>
    void AddCoverageTriangles()
    {
        trianglesCoverage.Add(verticesCoverage.Count - 4);
        trianglesCoverage.Add(verticesCoverage.Count - 2);
        trianglesCoverage.Add(verticesCoverage.Count - 3);
        trianglesCoverage.Add(verticesCoverage.Count - 2);
        trianglesCoverage.Add(verticesCoverage.Count - 1);
        trianglesCoverage.Add(verticesCoverage.Count - 3);
    }

    /// <summary>
    /// Same two-triangle pattern for the ore buffers.
    /// </summary>
    void AddOreTriangles()
    {
        trianglesOre.Add(verticesOre.Count - 4);
        trianglesOre.Add(verticesOre.Count - 2);
        trianglesOre.Add(verticesOre.Count - 3);
        trianglesOre.Add(verticesOre.Count - 2);
        trianglesOre.Add(verticesOre.Count - 1);
        trianglesOre.Add(verticesOre.Count - 3);
    }

    /// <summary>
    /// Reports whether the cell at (x, y) would be drawn with one of the four diagonal shapes. It
    /// applies RenderBlock's tests, or RenderBackBlock's when isBack is set, to that cell's own
    /// neighbours. It returns false for absent cells, cells with an empty layer, and blocks without
    /// diagonals. On the front layer it also returns false for cells with ore or web coverage.
    /// Callers use it so a matching but diagonally cut neighbour does not count for inner-corner
    /// tiles, and to follow coverage along a slope.
    /// </summary>
    bool IsDiagonalBlock(int x, int y, Dictionary<int, MapBlockData> toPlace, bool isBack = false)
    {
        MapBlockData mapBlockData;
        if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y), out mapBlockData))
        {
            // Each layer has its own emptiness test. The ore and web exclusions apply only to the
            // front layer, matching RenderBlock's diagonal conditions.
            if (isBack && mapBlockData.backBlock == 0)
                return false;
            if(!isBack && mapBlockData.block == 0)
                return false;
            if (!isBack && mapBlockData.ore > 0)
                return false;
            if (!isBack && mapBlockData.coverage == (ushort)CoverageID.Web)
                return false;

            // Reads the block type of the layer being tested.
            Block block = ItemDatabase.Instance.items[isBack ? mapBlockData.backBlock : mapBlockData.block] as Block;
            if (!block.hasDiagonals)
                return false;

            bool up = false;
            bool down = false;
            bool left = false;
            bool right = false;
            bool upLeft = false;
            bool upRight = false;
            bool downLeft = false;
            bool downRight = false;
            bool upLeftMatch = false;
            bool upRightMatch = false;
            bool downLeftMatch = false;
            bool downRightMatch = false;
            bool leftMatch = false;
            bool rightMatch = false;
            bool upMatch = false;
            bool downMatch = false;
            MapBlockData matchBlockData;
            // Presence counts any entry. A match compares the same layer as the tested cell, so a
            // front block never matches a back block that has the same id.
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y + 1), out matchBlockData))
            {
                up = true;
                if (isBack && mapBlockData.backBlock == matchBlockData.backBlock)
                    upMatch = true;
                else if (!isBack && mapBlockData.block == matchBlockData.block)
                    upMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x, y - 1), out matchBlockData))
            {
                down = true;
                if (isBack && mapBlockData.backBlock == matchBlockData.backBlock)
                    downMatch = true;
                else if (!isBack && mapBlockData.block == matchBlockData.block)
                    downMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y), out matchBlockData))
            {
                left = true;
                if (isBack && mapBlockData.backBlock == matchBlockData.backBlock)
                    leftMatch = true;
                else if (!isBack && mapBlockData.block == matchBlockData.block)
                    leftMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y), out matchBlockData))
            {
                right = true;
                if (isBack && mapBlockData.backBlock == matchBlockData.backBlock)
                    rightMatch = true;
                else if (!isBack && mapBlockData.block == matchBlockData.block)
                    rightMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y + 1), out matchBlockData))
            {
                upLeft = true;
                if (isBack && mapBlockData.backBlock == matchBlockData.backBlock)
                    upLeftMatch = true;
                else if (!isBack && mapBlockData.block == matchBlockData.block)
                    upLeftMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y + 1), out matchBlockData))
            {
                upRight = true;
                if (isBack && mapBlockData.backBlock == matchBlockData.backBlock)
                    upRightMatch = true;
                else if (!isBack && mapBlockData.block == matchBlockData.block)
                    upRightMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x - 1, y - 1), out matchBlockData))
            {
                downLeft = true;
                if (isBack && mapBlockData.backBlock == matchBlockData.backBlock)
                    downLeftMatch = true;
                else if (!isBack && mapBlockData.block == matchBlockData.block)
                    downLeftMatch = true;
            }
            if (toPlace.TryGetValue(Utils.ConvertToKeySigned(x + 1, y - 1), out matchBlockData))
            {
                downRight = true;
                if (isBack && mapBlockData.backBlock == matchBlockData.backBlock)
                    downRightMatch = true;
                else if (!isBack && mapBlockData.block == matchBlockData.block)
                    downRightMatch = true;
            }

            // These four returns mirror RenderBlock's diagonal branches in the same order:
            // bottom-right, bottom-left, top-right, top-left.
            if (!up && !left && downMatch && rightMatch && (block.allowDiagonalOnTopCorner || downLeftMatch) && !upLeft)
                return true;
            if (!up && !right && downMatch && leftMatch && (block.allowDiagonalOnTopCorner || downRightMatch) && !upRight)
                return true;
            if (!down && !left && upMatch && rightMatch && (block.allowDiagonalOnBottomCorner || upLeftMatch) && !downLeft)
                return true;
            if (!down && !right && upMatch && leftMatch && (block.allowDiagonalOnBottomCorner || upRightMatch) && !downRight)
                return true;
        }
        // Absent cells, and cells that fit none of the four shapes, are not diagonal.
        return false;
    }
}
