// The Logo scene, built in code (Unity's scene asset was never in the repository).
using UnityEngine;

public static class LogoScene
{
	public static void Build()
	{
		global::Build.EventSystem();
		global::Build.EndScene();
	}
}
