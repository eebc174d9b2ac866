// The MapEditor scene, built in code (Unity's scene asset was never in the repository): the editor's world (planet,
// background, day and night, lighting, ghost of the brush, cameras) here, its UI in MapEditorUI.cs.
using System.Collections.Generic;
using MapEditor;
using ParticlePlayground;
using UnityEngine;

public static partial class MapEditorScene
{
	public static void Build()
	{
		Assets.Register();
		Creatures.Register();

		Camera camera = Common.Basics(true, new Vector3(0f, 0f, -10f));
		EditorCamera editorCamera = camera.gameObject.AddComponent<EditorCamera>();
		OrthographicZoom zoom = camera.gameObject.AddComponent<OrthographicZoom>();
		zoom.size = new Vector2(3f, 20f);
		zoom.wheelSensitivity = 1f;
		zoom.extraCameras = new List<Camera>();

		// The background has its own camera, which stays still: only the layers and the sun move
		Camera backgroundCamera = global::Build.Add<Camera>("Background Camera", null);
		backgroundCamera.transform.position = new Vector3(0f, 0f, -10f);
		backgroundCamera.orthographic = true;
		backgroundCamera.orthographicSize = 8f;

		Planet planet = EditorPlanet();
		Background background = EditorBackground(backgroundCamera.transform);
		global::Build.Add<LightingManager>("LightingManager", null);

		MapEditorManager manager = global::Build.Add<MapEditorManager>("MapEditorManager", null);
		manager.planet = planet;
		manager.background = background;
		manager.referenceBiome = BiomeID.Grasslands;
		manager.calculateLighting = false;
		manager.cam = editorCamera;
		manager.entities = new List<CharacterBounds>();
		manager.mapOriginMark = global::Build.Sprite("Map Origin", null).transform;
		manager.placemark = Common.PlaceMark(null);

		DayNight(background, backgroundCamera);
		EditorUI(manager);

		global::Build.EndScene();
	}

	// The planet of the editor: chunks stream around the camera and show the map being edited (Planet.Init)
	static Planet EditorPlanet()
	{
		Planet planet = global::Build.Add<Planet>("Planet", null);
		planet.chunkPrefab = Assets.Chunk;
		planet.regionSize = 8192;
		planet.biomeDefault = BiomeID.Grasslands;
		planet.surfaceBiomes = new List<SurfaceBiome>();
		planet.ambientTransitions = AmbientTransitions();

		planet.waterSpitParticles = global::Build.Add<WaterSpit>("Water Spit", planet.transform);
		planet.waterSpitParticles.particles = planet.waterSpitParticles.gameObject.AddComponent<PlaygroundParticlesC>();
		planet.waterSpitInWater = global::Build.Add<WaterSpit>("Water Spit In Water", planet.transform);
		planet.waterSpitInWater.particles = planet.waterSpitInWater.gameObject.AddComponent<PlaygroundParticlesC>();
		planet.waterBubbles = global::Build.Add<Bubbles>("Water Bubbles", planet.transform);
		planet.waterBubbles.particles = planet.waterBubbles.gameObject.AddComponent<PlaygroundParticlesC>();
		return planet;
	}

	// Dawn, day, dusk and night, blended by DayNightCicle at the editor's preview hour
	static AmbientTransition[] AmbientTransitions()
	{
		return new AmbientTransition[]
		{
			Common.Transition(5f, 7f, new Color(0.8f, 0.6f, 0.5f), 12f),
			Common.Transition(7f, 9f, Color.white, 15f),
			Common.Transition(17f, 19f, new Color(0.8f, 0.5f, 0.4f), 12f),
			Common.Transition(19f, 21f, new Color(0.2f, 0.2f, 0.35f), 6f),
		};
	}

	// Three field layers (one a BiomeData layer) and a cloud layer, seen by the background camera
	static Background EditorBackground(Transform backgroundCamera)
	{
		Background background = global::Build.Add<Background>("Background", null);
		background.biomeTransitionSpeed = 1f;
		background.fieldLayers = new SpriteRenderer[]
		{
			global::Build.Sprite("Field Far", background.transform),
			global::Build.Sprite("Field Middle", background.transform),
			global::Build.Sprite("Field Near", background.transform),
		};
		background.cloudLayers = new SpriteRenderer[] { global::Build.Sprite("Clouds", background.transform) };
		background.cloudLayers[0].transform.localPosition = new Vector3(0f, 5f, 0f);
		background.rainyCloudLayers = new SpriteRenderer[0];
		background.rainyCloudSprites = new CloudSprite[0];
		background.rainyCloudSpeed = new float[0];
		background.cloudWeakSpeed = 0.1f;
		background.cloudNormalSpeed = 0.3f;
		background.cloudStrongSpeed = 0.8f;
		background.backgroundCamera = backgroundCamera;
		return background;
	}

	// The sky (DayNightCicle), the sun and its light (SunMoon, SunMoonLight)
	static void DayNight(Background background, Camera backgroundCamera)
	{
		GameObject sky = global::Build.Object("Sky", null, typeof(MeshRenderer), typeof(DayNightCicle));
		sky.GetComponent<MeshRenderer>().sharedMaterial = new Material();
		DayNightCicle cicle = sky.GetComponent<DayNightCicle>();
		cicle.background = background;
		cicle.backgroundLight = global::Build.Add<Light>("Background Light", null);

		SunMoon sun = global::Build.Sprite("Sun", backgroundCamera.transform).gameObject.AddComponent<SunMoon>();
		sun.backgroundCamera = backgroundCamera.transform;
		sun.startY = -6f;
		sun.endY = 6f;
		sun.accelerateToY = -8f;
		sun.startTime = 5f;
		sun.endTime = 19f;
		sun.accelerateTime = 21f;

		SunMoonLight sunLight = global::Build.Object("Sun Light", null, typeof(Light), typeof(SunMoonLight)).GetComponent<SunMoonLight>();
		sunLight.sun = sun.transform;
		sunLight.backgroundCamera = backgroundCamera;
	}
}
