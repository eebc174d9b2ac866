/*
 * Holds one 8×8 square of planet cells and carries it from loading, through meshes, colliders,
 * liquid flow and lighting, to saving. Load runs under a lock on the loading thread and fills the
 * cell arrays from a zone file, the editor map or generation plus map overlay; it then sets the
 * need flags that the caller reads to run BuildCachedBlocks, BuildMesh, BuildCollider,
 * BuildDefaultLighting and UpdateLiquid. BuildCachedBlocks also turns the item and entity records
 * read off the main thread into live objects. Free and UnloadItems turn live items and permanent
 * NPCs back into records, and Save serializes the arrays and records for the zone file. Chunks are
 * pooled: SetPosition and Reload clear every array and mesh through ResetState before the chunk is
 * loaded again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using EntityManager;
using UnityEngine;

public class Chunk : MonoBehaviour {

    /// <summary>
    /// Cells per side; with blockSize 0.5 a chunk spans 4 world units each way, which is why
    /// SetPosition places it at y * 4.
    /// </summary>
    public const int size = 8;
    private const float blockSize = 0.5f;
    /// <summary>
    /// Pixels per block in the texture atlas; BuildCachedBlocks uses it to turn a coverage's pixel
    /// height into world units.
    /// </summary>
    private const int uvDivider = 64;
    /// <summary>
    /// Written as the first byte of each saved chunk; LoadFromZone reads that byte and skips it.
    /// </summary>
    private const byte saveVersion = 1;

    // Liquid: 100 = full block, the ones below can hold a bit more (compressed)
    private const float maxMass = 100f;
    /// <summary>
    /// Extra mass a lower cell may hold for each full cell above it; StableState uses it to let
    /// liquid rise under pressure.
    /// </summary>
    private const float maxCompress = 2f;
    /// <summary>
    /// Sideways differences up to this value do not flow (see SideFlow).
    /// </summary>
    private const float minFlow = 1f;

    private Planet planet;
    private ChunkID chunkId;

    /// <summary>
    /// Copy of transform.position set in SetPosition, read by IsVisible, CellCenter and
    /// SpawnEntity.
    /// </summary>
    [HideInInspector]
    public Vector3 cachedPosition;

    #region Cell data
    /// <summary>
    /// Cell arrays are indexed [x, y] with x and y from 0 to size - 1, local to the chunk; 0 means
    /// empty in every layer.
    /// </summary>
    private ushort[,] blocks = new ushort[size, size];
    private ushort[,] backBlocks = new ushort[size, size];
    private ushort[,] coverages = new ushort[size, size];
    private ushort[,] ores = new ushort[size, size];

    public LiquidID[,] liquidType = new LiquidID[size, size];
    /// <summary>
    /// liquidMass is what this step reads; newLiquidMass collects the flow results and
    /// UpdateLiquidMass copies it back into liquidMass.
    /// </summary>
    public ushort[,] liquidMass = new ushort[size, size];
    public ushort[,] newLiquidMass = new ushort[size, size];

    /// <summary>
    /// Which world item, if any, occupies each cell; front blocks cannot be placed or damaged as
    /// blocks in a registered cell.
    /// </summary>
    public BlockItemMarked[,] registeredBlocks = new BlockItemMarked[size, size];
    public List<WorldItem> items = new List<WorldItem>();

    /// <summary>
    /// Cells a world item protects; RemoveBlock, SetBlock with replace and DamageBlock refuse to
    /// touch them.
    /// </summary>
    private readonly List<IndestructibleBlock> indestructibleBlocks = new List<IndestructibleBlock>();

    // Items and entities read off the main thread, created later in BuildCachedBlocks
    private List<CellRecord> itemRecords = new List<CellRecord>();
    /// <summary>
    /// Entity records; in the game they are emptied once spawned, in the editor they are kept so
    /// entities come back with the chunk.
    /// </summary>
    private List<CellRecord> entityRecords = new List<CellRecord>();
    /// <summary>
    /// Entities spawned from records in the map editor, kept so Free and Reload can destroy them
    /// and remove them from the editor list.
    /// </summary>
    private readonly List<Entity> editorEntities = new List<Entity>();
    #endregion

    #region Lighting data
    /// <summary>
    /// Per-cell light; AverageColors replaces the array instead of writing into it.
    /// </summary>
    public Color[,] lightColors = new Color[size, size];
    public List<ArtificialLight> lightRegistry = new List<ArtificialLight>();
    public Dictionary<int, AmbientLight> ambientLightRegistry = new Dictionary<int, AmbientLight>();

    /// <summary>
    /// Per-vertex colors built on the light thread by CalculateFinalColors and applied on the main
    /// thread by ApplyFinalColors once finalColorsReady is set.
    /// </summary>
    private Color[] finalBlockColors;
    private Color[] finalBackColors;
    private bool finalColorsReady;
    #endregion

    #region State
    /// <summary>
    /// Volatile because the loading and saving threads set these while the main thread reads them.
    /// </summary>
    private volatile bool loaded;
    private volatile bool needSave;
    /// <summary>
    /// Set by Save when the chunk's bytes were produced; FreeFromWaitingToZone clears it.
    /// </summary>
    private volatile bool savedWaitingToZone;
    private bool rendered;
    /// <summary>
    /// Starts true so the first Show enables the renderers.
    /// </summary>
    private bool hidden = true;

    /// <summary>
    /// Each need flag is set when the data changes and cleared by the method that rebuilds that
    /// part.
    /// </summary>
    private bool needUpdateCachedBlocks;
    private bool needUpdateCachedBackBlocks;
    private bool needUpdateBlocks;
    private bool needUpdateBackBlocks;
    private bool needRebuildLighting;
    private bool needUpdateCollider;
    private bool needUpdateLiquid;
    #endregion

    #region Render objects
    private Mesh blockMesh, backMesh, coverageMesh, oreMesh, liquidMesh;
    private MeshRenderer blockRenderer, backRenderer, coverageRenderer, oreRenderer, liquidRenderer, gridRenderer;
    /// <summary>
    /// Parents whose BoxCollider2D components are reused by BuildCollider; solid and platform boxes
    /// sit on different physics layers.
    /// </summary>
    private GameObject solidColliders, platformColliders;

    /// <summary>
    /// Built by BuildCachedBlocks and BuildCachedBackBlocks, pushed to the meshes later by
    /// BuildMesh.
    /// </summary>
    private readonly MeshData blockData = new MeshData();
    private readonly MeshData backData = new MeshData();
    private readonly MeshData coverageData = new MeshData();
    private readonly MeshData oreData = new MeshData();

    // Cell of each mesh quad, for the light colors (read by the light thread)
    private int[] blockQuadCells = new int[0];
    /// <summary>
    /// Each entry is x * size + y of the cell that made the quad, in quad order, so quad i owns
    /// vertices 4i to 4i+3.
    /// </summary>
    private int[] backQuadCells = new int[0];
    /// <summary>
    /// Vertex counts at the last BuildMesh, compared with the color arrays so colors of an older
    /// quad list are not applied to a newer mesh.
    /// </summary>
    private int blockMeshVertexCount;
    private int backMeshVertexCount;

    /// <summary>
    /// The crack overlay this chunk holds from GameManager's pool; whenever the chunk lets it go it
    /// is handed back to the pool.
    /// </summary>
    private BlockCrack crack;
    #endregion

    #region Accessors
    public ChunkID ChunkId {
        get { return chunkId; }
    }
    public bool Loaded {
        get { return loaded; }
    }
    public bool NeedSave {
        get { return needSave; }
    }
    public bool SavedWaitingToZone {
        get { return savedWaitingToZone; }
    }
    public bool Rendered {
        get { return rendered; }
    }
    public bool NeedUpdateCachedBlocks {
        get { return needUpdateCachedBlocks; }
    }
    public bool NeedUpdateCachedBackBlocks {
        get { return needUpdateCachedBackBlocks; }
    }
    public bool NeedUpdateBlocks {
        get { return needUpdateBlocks; }
    }
    public bool NeedUpdateBackBlocks {
        get { return needUpdateBackBlocks; }
    }
    public bool NeedRebuildLighting {
        get { return needRebuildLighting; }
    }
    public bool NeedUpdateCollider {
        get { return needUpdateCollider; }
    }
    public bool NeedUpdateLiquid {
        get { return needUpdateLiquid; }
    }

    // Whether the chunk is inside (or near) the area seen by the camera
    public bool IsVisible {
        // A chunk spans 4 units from cachedPosition, so the test keeps it while its right or top
        // edge is within 4 units past the view's min edge, or its left or bottom edge within 4
        // units past the max edge. Example: view min.x = 10, chunk at x = 3: 3 + 4 = 7 ≥ 6,
        // visible.
        get {
            Camera cam = Camera.main;
            // Without a main camera every chunk counts as visible.
            if (!cam)
                return true;

            Vector3 min = cam.ViewportToWorldPoint(Vector3.zero);
            Vector3 max = cam.ViewportToWorldPoint(Vector3.one);
            return cachedPosition.x + 4f >= min.x - 4f && cachedPosition.x <= max.x + 4f &&
                   cachedPosition.y + 4f >= min.y - 4f && cachedPosition.y <= max.y + 4f;
        }
    }

    private bool InMapEditor {
        get { return SceneDefinitions.Instance != null && SceneDefinitions.Instance.inMapEditor; }
    }
    #endregion

    #region Lifecycle
    /// <summary>
    /// Must run before any other call, as ResetState, SetRenderersEnabled and the build methods use
    /// the meshes and renderers made here.
    /// </summary>
    public void Init() {
        blockRenderer = CreateLayer("Blocks", 0f, out blockMesh);
        backRenderer = CreateLayer("BackBlocks", 1f, out backMesh);
        coverageRenderer = CreateLayer("Coverages", -0.5f, out coverageMesh);
        oreRenderer = CreateLayer("Ores", -0.1f, out oreMesh);
        // Local z per layer: back blocks sit 1 behind the blocks, ores, liquid and coverages in
        // front, and the grid furthest in front.
        liquidRenderer = CreateLayer("Liquid", -0.3f, out liquidMesh);

        Mesh gridMesh;
        gridRenderer = CreateLayer("Grid", -3f, out gridMesh);
        // The grid is built once from an empty UV per cell and only switched on or off by ShowGrid
        // and HideGrid.
        MeshData grid = new MeshData();
        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                grid.AddQuad(x * blockSize, y * blockSize, blockSize, blockSize, 0f, new UV());
            }
        }
        grid.Apply(gridMesh);
        gridRenderer.enabled = false;

        solidColliders = new GameObject("SolidColliders");
        solidColliders.layer = LayerMask.NameToLayer("Environment");
        solidColliders.transform.SetParent(transform, false);

        platformColliders = new GameObject("PlatformColliders");
        platformColliders.layer = LayerMask.NameToLayer("Down Passthrough");
        platformColliders.transform.SetParent(transform, false);

        // All layers stay hidden until Show, so an unloaded chunk draws nothing.
        SetRenderersEnabled(false);
    }

    /// <summary>
    /// Adds a child object with its own mesh at the given local z and returns its renderer.
    /// </summary>
    private MeshRenderer CreateLayer(string layerName, float z, out Mesh mesh) {
        GameObject obj = new GameObject(layerName);
        obj.transform.SetParent(transform, false);
        obj.transform.localPosition = new Vector3(0f, 0f, z);
        mesh = new Mesh();
        obj.AddComponent<MeshFilter>().mesh = mesh;
        return obj.AddComponent<MeshRenderer>();
    }

    /// <summary>
    /// With loadNow the chunk is loaded on the calling thread; otherwise planet.LoadChunk is asked
    /// to load it.
    /// </summary>
    public void NewChunk(int x, int y, float worldX, Planet planet, bool loadNow = false) {
        this.planet = planet;
        if (planet.GridVisible)
            ShowGrid();

        SetPosition(x, y, worldX);
        if (loadNow)
            Load();
        else
            planet.LoadChunk(this);
    }

    /// <summary>
    /// Moves a pooled chunk to another place and queues its load; the data of the old place is
    /// cleared in SetPosition.
    /// </summary>
    public void ChangeChunk(int x, int y, float worldX) {
        SetPosition(x, y, worldX);
        planet.LoadChunk(this);
    }

    private void SetPosition(int x, int y, float worldX) {
        // A load of the chunk's last place may still run on the loading thread: it ends first
        lock (this) {
            ResetState();
            // The ids are stored as ushort; PlanetY casts y back to short so negative chunk rows
            // keep their sign.
            chunkId = new ChunkID((ushort)x, (ushort)y);
            transform.position = new Vector3(worldX, y * 4f, 0f);
            cachedPosition = transform.position;
        }
    }

    // Reloads the chunk (map editor, when the map is loaded or new)
    public void Reload() {
        // false: items are destroyed without being stored, since the editor map is reloaded from
        // scratch.
        UnloadItems(false);
        DestroyEditorEntities();
        // The creatures painted since the last New or Load are in no chunk: the first chunk reloaded takes them, with
        // those of the chunks still to reload
        List<CharacterBounds> entities = MapEditor.MapEditorManager.Instance.entities;
        for (int i = 0; i < entities.Count; i++) {
            Destroy(entities[i].gameObject);
        }
        entities.Clear();
        // As in SetPosition: a load still running on the loading thread ends first
        lock (this) {
            ResetState();
        }
        planet.LoadChunk(this);
    }

    /// <summary>
    /// Clears everything tied to the chunk's place: flags, crack, items, records, cell arrays,
    /// lights, meshes and colliders, then hides the renderers.
    /// </summary>
    private void ResetState() {
        loaded = false;
        rendered = false;
        needSave = false;
        needUpdateCachedBlocks = false;
        needUpdateCachedBackBlocks = false;
        needUpdateBlocks = false;
        needUpdateBackBlocks = false;
        needRebuildLighting = false;
        needUpdateCollider = false;
        needUpdateLiquid = false;

        // The crack may by now belong to another chunk; only one still pointing here is returned
        // to the pool.
        if (crack != null && crack.chunk == this)
            GameManager.Instance.BlockCrackPool = crack;
        crack = null;

        for (int i = 0; i < items.Count; i++) {
            if (items[i])
                Destroy(items[i].gameObject);
        }
        items.Clear();
        // New lists rather than Clear, as the saving thread may still hold the old ones.
        itemRecords = new List<CellRecord>();
        entityRecords = new List<CellRecord>();
        indestructibleBlocks.Clear();

        Array.Clear(blocks, 0, blocks.Length);
        Array.Clear(backBlocks, 0, backBlocks.Length);
        Array.Clear(coverages, 0, coverages.Length);
        Array.Clear(ores, 0, ores.Length);
        Array.Clear(liquidType, 0, liquidType.Length);
        Array.Clear(liquidMass, 0, liquidMass.Length);
        Array.Clear(newLiquidMass, 0, newLiquidMass.Length);
        Array.Clear(registeredBlocks, 0, registeredBlocks.Length);

        lightRegistry = new List<ArtificialLight>();
        ambientLightRegistry = new Dictionary<int, AmbientLight>();
        finalColorsReady = false;

        blockData.Clear();
        backData.Clear();
        coverageData.Clear();
        oreData.Clear();
        // Applying the emptied data clears what the meshes drew for the previous place.
        blockData.Apply(blockMesh);
        backData.Apply(backMesh);
        coverageData.Apply(coverageMesh);
        oreData.Apply(oreMesh);
        liquidMesh.Clear();
        // Used count 0 disables every box.
        ClearColliders(solidColliders, 0);
        ClearColliders(platformColliders, 0);

        SetRenderersEnabled(false);
        hidden = true;
    }

    // Frees the chunk when it leaves the active area: stores the items, hides it and saves it if it changed
    public void Free() {
        // true: live items become records, added to those not yet spawned, so they return when the
        // chunk is loaded again.
        UnloadItems(true);
        UnloadEntities();
        DestroyEditorEntities();

        if (crack != null && crack.chunk == this)
            GameManager.Instance.BlockCrackPool = crack;
        crack = null;

        rendered = false;
        // Forces BuildCachedBlocks to run when the chunk comes back, which also spawns the stored
        // item records.
        needUpdateCachedBlocks = true;
        SetRenderersEnabled(false);
        hidden = true;

        // The chunk stays in memory; only its data is handed to the planet for saving.
        if (needSave)
            planet.SaveChunk(this);
    }

    public void FreeFromWaitingToZone() {
        savedWaitingToZone = false;
    }

    public void MarkToSave() {
        // Nothing is saved in the map editor, the map holds everything
        if (!InMapEditor)
            needSave = true;
    }

    /// <summary>
    /// True when all eight neighbours that exist are loaded; a missing neighbour does not hold the
    /// chunk back.
    /// </summary>
    public bool CheckAdjacentLoaded() {
        for (int i = -1; i <= 1; i++) {
            for (int j = -1; j <= 1; j++) {
                if (i == 0 && j == 0)
                    continue;
                Chunk chunk = planet.GetChunk(chunkId.x + i, chunkId.y + j);
                // Outside the active area there is no chunk, no need to wait
                if (chunk != null && !chunk.Loaded)
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// hidden prevents enabling the renderers again each time Show is called.
    /// </summary>
    public void Show() {
        if (!hidden)
            return;
        hidden = false;
        SetRenderersEnabled(true);
    }

    private void SetRenderersEnabled(bool enabled) {
        blockRenderer.enabled = enabled;
        backRenderer.enabled = enabled;
        coverageRenderer.enabled = enabled;
        oreRenderer.enabled = enabled;
        liquidRenderer.enabled = enabled;
    }

    public void ShowGrid() {
        gridRenderer.enabled = true;
    }

    public void HideGrid() {
        gridRenderer.enabled = false;
    }
    #endregion

    #region Load & Save
    // Loads the chunk from the zone file or generates a new one (runs on the loading thread)
    public void Load() {
        // The same lock as SetPosition and Reload, so a load cannot write into arrays being
        // cleared for a new place.
        lock (this) {
            // May be queued twice (chunk reused before loading)
            if (loaded)
                return;
            // Read once so the whole load takes the same path even if the scene flag changes
            // meanwhile.
            bool inMapEditor = InMapEditor;

            if (inMapEditor) {
                OverlayEditorMap();
            } else if (!LoadFromZone()) {
                Generate();
                OverlayMaps();
                // A new chunk is not in the zone file yet
                needSave = true;
            }

            // Without this copy the first UpdateLiquidMass would see the two arrays differ and
            // replace the loaded liquid by the empty newLiquidMass.
            Array.Copy(liquidMass, newLiquidMass, liquidMass.Length);

            // All parts must be built once after a load; the caller reads these flags to run the
            // build methods.
            needUpdateCachedBlocks = true;
            needUpdateCachedBackBlocks = true;
            needRebuildLighting = true;
            needUpdateCollider = true;
            needUpdateLiquid = true;
            // Set last, so a chunk counted as loaded has its arrays and flags complete.
            loaded = true;
        }
    }

    private string ZonePath {
        get {
            // One zone file holds 64×64 chunks: chunk (130, 5) falls in zone "2-0", as 130 >> 6 =
            // 2 and 5 >> 6 = 0.
            return planet.dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Regions/" + planet.regionName + "/Zones/" + (chunkId.x >> 6) + "-" + (chunkId.y >> 6) + ".rf";
        }
    }

    /// <summary>
    /// Returns false, so Load generates the chunk, when the zone file, its table entry or the
    /// chunk's offset is missing.
    /// </summary>
    private bool LoadFromZone() {
        string zonePath = ZonePath;
        if (!File.Exists(zonePath))
            return false;

        // The file starts with a table of 4-byte offsets, one per chunk in x-major order; chunk
        // (130, 5) has entry ((2 * 64) + 5) * 4 = 532.
        int pointer = ((chunkId.x % 64) * 64 + (chunkId.y % 64)) * 4;
        byte[] data;

        // FileShare.ReadWrite lets the read go on while the file is open for writing elsewhere.
        using (FileStream regionFile = File.Open(zonePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
            using (BinaryReader reader = new BinaryReader(regionFile)) {
                if (regionFile.Length < pointer + 4)
                    return false;

                regionFile.Seek(pointer, SeekOrigin.Begin);
                int offset = reader.ReadInt32();
                // Offset 0 marks a chunk never saved to this zone.
                if (offset == 0)
                    return false;

                // At the offset: a ushort sector size, skipped, then a ushort byte length and the
                // chunk bytes.
                regionFile.Seek(offset, SeekOrigin.Begin);
                reader.ReadUInt16(); // Sector size
                int length = reader.ReadUInt16();
                data = reader.ReadBytes(length);
            }
        }

        // The order here must match Save: version byte, the four ushort layers in x-major order,
        // type and mass of the liquid per cell, then item and entity records.
        using (BinaryReader reader = new BinaryReader(new MemoryStream(data))) {
            reader.ReadByte(); // version
            ReadLayer(reader, blocks);
            ReadLayer(reader, backBlocks);
            ReadLayer(reader, coverages);
            ReadLayer(reader, ores);
            for (int x = 0; x < size; x++) {
                for (int y = 0; y < size; y++) {
                    liquidType[x, y] = (LiquidID)reader.ReadByte();
                    liquidMass[x, y] = reader.ReadUInt16();
                }
            }

            // Only stored here; the objects are made on the main thread by SpawnRecords inside
            // BuildCachedBlocks.
            itemRecords = ReadRecords(reader);
            entityRecords = ReadRecords(reader);
        }
        return true;
    }

    /// <summary>
    /// Each record is a byte x, a byte y, an int length and that many bytes, after a ushort count.
    /// </summary>
    private static List<CellRecord> ReadRecords(BinaryReader reader) {
        List<CellRecord> records = new List<CellRecord>();
        int count = reader.ReadUInt16();
        for (int i = 0; i < count; i++) {
            int x = reader.ReadByte();
            int y = reader.ReadByte();
            int length = reader.ReadInt32();
            records.Add(new CellRecord(x, y, reader.ReadBytes(length)));
        }
        return records;
    }

    // Chunk data for the zone file (runs on the saving thread)
    public byte[] Save() {
        // Cleared before writing, so a change made while writing sets needSave again and is saved
        // next time.
        needSave = false;
        savedWaitingToZone = true;

        // Local copies of the record lists: UnloadItems, UnloadEntities and SpawnRecords replace
        // the fields with new lists rather than editing them.
        List<CellRecord> records = itemRecords;
        List<CellRecord> entities = entityRecords;
        WorldItem[] liveItems = items.ToArray();

        using (MemoryStream stream = new MemoryStream()) {
            using (BinaryWriter writer = new BinaryWriter(stream)) {
                writer.Write(saveVersion);
                WriteLayer(writer, blocks);
                WriteLayer(writer, backBlocks);
                WriteLayer(writer, coverages);
                WriteLayer(writer, ores);
                for (int x = 0; x < size; x++) {
                    for (int y = 0; y < size; y++) {
                        writer.Write((byte)liquidType[x, y]);
                        writer.Write(liquidMass[x, y]);
                    }
                }

                // Item records not yet spawned and live items are written under one count, so on
                // loading both come back as records.
                writer.Write((ushort)(records.Count + liveItems.Length));
                for (int i = 0; i < records.Count; i++) {
                    WriteRecord(writer, records[i]);
                }
                for (int i = 0; i < liveItems.Length; i++) {
                    // Live items are stored at their cell with the bytes their own SaveToStream
                    // writes.
                    WriteRecord(writer, new CellRecord(liveItems[i].x, liveItems[i].y, ItemBytes(liveItems[i])));
                }

                writer.Write((ushort)entities.Count);
                for (int i = 0; i < entities.Count; i++) {
                    WriteRecord(writer, entities[i]);
                }
            }
            return stream.ToArray();
        }
    }

    private static void ReadLayer(BinaryReader reader, ushort[,] layer) {
        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                layer[x, y] = reader.ReadUInt16();
            }
        }
    }

    private static void WriteLayer(BinaryWriter writer, ushort[,] layer) {
        // x-major: the y index changes fastest, the same order ReadLayer uses.
        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                writer.Write(layer[x, y]);
            }
        }
    }

    private static void WriteRecord(BinaryWriter writer, CellRecord record) {
        // Cell coordinates are stored as bytes, enough for the 0..7 range of a chunk.
        writer.Write((byte)record.x);
        writer.Write((byte)record.y);
        writer.Write(record.data.Length);
        writer.Write(record.data);
    }

    private static byte[] ItemBytes(WorldItem worldItem) {
        using (MemoryStream stream = new MemoryStream()) {
            using (BinaryWriter writer = new BinaryWriter(stream)) {
                worldItem.SaveToStream(writer);
            }
            return stream.ToArray();
        }
    }

    // Stores the world items as data and destroys the objects (chunk leaving the active area)
    private void UnloadItems(bool keepRecords) {
        // With keepRecords false the unspawned item records are dropped as well.
        List<CellRecord> records = keepRecords ? new List<CellRecord>(itemRecords) : new List<CellRecord>();
        for (int i = 0; i < items.Count; i++) {
            WorldItem worldItem = items[i];
            // Skips items whose objects were already destroyed.
            if (!worldItem)
                continue;

            if (keepRecords)
                records.Add(new CellRecord(worldItem.x, worldItem.y, ItemBytes(worldItem)));
            // Clears the registered cells before destroying, so no cell keeps pointing to a dead
            // item.
            UnregisterItem(worldItem);
            Destroy(worldItem.gameObject);
        }
        items.Clear();
        itemRecords = records;
    }

    // Stores as records, and removes, the permanent NPCs standing in the chunk, and those it last stored that strayed
    // out of the loaded chunks (back where they were stored); they come back with the chunk
    private void UnloadEntities() {
        // In the editor entities come from the map and are destroyed by DestroyEditorEntities
        // instead.
        if (InMapEditor)
            return;
        List<CellRecord> records = new List<CellRecord>(entityRecords);
        List<Entity> entities = GameManager.Instance.Entities;
        for (int i = entities.Count - 1; i >= 0; i--) {
            NPC npc = entities[i].GetComponent<NPC>();
            // Only permanent NPCs are stored; other entities are left alone.
            if (!npc || !npc.isPermanent)
                continue;
            EntitySerializer serializer = entities[i].GetComponent<EntitySerializer>();
            // The NPC is stored by the cell it stands in. Outside this chunk, it is skipped if
            // that cell lies in a loaded chunk, as that chunk will store it; otherwise, if the
            // cell it was last stored at is in this chunk, it is stored there.
            Vector2i cell = planet.GetPlanetCoordinates(entities[i].transform.position);
            if (!Inside(cell)) {
                if (planet.GetChunkBlock(cell.x, cell.y).chunk || !Inside(serializer.planetPosition))
                    continue;
                cell = serializer.planetPosition;
            }
            serializer.planetPosition = cell;
            using (MemoryStream stream = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(stream)) {
                    serializer.SaveToStream(writer);
                }
                // Records hold cells relative to the chunk, so the chunk's planet origin is
                // subtracted.
                records.Add(new CellRecord(cell.x - PlanetX(0), cell.y - PlanetY(0), stream.ToArray()));
            }
            entities[i].Despawn();
            // The entity now exists only as a record, so the chunk must be saved.
            needSave = true;
        }
        entityRecords = records;
    }

    /// <summary>
    /// Whether a planet cell lies in this chunk's 8×8 square.
    /// </summary>
    private bool Inside(Vector2i cell) {
        return cell.x >= PlanetX(0) && cell.x < PlanetX(size) && cell.y >= PlanetY(0) && cell.y < PlanetY(size);
    }

    // Creates in the game the items and entities read by the loading thread
    private void SpawnRecords() {
        // The field is replaced before spawning, so records spawn once; WorldItem.LoadFromStream
        // receives this chunk and the cell.
        if (itemRecords.Count > 0) {
            List<CellRecord> records = itemRecords;
            itemRecords = new List<CellRecord>();
            for (int i = 0; i < records.Count; i++) {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(records[i].data))) {
                    WorldItem.LoadFromStream(this, records[i].x, records[i].y, reader);
                }
            }
        }

        bool inMapEditor = InMapEditor;
        // In the editor, entities are spawned only when none spawned from this chunk are alive, so
        // a rebuild of the blocks does not create them twice.
        if (entityRecords.Count > 0 && (!inMapEditor || editorEntities.Count == 0)) {
            List<CellRecord> records = entityRecords;
            // In the game map entities appear once (permanent NPCs are stored again when the chunk is freed); in the
            // editor they return when the chunk returns
            if (!inMapEditor) {
                entityRecords = new List<CellRecord>();
                // the zone must not keep them too
                needSave = true;
            }

            for (int i = 0; i < records.Count; i++) {
                SpawnEntity(records[i], inMapEditor);
            }
        }
    }

    /// <summary>
    /// The first ushort of the record is the entity's id in EntityDatabase; unknown ids are skipped
    /// and nothing is spawned.
    /// </summary>
    private void SpawnEntity(CellRecord record, bool inMapEditor) {
        using (BinaryReader reader = new BinaryReader(new MemoryStream(record.data))) {
            EntityData entityData;
            if (!EntityDatabase.Instance.entities.TryGetValue(reader.ReadUInt16(), out entityData))
                return;

            // The entity is placed at the lower-left corner of its cell, not at its center.
            Vector3 position = cachedPosition + new Vector3(record.x * blockSize, record.y * blockSize, 0f);
            Entity entity = Instantiate(entityData.prefab, position, Quaternion.identity);
            entity.entityData = entityData;

            EntitySerializer serializer = entity.GetComponent<EntitySerializer>();
            if (serializer)
                serializer.LoadFromStream(reader);
            // In the game it is where the entity was stored (the editor's position in a map)
            if (serializer && !inMapEditor)
                serializer.planetPosition = new Vector2i(PlanetX(record.x), PlanetY(record.y));

            if (inMapEditor) {
                // Editor entities are kept still and listed in the editor's entities, so they can
                // be edited and removed there.
                BaseMobAI mobAI = entity.GetComponent<BaseMobAI>();
                if (mobAI)
                    mobAI.enabled = false;
                MapEditor.MapEditorManager.Instance.entities.Add(entity.GetComponent<CharacterBounds>());
                editorEntities.Add(entity);
            }
        }
    }

    /// <summary>
    /// Removes from the editor's list first, then destroys, for each editor entity still alive.
    /// </summary>
    private void DestroyEditorEntities() {
        for (int i = 0; i < editorEntities.Count; i++) {
            if (!editorEntities[i])
                continue;
            MapEditor.MapEditorManager.Instance.entities.Remove(editorEntities[i].GetComponent<CharacterBounds>());
            Destroy(editorEntities[i].gameObject);
        }
        editorEntities.Clear();
    }
    #endregion

    #region Generation
    /// <summary>
    /// Planet column of a local column; chunk x 3, local 5 gives 3 * 8 + 5 = 29.
    /// </summary>
    private int PlanetX(int x) {
        return chunkId.x * size + x;
    }

    private int PlanetY(int y) {
        // Chunks below zero store the negative y in a ushort
        return (short)chunkId.y * size + y;
    }

    // Ground height at the column, blending the biomes near the borders
    private int SurfaceHeight(int px) {
        // Near a biome border the heights of the two biomes are blended: with blend 0.25 and
        // heights 110 and 118, Lerp gives 112 and the floor is 112.
        NearbyBiome nearby = planet.GetNearbyBiome(px);
        if (nearby.from != BiomeID.None) {
            return Mathf.FloorToInt(Mathf.Lerp(BiomeGeneration.SurfaceLayerIncludeLowLayer(nearby.from, px),
                BiomeGeneration.SurfaceLayerIncludeLowLayer(nearby.to, px), nearby.blend));
        }
        // Away from borders the biome at surface level picks the height.
        return Mathf.FloorToInt(BiomeGeneration.SurfaceLayerIncludeLowLayer(planet.GetBiome(px, planet.surfaceLevel), px));
    }

    // Generates the chunk's blocks from the planet seed
    private void Generate() {
        for (int x = 0; x < size; x++) {
            int px = PlanetX(x);
            int height = SurfaceHeight(px);
            // Soil depth is 4 plus a random seeded by the column alone, so every chunk in the
            // column agrees on it.
            int soilDepth = 4 + Utils.RandomRangeSeed(0, 3, Utils.ConvertToKeySigned(px, -1));

            for (int y = 0; y < size; y++) {
                int py = PlanetY(y);

                // Every cell below planet y 0 is stone, front and back.
                if (py < 0) {
                    blocks[x, y] = (ushort)BlockID.Stone;
                    backBlocks[x, y] = (ushort)BlockID.Stone;
                    continue;
                }
                // Cells above the surface stay air.
                if (py > height)
                    continue;

                BiomeID biome = planet.GetBiome(px, py);
                // depth 0 is the surface cell; below soilDepth cells are dirt, or sand in the
                // desert, and deeper ones stone.
                int depth = height - py;

                ushort material;
                if (depth < soilDepth)
                    material = (ushort)(biome == BiomeID.Desert ? BlockID.Sand : BlockID.Dirt);
                else
                    material = (ushort)BlockID.Stone;

                blocks[x, y] = material;
                // The surface cell gets no back block, so it has the sky behind it.
                if (depth > 0)
                    backBlocks[x, y] = material;

                // Only the surface cell gets a coverage: snow in tundra, else grass on dirt;
                // surface sand gets none.
                if (depth == 0) {
                    if (biome == BiomeID.Tundra)
                        coverages[x, y] = (ushort)CoverageID.SnowCoverage;
                    else if (material == (ushort)BlockID.Dirt)
                        coverages[x, y] = (ushort)CoverageID.Grass;
                }

                if (material == (ushort)BlockID.Stone) {
                    // Chance 0–2 gives coal at any depth; 3–4 gives iron only deeper than 20
                    // cells.
                    int chance = Utils.RandomRangeSeed(0, 100, Utils.ConvertToKeySigned(px, py));
                    if (chance < 3)
                        ores[x, y] = (ushort)OreID.Coal;
                    else if (chance < 5 && depth > 20)
                        ores[x, y] = (ushort)OreID.Iron;
                }
            }
        }
    }

    // Places the blocks of maps made in the editor over the generated terrain
    private void OverlayMaps() {
        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                MapBlockData data;
                // Only cells the planet has map data for are overwritten; the rest keep the
                // generated terrain.
                if (planet.TryGetMapData(new Vector2i(PlanetX(x), PlanetY(y)), out data))
                    ApplyMapData(x, y, data, false);
            }
        }
    }

    /// <summary>
    /// In the editor, the map being edited is the only source: nothing is generated.
    /// </summary>
    private void OverlayEditorMap() {
        MapEditor.Map map = MapEditor.MapEditorManager.Instance.map;
        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                MapBlockData data;
                if (map.map.TryGetValue(map.PlanetCoordToMapKey(new Vector2i(PlanetX(x), PlanetY(y))), out data))
                    ApplyMapData(x, y, data, true);
            }
        }
    }

    private void ApplyMapData(int x, int y, MapBlockData data, bool inMapEditor) {
        // In the game the Spawner only marks the entity, it is not terrain
        blocks[x, y] = (!inMapEditor && data.block == (ushort)BlockID.Spawner) ? (ushort)0 : data.block;
        backBlocks[x, y] = data.backBlock;
        coverages[x, y] = data.coverage;
        ores[x, y] = data.ore;
        liquidType[x, y] = data.liquid;
        liquidMass[x, y] = data.liquidMass;

        // Items and entities in the map become records, spawned later like those of a zone file.
        if (data.item != null && data.item.Length > 0)
            itemRecords.Add(new CellRecord(x, y, data.item));
        if (data.entity != null && data.entity.Length > 0)
            entityRecords.Add(new CellRecord(x, y, data.entity));
    }
    #endregion

    #region Cells
    /// <summary>
    /// These getters take local cells only; neighbours outside the chunk are read through the
    /// planet.
    /// </summary>
    public ushort GetBlock(int x, int y) {
        return blocks[x, y];
    }

    public ushort GetBackBlock(int x, int y) {
        return backBlocks[x, y];
    }

    public ushort GetOre(int x, int y) {
        return ores[x, y];
    }

    public ushort GetCoverage(int x, int y) {
        return coverages[x, y];
    }

    /// <summary>
    /// Null for empty cells, unknown ids and items that are not blocks.
    /// </summary>
    private static Block GetBlockItem(ushort id) {
        Item item;
        if (id == 0 || !ItemDatabase.Instance.items.TryGetValue(id, out item))
            return null;
        return item as Block;
    }

    /// <summary>
    /// Front changes also need the collider rebuilt; back changes only the back mesh.
    /// </summary>
    private void MarkBlocksChanged(bool isBack, bool updateLight) {
        MarkToSave();
        if (isBack) {
            needUpdateCachedBackBlocks = true;
        } else {
            needUpdateCachedBlocks = true;
            needUpdateCollider = true;
        }
        if (updateLight)
            needRebuildLighting = true;
    }

    /// <summary>
    /// A front cell must be empty and not used by a world item; a back cell must be empty.
    /// </summary>
    public bool CanPlaceBlock(int x, int y, bool isBack) {
        if (isBack) {
            if (backBlocks[x, y] != 0)
                return false;
        } else {
            if (blocks[x, y] != 0 || registeredBlocks[x, y].type != BlockType.None)
                return false;
        }

        // Must touch some block (front or back)
        if (blocks[x, y] != 0 || backBlocks[x, y] != 0)
            return true;
        // Otherwise any of the four neighbours, front or back, possibly in another chunk.
        return HasNeighbourBlock(x, y, false) || HasNeighbourBlock(x, y, true);
    }

    private bool HasNeighbourBlock(int x, int y, bool isBack) {
        // Greater than 0 skips air and the None value the planet returns for chunks not loaded.
        return planet.GetBlock(this, x + 1, y, isBack) > 0 || planet.GetBlock(this, x - 1, y, isBack) > 0 ||
               planet.GetBlock(this, x, y + 1, isBack) > 0 || planet.GetBlock(this, x, y - 1, isBack) > 0;
    }

    public bool SetBlock(int x, int y, BlockID id, bool isBack = false, bool replace = false, bool updateLight = true) {
        // Air or None removes the block, without a pickup.
        if (id <= 0)
            return RemoveBlock(x, y, isBack, false);

        ushort[,] layer = isBack ? backBlocks : blocks;
        // An occupied cell is only replaced when replace is set and the block is not protected.
        if (layer[x, y] != 0) {
            if (!replace || IsIndestructibleBlock(x, y, isBack))
                return false;
        }
        if (!isBack && registeredBlocks[x, y].type != BlockType.None)
            return false;

        bool replaced = layer[x, y] != 0;
        layer[x, y] = (ushort)id;

        if (!isBack) {
            // A replaced front block loses its ore and coverage, as they belonged to the old one.
            if (replaced) {
                ores[x, y] = 0;
                coverages[x, y] = 0;
            }
            // The new block removes the liquid and the coverage of the block below
            if (liquidMass[x, y] > 0) {
                liquidMass[x, y] = 0;
                newLiquidMass[x, y] = 0;
                liquidType[x, y] = LiquidID.None;
                needUpdateLiquid = true;
            }
            // The coverage on the block below (grass, snow) cannot stay under a new block.
            planet.RemoveCoverageIfFound(this, x, y - 1);
        }

        MarkBlocksChanged(isBack, updateLight);

        Block block = GetBlockItem((ushort)id);
        // No sound in the editor, where blocks are painted.
        if (block != null && block.putSound && !InMapEditor && AudioManager.Instance)
            AudioManager.Instance.Spawn(block.putSound, CellCenter(x, y)).Play();
        return true;
    }

    /// <summary>
    /// Returns false for an empty or protected cell; otherwise empties it, drops a pickup if asked
    /// and marks the chunk changed.
    /// </summary>
    public bool RemoveBlock(int x, int y, bool isBack = false, bool generatePickup = true) {
        ushort[,] layer = isBack ? backBlocks : blocks;
        ushort id = layer[x, y];
        if (id == 0 || IsIndestructibleBlock(x, y, isBack))
            return false;

        layer[x, y] = 0;
        ushort dropId = id;
        // A front block with ore drops the ore instead of the block.
        if (!isBack) {
            if (ores[x, y] != 0) {
                dropId = ores[x, y];
                ores[x, y] = 0;
            }
            planet.RemoveCoverageIfFound(this, x, y);
        }

        // The crack is returned only if it is on exactly this cell and layer.
        if (crack != null && crack.chunk == this && crack.x == x && crack.y == y && crack.isBack == isBack) {
            GameManager.Instance.BlockCrackPool = crack;
            crack = null;
        }

        Item drop;
        // The pickup is looked up in ItemDatabase by the dropped id; without a match nothing
        // drops.
        if (generatePickup && !InMapEditor && ItemDatabase.Instance.items.TryGetValue(dropId, out drop))
            SpawnPickup(drop, CellCenter(x, y));

        MarkBlocksChanged(isBack, true);

        // Items that were resting on this block
        planet.RemoveItemIfNeeded(this, x, y, isBack);
        return true;
    }

    public void SetOre(int x, int y, ushort id) {
        ores[x, y] = id;
        MarkBlocksChanged(false, false);
    }

    /// <summary>
    /// Coverage ids share the ushort space of the item database, as BuildCachedBlocks looks them up
    /// there.
    /// </summary>
    public void SetCoverage(int x, int y, CoverageID id) {
        SetCoverage(x, y, (ushort)id);
    }

    public void SetCoverage(int x, int y, ushort id) {
        coverages[x, y] = id;
        MarkToSave();
        // Coverages are drawn in the front pass, so only the cached front blocks are rebuilt.
        needUpdateCachedBlocks = true;
    }

    // Grass grows on uncovered dirt next to grass
    public void SpreadGrass() {
        // Runs only on chunks with data and built meshes.
        if (!loaded || !rendered)
            return;

        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                if (blocks[x, y] != (ushort)BlockID.Dirt || coverages[x, y] != 0)
                    continue;
                // The cell above must be air, possibly in the next chunk.
                if (planet.GetBlock(this, x, y + 1) != BlockID.Air)
                    continue;
                // Each candidate cell has a 10% chance per call to be tested.
                if (UnityEngine.Random.value > 0.1f)
                    continue;

                bool grassNear = false;
                for (int i = -1; i <= 1 && !grassNear; i++) {
                    for (int j = -1; j <= 1; j++) {
                        // Any of the eight neighbours with grass lets the grass spread.
                        if ((i != 0 || j != 0) && planet.GetCoverage(this, x + i, y + j) == CoverageID.Grass) {
                            grassNear = true;
                            break;
                        }
                    }
                }
                if (grassNear)
                    SetCoverage(x, y, CoverageID.Grass);
            }
        }
    }

    /// <summary>
    /// Cell (2, 3) has its center 1.25, 1.75 units from the chunk's corner.
    /// </summary>
    private Vector3 CellCenter(int x, int y) {
        return cachedPosition + new Vector3(x * blockSize + blockSize * 0.5f, y * blockSize + blockSize * 0.5f, 0f);
    }

    private void SpawnPickup(Item item, Vector3 position) {
        GameObject obj = Instantiate(GameManager.Instance.pickupBlock, position, Quaternion.identity);
        obj.GetComponent<Pickup>().Item = ItemFactory.CreateFromItem(item);
    }

    public void SpawnBlockOrItemParticleAndSound(int x, int y, bool isBack) {
        // World items do their own effects when damaged
        if (!isBack && registeredBlocks[x, y].type != BlockType.None)
            return;

        Block block = GetBlockItem(isBack ? backBlocks[x, y] : blocks[x, y]);
        if (block == null)
            return;

        Vector3 position = CellCenter(x, y);
        if (block.hitParticles && ParticleManager.isActive)
            ParticleManager.Instance.Spawn(block.hitParticles, position).Emit();
        if (block.hitSound && AudioManager.Instance)
            AudioManager.Instance.Spawn(block.hitSound, position).Play();
    }

    // Damage from a tool: to the world item registered in the cell or to the block (with a crack)
    public void DamageBlock(float strength, int x, int y, int facingDirection, bool isBack) {
        // A front cell held by a world item sends the damage to the item instead of the block.
        if (!isBack && registeredBlocks[x, y].type != BlockType.None) {
            WorldItem worldItem = registeredBlocks[x, y].worldItem;
            if (worldItem) {
                MarkToSave();
                worldItem.Damage(strength, facingDirection);
            }
            return;
        }

        Block block = GetBlockItem(isBack ? backBlocks[x, y] : blocks[x, y]);
        // Protected blocks and empty cells take no damage and show no crack.
        if (block == null || IsIndestructibleBlock(x, y, isBack))
            return;

        // A hit on another cell, layer or chunk gives back the old crack, if this chunk holds it,
        // and takes one from the pool.
        if (crack == null || crack.chunk != this || crack.x != x || crack.y != y || crack.isBack != isBack) {
            if (crack != null && crack.chunk == this)
                GameManager.Instance.BlockCrackPool = crack;
            crack = GameManager.Instance.BlockCrackPool;
            crack.ShowCrack(this, x, y, isBack);
        }

        // Damage adds up until it reaches the block's resistance: resistance 10 and strength 4
        // shows 0.4, then 0.8, and the third hit (12) removes the block with a pickup.
        crack.damage += strength;
        if (crack.damage >= block.resistance) {
            RemoveBlock(x, y, isBack, true);
        } else {
            crack.SetProgress(crack.damage / block.resistance);
        }
    }
    #endregion

    #region World items
    // The world items grow as the game time goes on; from the end, as an item that grows goes to the end of the list
    private void Update() {
        if (InMapEditor)
            return;
        for (int i = items.Count - 1; i >= 0; i--) {
            items[i].GrowCheck();
        }
    }

    public WorldItem SetItem(int x, int y, Misc item, bool checkMarking = true, SideDirection side = SideDirection.Left, bool placedByPlayer = true, bool markToSave = true, bool checkLiquid = true) {
        // Null when nothing can be placed: no item, no prefab, occupied cells or needed blocks
        // missing.
        if (item == null || item.prefab == null)
            return null;

        if (checkMarking) {
            if (!CheckMarkedBlocks(item.markedBlocks, x, y) || CheckNeededBlocks(item.neededBlocks, x, y) == -1)
                return null;
        }

        GameObject obj = Instantiate(item.prefab);
        WorldItem worldItem = obj.GetComponent<WorldItem>();
        // The item is listed and its cells marked before Init, so Init already finds it
        // registered.
        items.Add(worldItem);

        BlockItemMarked mark = new BlockItemMarked();
        mark.type = BlockType.WorldItem;
        mark.worldItem = worldItem;
        // Marked cells are offsets from (x, y) and can fall in a neighbouring chunk, so they are
        // set through the planet.
        for (int i = 0; i < item.markedBlocks.Count; i++) {
            planet.SetRegisteredBlock(this, x + item.markedBlocks[i].x, y + item.markedBlocks[i].y, mark);
        }

        worldItem.Init(this, x, y, item, side);
        // true keeps the world position Init gave it.
        obj.transform.SetParent(transform, true);

        if (markToSave)
            MarkToSave();

        // Water puts out what is lit
        if (checkLiquid && liquidMass[x, y] > 0 && worldItem.LightsOnWater())
            worldItem.Deactivate();

        return worldItem;
    }

    /// <summary>
    /// Unregisters the cells before worldItem.Removed runs; destroying an item always marks the
    /// chunk to save.
    /// </summary>
    public void RemoveItem(WorldItem worldItem, bool generatePickup, bool destroy, bool markToSave = false) {
        items.Remove(worldItem);
        UnregisterItem(worldItem);

        if (markToSave || destroy)
            MarkToSave();

        worldItem.Removed(generatePickup, destroy);
    }

    /// <summary>
    /// A cell is cleared only if it still points to this item, so a newer item in the same cell
    /// keeps its mark.
    /// </summary>
    private void UnregisterItem(WorldItem worldItem) {
        for (int i = 0; i < worldItem.misc.markedBlocks.Count; i++) {
            int x = worldItem.x + worldItem.misc.markedBlocks[i].x;
            int y = worldItem.y + worldItem.misc.markedBlocks[i].y;
            if (planet.GetRegisteredBlock(this, x, y).worldItem == worldItem)
                planet.SetRegisteredBlock(this, x, y, new BlockItemMarked());
        }
    }

    // The cells the item occupies are free (air, no other item)
    public bool CheckMarkedBlocks(List<MarkedBlock> markedBlocks, int x, int y, WorldItem ignore = null) {
        // Each offset cell, possibly in another chunk, must be air and either unmarked or marked
        // by the ignored item.
        for (int i = 0; i < markedBlocks.Count; i++) {
            int mx = x + markedBlocks[i].x;
            int my = y + markedBlocks[i].y;

            if (planet.GetBlock(this, mx, my) != BlockID.Air)
                return false;

            BlockItemMarked mark = planet.GetRegisteredBlock(this, mx, my);
            if (mark.type != BlockType.None && (ignore == null || mark.worldItem != ignore))
                return false;
        }
        return true;
    }

    // Index of the needed block set that is complete, -1 if none
    public int CheckNeededBlocks(List<NeededSet> neededBlocks, int x, int y) {
        // No sets means nothing is needed: 0 stands for success.
        if (neededBlocks.Count == 0)
            return 0;

        for (int i = 0; i < neededBlocks.Count; i++) {
            NeededSet set = neededBlocks[i];
            bool ok = true;
            for (int j = 0; j < set.neededSet.Count && ok; j++) {
                NeededBlock needed = set.neededSet[j];
                int nx = x + needed.x;
                int ny = y + needed.y;
                // Back types check the back layer; the others check the front layer and, if the
                // set asks, its coverage.
                bool isBack = needed.type == NeededType.BackNeeded || needed.type == NeededType.BackNeededIndestructible;

                if (planet.GetBlock(this, nx, ny, isBack) <= 0)
                    ok = false;
                else if (!isBack && set.neededCoverage != CoverageID.None && planet.GetCoverage(this, nx, ny) != set.neededCoverage)
                    ok = false;
            }
            // The first complete set wins; its index is returned.
            if (ok)
                return i;
        }
        return -1;
    }

    public void AddIndestructibleBlock(WorldItem worldItem, int x, int y, bool isBack) {
        // A cell can be listed more than once, by several items; RemoveIndestructibleBlock removes
        // one entry per call.
        indestructibleBlocks.Add(new IndestructibleBlock(worldItem, x, y, isBack));
    }

    public void RemoveIndestructibleBlock(WorldItem worldItem, int x, int y, bool isBack) {
        for (int i = 0; i < indestructibleBlocks.Count; i++) {
            IndestructibleBlock block = indestructibleBlocks[i];
            if (block.worldItem == worldItem && block.x == x && block.y == y && block.isBack == isBack) {
                indestructibleBlocks.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Any entry for the cell and layer protects it, whichever item added it.
    /// </summary>
    public bool IsIndestructibleBlock(int x, int y, bool isBack) {
        for (int i = 0; i < indestructibleBlocks.Count; i++) {
            IndestructibleBlock block = indestructibleBlocks[i];
            if (block.x == x && block.y == y && block.isBack == isBack)
                return true;
        }
        return false;
    }
    #endregion

    #region Liquids
    public bool SetLiquid(int x, int y, LiquidID type, ushort quantity) {
        // Liquid can sit in empty cells and in Spawner cells.
        if (blocks[x, y] != 0 && blocks[x, y] != (ushort)BlockID.Spawner)
            return false;

        // Both mass arrays are written so UpdateLiquidMass does not undo the change.
        liquidType[x, y] = quantity > 0 ? type : LiquidID.None;
        liquidMass[x, y] = quantity;
        newLiquidMass[x, y] = quantity;
        needUpdateLiquid = true;
        MarkToSave();
        return true;
    }

    public void AddLiquid(int x, int y, LiquidID type, ushort quantity) {
        // Liquids never mix: a cell holding another liquid is left as it is.
        if (blocks[x, y] != 0 || (liquidType[x, y] != LiquidID.None && liquidType[x, y] != type))
            return;

        liquidType[x, y] = type;
        liquidMass[x, y] += quantity;
        newLiquidMass[x, y] += quantity;
        needUpdateLiquid = true;
        MarkToSave();
    }

    // How much the lower block holds when the two together have total
    private static float StableState(float total) {
        if (total <= maxMass)
            return maxMass;
        if (total < 2 * maxMass + maxCompress)
            return (maxMass * maxMass + total * maxCompress) / (maxMass + maxCompress);
        return (total + maxCompress) / 2f;
    }

    /// <summary>
    /// The target must be air or Spawner (None from an unloaded chunk fails) and hold no liquid or
    /// the same one.
    /// </summary>
    private bool CanFlowTo(int x, int y, LiquidID type) {
        // None: chunk not loaded
        BlockID block = planet.GetBlock(this, x, y);
        if (block != BlockID.Air && block != BlockID.Spawner)
            return false;
        LiquidID other = planet.GetLiquid(this, x, y).id;
        return other == LiquidID.None || other == type;
    }

    // Never takes more than the cell has (newLiquidMass is ushort)
    private static ushort Flow(float flow, float remaining) {
        // Example: a wish of 70 with 60 left gives 60; the cast to ushort drops fractions.
        return (ushort)Mathf.Clamp(flow, 0f, Mathf.Min(maxMass, remaining));
    }

    // Sideways: a quarter of the difference, at least 1; a difference of 1 stays put to avoid oscillating
    private static float SideFlow(float mass, float other) {
        // Mass 50 beside 10: difference 40, a quarter is 10. Difference 3: Floor gives 0, raised
        // to 1. Difference 1: nothing.
        float difference = mass - other;
        return difference > minFlow ? Mathf.Max(1f, Mathf.Floor(difference / 4f)) : 0f;
    }

    // Liquid automaton: flows down, spreads sideways and rises when compressed
    public void FlowLiquid() {
        // Each cell tries in order down, left, right and up; each step only moves what is left
        // after the ones before.
        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                if (liquidMass[x, y] == 0 || liquidType[x, y] == LiquidID.None)
                    continue;

                LiquidID type = liquidType[x, y];
                float remaining = liquidMass[x, y];
                ushort flow;

                // Down
                if (CanFlowTo(x, y - 1, type)) {
                    float below = planet.GetLiquid(this, x, y - 1).mass;
                    flow = Flow(StableState(remaining + below) - below, remaining);
                    if (flow > 0) {
                        // Moves the mass through the planet, as the target cell may be in another
                        // chunk.
                        planet.FlowLiquidMass(this, x, y - 1, x, y, flow);
                        remaining -= flow;
                    }
                }
                if (remaining <= 0)
                    continue;

                // Left
                if (CanFlowTo(x - 1, y, type)) {
                    // Sideways flow compares the cell's mass before this step, not what is left,
                    // and is clamped to what is left.
                    flow = Flow(SideFlow(liquidMass[x, y], planet.GetLiquid(this, x - 1, y).mass), remaining);
                    if (flow > 0) {
                        planet.FlowLiquidMass(this, x - 1, y, x, y, flow);
                        remaining -= flow;
                    }
                }
                if (remaining <= 0)
                    continue;

                // Right
                if (CanFlowTo(x + 1, y, type)) {
                    flow = Flow(SideFlow(liquidMass[x, y], planet.GetLiquid(this, x + 1, y).mass), remaining);
                    if (flow > 0) {
                        planet.FlowLiquidMass(this, x + 1, y, x, y, flow);
                        remaining -= flow;
                    }
                }
                if (remaining <= 0)
                    continue;

                // Up
                if (CanFlowTo(x, y + 1, type)) {
                    float above = planet.GetLiquid(this, x, y + 1).mass;
                    // Up flow pushes out what is over the stable state: 150 with nothing above
                    // keeps ≈ 100.98 and moves 49.
                    flow = Flow(remaining - StableState(remaining + above), remaining);
                    if (flow > 0)
                        planet.FlowLiquidMass(this, x, y + 1, x, y, flow);
                }
            }
        }
    }

    /// <summary>
    /// Runs after FlowLiquid: copies the flow results into liquidMass and clears the type of
    /// emptied cells.
    /// </summary>
    public void UpdateLiquidMass() {
        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                if (liquidMass[x, y] != newLiquidMass[x, y]) {
                    liquidMass[x, y] = newLiquidMass[x, y];
                    needUpdateLiquid = true;
                    MarkToSave();
                }
                if (liquidMass[x, y] == 0)
                    liquidType[x, y] = LiquidID.None;
            }
        }
    }

    // Liquid mesh: one quad per cell, height by mass
    public void UpdateLiquid() {
        // A new MeshData each call, as the liquid has no cached data.
        MeshData data = new MeshData();
        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                if (liquidMass[x, y] == 0)
                    continue;

                float height = Mathf.Clamp01(Utils.Normalize(liquidMass[x, y], 0, maxMass)) * blockSize;
                // With liquid above, the cell is drawn full height so a column shows no gaps.
                if (planet.GetLiquid(this, x, y + 1).mass > 0)
                    height = blockSize;
                data.AddQuad(x * blockSize, y * blockSize, blockSize, height, 0f, new UV());
            }
        }
        data.Apply(liquidMesh);
        needUpdateLiquid = false;
    }
    #endregion

    #region Mesh & Collider
    // Quads of the front blocks, coverages and ores (and creates the items that came from loading)
    public void BuildCachedBlocks() {
        // Spawning runs here because objects can only be made on the main thread, which builds the
        // blocks.
        SpawnRecords();

        blockData.Clear();
        coverageData.Clear();
        oreData.Clear();
        List<int> cells = new List<int>();

        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                Block block = GetBlockItem(blocks[x, y]);
                if (block != null) {
                    // Platforms are pushed 6 units back from solid blocks; within each kind, a
                    // higher orderId is drawn nearer.
                    float z = block.platform ? -block.orderId * 0.01f + 5.005f : -block.orderId * 0.01f - 0.995f;
                    blockData.AddQuad(x * blockSize, y * blockSize, blockSize, blockSize, z, CenterUV(block, x, y));
                    // Cell (3, 5) is stored as 3 * 8 + 5 = 29, decoded by QuadColors as 29 / 8 = 3
                    // and 29 % 8 = 5.
                    cells.Add(x * size + y);
                }

                Item item;
                if (coverages[x, y] != 0 && ItemDatabase.Instance.items.TryGetValue(coverages[x, y], out item) && item is Coverage) {
                    Coverage coverage = (Coverage)item;
                    // A coverage taller or shorter than a block: a height of 32 pixels gives 32 *
                    // 0.5 / 64 = 0.25 units; 0 means full block.
                    float height = coverage.tC.height > 0 ? coverage.tC.height * blockSize / uvDivider : blockSize;
                    coverageData.AddQuad(x * blockSize, y * blockSize + coverage.offset, blockSize, height, 0f, coverage.tC);
                }

                if (ores[x, y] != 0 && ItemDatabase.Instance.items.TryGetValue(ores[x, y], out item) && item is Ore) {
                    Ore ore = (Ore)item;
                    UV uv = new UV();
                    if (ore.tC != null && ore.tC.Length > 0)
                        uv = ore.tC[Utils.RandomRangeSeed(0, ore.tC.Length, Utils.ConvertToKeySigned(PlanetX(x), PlanetY(y)))];
                    oreData.AddQuad(x * blockSize, y * blockSize, blockSize, blockSize, 0f, uv);
                }
            }
        }

        blockQuadCells = cells.ToArray();
        needUpdateCachedBlocks = false;
        // The quads are ready but not yet in the mesh; BuildMesh does that.
        needUpdateBlocks = true;
        rendered = true;
    }

    /// <summary>
    /// Like BuildCachedBlocks but for the back layer only, with no coverages, ores or records.
    /// </summary>
    public void BuildCachedBackBlocks() {
        backData.Clear();
        List<int> cells = new List<int>();

        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                Block block = GetBlockItem(backBlocks[x, y]);
                if (block == null)
                    continue;

                float z = block.platform ? -block.orderId * 0.01f + 5.005f : -block.orderId * 0.01f - 0.995f;
                backData.AddQuad(x * blockSize, y * blockSize, blockSize, blockSize, z, CenterUV(block, x, y));
                cells.Add(x * size + y);
            }
        }

        backQuadCells = cells.ToArray();
        needUpdateCachedBackBlocks = false;
        needUpdateBackBlocks = true;
    }

    // Center variation: random per cell or checkered, as in PlaceMark
    private UV CenterUV(Block block, int x, int y) {
        // No texture gives an empty UV; one texture is used everywhere.
        if (block.tC == null || block.tC.Length == 0)
            return new UV();
        if (block.tC.Length == 1)
            return block.tC[0];

        int px = PlanetX(x);
        int py = PlanetY(y);
        if (block.placementPatter == PlacementPattern.Random)
            return block.tC[Utils.RandomRangeSeed(0, block.tC.Length, Utils.ConvertToKeySigned(px, py))];
        // Checkered: an even px + py sum takes the first texture, any other the second.
        return block.tC[(px + py) % 2 == 0 ? 0 : 1];
    }

    // Passes the quads to the meshes (front, back, coverage and ore)
    public void BuildMesh() {
        blockData.Apply(blockMesh);
        backData.Apply(backMesh);
        coverageData.Apply(coverageMesh);
        oreData.Apply(oreMesh);
        // Counts kept to check the light colors against in ApplyFinalColors.
        blockMeshVertexCount = blockData.VertexCount;
        backMeshVertexCount = backData.VertexCount;

        needUpdateBlocks = false;
        needUpdateBackBlocks = false;
        // Colors computed for the previous mesh no longer fit; ApplyFinalColors waits for the next
        // CalculateFinalColors.
        finalColorsReady = false;
    }

    // 2D colliders: one box per run of blocks in the row; platforms on another layer
    public void BuildCollider() {
        int solidCount = 0;
        int platformCount = 0;

        // Each row is scanned left to right; neighbouring blocks merge into one box while they
        // share the platform kind.
        for (int y = 0; y < size; y++) {
            int x = 0;
            while (x < size) {
                Block block = GetBlockItem(blocks[x, y]);
                if (block == null) {
                    x++;
                    continue;
                }

                bool platform = block.platform;
                int start = x;
                x++;
                while (x < size) {
                    Block next = GetBlockItem(blocks[x, y]);
                    if (next == null || next.platform != platform)
                        break;
                    x++;
                }

                GameObject owner = platform ? platformColliders : solidColliders;
                int index = platform ? platformCount++ : solidCount++;
                // Boxes from the previous build are reused in order; new ones are added only when
                // more are needed.
                BoxCollider2D box = GetCollider(owner, index);
                // Example: blocks in columns 0 and 1 of row 2 give a box 1 unit wide centered at x
                // 0.5, y 1.25.
                box.size = new Vector2((x - start) * blockSize, blockSize);
                box.offset = new Vector2((start + x) * blockSize * 0.5f, y * blockSize + blockSize * 0.5f);
            }
        }

        // Boxes past the count used this time are disabled, not destroyed.
        ClearColliders(solidColliders, solidCount);
        ClearColliders(platformColliders, platformCount);
        needUpdateCollider = false;
    }

    private static BoxCollider2D GetCollider(GameObject owner, int index) {
        BoxCollider2D[] boxes = owner.GetComponents<BoxCollider2D>();
        // Every call reads all the owner's boxes again; index is at most their count, so at most
        // one is added.
        BoxCollider2D box = index < boxes.Length ? boxes[index] : owner.AddComponent<BoxCollider2D>();
        box.enabled = true;
        return box;
    }

    private static void ClearColliders(GameObject owner, int used) {
        BoxCollider2D[] boxes = owner.GetComponents<BoxCollider2D>();
        for (int i = used; i < boxes.Length; i++) {
            boxes[i].enabled = false;
        }
    }
    #endregion

    #region Lighting
    public Color GetLightColor(int x, int y) {
        return lightColors[x, y];
    }

    public void SetLightColor(int x, int y, Color color) {
        lightColors[x, y] = color;
    }

    // Chunk lights: ambient in cells open to the sky, artificial in blocks that emit light
    public void BuildDefaultLighting() {
        // Built into new collections and then swapped in, as the light thread may read the old
        // ones.
        Dictionary<int, AmbientLight> ambient = new Dictionary<int, AmbientLight>();
        List<ArtificialLight> artificial = new List<ArtificialLight>();

        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                // A cell with no front and no back block is open to the sky and becomes an ambient
                // light.
                if (blocks[x, y] == 0 && backBlocks[x, y] == 0) {
                    ambient.Add(Utils.ConvertToKey(x, y), new AmbientLight(this, new Vector2(x, y)));
                    continue;
                }

                Block block = GetBlockItem(blocks[x, y]);
                // A block that emits light becomes an artificial light with the block's color and
                // strength.
                if (block != null && block.lightEmission > 0)
                    artificial.Add(new ArtificialLight(this, x, y, block.lightEmissionColor, block.lightEmission));
            }
        }

        ambientLightRegistry = ambient;
        lightRegistry = artificial;
        needRebuildLighting = false;
    }

    public void ResetLighting() {
        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                // Alpha 0 too, which ApplyAmbientColors uses as intensity.
                lightColors[x, y] = new Color(0f, 0f, 0f, 0f);
            }
        }
    }

    // Cells open to the sky get the full ambient light, the others the color times the intensity
    public void ApplyAmbientColors() {
        Dictionary<int, AmbientLight> ambient = ambientLightRegistry;
        Color ambientColor = LightingManager.Instance.ambientLightColor;

        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                if (ambient.ContainsKey(Utils.ConvertToKey(x, y))) {
                    // Open cells take the ambient color at full alpha, whatever they held.
                    lightColors[x, y] = new Color(ambientColor.r, ambientColor.g, ambientColor.b, 1f);
                } else {
                    Color c = lightColors[x, y];
                    // Other cells have their color multiplied by its alpha: (1, 0.5, 0, 0.5)
                    // becomes (0.5, 0.25, 0, 0.5).
                    lightColors[x, y] = new Color(c.r * c.a, c.g * c.a, c.b * c.a, c.a);
                }
            }
        }
    }

    // Smooths the light with the average of the neighboring cells
    public void AverageColors() {
        Color[,] averaged = new Color[size, size];
        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                // The cell counts twice; a corner cell with two neighbours inside the chunk
                // divides by 4, an inner one by 6.
                Color sum = lightColors[x, y] * 2f;
                float count = 2f;
                AddNeighbourLight(x + 1, y, ref sum, ref count);
                AddNeighbourLight(x - 1, y, ref sum, ref count);
                AddNeighbourLight(x, y + 1, ref sum, ref count);
                AddNeighbourLight(x, y - 1, ref sum, ref count);
                averaged[x, y] = sum / count;
            }
        }
        // Written into a new array so every cell averages the values from before the pass.
        lightColors = averaged;
    }

    private void AddNeighbourLight(int x, int y, ref Color sum, ref float count) {
        // Neighbours outside the chunk are not counted.
        if (x < 0 || x >= size || y < 0 || y >= size)
            return;
        sum += lightColors[x, y];
        count++;
    }

    // Mesh vertex colors from the light of each cell (light thread)
    public void CalculateFinalColors() {
        // Each quad gets its cell's light on all four vertices, at full alpha.
        finalBlockColors = QuadColors(blockQuadCells);
        finalBackColors = QuadColors(backQuadCells);
        finalColorsReady = true;
    }

    private Color[] QuadColors(int[] quadCells) {
        Color[] colors = new Color[quadCells.Length * 4];
        for (int i = 0; i < quadCells.Length; i++) {
            Color light = lightColors[quadCells[i] / size, quadCells[i] % size];
            Color color = new Color(light.r, light.g, light.b, 1f);
            for (int v = 0; v < 4; v++) {
                colors[i * 4 + v] = color;
            }
        }
        return colors;
    }

    // Applies the colors to the meshes (main thread)
    public void ApplyFinalColors() {
        // Nothing is applied until CalculateFinalColors has run since the last BuildMesh.
        if (!finalColorsReady)
            return;

        // Applied only when the count matches the mesh's vertices; otherwise it waits for colors
        // of the current mesh.
        if (finalBlockColors.Length == blockMeshVertexCount)
            blockMesh.colors = finalBlockColors;
        if (finalBackColors.Length == backMeshVertexCount)
            backMesh.colors = finalBackColors;
    }
    #endregion

    #region Types
    /// <summary>
    /// A cell and the bytes of an item or entity stored there, relative to the chunk.
    /// </summary>
    private struct CellRecord {
        public int x;
        public int y;
        public byte[] data;

        public CellRecord(int x, int y, byte[] data) {
            this.x = x;
            this.y = y;
            this.data = data;
        }
    }

    /// <summary>
    /// A cell in one layer that a world item keeps from being broken or replaced.
    /// </summary>
    private struct IndestructibleBlock {
        public WorldItem worldItem;
        public int x;
        public int y;
        public bool isBack;

        public IndestructibleBlock(WorldItem worldItem, int x, int y, bool isBack) {
            this.worldItem = worldItem;
            this.x = x;
            this.y = y;
            this.isBack = isBack;
        }
    }

    /// <summary>
    /// Quads kept as lists, so Apply gives them to a Unity mesh in one step.
    /// </summary>
    private class MeshData {
        private readonly List<Vector3> vertices = new List<Vector3>();
        private readonly List<int> triangles = new List<int>();
        private readonly List<Vector2> uvs = new List<Vector2>();

        public int VertexCount {
            get { return vertices.Count; }
        }

        public void Clear() {
            vertices.Clear();
            triangles.Clear();
            uvs.Clear();
        }

        /// <summary>
        /// Vertices go bottom-left, bottom-right, top-left, top-right; the two triangles are (0, 2,
        /// 1) and (2, 3, 1) of those four, with the quad's four UV corners in the same order.
        /// </summary>
        public void AddQuad(float x, float y, float width, float height, float z, UV uv) {
            vertices.Add(new Vector3(x, y, z));
            vertices.Add(new Vector3(x + width, y, z));
            vertices.Add(new Vector3(x, y + height, z));
            vertices.Add(new Vector3(x + width, y + height, z));

            triangles.Add(vertices.Count - 4);
            triangles.Add(vertices.Count - 2);
            triangles.Add(vertices.Count - 3);
            triangles.Add(vertices.Count - 2);
            triangles.Add(vertices.Count - 1);
            triangles.Add(vertices.Count - 3);

            uvs.Add(new Vector2(uv.x1, uv.y1));
            uvs.Add(new Vector2(uv.x2, uv.y2));
            uvs.Add(new Vector2(uv.x3, uv.y3));
            uvs.Add(new Vector2(uv.x4, uv.y4));
        }

        public void Apply(Mesh mesh) {
            // Clear first, so the new vertex list is never checked against the old triangles.
            mesh.Clear();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.uv = uvs.ToArray();
        }
    }
    #endregion
}
