/*
 * Boots and runs one game session from a single scene component. On Start it reads map headers
 * from the Maps folder. It then loads the clock, player, nations and region from the current save
 * folder, or generates a new region with fixed and random map placements, and starts coroutines
 * for the game clock, periodic saves and rain checks. Each frame, Update refreshes the region and
 * background, raises biome changes, handles admin hotkeys and interaction, and closes windows the
 * player has walked away from. Pathfinding runs on a background task that drains a thread-safe
 * request queue. Quitting stops the coroutines, waits for the region's pending chunk save, then
 * writes game data, player, inventory and region before the next scene activates.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Algorithms;
using System.IO;
using UnityEngine.UI;
using System;
using System.Threading;
using U3D.Threading;
using U3D.Threading.Tasks;
using UnityEngine.SceneManagement;

/// <summary>
/// Awake publishes this component as the static Instance. The player, the event-args objects, the
/// canvas and the pools are only assigned in Start, so they are unset before it runs.
/// </summary>
public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Seconds of frame data averaged into each FPS readout; FPS() resets timeLeft to this value
	/// after every readout.
	/// </summary>
	private const float updateRate = 0.5f; // 2 updates per sec.

    //Commands
    public CommandLine commandLine;

	/// <summary>
	/// Backing field of AdminMode; writing through the property also resets the debug flags.
	/// </summary>
	private bool adminMode;
    /// <summary>
    /// Toggled by F8 in admin mode and cleared whenever AdminMode is assigned.
    /// </summary>
    [HideInInspector] public bool flyMode;
    /// <summary>
    /// Toggled by F4 in admin mode and cleared whenever AdminMode is assigned.
    /// </summary>
    public bool cameraMode;
    //FPS
    public bool showFPS;
	
    //ExtraInfo
    public bool showExtraInfo;

    /// <summary>
    /// Optional; ScreenFadeIn and ScreenFadeOut do nothing when it is not set.
    /// </summary>
    [SerializeField] private ScreenFade screenFade;

    //Prefabs
	public GameObject humanMalePrefab;
	public GameObject humanFemalePrefab;

	public GameObject maleCharCamera;
	public GameObject femaleCharCamera;

	/// <summary>
	/// Assigned by LoadPlayer only for a saved male or female character; a newly created character
	/// leaves it unset.
	/// </summary>
	[HideInInspector] public SkeletonAnimation charAnimation;

    /// <summary>
    /// Its Inventory is saved as part of both quit paths.
    /// </summary>
    public MenuManager menuManager;

    //FPS & CooS
    public Text fpsHud;
    /// <summary>
    /// Filled with the player's world block coordinates while extra info is shown.
    /// </summary>
    public Text xCoordHud;
    public Text yCoordHud;

    //PopUps
    [SerializeField] private DamagePopup damagePopup;
    /// <summary>
    /// Prefab for pooled FloatBar objects; the FloatBarPool getter also instantiates it when the
    /// pool is empty.
    /// </summary>
    [SerializeField] private GameObject floatBar;
    /// <summary>
    /// Prefab for speech bubbles; every instance, pooled or created on demand, is parented under
    /// speechBubbleContainer and given this Canvas.
    /// </summary>
    [SerializeField] private GameObject speechBubble;
    [SerializeField] private RectTransform speechBubbleContainer;

    //Prefabs
    public GameObject pickupBlock;
    public int maxItemStack;

    /// <summary>
    /// LoadRegion either loads or generates this region. Update refreshes it every frame unless a
    /// save-to-quit is in progress.
    /// </summary>
    public Planet region;
    public Background background;
	
	//GameTime
	public double currentTime;
	/// <summary>
	/// When true, Clock advances game time 100 times faster. F7 toggles it, and assigning AdminMode
	/// clears it.
	/// </summary>
	private bool fastTime;
    /// <summary>
    /// Game time in seconds. Clock advances it, and it is stored as a single double at the start of
    /// gameData.dat.
    /// </summary>
    public double CurrentTime { get { return currentTime; } }
    /// <summary>
    /// Copies of Time.deltaTime and Time.time, refreshed in Start and at the top of every Update,
    /// so they can be read without calling Unity's Time API, which is restricted to the main
    /// thread.
    /// </summary>
    public float DeltaTimeThread { get; set; }
    public float TimeThread { get; set; }

    /// <summary>
    /// Serialized default is Sunny. Start switches it to Rainy if the rain check already passes.
    /// </summary>
    [SerializeField] private Weather weather = Weather.Sunny;
    [SerializeField] private WindForce wind;
    /// <summary>
    /// Chance from 0 to 1, compared once per game day against a seeded Random.value in IsRaining.
    /// </summary>
    public float rainChance;

    /// <summary>
    /// Pools are filled in Start and reached through the properties below. Getting an object
    /// dequeues one, or instantiates a new one when the pool is empty; setting returns an object to
    /// its pool.
    /// </summary>
    private readonly Queue<DamagePopup> damagePopupPool = new Queue<DamagePopup>();
    private readonly Queue<FloatBar> floatBarPool = new Queue<FloatBar>();
    public readonly Queue<BlockCrack> blockCrackPool = new Queue<BlockCrack>();
    private readonly Queue<SpeechBubble> speechBubblePool = new Queue<SpeechBubble>();

    /// <summary>
    /// Each entry pairs a window with the world position it was opened at; Update closes windows
    /// whose position is more than 6 units from the player.
    /// </summary>
    private readonly List<OpenWindowDistance> openWindows = new List<OpenWindowDistance>();

    /// <summary>
    /// The main thread fills this through PathFinderRequestEnqueue. Only the background task
    /// started in StartPathFinderThread consumes it.
    /// </summary>
    private readonly ThreadSafeQueue<PathFinderRequest> pathFinderRequests = new ThreadSafeQueue<PathFinderRequest>();
    /// <summary>
    /// Volatile so the worker loop sees the stop flag written by OnDestroy on the main thread.
    /// </summary>
    private volatile bool pathFinderStopped;

    //Nations
    public readonly Dictionary<string, Nation> nations = new Dictionary<string, Nation>();

    //MapData
    public Dictionary<string, MapInfo> maps = new Dictionary<string, MapInfo>();

    //Event Changes
    public event EventHandler<BiomeEventArgs> BiomeChange;
    public event EventHandler<WindEventArgs> WindChange;
    public event EventHandler<WeatherEventArgs> WeatherChange;
    public event EventHandler CombatStart;
    public event EventHandler CombatEnd;

    /// <summary>
    /// Assigning either value resets fast time, fly mode and camera mode and hides the grid, so
    /// admin tools always start switched off.
    /// </summary>
    public bool AdminMode
    {
        get
        {
            return adminMode;
        }
        set
        {
            adminMode = value;
            fastTime = false;
            flyMode = false;
            cameraMode = false;
            Planet.Instance.HideGrid();
        }
    }

    /// <summary>
    /// Biome seen on the previous frame; Update compares it to the player's biome to decide whether
    /// to raise BiomeChange.
    /// </summary>
    private BiomeID currentBiome;
    public BiomeID CurrentBiome { get { return currentBiome; } }

    /// <summary>
    /// FPS() averaging state: frames counts frames in the current window, timeLeft is the time
    /// remaining in it, and accum sums the per-frame FPS values.
    /// </summary>
    private int frames;
    private float timeLeft;
    private float accum;
    private float fps;

    /// <summary>
    /// Admin overrides for IsRaining. forceRain is checked first, so it wins when both are set.
    /// </summary>
    private bool forceRain;
    private bool forceNoRain;

    /// <summary>
    /// Set when either quit path begins and never cleared here. While set, Update stops refreshing
    /// the region.
    /// </summary>
    private bool savingToQuit;
    public bool IsSavingToQuit { get { return savingToQuit; } }

    /// <summary>
    /// Read from PlayerPrefs in Start; it names the folder under Save that holds every file of this
    /// session.
    /// </summary>
    private string saveName;
    public string SaveName { get { return saveName; } }
    private CameraTrack camTrack;

    /// <summary>
    /// The first Canvas among this object's children. The UIToggle key flips it, and each speech
    /// bubble receives it.
    /// </summary>
    private Canvas canvas;
    public Canvas Canvas { get { return canvas; } }

    //P-Prefabs
    public GameObject blockCrackPrefab;
    public GameObject bloodPrefab;
    public PlaceMark placeMark;

    //Object Density
    [SerializeField]
    private int entitiesDensity;
    /// <summary>
    /// Running sum of the density of every registered entity, kept by RegisterEntity and
    /// UnregisterEntity.
    /// </summary>
    public int EntitiesDensity { get { return entitiesDensity; } }

    //Entities
    public List<Attractor> attractors;

    //EntityManager
    [SerializeField]
    private List<EntityManager.Entity> entities = new List<EntityManager.Entity>();
    /// <summary>
    /// The combat events depend on this list's count: CombatStart fires when it reaches one and
    /// CombatEnd when it reaches zero.
    /// </summary>
    private List<EntityManager.Entity> agressiveEntities = new List<EntityManager.Entity>();

    public ExtraInfo extraInfo;

    /// <summary>
    /// Streams are reused while open. SaveGameData, SavePlayer and SaveNations set theirs back to
    /// null once the writer is disposed, so the next call reopens the file.
    /// </summary>
    private FileStream playerFile;
    private FileStream regionFile;
    private FileStream gameDataFile;
    private FileStream nationsFile;

    //PathFinder 
    public PathFinderFast pathfinder;

    /// <summary>
    /// Created by LoadPlayer, either from the save or as a new male character.
    /// </summary>
    [HideInInspector] public PlayerCharacter player;

    /// <summary>
    /// Set to Playing in Start; admin hotkeys only work while it is Playing.
    /// </summary>
    private GameState state;

    /// <summary>
    /// Time of the last admin water drop; it limits the T key to one drop per 0.03 seconds.
    /// </summary>
    private float waterTime;

    private static GameManager instance;

    //Event Classes
    private BiomeEventArgs biomeEventArgs;
    private WindEventArgs windEventArgs;
    private WeatherEventArgs weatherEventArgs;

    /// <summary>
    /// The event is raised before the field changes, so handlers reading Wind still see the old
    /// value. It is raised even when the value is unchanged.
    /// </summary>
    public WindForce Wind
    {
        get { return wind; }
        set
        {
            if (WindChange != null)
            {
                windEventArgs.UpdateArgs(value, wind);
                WindChange(this, windEventArgs);
            }
            wind = value;
        }
    }

    /// <summary>
    /// Same ordering as Wind. Start subscribes ChangeWindBasedOnWeather, so each raised weather
    /// change also assigns Wind.
    /// </summary>
    public Weather Weather
    {
        get { return weather; }
        set
        {
            if (WeatherChange != null)
            {
                weatherEventArgs.UpdateArgs(value, weather);
                Debug.Log("Weather changed to " + value);
                WeatherChange(this, weatherEventArgs);
            }
            weather = value;
        }
    }

    /// <summary>
    /// Sunny maps to Normal wind and Rainy to Strong. Any other weather leaves the wind unchanged.
    /// </summary>
    private void ChangeWindBasedOnWeather(object sender, WeatherEventArgs args)
    {
        switch (args.CurrentWeather)
        {
            case Weather.Sunny:
                Wind = WindForce.Normal;
                break;
            case Weather.Rainy:
                Wind = WindForce.Strong;
                break;
        }
    }

    /// <summary>
    /// Unlike Wind and Weather, the args and the field are updated even when nobody is subscribed,
    /// and the field changes before the event is raised.
    /// </summary>
    public void OnBiomeChange(BiomeID newBiome)
    {
        biomeEventArgs.UpdateArgs(newBiome, currentBiome);
        currentBiome = newBiome;
        if (BiomeChange != null)
        {
            BiomeChange(this, biomeEventArgs);
        }
    }

    private void StartCombat()
    {
        if (CombatStart != null)
        {
            CombatStart(this, EventArgs.Empty);
        }
    }

    private void EndCombat()
    {
        if (CombatEnd != null)
        {
            CombatEnd(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Only the transition from zero to one entity raises CombatStart. The list accepts duplicates,
    /// so an entity added twice needs two removals.
    /// </summary>
    public void AddAgressiveEntity(EntityManager.Entity entity)
    {
        agressiveEntities.Add(entity);
        if (agressiveEntities.Count == 1)
        {
            StartCombat();
        }
    }

    /// <summary>
    /// CombatEnd is raised whenever the count is zero after the call, including when the entity was
    /// not in the list.
    /// </summary>
    public void RemoveAgressiveEntity(EntityManager.Entity entity)
    {
        agressiveEntities.Remove(entity);
        if (agressiveEntities.Count == 0)
        {
            EndCombat();
        }
    }

    public List<EntityManager.Entity> Entities { get { return entities; } }

    /// <summary>
    /// Adds the entity's density to the running total. The list accepts duplicates, and each
    /// addition counts toward the total.
    /// </summary>
    public void RegisterEntity(EntityManager.Entity entity)
    {
        entitiesDensity += entity.entityData.density;
        entities.Add(entity);
    }

    /// <summary>
    /// Subtracts the density whether or not the entity was found in the list.
    /// </summary>
    public void UnregisterEntity(EntityManager.Entity entity)
    {
        entitiesDensity -= entity.entityData.density;
        entities.Remove(entity);
    }

    /// <summary>
    /// Returns null for an unknown name; a null name throws from the dictionary lookup.
    /// </summary>
    public Nation GetNation(string name)
    {
        Nation nation = null;
        nations.TryGetValue(name, out nation);
        return nation;
    }

    /// <summary>
    /// Dictionary.Add throws if a nation with the same nationName is already present.
    /// </summary>
    public void AddNation(Nation nation)
    {
        nations.Add(nation.nationName, nation);
    }

    /// <summary>
    /// Setting the instance in Awake makes it available to other components' Start methods, which
    /// run after every Awake.
    /// </summary>
    private void Awake()
    {
        instance = this;
        Application.targetFrameRate = 60;
    }

    /// <summary>
    /// The order matters. saveName is read before any loading; the player is loaded before
    /// LoadRegion, which reads player.regionName; the weather handler is subscribed before the
    /// first Weather assignment; and the pathfinder is built before its thread starts.
    /// </summary>
    private void Start()
    {
        DeltaTimeThread = Time.deltaTime;
        TimeThread = Time.time;
        Dispatcher.Initialize();
        //Get info about the maps
        GetMaps();
        //Gets the save name
        saveName = PlayerPrefs.GetString("saveName");

        //Get the canvas
        canvas = GetComponentInChildren<Canvas>();

        // These must exist before the Weather assignment below raises WeatherChange with
        // weatherEventArgs.
        biomeEventArgs = new BiomeEventArgs(BiomeID.None, BiomeID.None);
        windEventArgs = new WindEventArgs(WindForce.Weak, WindForce.Weak);
        weatherEventArgs = new WeatherEventArgs(Weather.Sunny, Weather.Sunny);

        // Loads the saved time before Clock starts, so the clock continues from the saved value.
        LoadGameData();

        StartCoroutine(Clock());

        // Detaches the camera tracker from its parent so it is positioned in world space on its
        // own.
        CamTrack.transform.parent = null;

        // Subscribed before the initial weather check, so a game that starts rainy also starts
        // with strong wind.
        WeatherChange += new EventHandler<WeatherEventArgs>(ChangeWindBasedOnWeather);

        //Sets and gets the Player Char
        InputManager im = FindObjectOfType<InputManager>();
        // Creates an InputManager object when the scene has none.
        if (im == null)
        {
            GameObject inputManager = new GameObject("InputManager");
            im = inputManager.AddComponent<InputManager>();
        }

        state = GameState.Playing;

        LoadPlayer();

        // New characters have no region yet. They take the scene region's name, so LoadRegion
        // looks in that region's folder.
        if (string.IsNullOrEmpty(player.regionName))
        {
            player.regionName = region.regionName;
        }

        LoadNations();

        LoadRegion();

        // The weather starts at its serialized value; it is only changed here if the seeded rain
        // window covers the current time.
        if (IsRaining())
        {
            Weather = Weather.Rainy;
        }
        player.EvaluatePosition();

        region.Init();

        CamTrack.SetToPlayerPosition();

        // Assigned directly, without raising BiomeChange, so the first Update does not report a
        // change for the starting biome.
        currentBiome = region.GetPlayerBiome();

        background.Init();

        InitPathFinder();

        StartPathFinderThread();

        //Pooling
        InitializePool(damagePopupPool, 10, damagePopup.gameObject);
        InitializePool(floatBarPool, 10, floatBar);
        InitializePool(blockCrackPool, 10, blockCrackPrefab);
        InitializeSpeechBubblePool(5);

        // The periodic saves and the rain check run for the whole session, until SaveAndQuit or
        // OnApplicationQuit stops every coroutine.
        StartCoroutine(SavePlayerPosition());
        StartCoroutine(SaveGameDataContinuous());
        StartCoroutine(CheckRain());
        
        ScreenFadeOut();
    }

    /// <summary>
    /// Each .roamap header is 2 bytes and 1 byte that are skipped, then four Int32 values: min x,
    /// min y, max x, max y. The name is the text before the first dot, so "village1.roamap" becomes
    /// "village1", and two files sharing that prefix would throw on the second Add. If the Maps
    /// folder is missing, maps stays empty.
    /// </summary>
    private void GetMaps()
    {
        DirectoryInfo directory;
        if (Directory.Exists(Application.dataPath + "/../Maps"))
        {
            directory = new DirectoryInfo(Application.dataPath + "/../Maps");

            FileInfo[] files = directory.GetFiles("*.roamap");

            for (int i = 0; i < files.Length; i++)
            {
                MapInfo map = new MapInfo();
                map.name = files[i].Name.Substring(0, files[i].Name.IndexOf('.'));
                map.path = files[i].FullName;

                using (FileStream fs = File.Open(map.path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    using (BinaryReader reader = new BinaryReader(fs))
                    {
                        reader.ReadUInt16(); //Non used
                        reader.ReadByte(); //Non used
                        //Reads Start
                        map.minBounds.x = reader.ReadInt32();
                        map.minBounds.y = reader.ReadInt32();
                        //Reads Ends
                        map.maxBounds.x = reader.ReadInt32();
                        map.maxBounds.y = reader.ReadInt32();
                    }
                }

                maps.Add(map.name, map);
            }
        }
    }

    /// <summary>
    /// Must run before StartPathFinderThread, whose loop calls pathfinder.FindPath. Because it is
    /// public, calling it later replaces the instance the worker uses for its next request.
    /// </summary>
    public void InitPathFinder()
	{
        //Instantiates the PathFinder
        pathfinder = new PathFinderFast(128);
        pathfinder.Formula = HeuristicFormula.MaxDXDY;
        pathfinder.Diagonals = true;
        pathfinder.HeavyDiagonals = false;
        pathfinder.HeuristicEstimate = 6;
        pathfinder.JumpWeight = 1;
        pathfinder.PunishChangeDirection = false;
        pathfinder.TieBreaker = false;
        pathfinder.SearchLimit = 1000000;
        pathfinder.DebugProgress = false;
        pathfinder.DebugFoundPath = false;
    }

    /// <summary>
    /// A single worker processes requests one at a time in queue order, sleeping 50 ms whenever the
    /// queue is empty. Each request's path is written before isDone, so a request marked done
    /// already holds its result.
    /// </summary>
    private void StartPathFinderThread()
    {
        Task.Run(() =>
        {
            while (!pathFinderStopped)
            {
                if (pathFinderRequests.Count == 0)
                {
                    Thread.Sleep(50);
                }
                else
                {
                    PathFinderRequest request = pathFinderRequests.Dequeue();
                    request.path = pathfinder.FindPath(request.start, request.end, request.width, request.height, request.maxJump, request.groundTarget);
                    request.isDone = true;
                }
            }
        });
    }

    // The path finder thread ends with the scene
    private void OnDestroy()
    {
        // The worker checks this flag between requests, so it exits after its current sleep or its
        // current FindPath call.
        pathFinderStopped = true;
    }

    /// <summary>
    /// Only queues the request; the result appears on the request object once the worker marks it
    /// done.
    /// </summary>
    public void PathFinderRequestEnqueue(PathFinderRequest request)
    {
        pathFinderRequests.Enqueue(request);
    }

    /// <summary>
    /// Runs every 5 real seconds. It assigns Weather only on a change, because the setter raises
    /// events even for the same value.
    /// </summary>
    private IEnumerator CheckRain()
    {
        while (true)
        {
            yield return new WaitForSeconds(5);
            if (IsRaining())
            {
                if (Weather != Weather.Rainy)
                {
                    Weather = Weather.Rainy;
                }
            }
            else if (Weather != Weather.Sunny)
            {
                Weather = Weather.Sunny;
            }
        }
    }

    /// <summary>
    /// Rain is decided per game day. The seed is (day index + 1) times the planet seed, and Unity's
    /// global Random state is saved and restored around it, so other random users continue
    /// undisturbed. The draws happen in a fixed order — chance, window start, window end — and
    /// changing that order changes which days rain.
    /// </summary>
    private bool IsRaining()
    {
        if (forceRain)
        {
            return true;
        }
        else if (forceNoRain)
        {
            return false;
        }

        bool isRaining = false;

        // For example, with dayNightLenght 10 a day lasts 600 s. A CurrentTime of 1500 is day 2,
        // giving seed 3 × planet seed, and a time of day of 300.
        float fullDayLenght = Planet.Instance.dayNightLenght * 60;
        UnityEngine.Random.State oldState = UnityEngine.Random.state;
        int dailySeed = (((int)(CurrentTime / fullDayLenght)) + 1) * Planet.Instance.seed;
        UnityEngine.Random.InitState(dailySeed);

        if (UnityEngine.Random.value < rainChance)
        {
            double currentTime = CurrentTime % fullDayLenght;
            float hourFraction = fullDayLenght / 24;
            // With a 600 s day an hour is 25 s, so the start falls in 0–500 and the end in
            // start+75–600. The window therefore spans at least three game hours.
            float minimumTime = UnityEngine.Random.Range(0f, Mathf.Clamp(fullDayLenght - hourFraction * 4, 0, fullDayLenght));
            float maximumTime = UnityEngine.Random.Range(minimumTime + hourFraction * 3, fullDayLenght);

            if (currentTime >= minimumTime && currentTime <= maximumTime)
            {
                isRaining = true;
            }
        }

        UnityEngine.Random.state = oldState;

        return isRaining;
    }

    /// <summary>
    /// Leaving fullscreen always sets a 1366×768 window; entering it uses the monitor's current
    /// resolution.
    /// </summary>
    public void ToogleFullScreen()
    {
        if (Screen.fullScreen)
        {
            Screen.SetResolution(1366, 768, false);
        }
        else
        {
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
        }
    }

    private void Update()
    {
        // Refreshed first so everything later in this frame, on any thread, sees this frame's
        // timing.
        DeltaTimeThread = Time.deltaTime;
        TimeThread = Time.time;

        BiomeID newBiome = region.GetPlayerBiome();
        if (newBiome != currentBiome)
        {
            OnBiomeChange(newBiome);
        }

        if (!IsSavingToQuit)
        {
            region.Refresh();
        }

        background.Refresh();

        //Toogle Full Screen
        if (Input.GetKeyDown(KeyCode.F11))
        {
            ToogleFullScreen();
        }

        FPS();

        ExtraInfoToogle();

        if (Input.GetKeyDown(KeyCode.BackQuote))
        {
            commandLine.Activate();
        }

        //Functions
        if (AdminMode && State == GameState.Playing)
        {
            // Held T adds 80 units of water to the block from region.GetChunkBlock(), at most once
            // per 0.03 seconds.
            if (Input.GetKey(KeyCode.T) && Time.time > waterTime + 0.03f)
            {
                waterTime = Time.time;
                ChunkBlock cb = region.GetChunkBlock();
                cb.chunk.AddLiquid(cb.x, cb.y, LiquidID.Water, 80);
            }

            if (Input.GetKeyDown(KeyCode.L))
            {
                ChunkBlock cb = region.GetChunkBlock();
                LiquidBlock liquid = region.GetLiquid(cb.chunk, cb.x, cb.y);
                // World block coordinate equals the local index plus the chunk index times
                // Chunk.size; with a size of 16, chunk 3 and local 5 give 53.
                int realX = cb.x + cb.chunk.ChunkId.x * Chunk.size;
                int realY = cb.y + cb.chunk.ChunkId.y * Chunk.size;
                Debug.Log("C:" + cb.chunk.ChunkId.x + ", " + cb.chunk.ChunkId.y + "   B:" + cb.x + ", " + cb.y + "   CX:" + realX + "   CY:" + realY + "   Block ID: " + region.GetBlock(cb.chunk, cb.x, cb.y, false) + "  Liquid ID: " + liquid.id
                + "  Liquid qtd: " + liquid.mass + "  Ore: " + region.GetOre(cb.chunk, cb.x, cb.y) + "  Coverage: " + region.GetCoverage(cb.chunk, cb.x, cb.y));
            }
            // J and K clear a 5×5 square centred on the block every frame while held. The two keys
            // differ only in the fourth argument passed to RemoveBlock.
            if (Input.GetKey(KeyCode.J))
            {
                ChunkBlock cb = region.GetChunkBlock();
                for (int i = cb.x - 2; i <= cb.x + 2; i++)
                {
                    for (int j = cb.y - 2; j <= cb.y + 2; j++)
                    {
                        region.RemoveBlock(cb.chunk, i, j, false, false);
                    }
                }
            }
            if (Input.GetKey(KeyCode.K))
            {
                ChunkBlock cb = region.GetChunkBlock();
                for (int i = cb.x - 2; i <= cb.x + 2; i++)
                {
                    for (int j = cb.y - 2; j <= cb.y + 2; j++)
                    {
                        region.RemoveBlock(cb.chunk, i, j, true, false);
                    }
                }
            }


            // F5 and F6 toggle the rain overrides that IsRaining checks; forceRain wins if both
            // are on.
            if (Input.GetKeyDown(KeyCode.F5))
            {
                forceNoRain = !forceNoRain;
                if (forceNoRain)
                {
                    MessageManager.Instance.AddLangMessage("Force No Rain On");
                }
                else
                {
                    MessageManager.Instance.AddLangMessage("Force No Rain Off");
                }
            }

            if (Input.GetKeyDown(KeyCode.F6))
            {
                forceRain = !forceRain;
                if (forceRain)
                {
                    MessageManager.Instance.AddLangMessage("Force Rain On");
                }
                else
                {
                    MessageManager.Instance.AddLangMessage("Force Rain Off");
                }
            }

            if (Input.GetKeyDown(KeyCode.F7))
            {
                fastTime = !fastTime;
            }

            if (Input.GetKeyDown(KeyCode.F8))
            {
                flyMode = !flyMode;
            }

            if (Input.GetKeyDown(KeyCode.F4))
            {
                cameraMode = !cameraMode;
            }

            if (Input.GetKeyDown(KeyCode.G))
            {
                Planet.Instance.ToogleGrid();
            }

            if (Input.GetKeyDown(KeyCode.Y))
            {
                ChunkBlock cb = region.GetChunkBlock();
                region.SpawnLightning(cb.chunk, cb.x, cb.y);
            }
        }

        // Hides or shows the whole UI canvas.
        if (cInput.GetKeyDown("UIToggle"))
        {
            canvas.enabled = !canvas.enabled;
        }

        // Interaction is ignored while an InputField has focus or the player is beyond the allowed
        // distance of 6.
        if (!IsInputFieldSelected() && cInput.GetKeyDown("Interact") && player.Entity.CheckAllowedDistance(6))
        {
            // A zero direction and zero distance make this a point test at the mouse's world
            // position, limited to the Dialogue layer.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, 0f, (1 << LayerMask.NameToLayer("Dialogue")));

            // A dialogue collider under the cursor takes priority; the registered world item at
            // the block is only tried when nothing was hit.
            if (hit)
            {
                DialogueCollider dialogue = hit.collider.GetComponent<DialogueCollider>();
                if (dialogue)
                {
                    dialogue.StartDialogue();
                }
            }
            else
            {
                ChunkBlock cb = region.GetChunkBlock();
                BlockItemMarked item = cb.chunk.registeredBlocks[cb.x, cb.y];

                if (item.type != WorldItemType.None)
                {
                    item.worldItem.Interact();
                }
            }
        }

        // Windows to close are gathered first and closed in a second loop, so the scan of
        // openWindows is finished before any Close call runs.
        List<OpenWindowDistance> toRemove = new List<OpenWindowDistance>();

        //Close Opened Windows When Distance Is Goddamn!
        for (int i = 0; i < openWindows.Count; i++)
        {
            if (!player.Entity.CheckAllowedDistance(6, openWindows[i].position))
            {
                toRemove.Add(openWindows[i]);
            }
        }

        for (int i = 0; i < toRemove.Count; i++)
        {
            toRemove[i].window.Close();
        }

        //Removes UI Selection When the input is not selected!
        RemoveUISelection(false);
    }

    /// <summary>
    /// Converts the player's chunk and local block into world block coordinates, using the same
    /// formula as the admin L key.
    /// </summary>
    public Vector2i PlayerPlanetPosition()
    {
        ChunkBlock cb = region.GetChunkBlock(player.transform.position);
        return new Vector2i(cb.x + cb.chunk.ChunkId.x * Chunk.size, cb.y + cb.chunk.ChunkId.y * Chunk.size);
    }

    /// <summary>
    /// The gender byte is written once at offset 0. Every 5 seconds the position is rewritten from
    /// offset 1, keeping the layout LoadPlayer reads: gender, then position, then the player data
    /// SavePlayer adds.
    /// </summary>
    private IEnumerator SavePlayerPosition()
    {
        string savePath = Application.dataPath;
        if (!Directory.Exists(savePath + "/../Save"))
        {
            Directory.CreateDirectory(savePath + "/../Save");
        }
        if (!Directory.Exists(savePath + "/../Save/" + saveName))
        {
            Directory.CreateDirectory(savePath + "/../Save/" + saveName);
        }
        if (!Directory.Exists(savePath + "/../Save/" + saveName + "/Player"))
        {
            Directory.CreateDirectory(savePath + "/../Save/" + saveName + "/Player");
        }

        // FileShare.Read lets other code open the file for reading while this stream stays open.
        playerFile = playerFile ?? File.Open(Application.dataPath + "/../Save/" + saveName + "/Player/player.pf", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

        using (BinaryWriter writer = new BinaryWriter(playerFile))
        {
            writer.Write((byte)player.spineChar.gender);
            while (true)
            {
                yield return new WaitForSeconds(5);
                writer.Seek(1, SeekOrigin.Begin);
                player.SavePlayerPosition(writer);
            }
        }
    }

    /// <summary>
    /// Every 15 seconds it overwrites the first 8 bytes of gameData.dat with CurrentTime as a
    /// double.
    /// </summary>
    private IEnumerator SaveGameDataContinuous()
    {
        string savePath = Application.dataPath;
        if (!Directory.Exists(savePath + "/../Save"))
        {
            Directory.CreateDirectory(savePath + "/../Save");
        }
        if (!Directory.Exists(savePath + "/../Save/" + saveName))
        {
            Directory.CreateDirectory(savePath + "/../Save/" + saveName);
        }

        gameDataFile = gameDataFile ?? File.Open(savePath + "/../Save/" + saveName + "/gameData.dat", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

        using (BinaryWriter writer = new BinaryWriter(gameDataFile))
        {
            while (true)
            {
                yield return new WaitForSeconds(15);
                writer.Seek(0, SeekOrigin.Begin);
                writer.Write(CurrentTime);
            }
        }
    }

    /// <summary>
    /// One-off version of the periodic write, used while quitting; it can reuse a stream the
    /// periodic coroutine left open.
    /// </summary>
    public void SaveGameData()
    {
        string savePath = Application.dataPath;
        if (!Directory.Exists(savePath + "/../Save"))
        {
            Directory.CreateDirectory(savePath + "/../Save");
        }
        if (!Directory.Exists(savePath + "/../Save/" + saveName))
        {
            Directory.CreateDirectory(savePath + "/../Save/" + saveName);
        }

        gameDataFile = gameDataFile ?? File.Open(savePath + "/../Save/" + saveName + "/gameData.dat", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

        using (BinaryWriter writer = new BinaryWriter(gameDataFile))
        {
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write(CurrentTime);
        }
        // The writer closed the file
        gameDataFile = null;
    }

    /// <summary>
    /// Without a save file, currentTime keeps its serialized value.
    /// </summary>
    public void LoadGameData()
    {
        string filePath = Application.dataPath + "/../Save/" + saveName + "/gameData.dat";

        if (Directory.Exists(Application.dataPath + "/../Save/" + saveName) && File.Exists(filePath))
        {
            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    currentTime = reader.ReadDouble();
                }
            }
        }
    }

    /// <summary>
    /// Full write from offset 0 in the order LoadPlayer reads: gender byte, position, player data.
    /// </summary>
    public void SavePlayer()
    {
        string savePath = Application.dataPath;
        if (!Directory.Exists(savePath + "/../Save"))
        {
            Directory.CreateDirectory(savePath + "/../Save");
        }
        if (!Directory.Exists(savePath + "/../Save/" + saveName))
        {
            Directory.CreateDirectory(savePath + "/../Save/" + saveName);
        }
        if (!Directory.Exists(savePath + "/../Save/" + saveName + "/Player"))
        {
            Directory.CreateDirectory(savePath + "/../Save/" + saveName + "/Player");
        }

        playerFile = playerFile ?? File.Open(savePath + "/../Save/" + saveName + "/Player/player.pf", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

        using (BinaryWriter writer = new BinaryWriter(playerFile))
        {
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write((byte)player.spineChar.gender);
            player.SavePlayerPosition(writer);
            player.SavePlayerData(writer);
        }
        // The writer closed the file
        playerFile = null;
    }

    /// <summary>
    /// The first byte selects the character prefab and the matching camera character, whose
    /// SkeletonAnimation becomes charAnimation. Init must run before the reads, which consume the
    /// stream in the order SavePlayer wrote it.
    /// </summary>
    public void LoadPlayer()
    {
        string filePath = Application.dataPath + "/../Save/" + saveName + "/Player/player.pf";

        if (Directory.Exists(Application.dataPath + "/../Save/" + saveName + "/Player") && File.Exists(filePath))
        {
            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    Gender gender = (Gender)reader.ReadByte();
                    switch (gender)
                    {
                        case Gender.Male:
                            player = Instantiate(humanMalePrefab).GetComponent<PlayerCharacter>();
                            GameObject camCharObjMale = Instantiate(maleCharCamera);
                            camCharObjMale.transform.SetParent(this.transform);
                            charAnimation = camCharObjMale.GetComponentInChildren<SkeletonAnimation>();
                            break;

                        case Gender.Female:
                            player = Instantiate(humanFemalePrefab).GetComponent<PlayerCharacter>();
                            GameObject camCharObjFemale = Instantiate(femaleCharCamera);
                            camCharObjFemale.transform.SetParent(this.transform);
                            charAnimation = camCharObjFemale.GetComponentInChildren<SkeletonAnimation>();
                            break;

                        default:
                            break;
                    }
                    player.tag = "Player";
                    player.Init();
                    player.Entity.Init();
                    player.LoadPlayerPosition(reader);
                    player.LoadPlayerData(reader);
                }
            }
        }
        else//Creates a New Character
        {
            //Forcing this as worst case scenario;
            player = Instantiate(humanMalePrefab).GetComponent<PlayerCharacter>();
            // New characters always use the male prefab, and no camera character is created for
            // them.
            player.tag = "Player";
            player.Init();
            player.Entity.Init();
        }
    }

    /// <summary>
    /// Layout: an Int32 count followed by each nation's own record from SaveToStream, in dictionary
    /// order.
    /// </summary>
    public void SaveNations()
    {
        string savePath = Application.dataPath;
        if (!Directory.Exists(savePath + "/../Save"))
        {
            Directory.CreateDirectory(savePath + "/../Save");
        }
        if (!Directory.Exists(savePath + "/../Save/" + saveName))
        {
            Directory.CreateDirectory(savePath + "/../Save/" + saveName);
        }

        nationsFile = nationsFile ?? File.Open(savePath + "/../Save/" + saveName + "/nations.nt", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

        using (BinaryWriter writer = new BinaryWriter(nationsFile))
        {
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write(nations.Count);
            foreach (KeyValuePair<string, Nation> nation in nations)
            {
                nation.Value.SaveToStream(writer);
            }
        }
        // The writer closed the file
        nationsFile = null;
    }

    /// <summary>
    /// Each Nation constructor reads one record from the stream. A name already in the dictionary
    /// makes Add throw.
    /// </summary>
    public void LoadNations()
    {
        string filePath = Application.dataPath + "/../Save/" + saveName + "/nations.nt";

        if (Directory.Exists(Application.dataPath + "/../Save/" + saveName) && File.Exists(filePath))
        {
            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    int qtd = reader.ReadInt32();
                    for (int i = 0; i < qtd; i++)
                    {
                        Nation nation = new Nation(reader);
                        nations.Add(nation.nationName, nation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes Regions/&lt;region.regionName&gt;/region.pd from offset 0; LoadRegion reads the
    /// folder named by player.regionName, which Start makes equal for a new character.
    /// </summary>
    public void SaveRegion()
    {
        string savePath = Application.dataPath;
        if (!Directory.Exists(savePath + "/../Save"))
        {
            Directory.CreateDirectory(savePath + "/../Save");
        }
        if (!Directory.Exists(savePath + "/../Save/" + saveName))
        {
            Directory.CreateDirectory(savePath + "/../Save/" + saveName);
        }
        if (!Directory.Exists(savePath + "/../Save/" + saveName + "/Regions"))
        {
            Directory.CreateDirectory(savePath + "/../Save/" + saveName + "/Regions");
        }
        if (!Directory.Exists(savePath + "/../Save/" + saveName + "/Regions/" + region.regionName))
        {
            Directory.CreateDirectory(savePath + "/../Save/" + saveName + "/Regions/" + region.regionName);
        }

        regionFile = regionFile ?? File.Open(savePath + "/../Save/" + saveName + "/Regions/" + region.regionName + "/region.pd", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

        using (BinaryWriter writer = new BinaryWriter(regionFile))
        {
            writer.Seek(0, SeekOrigin.Begin);
            region.Save(writer);
        }
    }


    /// <summary>
    /// Loads a saved region, or builds a new one with a random seed and map placements. Generation
    /// requires the maps iniCave, village1, village2, mountainTemple, DesertVillage and
    /// TundraVillage to exist; a missing name throws KeyNotFoundException.
    /// </summary>
    public void LoadRegion()
    {
        string filePath = Application.dataPath + "/../Save/" + saveName + "/Regions/" + player.regionName + "/region.pd";

        if (Directory.Exists(Application.dataPath + "/../Save/" + saveName + "/Regions/" + player.regionName) && File.Exists(filePath))
        {
            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    region.Load(reader);
                }
            }
        }
        else
        {
            // The integer Range excludes its maximum, so int.MaxValue is never chosen.
            region.seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

            //Create iniCave Map
            MapInfo currentMap = maps["iniCave"];
            // Fixed maps sit on the surface at offsets from the region centre. With regionSize
            // 8000, iniCave is at x 4000, village1 at 4250, village2 at 3700 and mountainTemple at
            // 4610; none of these are checked for intersection.
            int iniCaveX = region.regionSize / 2;
            int iniCaveY = Mathf.CeilToInt(BiomeGeneration.SurfaceLayerIncludeLowLayer(BiomeID.Grasslands, iniCaveX));
            MapLocation mapLocation = new MapLocation(currentMap.name, new Vector2i(iniCaveX, iniCaveY));
            region.maps.Add(mapLocation);
            region.iniPos = new Vector2i(iniCaveX, iniCaveY);

            //Create Village 1
            currentMap = maps["village1"];
            int voadorX = region.iniPos.x + 250;
            int voadorY = Mathf.CeilToInt(BiomeGeneration.SurfaceLayerIncludeLowLayer(BiomeID.Grasslands, voadorX));
            mapLocation = new MapLocation(currentMap.name, new Vector2i(voadorX, voadorY));
            region.maps.Add(mapLocation);

            //Create Village 2
            currentMap = maps["village2"];
            int charlatanX = region.iniPos.x - 300;
            int charlatanY = Mathf.CeilToInt(BiomeGeneration.SurfaceLayerIncludeLowLayer(BiomeID.Grasslands, charlatanX));
            mapLocation = new MapLocation(currentMap.name, new Vector2i(charlatanX, charlatanY));
            region.maps.Add(mapLocation);

            currentMap = maps["mountainTemple"];
            int mtX = region.iniPos.x + 610;
            int mtY = Mathf.CeilToInt(BiomeGeneration.SurfaceLayerIncludeLowLayer(BiomeID.Grasslands, mtX));
            mapLocation = new MapLocation(currentMap.name, new Vector2i(mtX, mtY));
            region.maps.Add(mapLocation);

            //Desert Village
            currentMap = maps["DesertVillage"];
            // The desert and tundra villages use absolute x positions, with height taken from
            // their own biome's surface.
            int dvX = 3300;
            int dvY = Mathf.CeilToInt(BiomeGeneration.SurfaceLayerIncludeLowLayer(BiomeID.Desert, dvX));
            mapLocation = new MapLocation(currentMap.name, new Vector2i(dvX, dvY));
            region.maps.Add(mapLocation);

            //Tundra Village
            currentMap = maps["TundraVillage"];
            int tvX = 5250;
            int tvY = Mathf.CeilToInt(BiomeGeneration.SurfaceLayerIncludeLowLayer(BiomeID.Tundra, tvX));
            mapLocation = new MapLocation(currentMap.name, new Vector2i(tvX, tvY));
            region.maps.Add(mapLocation);

            //Add randomized maps!
            if (maps.Count > 0)
            {
                List<MapInfo> lakeMaps = new List<MapInfo>();
                List<MapInfo> desertPoolMaps = new List<MapInfo>();

                // Sorting is by case-sensitive substring; a name containing "lake" is counted as a
                // lake even if it also contains "desertPool".
                foreach (MapInfo mapInfo in maps.Values)
                {
                    if (mapInfo.name.Contains("lake"))
                    {
                        lakeMaps.Add(mapInfo);
                    }
                    else if (mapInfo.name.Contains("desertPool"))
                    {
                        desertPoolMaps.Add(mapInfo);
                    }
                }
                //Add Lakes
                for (int i = 0; i < 20; i++)
                {
                    currentMap = lakeMaps[UnityEngine.Random.Range(0, lakeMaps.Count)];
                    int lakeX = 0;
                    bool lakeCenter = true;
                    // Rerolls until x is at least 64 from both region edges and not strictly
                    // inside any surface biome's start–end range; the initial true value forces
                    // the first roll.
                    while (lakeCenter || (lakeX < 64 || lakeX > region.regionSize - 64))
                    {
                        lakeX = UnityEngine.Random.Range(0, region.regionSize);
                        lakeCenter = false;
                        foreach (SurfaceBiome biome in region.surfaceBiomes)
                        {
                            if (lakeX > biome.startPos && lakeX < biome.endPos)
                            {
                                lakeCenter = true;
                            }
                        }
                    }
                    int lakeY = Mathf.CeilToInt(BiomeGeneration.SurfaceLayerIncludeLowLayer(BiomeID.Grasslands, lakeX));
                    mapLocation = new MapLocation(currentMap.name, new Vector2i(lakeX, lakeY));
                    bool intersect = false;
                    foreach (MapLocation m in region.maps)
                    {
                        if (mapLocation.CheckIntersection(m))
                        {
                            intersect = true;
                            break;
                        }
                    }

                    if (!intersect)
                    {
                        region.maps.Add(mapLocation);
                    }
                }
                //Add Tundra Lakes
                for (int i = 0; i < 5; i++)
                {
                    currentMap = lakeMaps[UnityEngine.Random.Range(0, lakeMaps.Count)];
                    SurfaceBiome tundra = new SurfaceBiome();
                    foreach (SurfaceBiome biome in region.surfaceBiomes)
                    {
                        if (biome.biomeId == BiomeID.Tundra)
                        {
                            tundra = biome;
                            break;
                        }
                    }

                    int lakeX = UnityEngine.Random.Range(tundra.startPos, tundra.endPos);

                    int lakeY = Mathf.CeilToInt(BiomeGeneration.SurfaceLayerIncludeLowLayer(BiomeID.Tundra, lakeX));
                    mapLocation = new MapLocation(currentMap.name, new Vector2i(lakeX, lakeY));
                    bool intersect = false;
                    foreach (MapLocation m in region.maps)
                    {
                        if (mapLocation.CheckIntersection(m))
                        {
                            intersect = true;
                            break;
                        }
                    }
                    if (!intersect)
                    {
                        region.maps.Add(mapLocation);
                    }
                }
                //Add Desert Lakes
                for (int i = 0; i < 2; i++)
                {
                    currentMap = desertPoolMaps[UnityEngine.Random.Range(0, desertPoolMaps.Count)];
                    SurfaceBiome desert = new SurfaceBiome();
                    foreach (SurfaceBiome biome in region.surfaceBiomes)
                    {
                        if (biome.biomeId == BiomeID.Desert)
                        {
                            desert = biome;
                            break;
                        }
                    }

                    int lakeX = UnityEngine.Random.Range(desert.startPos, desert.endPos);

                    int lakeY = Mathf.CeilToInt(BiomeGeneration.SurfaceLayerIncludeLowLayer(BiomeID.Desert, lakeX));
                    mapLocation = new MapLocation(currentMap.name, new Vector2i(lakeX, lakeY));
                    bool intersect = false;
                    foreach (MapLocation m in region.maps)
                    {
                        if (mapLocation.CheckIntersection(m))
                        {
                            intersect = true;
                            break;
                        }
                    }
                    if (!intersect)
                    {
                        region.maps.Add(mapLocation);
                    }
                }
            }
        }
    }

    //Save and quit Game
    public void SaveAndQuit()
    {
        if (LanguageManager.Instance.CurrentLanguage == SystemLanguage.Portuguese)
        {
            SaveAndQuit("SejaUmFundador");
        } else
        {
            SaveAndQuit("Menu");
        }
    }

    /// <summary>
    /// Stopping all coroutines freezes Clock and the periodic saves. WaitToQuit is started
    /// afterwards, so it is the only coroutine left running.
    /// </summary>
    public void SaveAndQuit(string scene)
    {
        savingToQuit = true;
        StopAllCoroutines();
        LightingManager.Instance.Stop();
        region.SaveToQuit();

        StartCoroutine(WaitToQuit(scene));
    }

    /// <summary>
    /// The scene loads in the background with activation held back. It is only released after the
    /// region's pending chunk save has finished and every save below has run.
    /// </summary>
    IEnumerator WaitToQuit(string scene)
    {
        AsyncOperation async = SceneManager.LoadSceneAsync(scene);
        async.allowSceneActivation = false;

        while (region.SavingChunk != null)
        {
            yield return null;
        }

        SaveGameData();

        SavePlayer();
        menuManager.Inventory.SaveInventory();
        SaveRegion();

        region.SaveAll();

        async.allowSceneActivation = true;

    }

    /// <summary>
    /// Same saves as WaitToQuit, run at once, without stopping LightingManager or waiting for a
    /// pending chunk save.
    /// </summary>
    public void OnApplicationQuit()
	{
        savingToQuit = true;
        StopAllCoroutines();
        region.SaveToQuit();

        SaveGameData();

        SavePlayer();
        menuManager.Inventory.SaveInventory();
        SaveRegion();

        region.SaveAll();
    }

    /// <summary>
    /// Duplicate registrations are kept; UnregisterOpenWindow removes only the first entry for a
    /// window.
    /// </summary>
    public void RegisterOpenWindow(Window window, Vector3 position)
    {
        openWindows.Add(new OpenWindowDistance(window, position));
    }

    public void UnregisterOpenWindow(Window window)
    {
        for (int i = 0; i < openWindows.Count; i++)
        {
            if (openWindows[i].window == window)
            {
                openWindows.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Skips one frame, then adds Time.deltaTime per frame. At 60 fps a frame adds about 0.0167 s,
    /// or 1.67 s in fast mode.
    /// </summary>
    private IEnumerator Clock()
    {
        while (true)
        {
            yield return null;
            if (fastTime)
            {
                currentTime += Time.deltaTime * 100;
            }
            else
            {
                currentTime += Time.deltaTime;
            }
        }
    }

    //Time Difference
    public double TimeDifference(double time)
    {
        // Game seconds elapsed since a previously stored CurrentTime value.
        return currentTime - time;
    }

    /// <summary>
    /// Maps game time onto a 24-hour clock where a day lasts dayNightLenght × 60 seconds. With 10
    /// and currentTime 1350, 1350 × 24 / 600 = 54, and 54 % 24 = 6.
    /// </summary>
    public float Hour
    {
        get
        {
            return (float)(((currentTime * 24 / (region.dayNightLenght * 60)) % 24));
        }
    }

    /// <summary>
    /// Inverse of Hour: with a 600 s day, adding 2 hours adds 50 seconds; negative values move time
    /// back.
    /// </summary>
    public void AddHour(float hours)
    {
        currentTime += hours * (region.dayNightLenght * 60) / 24;
    }

    /// <summary>
    /// Instantiates qtd copies and queues each copy's T component; for popups the caller passes the
    /// prefab's GameObject so the component is found again on the copy.
    /// </summary>
    public void InitializePool<T>(Queue<T> pool, int qtd, GameObject prefab)
    {
        for (int i = 0; i < qtd; i++)
        {
            GameObject obj = Instantiate(prefab);
            pool.Enqueue(obj.GetComponent<T>());
        }
    }

    /// <summary>
    /// Uses the same parenting and canvas setup as the SpeechBubblePool getter's fallback.
    /// </summary>
    public void InitializeSpeechBubblePool(int qtd)
    {
        for (int i = 0; i < qtd; i++)
        {
            GameObject obj = Instantiate(speechBubble);
            obj.transform.SetParent(speechBubbleContainer);
            SpeechBubble model = obj.GetComponent<SpeechBubble>();
            model.canvas = this.Canvas;
            speechBubblePool.Enqueue(model);
        }
    }

    /// <summary>
    /// Getting never waits: an empty pool creates a new popup. Setting returns it without resetting
    /// it, so the pool grows to hold every popup that comes back.
    /// </summary>
    public DamagePopup DamagePopupPool
    {
        get
        {
            if (damagePopupPool.Count == 0)
            {
                return Instantiate(damagePopup);
            }
            else
            {
                return damagePopupPool.Dequeue();
            }
        }

        set
        {
            damagePopupPool.Enqueue(value);
        }
    }

    public FloatBar FloatBarPool
    {
        get
        {
            if (floatBarPool.Count == 0)
            {
                GameObject obj = Instantiate(floatBar);
                return obj.GetComponent<FloatBar>();
            }
            else
            {
                return floatBarPool.Dequeue();
            }
        }

        set
        {
            floatBarPool.Enqueue(value);
        }
    }

    public BlockCrack BlockCrackPool
    {
        get
        {
            if (blockCrackPool.Count == 0)
            {
                GameObject obj = Instantiate(blockCrackPrefab);
                return obj.GetComponent<BlockCrack>();
            }
            else
            {
                return blockCrackPool.Dequeue();
            }
        }

        set
        {
            // Hidden before queuing so a pooled crack is not left visible in the world.
            value.HideCrack();
            blockCrackPool.Enqueue(value);
        }
    }

    public SpeechBubble SpeechBubblePool
    {
        get
        {
            if (speechBubblePool.Count == 0)
            {
                GameObject obj = Instantiate(speechBubble);
                obj.transform.SetParent(speechBubbleContainer);
                SpeechBubble model = obj.GetComponent<SpeechBubble>();
                model.canvas = Canvas;
                return model;
            }
            else
            {
                return speechBubblePool.Dequeue();
            }
        }

        set
        {
            speechBubblePool.Enqueue(value);
        }
    }

    public GameState State
    {
        get
        {
            return state;
        }

        set
        {
            state = value;
        }
    }

    /// <summary>
    /// Looked up lazily from Camera.main on first use, which happens in Start, and cached
    /// afterwards.
    /// </summary>
    public CameraTrack CamTrack
    {
        get
        {
            if (camTrack == null)
            {
                camTrack = Camera.main.GetComponent<CameraTrack>();
            }
            return camTrack;
        }
    }

    public void ScreenFadeIn()
    {
        if (screenFade)
        {
            screenFade.FadeIn();
        }
    }

    public void ScreenFadeOut()
    {
        if (screenFade)
        {
            screenFade.FadeOut();
        }
    }

    /// <summary>
    /// Averages per-frame FPS values over each 0.5 s window. For example, 30 frames at 1/60 s with
    /// timeScale 1 give accum 1800 and a readout of 60. The text shows 0 until the first window
    /// ends.
    /// </summary>
    private void FPS()
    {
        if (cInput.GetKeyDown("FPSToggle"))
        {
            showFPS = !showFPS;
        }
        if (showFPS)
        {
            timeLeft -= Time.deltaTime;
            accum += Time.timeScale / Time.deltaTime;
            ++frames;

            // Interval ended - update GUI text and start new interval
            if (timeLeft <= 0.0)
            {
                fps = accum / frames;
                timeLeft = updateRate;
                accum = 0.0f;
                frames = 0;
            }

            fpsHud.gameObject.SetActive(true);
            fpsHud.text = "FPS  " + (int)fps;
        }
        else
        {
            fpsHud.gameObject.SetActive(false);
        }
    }

    //Extra Info
    void ExtraInfoToogle()
    {

        if (cInput.GetKeyDown("extraInfoToggle"))
        {
            showExtraInfo = !showExtraInfo;
        }

        if (showExtraInfo)
        {
            extraInfo.gameObject.SetActive(true);
            xCoordHud.gameObject.SetActive(true);
            yCoordHud.gameObject.SetActive(true);
            ChunkBlock cb = region.GetChunkBlock(player.transform.position);
            xCoordHud.text = "X:  " + (cb.chunk.ChunkId.x * Chunk.size + cb.x);
            yCoordHud.text = "Y:  " + (cb.chunk.ChunkId.y * Chunk.size + cb.y);
        }
        else
        {
            extraInfo.gameObject.SetActive(false);
            xCoordHud.gameObject.SetActive(false);
            yCoordHud.gameObject.SetActive(false);
        }
    }

    //CameraZone
    public void CameraZone(float yAdditional)
    {
        CamTrack.YAdditional = yAdditional;
    }

    //UIInput
    public void RemoveUISelection(bool fromInputsToo)
    {
        if (!fromInputsToo && IsInputFieldSelected())
        {
            return;
        }
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// True only when the selected object has an InputField component.
    /// </summary>
    public bool IsInputFieldSelected()
    {
        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
        {
            return false;
        }
        var input = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<InputField>();
        if (input != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns on the first entity whose bounds contain the point; false when no entities are
    /// registered.
    /// </summary>
    public bool IsInsideAnyBound(Vector2 worldPoint)
    {
        for (int i = 0; i < entities.Count; i++)
        {
            if (entities[i].CharacterBounds.IsInsideBounds(worldPoint))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsInsideAnyBound(Chunk chunk, int x, int y)
    {
        for (int i = 0; i < entities.Count; i++)
        {
            // Entities whose CharacterBounds is missing are skipped before the bounds test.
            if (entities[i].CharacterBounds && entities[i].CharacterBounds.IsInsideBounds(chunk, x, y))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Unity's overloaded null check makes this false once the stored instance has been destroyed,
    /// even though the field still holds it.
    /// </summary>
    public static bool isActive
    {
        get
        {
            return (GameManager.instance != null);
        }
    }
    public static GameManager Instance
    {
        get
        {
            return instance;
        }
    }
    /// <summary>
    /// Overrides the instance Awake assigned.
    /// </summary>
    public static void SetInstance(GameManager gm)
    {
        instance = gm;
    }
}
