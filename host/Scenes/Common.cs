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
}
