// Scene objects every scene holds: the camera, the event system, the input map and the sound manager.
using UnityEngine;

public static class Common
{
	// A sound prefab: an AudioSource with a blank clip and the SFX that plays it.
	public static SFX Sound(string name)
	{
		GameObject prefab = Build.Prefab(name, null, typeof(AudioSource), typeof(SFX));
		SFX sfx = prefab.GetComponent<SFX>();
		sfx.source = prefab.GetComponent<AudioSource>();
		sfx.source.clip = new AudioClip { length = 0.2f };
		return sfx;
	}

	public static AudioManager AudioManager()
	{
		AudioManager audio = Build.Add<AudioManager>("AudioManager", null);
		audio.collectDrop = Assets.Sfx("SFX/CollectDrop");
		audio.arrowHit = Assets.Sfx("SFX/ArrowHit");
		audio.arrowStick = Assets.Sfx("SFX/ArrowStick");
		audio.bowPull = Assets.Sfx("SFX/BowPull");
		audio.bowRelease = Assets.Sfx("SFX/BowRelease");
		audio.click = Assets.Sfx("SFX/Click");
		audio.mouseOver = Assets.Sfx("SFX/MouseOver");
		audio.dialogOpen = Assets.Sfx("SFX/DialogOpen");
		return audio;
	}

	// The objects of every scene: main camera, EventSystem, InputManager (cInput's bindings), AudioManager and the
	// scene's definitions.
	public static Camera Basics(bool inMapEditor, Vector3 cameraPosition)
	{
		Assets.Register();
		Camera camera = Build.Camera("Main Camera", cameraPosition, 8f);
		Build.EventSystem();
		Build.Add<InputManager>("InputManager", null);
		AudioManager();
		Build.Add<SceneDefinitions>("SceneDefinitions", null).inMapEditor = inMapEditor;
		return camera;
	}

	// A text that LanguageText keeps in the current language.
	public static UnityEngine.UI.Text LangText(string name, Transform parent, string langCode)
	{
		UnityEngine.UI.Text text = Build.Text(name, parent, langCode);
		LanguageText lang = text.gameObject.AddComponent<LanguageText>();
		lang.text = text;
		lang.langCode = langCode;
		return text;
	}

	// The on-screen messages, made from the shared message prefab
	public static MessageManager Messages(Transform parent)
	{
		MessageManager messages = global::Build.Add<MessageManager>("Messages", parent);
		messages.maxVisibleMessages = 4;
		messages.minTime = 2f;
		messages.extraTimePerLetter = 0.05f;
		messages.transitionSpeed = 5f;
		messages.messagePrefab = Assets.Message;
		return messages;
	}

	// An hour of the day/night table: its colours, darker in rain
	public static AmbientTransition Transition(float min, float max, Color light, float distance)
	{
		AmbientTransition t = new AmbientTransition();
		t.min = min;
		t.max = max;
		t.skyTexture = new Texture();
		t.ambientLight = light;
		t.backgroundLight = light;
		t.rainyBackgroundLight = light * 0.7f;
		t.backgroundColor = light;
		t.rainyBackgroundColor = light * 0.7f;
		t.lastBackgroundColor = light;
		t.rainyLastBackgroundColor = light * 0.7f;
		t.foregroundLight = light;
		t.rainyForegroundLight = light * 0.7f;
		t.foregroundLightDistance = distance;
		t.rainyForegroundLightDistance = distance * 0.7f;
		return t;
	}

	// The ghost of what the hands would place: block, back block, coverage and ore meshes, and a sprite for items.
	public static PlaceMark PlaceMark(Transform parent)
	{
		PlaceMark mark = global::Build.Add<PlaceMark>("PlaceMark", parent);
		mark.allowedItemColor = new Color(1f, 1f, 1f, 0.6f);
		mark.unallowedItemColor = new Color(1f, 0.3f, 0.3f, 0.6f);
		mark.allowedBlockColor = new Color(1f, 1f, 1f, 0.6f);
		mark.unallowedBlockColor = new Color(1f, 0.3f, 0.3f, 0.6f);
		mark.allowedBackColor = new Color(0.7f, 0.7f, 0.7f, 0.6f);
		mark.unallowedBackColor = new Color(1f, 0.3f, 0.3f, 0.6f);
		mark.meshRendererBlock = MarkMesh("Block", mark.transform);
		mark.meshRendererBack = MarkMesh("Back", mark.transform);
		mark.meshRendererCoverage = MarkMesh("Coverage", mark.transform);
		mark.meshRendererOre = MarkMesh("Ore", mark.transform);
		mark.spriteRenderer = global::Build.Sprite("Sprite", mark.transform);
		return mark;
	}

	static MeshRenderer MarkMesh(string name, Transform parent)
	{
		GameObject go = global::Build.Object(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
		go.GetComponent<MeshRenderer>().sharedMaterial = new Material();
		return go.GetComponent<MeshRenderer>();
	}
}
