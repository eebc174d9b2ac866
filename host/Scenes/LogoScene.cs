// The Logo scene, built in code (Unity's scene asset was never in the repository): the studio logo's particles,
// then the menu.
using ParticlePlayground;
using UnityEngine;

public static class LogoScene
{
	public static void Build()
	{
		Common.Basics(false, new Vector3(0f, 0f, -10f));
		GameObject logo = global::Build.Object("Logo", null, typeof(PlaygroundParticlesC), typeof(LogoEffect));
		logo.GetComponent<PlaygroundParticlesC>().emit = false;
		logo.GetComponent<PlaygroundParticlesC>().manipulators.Add(new ManipulatorObjectC());
		LogoEffect effect = logo.GetComponent<LogoEffect>();
		effect.waitToEmit = 1f;
		effect.waitLogoFade = 2f;
		effect.sceneToLoad = "Menu";
		global::Build.EndScene();
	}
}
