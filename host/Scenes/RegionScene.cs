// The Region scene (the game), built in code (Unity's scene asset was never in the repository): the camera, the
// region (Planet) and what lights, colours and rains on it, and the GameManager with its canvas (RegionUI.cs) and
// the prefabs only this scene uses (RegionPrefabs.cs).
using System.Collections.Generic;
using System.Reflection;
using EntityManager;
using ParticlePlayground;
using UnityEngine;

public static partial class RegionScene
{
	/// <summary>
	/// Builds the whole scene in dependency order: each builder runs only after the objects it is
	/// handed exist, and the scene is closed by EndScene last.
	/// </summary>
	public static void Build()
	{
		// Registration comes before every builder below that reads members of Assets or Creatures,
		// such as Assets.Chunk in Region and Creatures.Player in GameManager.
		Assets.Register();
		Creatures.Register();

		Camera camera = Common.Basics(false, new Vector3(0f, 0f, -10f));
		// The main camera is configured in place; what comes back is its new child, the background
		// camera, which Background, Sky and Lightning all take.
		Camera backgroundCamera = MainCamera(camera);
		Planet region = Region();
		global::Build.Add<LightingManager>("LightingManager", null);
		// Built after the background camera because it stores that camera's transform.
		Background background = Background(backgroundCamera.transform);

		// Needs the region and background already built, since it stores both; the sky and weather
		// are built afterwards.
		GameManager manager = GameManager(region, background);

		Sky(background, backgroundCamera);
		Weather();
		Lightning(backgroundCamera);
		global::Build.Add<EntityGlobalSpawner>("EntityGlobalSpawner", null);
		global::Build.Add<ParticleManager>("ParticleManager", null);
		global::Build.EndScene();
	}

