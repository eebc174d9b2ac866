/*
 * Keeps a window of chunks loaded around a reference transform on a planet whose x axis wraps
 * around, and turns world positions and planet block coordinates into chunk-local reads and writes
 * of blocks, ores, coverage, liquids, items and biomes. Init builds the first window and starts
 * background loops: one loads queued chunks, and outside the map editor a second turns chunks from
 * the save queue into bytes and a third writes those bytes into zone files of 64 by 64 chunks.
 * SaveAll drains both save queues under the same lock. Refresh moves the window when the reference
 * enters another chunk, parking chunks that leave it in a free set and a recycle pool. FixedUpdate
 * steps liquids on every second tick, and a coroutine strikes lightning near the player while it
 * rains.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using U3D.Threading.Tasks;
using System.Threading;
using UnityEngine;
using Random = UnityEngine.Random;

public class Planet : MonoBehaviour {

    public string regionName;
    public int seed;

    [HideInInspector]
    public Transform reference;

    public GameObject chunkPrefab;

    [Header("Water Particles")]
    public WaterSpit waterSpitParticles;
    public WaterSpit waterSpitInWater;
    public Bubbles waterBubbles;

    [Header("Lightning")]
    public LightningStrike lightningStrike;
    public IndependentLight lightningLight;
    public SFX lightningSound;
    /// <summary>
    /// Compared against UnityEngine.Random.value after each random wait in CheckLightning, so 0
    /// never strikes and 1 or more strikes after every wait.
    /// </summary>
    public float lightningSpawnChance;

    [Header("Planet Values")]
    public float gravity;
    public float dayNightLenght = 20f;
    public int regionSize;
    public int surfaceLevel;
    /// <summary>
    /// Number of chunk columns around the planet, regionSize / Chunk.size with integer division;
    /// every chunk-x wrap in this class uses it, so Init sets it before CheckChunk and NewChunks
    /// run.
    /// </summary>
    private int planetChunks;

    /// <summary>
    /// Chunks inside the current window, keyed by Utils.ConvertToKey(chunkX, chunkY); block,
    /// liquid, update and rendering passes only see chunks held here.
    /// </summary>
    private readonly Dictionary<int, Chunk> chunks = new Dictionary<int, Chunk>();
    /// <summary>
    /// Chunks that left the window but keep their contents, keyed the same way; ReloadChunks takes
    /// one back directly if its coordinate re-enters the window, or recycles it through chunkPool.
    /// </summary>
    private readonly Dictionary<int, Chunk> freeChunks = new Dictionary<int, Chunk>();
    /// <summary>
    /// The same freed chunks in the order they were freed; recycling takes from the front, so the
    /// chunk freed longest ago is reused first, and ones still busy saving are rotated to the back.
    /// </summary>
    private readonly LinkedList<Chunk> chunkPool = new LinkedList<Chunk>();

    /// <summary>
    /// Filled on the main thread by LoadChunk and emptied by the load loop on a worker thread.
    /// </summary>
    private readonly ThreadSafeQueue<Chunk> chunkLoadQueue = new ThreadSafeQueue<Chunk>();
    /// <summary>
    /// Filled by SaveChunk and emptied either by the save loop or by SaveAll.
    /// </summary>
    private readonly ThreadSafeQueue<Chunk> chunkSaveQueue = new ThreadSafeQueue<Chunk>();
    /// <summary>
    /// Serialised bytes paired with their chunk, waiting for SaveToZone; filled by the save loop
    /// and SaveAll, emptied by the zone loop and SaveAll.
    /// </summary>
    private readonly ThreadSafeQueue<ChunkData> saveInZoneQueue = new ThreadSafeQueue<ChunkData>();
    // Held by the save and zone threads while on a chunk, and by SaveAll
    private readonly object saveLock = new object();
    /// <summary>
    /// volatile so the worker loops, which read it on every pass, see the value OnDestroy sets on
    /// the main thread.
    /// </summary>
    private volatile bool destroyed;

    private bool gridVisible;

    [HideInInspector]
    public Vector2i iniPos;
    /// <summary>
    /// Searched in list order by TryGetMapData and serialised after the surface biomes.
    /// </summary>
    public List<MapLocation> maps = new List<MapLocation>();

    /// <summary>
    /// Handle of the running CheckLightning coroutine, kept so a change to sunny weather can stop
    /// it.
    /// </summary>
    IEnumerator checkLightning;

    public List<IndependentLight> independentLightRegistry;
    public AmbientTransition[] ambientTransitions;

    /// <summary>
    /// Each worker loop increments its counter once per pass, idle passes included, so a counter
    /// that stops growing means that loop has exited.
    /// </summary>
    public int loadCounter;
    public int saveCounter;
    public int zoneCounter;

    /// <summary>
    /// Chunk the reference was in at the last Init or Refresh; GetChunkBlock(Vector2) measures
    /// world positions from it and lastChunkPos, so the two are always updated together.
    /// </summary>
    private ChunkID lastChunk;
    private Vector2 lastChunkPos;

    /// <summary>
    /// Once chunks plus freeChunks reach this many, ReloadChunks recycles pooled chunks instead of
    /// instantiating new ones, unless the pool is empty.
    /// </summary>
    private const int chunkQuantityCap = 800;

    /// <summary>
    /// Half-width and half-height of the chunk window around the reference, set in Init; the window
    /// spans 2 * xDif + 1 by 2 * yDif + 1 chunks.
    /// </summary>
    int xDif;
    int yDif;

    /// <summary>
    /// Round-robin cursor into chunks for SpreadGrass; Refresh wraps it with modulo because the
    /// dictionary can change size between calls.
    /// </summary>
    int chunkIndex;
    Chunk savingChunk; // Evitar acesso ao Chunk no meio do salvamento entre working e free
    [HideInInspector]
    public string dataPath; // Nao pode acessar Application.Datapath de outra thread

    public BiomeID biomeDefault; // Ao redor da circunferencia do planeta
    public List<SurfaceBiome> surfaceBiomes;
    public int biomeInterpolation; // Interpolacao entre cast,terrain,beh

    #region Planet accessor
    public bool GridVisible {
        get { return gridVisible; }
    }
    public int SaveCount() {
        return chunkSaveQueue.Count;
    }
    public int SaveInZoneCount() {
        return saveInZoneQueue.Count;
    }
    /// <summary>
    /// Chunk whose bytes are being written into a zone file right now, or null; set just before
    /// SaveToZone and cleared at its end.
    /// </summary>
    public Chunk SavingChunk {
        get { return savingChunk; }
    }
    #endregion

    #region Init
    /// <summary>
    /// Registers the singleton, so Instance and isActive work as soon as this Awake has run.
    /// </summary>
    void Awake() {
        instance = this;
    }

    // The worker threads end with the scene (in the map editor no save to quit stops them, and a new game started
    // while they slept turns the quit off again)
    void OnDestroy() {
        destroyed = true;
    }

    /// <summary>
    /// Must run once, after the player or the editor camera exists, since reference is taken from
    /// it. Order matters: planetChunks and xDif/yDif are needed by CheckChunk and NewChunks, the
    /// load loop is already running when the first chunks are created, and the noise and Random
    /// seeds are set before those chunks are built.
    /// </summary>
    public void Init() {

        planetChunks = regionSize / Chunk.size; // Seria mudado em um load de um mundo salvo
        independentLightRegistry = new List<IndependentLight>();
        dataPath = Application.dataPath;

        reference = SceneDefinitions.Instance.inMapEditor ? Camera.main.transform : GameManager.Instance.player.Entity.transform;

        // Integer halves: in game xDif = 37 / 2 = 18 and yDif = 17 / 2 = 8, a 37 by 17 window of
        // 629 chunks; in the map editor 41 / 2 = 20 and 21 / 2 = 10, a 41 by 21 window.
        xDif = 35 + (SceneDefinitions.Instance.inMapEditor ? 6 : 2);
        xDif /= 2;
        yDif = 15 + (SceneDefinitions.Instance.inMapEditor ? 6 : 2);
        yDif /= 2;

        // The map editor only gets the load loop; the save loop, the zone loop and lightning exist
        // only in game.
        StartLoadChunkThreads(1);
        
        if (!SceneDefinitions.Instance.inMapEditor) {
            StartSaveChunkThreads(1);
            StartSaveInZoneThread();

            // The subscription covers later weather changes; a game that starts already rainy
            // needs the coroutine started here, with no initial delay.
            GameManager.Instance.WeatherChange += ActivateLightning;

            if (GameManager.Instance.Weather == Weather.Rainy) {
                checkLightning = CheckLightning(0);
                StartCoroutine(checkLightning);
            }
        }       

        Simplex.Seed = seed;
        Random.InitState(seed);

        // lastChunk must be set before NewChunks, which builds the window around it, and
        // lastChunkPos can only be read once that chunk is in the dictionary.
        lastChunk = CheckChunk();
        NewChunks();
        lastChunkPos = chunks[Utils.ConvertToKey(lastChunk.x, lastChunk.y)].transform.position;
        ShowChunks(true);
        chunkIndex = 0;

        // Preloads the data of every entity each surface biome can spawn, looking each biome up in
        // BiomeDatabase.
        foreach (SurfaceBiome biome in surfaceBiomes) {
            BiomeData data = BiomeDatabase.Instance.biomes[biome.biomeId];
            for (int i = 0; i < data.spawns.Count; i++) {
                data.spawns[i].entity.PreloadData();
            }
        }
    }

    /// <summary>
    /// Moves the window if the reference changed chunk, re-shows chunks and rebuilds dirty ones; in
    /// game it also reports queue sizes and lets one chunk spread grass. With 629 chunks and a
    /// window that does not move, each chunk spreads grass once every 629 calls.
    /// </summary>
    public void Refresh() {
            
        ChunkID newChunk = CheckChunk();
        if (newChunk.x != lastChunk.x || newChunk.y != lastChunk.y) {
            ReloadChunks(newChunk);
            lastChunk = newChunk;
            lastChunkPos = chunks[Utils.ConvertToKey(lastChunk.x, lastChunk.y)].transform.position;
        }
        ShowChunks();
        UpdateChunks();
        if (!SceneDefinitions.Instance.inMapEditor) {
            GameManager.Instance.extraInfo.SetLoadQueue(chunkLoadQueue.Count);
            GameManager.Instance.extraInfo.SetSaveQueue(chunkSaveQueue.Count);
            GameManager.Instance.extraInfo.SetZoneQueue(saveInZoneQueue.Count);

            // Modulo first because ReloadChunks may have shrunk chunks since the last call;
            // ElementAt walks the dictionary's enumeration up to that index.
            chunkIndex = chunkIndex % chunks.Count;
            chunks.ElementAt(chunkIndex).Value.SpreadGrass();
            chunkIndex++;
        }
    }

    /// <summary>
    /// Calls Free on each window chunk; chunks already in freeChunks are not touched here. Free is
    /// also what ReloadChunks calls on chunks leaving the window.
    /// </summary>
    public void SaveToQuit() {
        // Libera todos os chunks
        foreach (var chunk in chunks) {
            chunk.Value.Free();
        }
    }

    /// <summary>
    /// Background loop that writes serialised chunks into zone files one at a time. It polls once a
    /// second when idle, ends when the scene is destroyed or a save-to-quit begins, and holds
    /// saveLock for each chunk so SaveAll cannot write zone files at the same time and the save
    /// loop waits.
    /// </summary>
    private void StartSaveInZoneThread() {
        Task.Run(() => {
            while (!destroyed) {
                
                if (GameManager.Instance.IsSavingToQuit)
                    break;

                zoneCounter++;
                if (saveInZoneQueue.Count == 0) {
                    Thread.Sleep(1000); /* Acolmoda as threads para que dance de acordo com a musica */
                    continue;
                } else {
                    lock (saveLock) {
                        // Rechecked after the lock is taken, since a save-to-quit can begin while
                        // this thread waits on it, and the loop must then stop without dequeuing.
                        if (GameManager.Instance.IsSavingToQuit)
                            break;
                        ChunkData data = saveInZoneQueue.Dequeue();
                        // Published before the write so other code can see which chunk is
                        // mid-write; SaveToZone resets it to null.
                        savingChunk = data.chunk;
                        SaveToZone(data.chunk, data.chunkStream);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Starts quantity background loops that call Load on queued chunks. Each polls once a second
    /// when the queue is empty and stops on scene destruction or, in game, when a save-to-quit
    /// begins. Exceptions from dequeue or Load are printed with the queue length and the loop goes
    /// on to the next chunk.
    /// </summary>
    private void StartLoadChunkThreads(int quantity) {
        for (int i = 0; i < quantity; i++) {
            Task.Run(() => {
                Chunk chunkToLoad = null;

                while (!destroyed) {
                    // GameManager is not consulted in the map editor.
                    if (!SceneDefinitions.Instance.inMapEditor) {
                        if (GameManager.Instance.IsSavingToQuit)
                            break;
                    }

                    loadCounter++;
                    if (chunkLoadQueue.Count == 0) {
                        Thread.Sleep(1000); /* Acolmoda as threads para que dance de acordo com a musica */
                        continue;
                    } else {
                        try {
                            chunkToLoad = chunkLoadQueue.Dequeue();
                            
                        } catch (Exception e) {
                            print("Exception when dequeing chunks to load: " + e.Message);
                            print(chunkLoadQueue.Count);
                        }

                        try {
                            chunkToLoad.Load();
                        } catch (Exception e) {
                            print("Exception when loading chunks: " + e.Message);
                            print(chunkLoadQueue.Count);
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Starts quantity background loops that turn queued chunks into bytes with Chunk.Save and hand
    /// them to the zone queue. Each chunk is handled inside saveLock, so serialising a chunk never
    /// overlaps a zone write or SaveAll.
    /// </summary>
    private void StartSaveChunkThreads(int quantity) {
        for (int i = 0; i < quantity; i++) {
            Task.Run(() => {
                Chunk chunkToSave = null;

                while (!destroyed) {

                    if (GameManager.Instance.IsSavingToQuit)
                        break;

                    saveCounter++;
                    if (chunkSaveQueue.Count == 0) {
                        Thread.Sleep(1000); /* Acolmoda as threads para que dance de acordo com a musica */
                        continue;
                    } else {
                        lock (saveLock) {
                            if (GameManager.Instance.IsSavingToQuit)
                                break;
                            try {
                                chunkToSave = chunkSaveQueue.Dequeue();
                                
                            } catch (Exception e) {
                                print("Exception when dequeing chunks to save: " + e.Message);
                                print(chunkSaveQueue.Count);
                            }

                            byte[] chunkStream = null;
                            
                            try {
                                chunkStream = chunkToSave.Save();
                            } catch (Exception e) {
                                print("Exception when saving chunks: " + e.Message);
                                // Not saved: no data for the zone, the chunk keeps needing a save
                                chunkToSave.FreeFromWaitingToZone();
                                chunkToSave.MarkToSave();
                                // continue leaves the lock block and releases the lock, so a
                                // failing chunk does not hold up the zone loop.
                                continue;
                            }

                            // Passar para a fila de salvar numa zona
                            saveInZoneQueue.Enqueue(new ChunkData(chunkToSave, chunkStream));
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Writes one chunk's bytes into its zone file, creating the Save, save name, Regions,
    /// regionName and Zones folders next to the data path as needed. Chunk (x, y) goes to file (x
    /// &gt;&gt; 6)-(y &gt;&gt; 6).rf, whose 16384-byte header holds one Int32 file offset per
    /// chunk. Each record is a UInt16 capacity, a UInt16 data length and the data, with the
    /// capacity rounded up to whole 256-byte sectors including those 4 bytes; an exact multiple
    /// still gets one more sector: 1000 data bytes give (1004 / 256 + 1) * 256 = 1024, 1020 bytes
    /// give 1280.
    /// </summary>
    private void SaveToZone(Chunk chunk,byte[] chunkStream) {
        if (!Directory.Exists(dataPath + "/../Save"))
            Directory.CreateDirectory(dataPath + "/../Save");

        if (!Directory.Exists(dataPath + "/../Save/" + GameManager.Instance.SaveName))
            Directory.CreateDirectory(dataPath + "/../Save/" + GameManager.Instance.SaveName);
        
        if (!Directory.Exists(dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Regions"))
            Directory.CreateDirectory(dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Regions");

        if (!Directory.Exists(dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Regions/" + regionName))
            Directory.CreateDirectory(dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Regions/" + regionName);

        if (!Directory.Exists(dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Regions/" + regionName + "/Zones"))
            Directory.CreateDirectory(dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Regions/" + regionName + "/Zones");

        // Example: chunk (70, 5) goes to file 1-0.rf, since 70 >> 6 = 1 and 5 >> 6 = 0.
        string zonePath = dataPath + "/../Save/" + GameManager.Instance.SaveName + "/Regions/" + regionName + "/Zones/" + (chunk.ChunkId.x >> 6) + "-" + (chunk.ChunkId.y >> 6) + ".rf";
        // Header slot of the chunk inside its file, 4 bytes per entry; for chunk (70, 5) it is
        // ((70 % 64) * 64 + 5) * 4 = (6 * 64 + 5) * 4 = 1556.
        int pointer = ((chunk.ChunkId.x % 64) * 64 + (chunk.ChunkId.y % 64)) * 4;

        // Reader and writer share one FileStream and its position, which is why every switch
        // between reading and writing is preceded by a Seek. FileShare.Read lets other readers
        // open the file while it is held.
        using (FileStream regionFile = File.Open(zonePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read)) {
            using (BinaryWriter writer = new BinaryWriter(regionFile)) {
                using (BinaryReader reader = new BinaryReader(regionFile)) {

                    //Write size for new File
                    /* Our Header has 16384 Bytes so with 4 Bytes per Chunk we have 64 * 64 chunks */
                    if (regionFile.Length == 0) {
                        // A new file is first extended to the header's size, so the first record
                        // appended starts at offset 16384.
                        regionFile.SetLength(16384);
                    }

                    // Procurando a posicao novamente para escrever no arquivo
                    regionFile.Seek(pointer, SeekOrigin.Begin);

                    // Verifica se o chunk ja existe
                    int chunkExists;
                    // Kept only for the message if reading the header entry runs past the end of
                    // the file, in which case the chunk is treated as not stored.
                    long errorPosition = regionFile.Position;

                    try {
                        chunkExists = reader.ReadInt32();
                    } catch (EndOfStreamException) {
                        print("end of porra stream. file position: " + errorPosition + " file Length: " + regionFile.Length);
                        chunkExists = 0;
                    }


                    /* Responsible for sector alignment 256 bytes */
                    int size = (((chunkStream.Length + 4) / 256) + 1) * 256;

                    //Escreve os dados do chunk
                    if (chunkExists == 0) {
                        //Chunk nao existe
                        int newSize = (int)regionFile.Length;

                        //Reescrever a posicao do chunk no arquivo de acordo com ponteiro
                        chunkExists = newSize;
                        // New record: appended at the current end of file and its offset written
                        // into the header entry. An offset of zero never names a record, because
                        // the header itself fills the start of the file.
                        regionFile.Seek(pointer, SeekOrigin.Begin);
                        writer.Write(chunkExists);

                        //Escreve os dados do chunk
                        regionFile.Seek(chunkExists, SeekOrigin.Begin);
                        // Record header: capacity first, then the number of bytes actually used.
                        writer.Write((UInt16)size);
                        writer.Write((UInt16)chunkStream.Length);
                        regionFile.Write(chunkStream, 0, chunkStream.Length);

                        // Section do arquivo -> 256 bytes alinhado
                        regionFile.SetLength(newSize + size);
                    } else {
                        // Chunk exists, verifica se tem espaco para guardar os dados, se nao tiver move o chunk para o fim do arquivo
                        regionFile.Seek(chunkExists, SeekOrigin.Begin);

                        // The first UInt16 of the record is its capacity. If the new size exceeds
                        // it, the record moves to the end of the file and the header entry is
                        // repointed, leaving the old bytes where they were. Example: capacity 1024
                        // and 1100 new bytes need 1280, so the record moves; 900 bytes need 1024
                        // and are written in place.
                        if (reader.ReadUInt16() < size) {

                            // The current end of file becomes the record's new offset.
                            int newSize = (int)regionFile.Length;

                            //Move para o fim do arquivo
                            chunkExists = newSize;

                            //Rescreve a posicao do chunk no arquivo de acordo com o ponteiro  
                            regionFile.Seek(pointer, SeekOrigin.Begin);
                            // Repoints the header entry before the data is written at the new
                            // offset.
                            writer.Write(chunkExists);

                            // Jumps to the new record's start, where capacity and length are
                            // written fresh.
                            regionFile.Seek(chunkExists, SeekOrigin.Begin);

                            //Escreve os dados do chunk
                            writer.Write((UInt16)size);
                            // Length of the data that follows; the capacity written just before it
                            // already covers this size.
                            writer.Write((UInt16)chunkStream.Length);
                            // Writes the serialised chunk right after the two UInt16 fields.
                            regionFile.Write(chunkStream, 0, chunkStream.Length);

                            // Move o size do arquvio
                            regionFile.SetLength(newSize + size);
                        } else {
                        //Escreve os dados somente
                        writer.Write((UInt16)chunkStream.Length);
                        // The reader has just consumed the capacity field, so the length was
                        // rewritten in place and the data follows it; the capacity stays as it
                        // was, so a shorter record keeps its sectors for later growth.
                        regionFile.Write(chunkStream, 0, chunkStream.Length);
                        }
                    }
                }
            }
        }

        // Runs only after the file is closed, so savingChunk is cleared and the chunk released
        // once its data is on disk.
        savingChunk = null;

        // Ends the chunk's wait for its zone write; ReloadChunks won't recycle a chunk while
        // SavedWaitingToZone is true.
        chunk.FreeFromWaitingToZone();
    }

    /// <summary>
    /// Pairs a chunk with the bytes Chunk.Save returned for it; one entry is one unit of work for
    /// the zone queue.
    /// </summary>
    private struct ChunkData {
        public Chunk chunk;
        public byte[] chunkStream;

        public ChunkData(Chunk chunk, byte[] chunkStream) {
            this.chunk = chunk;
            this.chunkStream = chunkStream;
        }
    }

    /// <summary>
    /// Drains both queues synchronously on the calling thread. The save queue is emptied first, so
    /// its chunks reach the zone queue and get written in the same call. Holding saveLock keeps the
    /// worker loops out until it returns.
    /// </summary>
    public void SaveAll() {
        // Waits for the chunk the save or zone thread is on; they stop after it (saving to quit)
        lock (saveLock) {
            //Chunk Queue Thread Save
            while (chunkSaveQueue.Count > 0) {
                Chunk chunk = chunkSaveQueue.Dequeue();
                byte[] chunkStream = chunk.Save();
                saveInZoneQueue.Enqueue(new ChunkData(chunk, chunkStream));
            }

            //SaveInZone Thread Save
            while (saveInZoneQueue.Count > 0) {
                ChunkData data = saveInZoneQueue.Dequeue();
                savingChunk = data.chunk;
                SaveToZone(data.chunk, data.chunkStream);
            }
        }
    }

    /// <summary>
    /// Only queues; Load runs later on the load loop's thread.
    /// </summary>
    public void LoadChunk(Chunk chunk) {
        chunkLoadQueue.Enqueue(chunk);
    }

    /// <summary>
    /// Only queues; Chunk.Save runs later on the save loop or in SaveAll. In the map editor no save
    /// loop is started, so queued chunks wait for SaveAll.
    /// </summary>
    public void SaveChunk(Chunk chunk) {
        chunkSaveQueue.Enqueue(chunk);
    }

    #endregion

    #region  Grid
    /// <summary>
    /// Also updates freed chunks, so a chunk reused from freeChunks or the pool already matches the
    /// grid state.
    /// </summary>
    public void ShowGrid() {
        gridVisible = true;
        foreach (var chunk in chunks) {
            chunk.Value.ShowGrid();
        }
        foreach (var chunk in freeChunks) {
            chunk.Value.ShowGrid();
        }
    }
    
    public void HideGrid() {
        gridVisible = false;
        foreach (var chunk in chunks) {
            chunk.Value.HideGrid();
        }
        foreach (var chunk in freeChunks) {
            chunk.Value.HideGrid();
        }
    }

    public void ToogleGrid() {
        if (gridVisible)
            HideGrid();
        else
            ShowGrid();
    }
    #endregion
    #region Save & Load

    /// <summary>
    /// Field order here is the file layout; Load reads the same sequence, so both must change
    /// together. The biome and map counts are written as ushort.
    /// </summary>
    public void Save(BinaryWriter writer) {

        writer.Write(regionName);
        writer.Write(seed);
        writer.Write(gravity);
        writer.Write(regionSize);
        writer.Write(iniPos.x);
        writer.Write(iniPos.y);
        writer.Write(surfaceLevel);
        writer.Write(dayNightLenght);
        writer.Write((byte)biomeDefault);
        writer.Write((ushort)surfaceBiomes.Count);

        for (int i = 0; i < surfaceBiomes.Count; i++) {
            surfaceBiomes[i].SaveToStream(writer);
        }

        writer.Write((ushort)maps.Count);
        for (int i = 0; i < maps.Count; i++) {
            maps[i].SaveToStream(writer);
        }
    }

    /// <summary>
    /// Reads the layout written by Save. Surface biomes are replaced; map locations are added to
    /// whatever maps already holds.
    /// </summary>
    public void Load(BinaryReader reader) {

        regionName = reader.ReadString();
        seed = reader.ReadInt32();
        gravity = reader.ReadSingle();
        regionSize = reader.ReadInt32();
        iniPos = new Vector2i(reader.ReadInt32(), reader.ReadInt32());
        surfaceLevel = reader.ReadInt32();
        dayNightLenght = reader.ReadSingle();
        biomeDefault = (BiomeID)reader.ReadByte();

        surfaceBiomes.Clear();
        int qtd = reader.ReadUInt16();
        for (int i = 0; i < qtd; i++) {
            SurfaceBiome surfaceBiome = new SurfaceBiome();
            surfaceBiome.LoadFromStream(reader);
            surfaceBiomes.Add(surfaceBiome);
        }

        qtd = reader.ReadUInt16();
        for (int i = 0; i < qtd; i++) {
            maps.Add(MapLocation.LoadFromStream(reader));
        }
    }
    #endregion

    #region Chunk Operation
    /// <summary> Verifica o chunk do pixel que o player esta </summary>
    private ChunkID CheckChunk() {
        // Chunk x is world x over 4 world units, wrapped into 0..planetChunks - 1; chunk y is not
        // wrapped. Example with planetChunks = 100: x = -3 gives FloorToInt(-0.75) = -1, then 100
        // + (-1 % 100) = 99; x = 410 gives 102 % 100 = 2.
        int referenceX = Mathf.FloorToInt(reference.position.x / 4f);
        if (reference.position.x < 0) {
            referenceX = planetChunks + (referenceX % planetChunks);
        } else {
            referenceX = referenceX % planetChunks;
        }
        // The y cast truncates toward zero rather than flooring.
        return new ChunkID((ushort)referenceX, (ushort)(reference.position.y / 4f));
    }

    /// <summary>
    /// With showAll every window chunk is shown. Otherwise Show is called on the first chunk
    /// enumerated and on every chunk that already reports IsVisible.
    /// </summary>
    private void ShowChunks(bool showAll = false) {
        bool referenceChunk = false;
        foreach (var chunk in chunks) {
            Chunk ch = chunk.Value;
            if (showAll) {
                ch.Show();
            } else 
            if (!referenceChunk) {
                ch.Show();
                referenceChunk = true;
            } else if (ch.IsVisible)
                ch.Show();
            
        }
    }
    
    /// <summary> Cria novos chunks ao redor do chunk atual do jogador </summary>
    private void NewChunks() {

        // Builds the whole window around lastChunk from fresh instances. Chunk ids wrap in x, but
        // the world x passed to NewChunk is the reference's floored chunk column plus (i -
        // lastChunk.x) * 4, so chunks past the wrap seam sit beside the reference in world space.
        // Example with 100 columns and lastChunk.x = 5: i = -13 becomes id 87, placed 72 units
        // left of the reference's chunk.
        for (int i = lastChunk.x - xDif; i <= lastChunk.x + xDif; i++) {
            for (int j = lastChunk.y - yDif; j <= lastChunk.y + yDif; j++) {

                Chunk newChunk = Instantiate(chunkPrefab).GetComponent<Chunk>();
                newChunk.transform.parent = transform;
                newChunk.Init();

                int x;
                if (i < 0) {
                    x = planetChunks + (i % planetChunks);
                } else {
                    x = i % planetChunks;
                }

                
                newChunk.NewChunk(x, j,
                    Mathf.Floor(reference.position.x / 4f) * 4f + (i - lastChunk.x) * 4f,
                    this, true);

                chunks.Add(Utils.ConvertToKey(x, j), newChunk);
            }
        }
    }
    
    /// <summary> Reload os chunks do mundo ao redor do novo chunk do jogador (onde eles estao) </summary>
    private void ReloadChunks(ChunkID newChunk) {

        // Moves the window to newChunk in two passes. Window chunks outside the new bounds are
        // freed; then each coordinate in the new bounds without a chunk gets one: from freeChunks
        // if it still holds that coordinate, else a new instance while under chunkQuantityCap or
        // when the pool is empty, else a recycled pooled chunk.
        Chunk redo;
        int redoX;

        //Passo 1 - Seleciona os hunks que nao estao na nova area de render e deixar eles guardados como free
        List<Chunk> removeChunks = new List<Chunk>();
        foreach (var chunk in this.chunks) {
            Chunk ch = chunk.Value;
            redoX = ch.ChunkId.x;
            // x distances are measured across the wrap when the centre and the chunk lie in
            // opposite quarters of the planet. Example with 100 columns and newChunk.x = 5: a
            // chunk at 98 is compared as -2, inside 5 - 18 .. 5 + 18, so it is kept.
            if (newChunk.x < planetChunks * 0.25f && redoX > planetChunks * 0.75f) {
                redoX = redoX - planetChunks;
            } else if (newChunk.x > planetChunks * 0.75f && redoX < planetChunks * 0.25f) {
                redoX = redoX + planetChunks;
            }
            if (redoX >= (newChunk.x - xDif) && redoX <= (newChunk.x + xDif))
                if (ch.ChunkId.y >= (newChunk.y - yDif) && ch.ChunkId.y <= (newChunk.y + yDif))
                    continue;

            removeChunks.Add(ch);
        }

        //Passo 2 - Libera-os
        for (int i = 0; i < removeChunks.Count; i++) {
            Chunk ch = removeChunks[i];
            // A freed chunk sits in freeChunks and at the tail of chunkPool at once; both are
            // updated whenever one is taken back.
            freeChunks.Add(Utils.ConvertToKey(ch.ChunkId.x, ch.ChunkId.y), ch);
            chunks.Remove(Utils.ConvertToKey(ch.ChunkId.x, ch.ChunkId.y));
            chunkPool.AddLast(ch);

            //Passo 3 - Salva-os
            ch.Free();
        }


        // Window coordinates outside 0..planetChunks - 1 are wrapped back using 20% and 80%
        // thresholds; columns are filled top down. Example with 100 columns and newChunk.x = 5: i
        // = -13 becomes 87.
        for (int i = newChunk.x - xDif; i <= newChunk.x + xDif; i++) {
            for (int j = newChunk.y + yDif; j >= newChunk.y - yDif; j--) {
                redoX = i;

                if ((newChunk.x < planetChunks * 0.2f && redoX < 0)) {
                    redoX = redoX + planetChunks;
                } else if ((newChunk.x > planetChunks * 0.8f && redoX > (planetChunks - 1))) {
                    redoX = redoX - planetChunks;
                }

                if (!chunks.TryGetValue(Utils.ConvertToKey(redoX, j), out redo)) {
                    if (freeChunks.TryGetValue(Utils.ConvertToKey(redoX, j), out redo)) {
                        freeChunks.Remove(Utils.ConvertToKey(redoX, j));
                        // A chunk back at its own coordinate keeps its contents; it only has to
                        // leave both free structures.
                        chunkPool.Remove(redo);

                    } else if (chunks.Count + freeChunks.Count < chunkQuantityCap || chunkPool.Count == 0) {
                        redo = Instantiate(chunkPrefab).GetComponent<Chunk>();
                        redo.transform.parent = transform;
                        redo.Init();

                        redo.NewChunk(redoX, j, Mathf.Floor(reference.position.x / 4f) * 4f + (i - newChunk.x) * 4f, this);
                    } else {
                        // Pool path: take the oldest freed chunk. A chunk that still needs a save
                        // or whose bytes await a zone write can't be reassigned, so it is rotated
                        // to the back, at most once per pooled chunk.
                        redo = chunkPool.First.Value;
                        chunkPool.RemoveFirst();

                        int t = chunkPool.Count;
                        while ((redo.NeedSave || redo.SavedWaitingToZone) && t > 0) {
                            chunkPool.AddLast(redo);
                            redo = chunkPool.First.Value;
                            chunkPool.RemoveFirst();
                            t--;
                        }

                        if (!redo.NeedSave && !redo.SavedWaitingToZone) {
                            // Reusing this chunk drops its old coordinate from freeChunks;
                            // ChangeChunk then moves it to the new coordinate and world position.
                            freeChunks.Remove(Utils.ConvertToKey(redo.ChunkId.x, redo.ChunkId.y));
                            redo.ChangeChunk(redoX, j, Mathf.Floor(reference.position.x / 4f) * 4f + (i - newChunk.x) * 4f);
                        } else {
                            // Every pooled chunk tried is still busy saving: this one goes back
                            // into the pool and a new chunk is instantiated, even past the cap.
                            chunkPool.AddLast(redo);
                            redo = Instantiate(chunkPrefab).GetComponent<Chunk>();
                            redo.transform.parent = transform;
                            redo.Init();

                            redo.NewChunk(redoX, j, Mathf.Floor(reference.position.x / 4f) * 4f + (i - newChunk.x) * 4f, this);
                        }
                    }
                    chunks.Add(Utils.ConvertToKey(redoX, j), redo);
                }
            }
        }
    }

    /// <summary>
    /// Calls Reload on window chunks only; freed chunks are left as they are.
    /// </summary>
    public void ReloadAllChunks() {
        foreach (var chunk in chunks) {
            chunk.Value.Reload();
        }
    }
    #endregion
    #region Map Operation

    /// <summary>
    /// The first map whose bounds contain coord and which yields data wins; on false, data is a
    /// default MapBlockData.
    /// </summary>
    public bool TryGetMapData(Vector2i coord, out MapBlockData data) {
        data = new MapBlockData();

        for (int i = 0; i < maps.Count; i++) {
            if (maps[i].IsInsideBounds(coord)) {
                if (maps[i].TryGetMapBlockData(coord,out data)) {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion
    #region Block Operation

    /// <summary>
    /// Block under the world position BlockRaycast reports.
    /// </summary>
    public ChunkBlock GetChunkBlock() {
        return GetChunkBlock(BlockRaycast.GetWorldCoordinates());
    }

    public ChunkBlock GetChunkBlock(Vector2 worldCoordinates) {
        // Finds the chunk by offset from the last reference chunk rather than by absolute
        // division, so it works with the world positions NewChunks and ReloadChunks assign across
        // the seam. Example: lastChunk (10, 5) at (40, 20) and a point at (47.3, 19) give chunk
        // (11, 4); the block index is then FloorToInt((47.3 - chunk x) / 0.5).
        int chunkX = lastChunk.x + Mathf.FloorToInt((worldCoordinates.x - lastChunkPos.x) / 4);
        int chunkY = lastChunk.y + Mathf.FloorToInt((worldCoordinates.y - lastChunkPos.y) / 4);

        // Wraps by one planet width only; a chunk outside the window gives an empty ChunkBlock
        // below.
        if (chunkX < 0) {
            chunkX = planetChunks + chunkX;
        }
        if (chunkX >= planetChunks) {
            chunkX = chunkX - planetChunks;
        }

        Chunk chunk;
        if (chunks.TryGetValue(Utils.ConvertToKey(chunkX, chunkY), out chunk)) {
            return new ChunkBlock(
                chunk,
                Mathf.FloorToInt((worldCoordinates.x - chunk.cachedPosition.x) / 0.5f),
                Mathf.FloorToInt((worldCoordinates.y - chunk.cachedPosition.y) / 0.5f)
            );
        }
        return new ChunkBlock();
    }

    /// <summary>
    /// Local coordinates may spill past the chunk edges; they are then redirected to the neighbour.
    /// Example: x = -1 gives xAlter = -1 and x = Chunk.size - 1 in the left neighbour; x =
    /// Chunk.size gives xAlter = 1 and x = 0. GetChunk wraps the neighbour's x, and a neighbour
    /// outside the window gives an empty ChunkBlock.
    /// </summary>
    public ChunkBlock GetChunkBlock(Chunk chunk, int x, int y) {
        if (!chunk)
            return new ChunkBlock();

        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size)
            return new ChunkBlock(chunk, x, y);

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);
        if (chunk != null)
            return new ChunkBlock(chunk, x, y);

        return new ChunkBlock();
    }

    /// <summary>
    /// Planet block coordinates: x is wrapped by one regionSize, then split into a chunk index by
    /// division and a local index by remainder; y is used as given.
    /// </summary>
    public ChunkBlock GetChunkBlock(int x, int y) {

        if (x < 0)
            x = regionSize + x;
        if (x >= regionSize)
            x = x - regionSize;

        Chunk chunk;
        if (chunks.TryGetValue(Utils.ConvertToKey(x / Chunk.size, y / Chunk.size), out chunk)) {

            return new ChunkBlock(chunk, x % Chunk.size, y % Chunk.size);
        }

        return new ChunkBlock();
    }

    public Vector2i GetPlanetCoordinates() {
        return GetPlanetCoordinates(BlockRaycast.GetWorldCoordinates());
    }

    // Usado para coletar PlanetCoordinates de qualquer lugar do mundo
    public Vector2i GetPlanetCoordinates(Vector2 worldCoordinates) {
        // Blocks are 0.5 world units wide. Example with regionSize = 800: world x -0.2 floors to
        // block -1, which wraps to 799; y is not wrapped.
        int blockX = Mathf.FloorToInt(worldCoordinates.x / 0.5f);
        int blockY = Mathf.FloorToInt(worldCoordinates.y / 0.5f);

        if (blockX < 0) {
            blockX = regionSize + blockX;
        }
        if (blockX >= regionSize) {
            blockX = blockX - regionSize;
        }

        return new Vector2i(blockX, blockY);
    }

    // Usado pra coletar PlanetCoordinates usando chunk e block, valores passados devem ser relativos ao chunk
    public Vector2i GetPlanetCoordinates(Chunk chunk, int x, int y) {
        if (!chunk)
            return new Vector2i();

        // Inverse of the split in GetChunkBlock(int, int), without wrapping; local values outside
        // the chunk land in the neighbouring chunk's range.
        return new Vector2i(chunk.ChunkId.x * Chunk.size + x, chunk.ChunkId.y * Chunk.size + y);
    }

    // Retorna as coordenadas do mundo (onde o player tá, por exemplo)
    public Vector2 GetWorldCoordinates(Vector2i coord) {
        return GetWorldCoordinates(coord.x, coord.y);
    }

    /// <summary>
    /// Returns the centre of the block, cachedPosition plus 0.5 per block index plus 0.25;
    /// Vector2.zero when the block's chunk is outside the window.
    /// </summary>
    public Vector2 GetWorldCoordinates(int x, int y) {
        ChunkBlock block;

        block = GetChunkBlock(x, y);

        if (block.chunk) {
            Vector2 pos;
            pos.x = block.chunk.cachedPosition.x + block.x * 0.5f + 0.25f;
            pos.y = block.chunk.cachedPosition.y + block.y * 0.5f + 0.25f;
            return pos;
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Back layer: true for any non-air back block. Front layer: a non-air block or a registered
    /// item on that cell both count.
    /// </summary>
    public bool HasSomething(bool isBack) {
        var chunkBlock = GetChunkBlock();

        if (chunkBlock.chunk) {
            if (isBack) {
                if (GetBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y, true) != BlockID.Air) {
                    return true;
                } else
                    return false;
            }
            if (GetBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y) != BlockID.Air ||
                GetRegisteredBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y).type != BlockType.None)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Compares the block under the raycast point on the chosen layer; no chunk there means false.
    /// </summary>
    public bool IsBlockOfTypeOnMouse(BlockID blockID, bool isBack = false) {
        ChunkBlock chunkBlock = GetChunkBlock();

        if (chunkBlock.chunk) {
            BlockID blockOnMouse = GetBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y, isBack);
            if (blockID == blockOnMouse) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same check against several ids at once; an empty array gives false.
    /// </summary>
    public bool IsBlockOfTypeOnMouse(BlockID[] blockIDs, bool isBack = false) {
        ChunkBlock chunkBlock = GetChunkBlock();

        if (chunkBlock.chunk) {
            BlockID blockOnMouse = GetBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y, isBack);
            for (int i = 0; i < blockIDs.Length; i++) {
                if (blockIDs[i] == blockOnMouse) {
                    return true;
                }
            }
        }

        return false;
    }

    public bool IsBlock(Vector2i coord) {
        return IsBlock(coord.x, coord.y);
    }

    /// <summary>
    /// Solid means an id above zero whose ItemDatabase entry, cast to Block, is not a platform.
    /// </summary>
    public bool IsBlock(int x, int y) {

        BlockID blockID = GetBlock(x, y);

        if (blockID > 0 && !(ItemDatabase.Instance.items[(ushort)blockID] as Block).platform) {
            return true;
        }
        return false;
    }

    public bool IsGround(Vector2i coord) {
        return IsGround(coord.x, coord.y);
    }

    /// <summary> Verifica se o bloco eh chao, tambem inclui Air e None</summary>
    public bool IsGround(int x, int y) {

        // Platforms count as ground here, unlike IsBlock; a chunk outside the window returns None
        // and so reads as not ground.
        BlockID blockID = GetBlock(x, y);

        if (blockID == BlockID.Air || blockID == BlockID.None) {
            return false;
        }
        return true;
    }


    /// <summary>
    /// Inclusive vertical range in column x; the endpoints may come in either order.
    /// </summary>
    public bool AnyGroundInStripe(int x, int y0, int y1) {
        int min, max;
        if (y0 <= y1) {
            min = y0;
            max = y1;
        } else {
            min = y1;
            max = y0;
        }

        for (int i = min; i <= max; i++)
        {
            if (IsGround(x, i))
                return true; // achou ao menos 1 bloco "ground"
        }

        return false; // nenhum bloco "ground" na faixa
    }
    public bool IsPlatform(Vector2i coord) {
        return IsPlatform(coord.x, coord.y);
    }

    /// <summary> Verifica se o bloco eh plataforma, tambem inclui Air e None</summary>
    public bool IsPlatform(int x, int y) {

        // Air and None are ruled out before the ItemDatabase lookup.
        BlockID blockID = GetBlock(x, y);

        if (blockID == BlockID.Air || blockID == BlockID.None) {
            return false;
        }
        if ((ItemDatabase.Instance.items[(ushort)blockID] as Block).platform) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The cell must be dirt, not already plowed, with air directly above.
    /// </summary>
    public bool IsGoodForPlowing() {
        ChunkBlock chunkBlock = GetChunkBlock();

        if (!chunkBlock.chunk)
            return false;

        BlockID blockID = GetBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y);

        if (blockID != BlockID.Dirt || GetCoverage(chunkBlock.chunk, chunkBlock.x, chunkBlock.y) == CoverageID.PlowedDirt)
            return false;

        // Goes through the chunk overload, so on the top row the chunk above is checked.
        BlockID blockAbove = GetBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y + 1);

        if (blockAbove != BlockID.Air)
            return false;

        return true;
    }

    /// <summary>
    /// The planet-coordinate accessors below share one pattern: wrap x once by regionSize, find the
    /// window chunk by integer division, index it by remainder. An IndexOutOfRangeException from
    /// the chunk is logged with both coordinate pairs and the empty value is returned.
    /// </summary>
    public OreID GetOre(int x, int y) {

        if (x < 0)
            x = regionSize + x;
        if (x >= regionSize)
            x = x - regionSize;

        Chunk chunk;
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / Chunk.size), Mathf.FloorToInt(y / Chunk.size)), out chunk);

        if (chunk) {
            try {
                return (OreID)chunk.GetOre(x % Chunk.size, y % Chunk.size);
            } catch (IndexOutOfRangeException) {
                Debug.Log(x + "  " + y);
                Debug.LogWarning((x % Chunk.size) + "   " + (y % Chunk.size));
            }
        }
        return OreID.None;
    }

    /// <summary>
    /// Same neighbour redirect as GetChunkBlock(Chunk, int, int).
    /// </summary>
    public OreID GetOre(Chunk chunk, int x, int y) {
        if (!chunk)
            return OreID.None;

        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size)
            return (OreID)chunk.GetOre(x, y);

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);
        if (chunk != null)
            return (OreID)chunk.GetOre(x, y);

        return OreID.None;
    }

    /// <summary>
    /// Outside the window the write is dropped without notice.
    /// </summary>
    public void SetOre(int x, int y, ushort id) {

        if (x < 0)
            x = regionSize + x;
        if (x >= regionSize)
            x = x - regionSize;
        Chunk chunk;
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / Chunk.size), Mathf.FloorToInt(y / Chunk.size)), out chunk);

        if (chunk) {
            try {
                chunk.SetOre(x % Chunk.size, y % Chunk.size, id);
            } catch (IndexOutOfRangeException) {
                Debug.Log(x + "  " + y);
                Debug.LogWarning((x % Chunk.size) + "   " + (y % Chunk.size));
            }
        }
    }

    /// <summary>
    /// None when the chunk is outside the window or the index is out of range.
    /// </summary>
    public CoverageID GetCoverage(int x, int y) {

        if (x < 0)
            x = regionSize + x;
        if (x >= regionSize)
            x = x - regionSize;

        Chunk chunk;
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / Chunk.size), Mathf.FloorToInt(y / Chunk.size)), out chunk);

        if (chunk) {
            try {
                return (CoverageID)chunk.GetCoverage(x % Chunk.size, y % Chunk.size);
            } catch (IndexOutOfRangeException) {
                Debug.Log(x + "  " + y);
                Debug.LogWarning((x % Chunk.size) + "   " + (y % Chunk.size));
            }
        }
        return CoverageID.None;
    }

    /// <summary>
    /// Same neighbour redirect as GetChunkBlock(Chunk, int, int); None when no chunk is found.
    /// </summary>
    public CoverageID GetCoverage(Chunk chunk, int x, int y) {
        if (!chunk)
            return CoverageID.None;

        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size)
            return (CoverageID)chunk.GetCoverage(x, y);

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);
        if (chunk != null)
            return (CoverageID)chunk.GetCoverage(x, y);

        return CoverageID.None;
    }

    public void SetCoverage(Chunk chunk, int x, int y, CoverageID id) {
        SetCoverage(chunk, x, y, (ushort)id);
    }

    /// <summary>
    /// Same neighbour redirect; a write to a neighbour outside the window is dropped.
    /// </summary>
    public void SetCoverage(Chunk chunk, int x, int y, ushort id) {
        if (!chunk)
            return;

        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size) {
            chunk.SetCoverage(x, y, id);
            return;  // este return precisa estar aqui, para não cair no código de baixo
        }

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);
        if (chunk != null)
            chunk.SetCoverage(x, y, id);
    }

    public void SetCoverage(int x, int y, ushort id) {

        if (x < 0)
            x = regionSize + x;
        if (x >= regionSize)
            x = x - regionSize;

        Chunk chunk;
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / Chunk.size), Mathf.FloorToInt(y / Chunk.size)), out chunk);

        if (chunk == null)
            return;

        try {
            chunk.SetCoverage(x % Chunk.size, y % Chunk.size, id);
        } catch (IndexOutOfRangeException) {
            Debug.Log(x + "  " + y);
            Debug.LogWarning((x % Chunk.size) + "   " + (y % Chunk.size));
        }
    }

    /// <summary>
    /// Writes None only when coverage is non-zero, so cells already without coverage are left
    /// untouched.
    /// </summary>
    public void RemoveCoverageIfFound(Chunk chunk, int x, int y) {

        if (!chunk)
            return;
        
        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size) {
            if (chunk.GetCoverage(x, y) != 0) {
                chunk.SetCoverage(x, y, CoverageID.None);
            }
            return;  // este return precisa estar aqui, para não cair no código de baixo
        }

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);
        if (chunk != null) {
            if (chunk.GetCoverage(x, y) != 0) {
                chunk.SetCoverage(x, y, CoverageID.None);
            }
        }
    }

    /// <summary>
    /// Returns the chunk's registeredBlocks entry, after the neighbour redirect; a default
    /// BlockItemMarked when the chunk or neighbour is missing.
    /// </summary>
    public BlockItemMarked GetRegisteredBlock(Chunk chunk, int x, int y) {

        if (!chunk)
            return new BlockItemMarked();
        
        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size)
            return chunk.registeredBlocks[x, y];

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);
        if (chunk != null)
            return chunk.registeredBlocks[x, y];

        return new BlockItemMarked();
    }

    /// <summary>
    /// Writes straight into the chunk's array; no other chunk method is called.
    /// </summary>
    public void SetRegisteredBlock(Chunk chunk, int x, int y, BlockItemMarked marked) {
        
        if (!chunk)
            return;

        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size) {
            chunk.registeredBlocks[x, y] = marked;
            return;
        }

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);

        if (chunk != null) {
            chunk.registeredBlocks[x, y] = marked;
        }
    }

    /// <summary>
    /// Indestructible marks are kept per layer through isBack; this method and the two after it
    /// forward to the chunk after the usual neighbour redirect, and do nothing or return false when
    /// no chunk is found.
    /// </summary>
    public void AddIndestructibleBlock(WorldItem worldItem, Chunk chunk, int x, int y, bool isBack) {

        if (!chunk)
            return;

        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size) {
            chunk.AddIndestructibleBlock(worldItem, x, y, isBack);
            return;
        }

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);

        if (chunk != null)
            chunk.AddIndestructibleBlock(worldItem, x, y, isBack);
    }

    public void RemoveIndestructibleBlock(WorldItem worldItem, Chunk chunk, int x, int y, bool isBack) {

        if (!chunk)
            return;

        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size) {
            chunk.RemoveIndestructibleBlock(worldItem, x, y, isBack);
            return;
        }

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);

        if (chunk != null)
            chunk.RemoveIndestructibleBlock(worldItem, x, y, isBack);
    }

    public bool IsIndestructibleBlock(Chunk chunk, int x, int y, bool isBack) {

        if (!chunk)
            return false;

        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size)
            return chunk.IsIndestructibleBlock(x, y, isBack);

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);

        if (chunk != null)
            return chunk.IsIndestructibleBlock(x, y, isBack);

        return false;
    }

    //Access to Biome
    public BiomeID GetBiome(Chunk chunk, int x, int y) {
        // Converts chunk-local to planet coordinates without wrapping.
        if (!chunk)
            return BiomeID.None;

        return GetBiome(chunk.ChunkId.x * Chunk.size + x, chunk.ChunkId.y * Chunk.size + y);
    }

    public BiomeID GetBiome(int x, int y) {
        // Each surface biome covers the x strictly between its start and end, each shifted by
        // BiomeBorderDisplacement of y plus that edge, so borders vary with height. The first
        // matching biome in list order wins; anything else is biomeDefault.
        for (int i = 0; i < surfaceBiomes.Count; i++) {
            SurfaceBiome aux = surfaceBiomes[i];
            int aux1 = BiomeGeneration.BiomeBorderDisplacement(y + aux.startPos) + aux.startPos;
            int aux2 = BiomeGeneration.BiomeBorderDisplacement(y + aux.endPos) + aux.endPos;

            if (x > aux1 && x < aux2) {
                return aux.biomeId;
            }
        }
        return biomeDefault;

    }

    public BiomeID GetPlayerBiome() {
        // Uses the player's transform, not reference, so it differs from ReferenceBiome in the map
        // editor.
        Vector2i playerPos = GetPlanetCoordinates(GameManager.Instance.player.transform.position);
        return GetBiome(playerPos.x, playerPos.y);
    }

    /// <summary>
    /// Reports a blend across a biome border. Entering: x strictly inside (startPos, startPos +
    /// biomeInterpolation) blends from the previous biome, or biomeDefault when previousBiomeId is
    /// 0, to this one. Leaving: the same band after endPos blends to biomeDefault. Example with
    /// biomeInterpolation 10 and startPos 100: x = 105 gives 0.5; x = 100 or 110 matches neither
    /// band. With 0 no band matches, so nothing is divided by zero.
    /// </summary>
    public NearbyBiome GetNearbyBiome(int x) {
        for (int i = 0; i < surfaceBiomes.Count; i++) {
            SurfaceBiome aux = surfaceBiomes[i];
            if (x > aux.startPos && x < aux.startPos + biomeInterpolation) {
                BiomeID currBiomeId = (aux.previousBiomeId == 0) ? biomeDefault : aux.previousBiomeId;
                return new NearbyBiome(currBiomeId, aux.biomeId, ((float)(x - aux.startPos) / biomeInterpolation));
            }
        }

        for (int i = 0; i < surfaceBiomes.Count; i++) {
            SurfaceBiome aux = surfaceBiomes[i];
            if (x > aux.endPos && x < aux.endPos + biomeInterpolation) {
                return new NearbyBiome(aux.biomeId, biomeDefault, ((float)(x - aux.endPos) / biomeInterpolation));
            }
        }
        return new NearbyBiome(BiomeID.None, BiomeID.None, 0);
    }

    public BiomeID ReferenceBiome {
        get {
            // Uses reference, which is the editor camera in the map editor and the player
            // otherwise; None when outside the window.
            ChunkBlock block = GetChunkBlock(reference.position);
            if (block.chunk)
                return GetBiome(block.chunk.ChunkId.x*Chunk.size + block.x, block.chunk.ChunkId.y*Chunk.size + block.y);

            return BiomeID.None;
        }
    }

    /// <summary>
    /// Looks for a border within biomeInterpolation of x, inclusive on both sides. End borders are
    /// checked first, returning the biome that starts exactly there, else biomeDefault; start
    /// borders only after that. Example with biomeInterpolation 10: a biome ending at 200 matches x
    /// from 190 to 210. Nothing nearby gives a default BiomeShift.
    /// </summary>
    public BiomeShift NearBiomeShift(int x) {
        for (int i = 0; i < surfaceBiomes.Count; i++) {
            SurfaceBiome aux = surfaceBiomes[i];
            if (aux.endPos - x >= -biomeInterpolation && aux.endPos - x <= biomeInterpolation) {
                for (int j = 0; j < surfaceBiomes.Count; j++) {
                    SurfaceBiome aux2 = surfaceBiomes[j];
                    if (aux2.startPos == aux.endPos) {
                        return new BiomeShift(aux2.biomeId, aux.endPos);
                    }
                }

                return new BiomeShift(biomeDefault, aux.endPos);
            }
        }
        for (int i = 0; i < surfaceBiomes.Count; i++) {
            SurfaceBiome aux = surfaceBiomes[i];
            if (aux.startPos - x >= -biomeInterpolation && aux.startPos - x <= biomeInterpolation) {
                return new BiomeShift(aux.biomeId, aux.startPos);
            }
        }

        return new BiomeShift();
    }

    /// <summary>
    /// Samples 1D noise at h / scale. absolute gives the magnitude times mag; otherwise the value
    /// is shifted by 1 and halved, so -1 maps to 0 and 1 to mag, then truncated to int.
    /// </summary>
    private int Simplex1D(float h, float scale, float mag, bool absolute = false) {
        float aux = Simplex.Generate(h / scale);
        if (absolute)
            return (int)(Mathf.Abs(aux * mag));
        else
            return (int)((aux + 1) * 0.5f * mag);
    }

    //FIM DA PARTE DE BIOMA
    #endregion
    #region Liquid

    public LiquidBlock GetLiquid(Chunk chunk, int x, int y) {

        // Same neighbour redirect, then reads liquidType and liquidMass rather than the pending
        // newLiquidMass.
        if (!chunk)
            return new LiquidBlock();

        if (x < 0 || x >= Chunk.size || y < 0 || y >= Chunk.size) {
            int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
            int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

            x = Mathf.Abs(xAlter * Chunk.size - x);
            y = Mathf.Abs(yAlter * Chunk.size - y);

            chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);
        }

        if (chunk != null)
            return new LiquidBlock(chunk.liquidType[x, y], chunk.liquidMass[x, y]);

        return new LiquidBlock();
    }

    /// <summary>
    /// Returns whatever Chunk.SetLiquid reports; false when the chunk is outside the window or the
    /// index is out of range.
    /// </summary>
    public bool SetLiquid(int x, int y, LiquidID type, UInt16 quantity) {

        if (x < 0)
            x = regionSize + x;
        if (x >= regionSize)
            x = x - regionSize;

        Chunk chunk;
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / Chunk.size), Mathf.FloorToInt(y / Chunk.size)), out chunk);

        if (chunk == null)
            return false;

        try {
            return chunk.SetLiquid(x % Chunk.size, y % Chunk.size, type, quantity);
        } catch (IndexOutOfRangeException) {
            Debug.Log(x + "  " + y);
            Debug.LogWarning((x % Chunk.size) + "   " + (y % Chunk.size));
        }

        return false;
    }
    
    /// <summary>
    /// Moves flow units of liquid from a cell of fromChunk to a target cell, which may lie in a
    /// neighbour. The move goes into newLiquidMass, the buffer UpdateLiquidMass commits later;
    /// changeMassDirectly also changes liquidMass at once. Nothing happens when the target chunk is
    /// missing or not rendered.
    /// </summary>
    public void FlowLiquidMass(Chunk fromChunk, int toX, int toY, int fromX, int fromY, UInt16 flow, bool changeMassDirectly = false) {

        Direction direction;
        // Downward is chosen first, then sideways; a target straight above or the same cell gives
        // None, which suppresses splash particles.
        if (fromY > toY) {
            direction = Direction.Down;
        } else
        if (fromX < toX) {
            direction = Direction.Right;
        } else
        if (fromX > toX) {
            direction = Direction.Left;
        } 
        else {
            direction = Direction.None;
        }
        

        var toChunk = fromChunk;

        //Liquid Between Chunks
        if (toX < 0 || toX >= Chunk.size || toY < 0 || toY >= Chunk.size) {
            int xAlter = Mathf.FloorToInt(toX / (float)Chunk.size);
            int yAlter = Mathf.FloorToInt(toY / (float)Chunk.size);

            toX = Mathf.Abs(xAlter * Chunk.size - toX);
            toY = Mathf.Abs(yAlter * Chunk.size - toY);

            toChunk = GetChunk(toChunk.ChunkId.x + xAlter, toChunk.ChunkId.y + yAlter);
        }

        if (toChunk != null && toChunk.Rendered) {
            if (changeMassDirectly) {
                fromChunk.liquidMass[fromX, fromY] -= flow;
                toChunk.liquidMass[toX, toY] += flow;
            }
            fromChunk.newLiquidMass[fromX, fromY] -= flow;
            toChunk.newLiquidMass[toX, toY] += flow;

            // Splash only for water, flows above 5, and when either cell holds less than 80; the
            // particle height follows the target's mass normalised over 0..100.
            if (direction != Direction.None && (fromChunk.liquidMass[fromX, fromY] < 80 || toChunk.liquidMass[toX, toY] < 80)) {
                if (flow > 5) {
                    switch (fromChunk.liquidType[fromX, fromY]) {
                        case LiquidID.Water:
                            waterSpitParticles.EmitSpit(flow, 
                                toChunk.cachedPosition + new Vector3(toX * 0.5f + 0.25f, toY * 0.5f + Utils.Normalize(toChunk.liquidMass[toX, toY],0,100) * 0.5f * 0.5f , -0.2f), direction);
                            waterSpitInWater.EmitSpit(flow, 
                                toChunk.cachedPosition + new Vector3(toX * 0.5f + 0.25f, toY * 0.5f + Utils.Normalize(toChunk.liquidMass[toX, toY], 0, 100) * 0.5f * 0.5f, -0.1f), direction, true);
                            break;
                        default:
                            break;

                    }
                }
            }

            // An empty target takes the source's liquid type; the source loses its type once its
            // pending mass is zero or below.
            if (toChunk.liquidType[toX, toY] == LiquidID.None) {
                toChunk.liquidType[toX,toY] = fromChunk.liquidType[fromX, fromY];
            }

            if (fromChunk.newLiquidMass[fromX, fromY] <= 0) {
                fromChunk.liquidType[fromX, fromY] = LiquidID.None;
            }

            // A registered item in the target cell whose LightsOnWater is true gets deactivated.
            BlockItemMarked mark = toChunk.registeredBlocks[toX, toY];
            if (mark.type != BlockType.None) {
                if (mark.worldItem.LightsOnWater()) {
                    mark.worldItem.Deactivate();
                }
            }

            // In the map editor both cells' type and pending mass are copied into the editor map.
            if (SceneDefinitions.Instance.inMapEditor) {
                MapEditor.MapEditorManager.Instance.map.SetLiquid(fromChunk.liquidType[fromX, fromY], fromChunk.newLiquidMass[fromX, fromY],GetPlanetCoordinates(fromChunk, fromX, fromY));
                MapEditor.MapEditorManager.Instance.map.SetLiquid(toChunk.liquidType[toX, toY], toChunk.newLiquidMass[toX, toY],GetPlanetCoordinates(toChunk, toX, toY));
            }
        }
    }

    /// <summary>
    /// Sets only the pending buffer; the value takes effect after UpdateLiquidMass.
    /// </summary>
    public void SetLiquidMass(Chunk chunk, int x, int y, UInt16 mass) {

        if (!chunk)
            return;

        if (x < 0 || x >= Chunk.size || y < 0 || y >= Chunk.size) {
            int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
            int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

            x = Mathf.Abs(xAlter * Chunk.size - x);
            y = Mathf.Abs(yAlter * Chunk.size - y);

            chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);
        }

        if (chunk != null)
            chunk.newLiquidMass[x, y] = mass;
    }

    /// <summary>
    /// Counts FixedUpdate calls; liquid runs on even counts, every second physics step.
    /// </summary>
    private int updateCounter;
    private void FixedUpdate() {
        //Update Liquid
	    updateCounter++;
        if (updateCounter % 2 == 0) {
            // Every chunk flows into the pending buffers before any chunk commits them, then
            // rendering catches up.
            FlowLiquid();
            UpdateLiquidMass();
            UpdateLiquidRender();
        }
        
    }

    /// <summary>
    /// Only rendered window chunks take part, here and in the two passes after.
    /// </summary>
    public void FlowLiquid() {
        foreach (var chunk in chunks) {
            var c = chunk.Value;
            if (!c.Rendered)
                continue;
            
            c.FlowLiquid();
        }
    }

    public void UpdateLiquidMass() {
        foreach (var chunk in chunks) {
            var c = chunk.Value;
            if (!c.Rendered)
                continue;

            c.UpdateLiquidMass();
        }
    }

    public void UpdateLiquidRender() {
        foreach (var chunk in chunks) {
            var c = chunk.Value;
            if (!c.Rendered)
                continue;

            // Liquid meshes are rebuilt only for visible chunks with pending liquid changes.
            if (c.NeedUpdateLiquid && c.IsVisible) {
                c.UpdateLiquid();
            }
        }
    }

    #endregion

    /// <summary>
    /// After a block change at (x, y), re-checks items that may depend on it. Items in neighbouring
    /// chunks can reference this cell through out-of-range offsets, so on rows 7 and 0 and columns
    /// 7 and 0 the neighbour is checked too, with the position re-expressed in its coordinates: y
    /// == 7 becomes y = -1 in the chunk above, y == 0 becomes y = Chunk.size in the chunk below,
    /// and likewise for x.
    /// </summary>
    public void RemoveItemIfNeeded(Chunk chunk, int x, int y, bool isBack) {
        if (!chunk)
            return;

        InternalRemoveItemIfNeeded(chunk, x, y, isBack); // Bloco Atual

        if (y == 7) {
            //Bloco Acima
            InternalRemoveItemIfNeeded(GetChunk(chunk.ChunkId.x, chunk.ChunkId.y + 1), x, -1, isBack);
        }

        if (y == 0) {
            //Bloco Abaixo
            InternalRemoveItemIfNeeded(GetChunk(chunk.ChunkId.x, chunk.ChunkId.y - 1), x, Chunk.size, isBack);

        }

        if (x == 7) {
            //Bloco Direita
            InternalRemoveItemIfNeeded(GetChunk(chunk.ChunkId.x + 1, chunk.ChunkId.y), -1, y, isBack);
        }

        if (x == 0) {
            //Bloco Esquerda
            InternalRemoveItemIfNeeded(GetChunk(chunk.ChunkId.x - 1, chunk.ChunkId.y), Chunk.size, y, isBack);
        }
    }
    /// <summary>
    /// Each item lists alternative needed sets; a set lists cells, relative to the item, that must
    /// hold a block on the matching layer. If every set contains (x, y), which includes an item
    /// with no sets, the item is removed outright. If only some do, it tries Rematch and is removed
    /// if that fails. If none do, it is left alone.
    /// </summary>
    private void InternalRemoveItemIfNeeded(Chunk chunk, int x, int y, bool isBack) {
        List<WorldItem> remove = new List<WorldItem>();

        if (chunk) {

            for (int i = 0; i < chunk.items.Count; i++) {
                var worldItem = chunk.items[i];
                bool needRemove = false;
                bool rematch = false;

                for (int j = 0; j < worldItem.misc.neededBlocks.Count; j++) {

                    bool shouldRemove = true;
                    for (int k = 0; k < worldItem.misc.neededBlocks[j].neededSet.Count; k++) {
                        NeededBlock neededBlock = worldItem.misc.neededBlocks[j].neededSet[k];
                        if ((isBack && neededBlock.type == NeededType.BackNeeded) ||
                             (isBack && neededBlock.type == NeededType.BackNeededIndestructible) ||
                             (!isBack && neededBlock.type == NeededType.None) ||
                             (!isBack && neededBlock.type == NeededType.NeededIndestructible)) {
                            if (neededBlock.x + worldItem.x == x &&
                                neededBlock.y + worldItem.y == y) {
                                shouldRemove = false;
                                needRemove = true;
                            }
                        }
                    }

                    if (shouldRemove)
                        rematch = true;

                }
                
                if (!rematch) {
                    remove.Add(worldItem);
                    continue;
                } else {
                    if (needRemove)
                        if (!worldItem.Rematch())
                            remove.Add(worldItem);
                }
                
            }

            // Removal waits until after the scan, so chunk.items isn't changed while it is being
            // indexed.
            for (int i = 0; i < remove.Count; i++) {
                chunk.RemoveItem(remove[i], true, true); // remove de forma segura, ou seja, quando os blocos estiverem livres
            }
        }
    }



    /*----------------------- Block Operation -----------------------*/

    public BlockID GetBlock(Vector2i planetCoord, bool isBack = false) {
        return GetBlock(planetCoord.x, planetCoord.y, isBack);
    }

    /// <summary> Pega o bloco que eta nas coordenadas do planeta</summary>
    public BlockID GetBlock(int x, int y, bool isBack = false) {

        // Returns BlockID.None, not Air, when the chunk is outside the window, so callers can tell
        // unloaded cells from empty ones.
        if (x < 0)
            x = regionSize + x;
        if (x >= regionSize)
            x = x - regionSize;
        Chunk chunk;
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / Chunk.size), Mathf.FloorToInt(y / Chunk.size)), out chunk);

        if (chunk == null)
            return BlockID.None;

        try {
            if (isBack) {
                return (BlockID)chunk.GetBackBlock(x % Chunk.size, y % Chunk.size);
            }
            return (BlockID)chunk.GetBlock(x % Chunk.size, y % Chunk.size);
        } catch (IndexOutOfRangeException) {
            Debug.Log(x + "  " + y);
            Debug.LogWarning((x % Chunk.size) + "   " + (y % Chunk.size));
        }
        return BlockID.None;
    }

    /// <summary>
    /// Forwards checkMarking, sideDirection, placedByPlayer and markToSave unchanged to
    /// Chunk.SetItem; null when the chunk is outside the window or the index is out of range.
    /// </summary>
    public WorldItem SetItem(int x, int y, Misc item, bool checkMarking = true, SideDirection sideDirection = SideDirection.Left, bool placedByPlayer = true, bool markToSave = true) {

        if (x < 0)
            x = regionSize + x;
        if (x >= regionSize)
            x = x - regionSize;
        Chunk chunk;
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / Chunk.size), Mathf.FloorToInt(y / Chunk.size)), out chunk);

        if (chunk == null)
            return null;

        try {
            return chunk.SetItem(x % Chunk.size, y % Chunk.size, item, checkMarking, sideDirection, placedByPlayer, markToSave);

        } catch (IndexOutOfRangeException) {
            Debug.Log(x + "  " + y);
            Debug.LogWarning((x % Chunk.size) + "   " + (y % Chunk.size));
        }
        return null;
    }

    /// <summary>
    /// Neighbour redirect as elsewhere; the extra % Chunk.size leaves indices already in range
    /// unchanged.
    /// </summary>
    public WorldItem SetItem(Chunk chunk, int x, int y, Misc item, bool checkMarking = true, SideDirection sideDirection = SideDirection.Left, bool placedByPlayer = true, bool markToSave = true) {
        if (!chunk)
            return null;

        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size)
            return chunk.SetItem(x % Chunk.size, y % Chunk.size, item, checkMarking, sideDirection, placedByPlayer, markToSave);

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);

        if (chunk != null)
            return chunk.SetItem(x % Chunk.size, y % Chunk.size, item, checkMarking, sideDirection, placedByPlayer, markToSave);

        return null;
    }

    /// <summary> Pega o bloco que eta no local especificado</summary>
    public BlockID GetBlock(Chunk chunk, int x, int y, bool isBack = false) {

        // Chunk-local version used by the diagonal and plowing checks; reads the back layer when
        // isBack.
        if (!chunk)
            return BlockID.None;

        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size)
            return (BlockID)(isBack ? chunk.GetBackBlock(x, y) : chunk.GetBlock(x, y));

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);
        if (chunk != null)
            return (BlockID)(isBack ? chunk.GetBackBlock(x, y) : chunk.GetBlock(x, y));

        return BlockID.None;
    }

    /// <summary> Seta o bloco que eta nas coordenadas do planeta </summary>
    public bool SetBlock(int x, int y, BlockID id, bool isBack = false, bool replace = false, bool updateLight = true) {

        // Returns Chunk.SetBlock's result; only this planet-coordinate overload passes updateLight
        // on.
        if (x < 0)
            x = regionSize + x;
        if (x >= regionSize)
            x = x - regionSize;
        Chunk chunk;
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / Chunk.size), Mathf.FloorToInt(y / Chunk.size)), out chunk);

        if (chunk == null)
            return false;

        try {
            return chunk.SetBlock(x % Chunk.size, y % Chunk.size, id, isBack, replace, updateLight);

        } catch (IndexOutOfRangeException) {
            Debug.Log(x + "  " + y);
            Debug.LogWarning((x % Chunk.size) + "   " + (y % Chunk.size));
        }
        return false;
    }

    /// <summary> Seta o bloco que eta no local especificado </summary>
    public bool SetBlock(Chunk chunk, int x, int y, BlockID id, bool isBack = false, bool replace = false) {
        // Leaves updateLight to Chunk.SetBlock's own default.
        if (!chunk)
            return false;
        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size)
            return chunk.SetBlock(x % Chunk.size, y % Chunk.size, id, isBack, replace);

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);
        if (chunk != null)
            return chunk.SetBlock(x % Chunk.size, y % Chunk.size, id, isBack, replace);

        return false;
    }

    /// <summary> Destroi o bloco que eta nas coordenadas do planeta </summary>
    public bool RemoveBlock(int x, int y, bool isBack = false, bool generatePickup = true) {

        // generatePickup is forwarded to the chunk; false when no chunk is found.
        if (x < 0)
            x = regionSize + x;
        if (x >= regionSize)
            x = x - regionSize;
        Chunk chunk;
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / Chunk.size), Mathf.FloorToInt(y / Chunk.size)), out chunk);

        if (chunk == null)
            return false;

        try {
            return chunk.RemoveBlock(x % Chunk.size, y % Chunk.size, isBack, generatePickup);
        } catch (IndexOutOfRangeException) {
            Debug.Log(x + "  " + y);
            Debug.LogWarning((x % Chunk.size) + "   " + (y % Chunk.size));
        }

        return false;
    }

    /// <summary> Destroi o bloco que eta no local especificado </summary>
    public bool RemoveBlock(Chunk chunk, int x, int y, bool isBack = false, bool generatePickup = true) {
        if (!chunk)
            return false;
        if (x >= 0 && x < Chunk.size && y >= 0 && y < Chunk.size) {
            return chunk.RemoveBlock(x % Chunk.size, y % Chunk.size, isBack, generatePickup);
        }

        int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
        int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

        x = Mathf.Abs(xAlter * Chunk.size - x);
        y = Mathf.Abs(yAlter * Chunk.size - y);

        chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);

        if (chunk != null) {
            return chunk.RemoveBlock(x % Chunk.size, y % Chunk.size, isBack, generatePickup);
        }

        return false;
    }

    // Verifica se eh um bloco que faz conexao diagonal
    public bool IsDiagonalBlock(int x, int y, bool isBack = false) {

        // Only a block whose item has hasDiagonals can qualify. Each ...Air flag is true when that
        // neighbour is not air; each plain flag is true when the neighbour is the same block.
        // Top-left case: above, left and top-left are air, below and right are the same block, and
        // below-left must match too unless allowDiagonalOnTopCorner is set. The other three cases
        // mirror it.
        BlockID blockID = GetBlock(x, y, isBack);
        if (blockID == BlockID.Air)
            return false;

        Block block = (Block)ItemDatabase.Instance.items[(ushort)blockID];

        if (!block.hasDiagonals)
            return false;

        bool abovesAir = GetBlock(x, y + 1, isBack) != BlockID.Air;
        bool bottomsAir = GetBlock(x, y - 1, isBack) != BlockID.Air;
        bool leftsAir = GetBlock(x - 1, y, isBack) != BlockID.Air;
        bool rightsAir = GetBlock(x + 1, y, isBack) != BlockID.Air;
        bool LTopsAir = GetBlock(x - 1, y + 1, isBack) != BlockID.Air;
        bool RTopsAir = GetBlock(x + 1, y + 1, isBack) != BlockID.Air;
        bool LBottomsAir = GetBlock(x - 1, y - 1, isBack) != BlockID.Air;
        bool RBottomsAir = GetBlock(x + 1, y - 1, isBack) != BlockID.Air;

        bool Aboves = GetBlock(x, y + 1, isBack) == blockID;
        bool Bottoms = GetBlock(x, y - 1, isBack) == blockID;
        bool Lefts = GetBlock(x - 1, y, isBack) == blockID;
        bool Rights = GetBlock(x + 1, y, isBack) == blockID;
        bool LTops = GetBlock(x - 1, y + 1, isBack) == blockID;
        bool RTops = GetBlock(x + 1, y + 1, isBack) == blockID;
        bool LBottoms = GetBlock(x - 1, y - 1, isBack) == blockID;
        bool RBottoms = GetBlock(x + 1, y - 1, isBack) == blockID;

        if ((!abovesAir && !leftsAir && Bottoms && Rights && ((block.allowDiagonalOnTopCorner) ? true : LBottoms) && !LTopsAir) ||
            (!abovesAir && !rightsAir && Bottoms && Lefts && ((block.allowDiagonalOnTopCorner) ? true : RBottoms) && !RTopsAir) ||
            (!bottomsAir && !leftsAir && Aboves && Rights && ((block.allowDiagonalOnBottomCorner) ? true : LTops) && !LBottomsAir) ||
            (!bottomsAir && !rightsAir && Aboves && Lefts && ((block.allowDiagonalOnBottomCorner) ? true : RTops) && !RBottomsAir))
            return true;

        return false;
    }

    // Versão para quando já se sabe em qual chunk está a block, para otimizar (usado quando se coloca um block na posicao do mouse)
    public bool IsDiagonalBlock(Chunk chunk, int x, int y, bool isBack = false) {

        // Chunk-local version with extra exits: a front block with ore, web coverage, or a
        // registered item directly above never forms a diagonal.
        if (x < 0 || x >= Chunk.size || y < 0 || y >= Chunk.size) {
            int xAlter = Mathf.FloorToInt(x / (float)Chunk.size);
            int yAlter = Mathf.FloorToInt(y / (float)Chunk.size);

            x = Mathf.Abs(xAlter * Chunk.size - x);
            y = Mathf.Abs(yAlter * Chunk.size - y);

            chunk = GetChunk(chunk.ChunkId.x + xAlter, chunk.ChunkId.y + yAlter);
        }

        if (chunk != null) {

            if (!isBack && chunk.GetOre(x, y) != 0)
                return false;

            if (!isBack && (CoverageID)chunk.GetCoverage(x, y) == CoverageID.Web)
                return false;

            if (GetRegisteredBlock(chunk, x, y + 1).type != BlockType.None)
                return false;

            BlockID blockID = GetBlock(chunk, x, y, isBack);
            if (blockID == BlockID.Air)
                return false;

            Block block = (Block)ItemDatabase.Instance.items[(ushort)blockID];

            if (!block.hasDiagonals)
                return false;

            bool abovesAir = GetBlock(chunk, x, y + 1, isBack) != BlockID.Air;
            bool bottomsAir = GetBlock(chunk, x, y - 1, isBack) != BlockID.Air;
            bool leftsAir = GetBlock(chunk, x - 1, y, isBack) != BlockID.Air;
            bool rightsAir = GetBlock(chunk, x + 1, y, isBack) != BlockID.Air;
            bool LTopsAir = GetBlock(chunk, x - 1, y + 1, isBack) != BlockID.Air;
            bool RTopsAir = GetBlock(chunk, x + 1, y + 1, isBack) != BlockID.Air;
            bool LBottomsAir = GetBlock(chunk, x - 1, y - 1, isBack) != BlockID.Air;
            bool RBottomsAir = GetBlock(chunk, x + 1, y - 1, isBack) != BlockID.Air;

            bool Aboves = GetBlock(chunk, x, y + 1, isBack) == blockID;
            bool Bottoms = GetBlock(chunk, x, y - 1, isBack) == blockID;
            bool Lefts = GetBlock(chunk, x - 1, y, isBack) == blockID;
            bool Rights = GetBlock(chunk, x + 1, y, isBack) == blockID;
            bool LTops = GetBlock(chunk, x - 1, y + 1, isBack) == blockID;
            bool RTops = GetBlock(chunk, x + 1, y + 1, isBack) == blockID;
            bool LBottoms = GetBlock(chunk, x - 1, y - 1, isBack) == blockID;
            bool RBottoms = GetBlock(chunk, x + 1, y - 1, isBack) == blockID;

            if ((!abovesAir && !leftsAir && Bottoms && Rights && ((block.allowDiagonalOnTopCorner) ? true : LBottoms) && !LTopsAir) ||
                (!abovesAir && !rightsAir && Bottoms && Lefts && ((block.allowDiagonalOnTopCorner) ? true : RBottoms) && !RTopsAir) ||
                (!bottomsAir && !leftsAir && Aboves && Rights && ((block.allowDiagonalOnBottomCorner) ? true : LTops) && !LBottomsAir) ||
                (!bottomsAir && !rightsAir && Aboves && Lefts && ((block.allowDiagonalOnBottomCorner) ? true : RTops) && !RBottomsAir))
                return true;
        }
        return false;
    }

    /// <summary>
    /// A chunk is processed only when it and its neighbours are loaded. Cached block data and
    /// lighting are rebuilt first, the collider waits until the front cached blocks are current,
    /// and meshes are built only for rendered, visible chunks.
    /// </summary>
    public void UpdateChunks() {
        foreach (var chunk in chunks) {
            var c = chunk.Value;
            if (!c.Loaded || !c.CheckAdjacentLoaded())
                continue;

            // Atualiza aparência dos blocos
            if (c.NeedUpdateCachedBlocks)
                c.BuildCachedBlocks();

            if (c.NeedUpdateCachedBackBlocks)
                c.BuildCachedBackBlocks();


            if (c.NeedRebuildLighting)
                c.BuildDefaultLighting();

            if (c.NeedUpdateCollider && !c.NeedUpdateCachedBlocks)
                c.BuildCollider();

            if (!c.Rendered || !c.IsVisible)
                continue;

            if (c.NeedUpdateBlocks)
                c.BuildMesh();
            if (c.NeedUpdateBackBlocks)
                c.BuildMesh();
        }
    }

    /// <summary>
    /// Wraps x by one planet width, so -1 becomes planetChunks - 1; y is not wrapped. Returns null
    /// for coordinates outside the window.
    /// </summary>
    public Chunk GetChunk(int x, int y) {

        if (x < 0) {
            x = planetChunks + x;
        } else if (x >= planetChunks) {
            x = x - planetChunks;
        }

        Chunk chunk = null;
        chunks.TryGetValue(Utils.ConvertToKey(x, y), out chunk);

        return chunk;
    }

    /// <summary>
    /// Strikes the centre of the given block: the visual, a sound, a light flash at that spot, and
    /// SetFire on any registered item there.
    /// </summary>
    public void SpawnLightning(Chunk chunk, int x, int y) {

        if (!chunk)
            return;

        Vector2 position = new Vector2(chunk.cachedPosition.x + x * 0.5f + 0.25f, chunk.cachedPosition.y + y * 0.5f + 0.25f);
        lightningStrike.SpawnLightning(position);

        AudioManager.Instance.Spawn(lightningSound, position).Play();

        BlockItemMarked mark = GetRegisteredBlock(chunk, x, y);

        lightningLight.transform.position = position;
        lightningLight.BigBang(1000f, 1000f, 0.1f);

        if (mark.worldItem)
            mark.worldItem.SetFire();
    }

    /// <summary>
    /// Rain starts a strike loop after 50 seconds; sun stops the one held in checkLightning.
    /// </summary>
    private void ActivateLightning(object sender, WeatherEventArgs args) {
        if (args.CurrentWeather == Weather.Rainy) {
            checkLightning = CheckLightning(50f);
            StartCoroutine(checkLightning);
        } else if (args.CurrentWeather == Weather.Sunny) {
            if (checkLightning != null)
                StopCoroutine(checkLightning);
        }
    }

    /// <summary>
    /// Runs until stopped. After startDelay it waits a random 6 to 60 seconds, then with chance
    /// lightningSpawnChance strikes near the player, but only while the player is above
    /// surfaceLevel - 25.
    /// </summary>
    private IEnumerator CheckLightning(float startDelay) {
        yield return new WaitForSeconds(startDelay);

        while (true) {
            yield return new WaitForSeconds(UnityEngine.Random.Range(6f, 60f));
            if (UnityEngine.Random.value < lightningSpawnChance) {
                // Sorteia Coordenada X e Y
                Vector2i coords = GameManager.Instance.PlayerPlanetPosition();
                if (coords.y > surfaceLevel - 25) {
                    // The int overload of Random.Range excludes the upper bound, so the column
                    // falls between x - 50 and x + 49.
                    int xAlter = UnityEngine.Random.Range(coords.x - 50, coords.x + 50);
                    // Starts 40 blocks above the biome's surface layer and walks down while
                    // GetBlock returns a value not above zero, stopping at 0; the strike lands one
                    // block above where the walk stops.
                    int yAlter = (int)BiomeGeneration.SurfaceLayerIncludeLowLayer(GetBiome(xAlter, coords.y), xAlter) + 40;
                    while (GetBlock(xAlter, yAlter) <= 0 && yAlter > 0) { // Procura a altura ideal
                        yAlter--;
                    }
                    yAlter = yAlter + 1;

                    SpawnLightning(GetChunkBlock(xAlter, yAlter).chunk, GetChunkBlock(xAlter, yAlter).x, GetChunkBlock(xAlter, yAlter).y);
                }
            }
        }
    }

    #region Singleton Functions
    /// <summary>
    /// Set in Awake; isActive is false until then.
    /// </summary>
    static Planet instance;
    public static bool isActive { get { return instance != null; } }
    public static Planet Instance { get { return instance; } }
    #endregion
}
