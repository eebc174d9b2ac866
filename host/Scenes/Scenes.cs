// The scenes the host builds, by the names the scripts load.
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public static class Scenes
{
	public static readonly List<string> Names = new List<string> { "Logo", "Menu", "Region", "MapEditor" };

	public static void Register()
	{
		SceneManager.RegisterScene("Logo", LogoScene.Build);
		SceneManager.RegisterScene("Menu", MenuScene.Build);
		// The menu the game goes back to in Portuguese (GameManager.SaveAndQuit)
		SceneManager.RegisterScene("SejaUmFundador", MenuScene.Build);
		SceneManager.RegisterScene("Region", RegionScene.Build);
		SceneManager.RegisterScene("MapEditor", MapEditorScene.Build);
	}
}