	// A serialized field the scene sets but the class keeps private.
	static void Set(object target, string field, object value)
	{
		// Finds the field by exact name among the instance fields, public or not; a name that
		// matches nothing makes GetField return null, so the SetValue call throws while the scene
		// is being built.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	// The main camera follows the player and zooms with the wheel; the background camera, the sun and the moon ride on it.
	static Camera MainCamera(Camera camera)
	{
		camera.orthographicSize = 6f;
		camera.gameObject.AddComponent<CameraTrack>();
		OrthographicZoom zoom = camera.gameObject.AddComponent<OrthographicZoom>();
		// The starting size of 6 set above lies between these two values.
		zoom.size = new Vector2(3f, 12f);
		zoom.wheelSensitivity = 1f;
		// The list must exist before the background camera is added to it below.
		zoom.extraCameras = new List<Camera>();
		camera.gameObject.AddComponent<OrthographicSort>();
		camera.gameObject.AddComponent<TurnOnDepthBuffer>();

		// Parented to the main camera, so it moves with it; Sky later uses this parent to place
		// the sun, the moon and the sun light.
		GameObject back = global::Build.Object("Background Camera", camera.transform, typeof(Camera));
		Camera backgroundCamera = back.GetComponent<Camera>();
		backgroundCamera.orthographic = true;
		backgroundCamera.orthographicSize = 6f;
		// Both cameras start at size 6; listing the background camera here hands it to the zoom
		// component as well.
		zoom.extraCameras.Add(backgroundCamera);
		return backgroundCamera;
	}

	// The region: a new save gets these settings, a saved one reads them from region.pd.
	static Planet Region()
	{
		Planet region = global::Build.Add<Planet>("Region", null);
		region.regionName = "region1";
		region.chunkPrefab = Assets.Chunk;
		region.gravity = -30f;
		region.dayNightLenght = 20f;
		region.regionSize = 8192;
		region.surfaceLevel = 2000;
		region.biomeDefault = BiomeID.Grasslands;
		region.biomeInterpolation = 32;
		region.surfaceBiomes = new List<SurfaceBiome>
		{
			new SurfaceBiome(BiomeID.Desert, BiomeID.Grasslands, 2900, 3700),
			new SurfaceBiome(BiomeID.Tundra, BiomeID.Grasslands, 4900, 5700)
		};
		// Four hour windows in order: 4–6, 6–8, 17–19 and 19–21, each with its colour and last
		// value.
		region.ambientTransitions = new AmbientTransition[]
		{
			Common.Transition(4f, 6f, new Color(0.8f, 0.6f, 0.5f), 10f), // dawn
			Common.Transition(6f, 8f, Color.white, 15f), // day
			Common.Transition(17f, 19f, new Color(0.9f, 0.5f, 0.4f), 10f), // dusk
			Common.Transition(19f, 21f, new Color(0.2f, 0.2f, 0.35f), 4f) // night
		};

		// Particles builds an object carrying both the Playground component and the given type, so
		// each wrapper's particles field is wired to its sibling on the same object.
		region.waterSpitParticles = Particles<WaterSpit>("Water Spit", region.transform).GetComponent<WaterSpit>();
		region.waterSpitParticles.particles = region.waterSpitParticles.GetComponent<PlaygroundParticlesC>();
		region.waterSpitInWater = Particles<WaterSpit>("Water Spit In Water", region.transform).GetComponent<WaterSpit>();
		region.waterSpitInWater.particles = region.waterSpitInWater.GetComponent<PlaygroundParticlesC>();
		region.waterBubbles = Particles<Bubbles>("Water Bubbles", region.transform).GetComponent<Bubbles>();
		region.waterBubbles.particles = region.waterBubbles.GetComponent<PlaygroundParticlesC>();

		// The strike object carries the bezier, which is stored as its lightning and tuned below,
		// and a texture animator; the glow and particle systems are its children.
		LightningStrike strike = global::Build.Add<LightningStrike>("Lightning Strike", region.transform);
		strike.lightning = strike.gameObject.AddComponent<LightningBezier>();
		strike.gameObject.AddComponent<UVTextureAnimator>();
		strike.lightning.control1Distance = new Vector2(1f, 3f);
		strike.lightning.control2Distance = new Vector2(1f, 3f);
		strike.lightning.vertical = true;
		strike.lightning.animTime = 0.3f;
		strike.hitGlow = global::Build.Add<ParticleSystem>("Hit Glow", strike.transform);
		strike.particles = global::Build.Add<ParticleSystem>("Particles", strike.transform);
		strike.height = 30f;
		strike.startDistance = new Vector2(2f, 6f);
		region.lightningStrike = strike;
		region.lightningLight = global::Build.Add<IndependentLight>("Lightning Light", region.transform);
		region.lightningLight.Color = new Color(0.9f, 0.9f, 1f);
		region.lightningLight.MaxDistance = 0f;
		region.lightningSound = Common.Sound("Thunder");
		region.lightningSpawnChance = 0.3f;
		return region;
	}

	static GameObject Particles<T>(string name, Transform parent) where T : Component
	{
		return global::Build.Object(name, parent, typeof(PlaygroundParticlesC), typeof(T));
	}

	// Parallax layers: three of field (the biome's layers), one of clouds, one of rain clouds.
	static Background Background(Transform backgroundCamera)
	{
		Background background = global::Build.Add<Background>("Background", null);
		background.biomeTransitionSpeed = 1f;
		background.backgroundCamera = backgroundCamera;
		background.fieldLayers = new SpriteRenderer[3];
		for (int i = 0; i < background.fieldLayers.Length; i++)
			background.fieldLayers[i] = Layer("Field " + i, background.transform, 2f * i, 10f + i);
		// The single cloud layer sits at y 8, z 14 and the rainy one at y 9, z 13, so the rainy
		// clouds lie nearer than the plain clouds.
		background.cloudLayers = new[] { Layer("Clouds", background.transform, 8f, 14f) };
		background.rainyCloudLayers = new[] { Layer("Rainy Clouds", background.transform, 9f, 13f) };
		CloudSprite cloud = new CloudSprite();
		cloud.start = Assets.Blank;
		cloud.cloud = Assets.Blank;
		background.rainyCloudSprites = new[] { cloud };
		// One speed per rainy cloud sprite, matching the single sprite above.
		background.rainyCloudSpeed = new[] { 0.5f };
		background.cloudWeakSpeed = 0.1f;
		background.cloudNormalSpeed = 0.3f;
		background.cloudStrongSpeed = 0.8f;
		return background;
	}

	static SpriteRenderer Layer(string name, Transform parent, float y, float z)
	{
		SpriteRenderer layer = global::Build.Add<SpriteRenderer>(name, parent);
		layer.sprite = Assets.Blank;
		layer.transform.localPosition = new Vector3(0f, y, z);
		// Stretched only along x, twenty times wide.
		layer.transform.localScale = new Vector3(20f, 1f, 1f);
		return layer;
	}

	// The sky blends its textures through the day; the sun and the moon cross the background camera.
	static void Sky(Background background, Camera backgroundCamera)
	{
		GameObject sky = global::Build.Object("Sky", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(Light), typeof(DayNightCicle));
		sky.GetComponent<MeshRenderer>().sharedMaterial = new Material();
		DayNightCicle cicle = sky.GetComponent<DayNightCicle>();
		cicle.backgroundLight = sky.GetComponent<Light>();
		cicle.background = background;

		// This is the main camera's transform, so the sun, the moon and the light become siblings
		// of the background camera.
		Transform parent = backgroundCamera.transform.parent;
		// The sun runs from 6 to 18 and the moon from 18 to 6; only the sun is kept, to be
		// followed by the sun light.
		SunMoon sun = Star("Sun", parent, backgroundCamera, 6f, 18f);
		Star("Moon", parent, backgroundCamera, 18f, 6f);
		SunMoonLight light = global::Build.Object("Sun Light", parent, typeof(Light), typeof(SunMoonLight)).GetComponent<SunMoonLight>();
		light.sun = sun.transform;
		light.backgroundCamera = backgroundCamera;
	}

	static SunMoon Star(string name, Transform parent, Camera backgroundCamera, float start, float end)
	{
		SunMoon star = global::Build.Add<SunMoon>(name, parent);
		global::Build.Sprite(name + " Sprite", star.transform).sprite = Assets.Blank;
		star.backgroundCamera = backgroundCamera.transform;
		star.xOffset = 3f;
		star.startY = -4f;
		star.endY = 4f;
		star.accelerateToY = -8f;
		star.startTime = start;
		star.endTime = end;
		// One hour after the end, wrapped to 24: the sun gets 19 and the moon 7; an end of 23
		// would give 0.
		star.accelerateTime = (end + 1f) % 24f;
		return star;
	}

	// Rain, snow and sandstorm with their fog, particles and ambient sounds.
	static void Weather()
	{
		WeatherEffects weather = global::Build.Add<WeatherEffects>("WeatherEffects", null);
		weather.startDelay = 10f;
		weather.backgroundFog = new List<Material> { new Material() };
		weather.fogTransitionSpeed = 0.1f;
		weather.minimumY = 1010f;
		weather.rainParticles = Emitter("Rain", weather.transform);
		weather.snowParticles = Emitter("Snow", weather.transform);
		weather.sandstormParticles = Emitter("Sandstorm", weather.transform);
		weather.sandstormGrainParticles = Emitter("Sandstorm Grains", weather.transform);
		weather.sandstormBack = global::Build.Sprite("Sandstorm Back", weather.transform);
		// Alpha 0 and the object inactive, so the sandstorm backdrop starts unseen.
		weather.sandstormBack.material.color = new Color(1f, 0.9f, 0.7f, 0f);
		weather.sandstormBack.gameObject.SetActive(false);
		weather.rainAmbient = Ambient("Rain Ambient", weather.transform);
		weather.snowAmbient = Ambient("Snow Ambient", weather.transform);
		weather.sandstormAmbient = Ambient("Sandstorm Ambient", weather.transform);
	}

	static PlaygroundParticlesC Emitter(string name, Transform parent)
	{
		PlaygroundParticlesC particles = global::Build.Add<PlaygroundParticlesC>(name, parent);
		// Every weather emitter is made with emit off.
		particles.emit = false;
		return particles;
	}

	static Ambient Ambient(string name, Transform parent)
	{
		GameObject go = global::Build.Object(name, parent, typeof(AudioSource), typeof(Ambient));
		Ambient ambient = go.GetComponent<Ambient>();
		ambient.source = go.GetComponent<AudioSource>();
		ambient.source.clip = new AudioClip { length = 10f };
		ambient.source.loop = true;
		return ambient;
	}

	// The flashes behind the clouds while it rains.
	static void Lightning(Camera backgroundCamera)
	{
		GameObject go = global::Build.Object("Lightning", null, typeof(Light), typeof(Lightning));
		Lightning lightning = go.GetComponent<Lightning>();
		// Two fixed positions, at z 20 and z 25.
		lightning.lightningPositions = new List<Vector3> { new Vector3(0f, 10f, 20f), new Vector3(0f, 12f, 25f) };
		lightning.backgroundCamera = backgroundCamera;
		lightning.range = 60f;
	}
}
