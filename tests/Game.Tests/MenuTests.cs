// The logo and the main menu: going to the menu, its panels, a new character entering the game and a save continued.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	// M1: the logo's particles play, then the menu is loaded.
	[Fact]
	public void LogoGoesToTheMenu()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("Logo");
			Assert.Null(MainMenuManager.Instance);
			Assert.True(world.RunUntil(() => MainMenuManager.Instance != null, 30));
		}
	}

	// M2, M3, M7: the buttons change the title and show the save list and the option tabs.
	[Fact]
	public void MenuButtonsShowTheirPanels()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("Menu");
			Runner.Execute("click SinglePlayer");
			Assert.Equal("Single Player", MainMenuManager.Instance.title.text.text);
			Runner.Execute("click BACK");
			Runner.Execute("click Options");
			Assert.Equal("Options", MainMenuManager.Instance.title.text.text);
			Runner.Execute("click TabVideo");
			Assert.True(MainMenuManager.Instance.options.videoContainer.gameObject.activeSelf);
			Assert.False(MainMenuManager.Instance.options.gameContainer.gameObject.activeSelf);
		}
	}

	// M5, M6: a new character is written to the first free save and the game starts with it; M3, M4: the save list
	// then shows it, and choosing it continues that save.
	[Fact]
	public void NewCharacterEntersTheGameAndIsContinuedFromTheSaveList()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("Menu");
			foreach (string line in new[] { "click SinglePlayer", "click NewSave", "click Female", "type CharName Bob", "click EnterGame" })
				Runner.Execute(line);
			Assert.True(world.RunUntil(() => GameManager.Instance != null && GameManager.Instance.player != null));
			Assert.Equal("Bob", GameManager.Instance.player.charName);
			Assert.Equal("save1", PlayerPrefs.GetString("saveName"));
			byte[] saved = File.ReadAllBytes(world.Path("Save", "save1", "Player", "player.pf"));
			Assert.Equal((byte)Gender.Female, saved[0]);
			Runner.Run(new StringReader("quit"));

			world.Start("Menu");
			Runner.Execute("click SinglePlayer");
			Button entry = Object.FindObjectsOfType(typeof(Button)).Cast<Button>().Single(b => b.name == "save1");
			Assert.Equal("Bob", entry.GetComponentInChildren<Text>().text);
			Runner.Execute("click save1");
			Assert.True(world.RunUntil(() => GameManager.Instance != null && GameManager.Instance.player != null));
			Assert.Equal("Bob", GameManager.Instance.player.charName);
		}
	}

	// M12: the quit button closes the game.
	[Fact]
	public void QuitButtonClosesTheGame()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("Menu");
			Runner.Execute("click Quit");
			Assert.True(EngineLoop.QuitRequested);
		}
	}
}
