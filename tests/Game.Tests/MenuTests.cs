// The logo and the main menu: going to the menu, its panels, a new character entering the game and a save continued.
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	// The logo's particles play, then the menu is loaded.
	[Fact]
	public void LogoGoesToTheMenu()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("Logo");
			// The menu must not exist before the logo runs, so the wait below proves the logo
			// scene is what loaded it.
			Assert.True(MainMenuManager.Instance == null);
			// The menu has up to 30 (in RunUntil's units) to appear.
			Assert.True(world.RunUntil(() => MainMenuManager.Instance != null, 30));
		}
	}

	// The buttons change the title and show the save list and the option tabs.
	[Fact]
	public void MenuButtonsShowTheirPanels()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("Menu");
			Runner.Execute("click SinglePlayer");
			Assert.Equal("Single Player", MainMenuManager.Instance.title.text.text);
			// The lines run in order, so TabVideo acts on the options panel that Options has just
			// opened.
			foreach (string line in new[] { "click BACK", "click Options", "click TabVideo" })
				Runner.Execute(line);
			Assert.Equal("Options", MainMenuManager.Instance.title.text.text);
			Assert.True(MainMenuManager.Instance.options.videoContainer.gameObject.activeSelf);
			// The tabs exclude each other: showing the video container hides the game one.
			Assert.False(MainMenuManager.Instance.options.gameContainer.gameObject.activeSelf);
		}
	}

	// A new character, its gender, hair and name chosen, is written to the first free save and enters the game.
	[Fact]
	public void NewCharacterEntersTheGame()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("Menu");
			// One NextHair from the starting hair is expected to give hair index 1.
			foreach (string line in new[] { "click SinglePlayer", "click NewSave", "click Female", "click NextHair", "type CharName Bob", "click EnterGame" })
				Runner.Execute(line);
			Assert.True(world.RunUntil(() => GameManager.Instance != null && GameManager.Instance.player != null));
			Assert.Equal("Bob", GameManager.Instance.player.charName);
			Assert.Equal(1, GameManager.Instance.player.GetComponentInChildren<SpineCharacter>().selectedHair);
			// The first byte of the player file holds the gender, and save1 is where the new save
			// is expected to land.
			Assert.Equal((byte)Gender.Female, File.ReadAllBytes(world.Path("Save", "save1", "Player", "player.pf"))[0]);
		}
	}

	// The save list shows a save left by a game; choosing it continues that game where the player was, even with his
	// head against the column of stone he was put out of (he was thrown to the world's origin).
	[Fact]
	public void SaveIsChosenFromTheListAndContinued()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Runner.Execute("key D 30");
			Vector2i feet = Planet.Instance.GetPlanetCoordinates(player.transform.position);
			// This builds a column four blocks high, starting at the player's feet, so the player
			// stands inside the stone.
			for (int y = feet.y; y < feet.y + 4; y++)
				Planet.Instance.SetBlock(feet.x, y, BlockID.Stone);
			// One frame lets the game react to the column before x is recorded.
			Runner.Execute("frames 1");
			float x = player.transform.position.x;
			// The position is read before quitting, so the continued game has to restore this x.
			Runner.Run(new StringReader("quit"));
			world.Start("Menu");
			Runner.Execute("click SinglePlayer");
			// The save is chosen from the list by its name, test.
			Runner.Execute("click test");
			Assert.True(world.RunUntil(() => GameManager.Instance != null && GameManager.Instance.player != null));
			Assert.Equal(x, GameManager.Instance.player.transform.position.x, 1);
			Runner.Execute("frames 30");
			// Over 30 frames the player must stay within 3 units of x, not be pushed off by the
			// column.
			Assert.InRange(GameManager.Instance.player.transform.position.x, x - 3f, x + 3f);
		}
	}

	// The quit button closes the game.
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

	// The game starts in the machine's language (LANG): Portuguese from its table, English when LANG names none.
	[Fact]
	public void TextsAreInTheMachinesLanguage()
	{
		using (TestWorld world = new TestWorld())
		{
			Assert.Contains("SinglePlayerLabel: Um Jogador", Host(world, "pt_BR.UTF-8"));
			Assert.Contains("SinglePlayerLabel: Single Player", Host(world, null));
		}
	}

	// The host program's screen of the menu, run in the data folder with that LANG (none if null).
	static string Host(TestWorld world, string lang)
	{
		// The path is quoted because BaseDirectory may contain spaces.
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(System.AppContext.BaseDirectory, "Host.dll") + "\" Menu")
			{ WorkingDirectory = world.Root, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
		// LC_ALL and LC_MESSAGES take precedence over LANG, and the host inherits this process's
		// environment, so all three are cleared first.
		foreach (string name in new[] { "LC_ALL", "LC_MESSAGES", "LANG" })
			start.Environment.Remove(name);
		if (lang != null)
			start.Environment["LANG"] = lang;
		using (Process host = Process.Start(start))
		{
			host.StandardInput.Write("frames 60\nscreen\n");
			// Closing stdin ends the host's input, which lets it exit.
			host.StandardInput.Close();
			// Output is read to the end before waiting, so a full pipe buffer cannot stall the
			// host.
			string output = host.StandardOutput.ReadToEnd();
			host.WaitForExit();
			return output;
		}
	}

	// In Portuguese (the language a Portuguese machine starts in), save and quit goes back to the Portuguese menu,
	// scene SejaUmFundador; a text the table lacks shows its key.
	[Fact]
	public void SaveAndQuitInPortugueseGoesToThePortugueseMenu()
	{
		using (TestWorld world = new TestWorld())
		{
			// The language is shared through the singleton, so it is set back to English in
			// finally for the tests that follow.
			LanguageManager.Instance.CurrentLanguage = SystemLanguage.Portuguese;
			try
			{
				world.StartGame();
				foreach (string line in new[] { "click ControlsClose", "key Escape", "click SaveAndQuit" })
					Runner.Execute(line);
				Assert.True(world.RunUntil(() => Runner.Find<Text>("SinglePlayerLabel") != null && Runner.Find<Text>("SinglePlayerLabel").text == "Um Jogador", 30));
				// A missing key comes back unchanged.
				Assert.Equal("No Such Key", LanguageManager.Instance.GetLanguageString("No Such Key"));
			}
			finally
			{
				LanguageManager.Instance.CurrentLanguage = SystemLanguage.English;
			}
		}
	}

	// The crowdfunding, Facebook and Twitter buttons open their addresses (the stand-in prints them).
	[Fact]
	public void MarketingButtonsOpenTheirAddresses()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("Menu");
			string output = TestWorld.Log(() =>
			{
				foreach (string button in new[] { "Crowdfunding", "Facebook", "Twitter" })
					Runner.Execute("click " + button);
			});
			Assert.Contains("OpenURL: http://crowdfunding.example/", output);
			Assert.Contains("OpenURL: https://www.facebook.com/examplestudio/", output);
			Assert.Contains("OpenURL: https://twitter.com/ExampleStudio", output);
		}
	}

	// A menu button has the AudioManager play its click sound, and the pointer over one its hover sound, for the
	// clip's length (0.2 s).
	[Fact]
	public void ButtonsPlayClickAndHoverSounds()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("Menu");
			Runner.Execute("click Options");
			Assert.Contains(AudioManager.Instance.GetComponentsInChildren<SFX>(), s => s.name.StartsWith("SFX/Click"));
			Runner.Execute("hover Quit");
			SFX over = AudioManager.Instance.GetComponentsInChildren<SFX>().First(s => s.name.StartsWith("SFX/MouseOver"));
			Runner.Execute("frames 6");
			// A destroyed Unity object converts to false. Six frames in, the sound still plays,
			// and after 18 frames it is gone.
			Assert.True(over && over.source.isPlaying);
			Runner.Execute("frames 12");
			Assert.False(over);
		}
	}
}
