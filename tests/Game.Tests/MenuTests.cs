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
			Assert.True(MainMenuManager.Instance == null);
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
			Runner.Execute("click BACK");
			Runner.Execute("click Options");
			Assert.Equal("Options", MainMenuManager.Instance.title.text.text);
			Runner.Execute("click TabVideo");
			Assert.True(MainMenuManager.Instance.options.videoContainer.gameObject.activeSelf);
			Assert.False(MainMenuManager.Instance.options.gameContainer.gameObject.activeSelf);
		}
	}

	// A new character is written to the first free save and the game starts with it; the save list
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

	// The menu's texts come from the shipped language table; choosing another language sets every registered text
	// again, a key with no text shows the key, and a language with no table falls back to English. In Portuguese, save
	// and quit from the game goes to the Portuguese menu (scene SejaUmFundador).
	[Fact]
	public void TextsFollowTheLanguage()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("Menu");
			Text label = Runner.Find<Text>("SinglePlayerLabel");
			Assert.True(world.RunUntil(() => label.gameObject.activeInHierarchy, 5));
			Runner.Execute("frames 1");
			try
			{
				LanguageManager.Instance.CurrentLanguage = SystemLanguage.Portuguese;
				Assert.Equal("Um Jogador", label.text);
				Assert.Equal("Sair", Runner.Find<Text>("QuitLabel").text);
				Assert.Equal("No Such Key", LanguageManager.Instance.GetLanguageString("No Such Key"));

				world.StartGame();
				foreach (string line in new[] { "click ControlsClose", "key Escape", "click SaveAndQuit" })
					Runner.Execute(line);
				Assert.True(world.RunUntil(() => MainMenuManager.Instance != null && Runner.Find<Text>("SinglePlayerLabel") != null, 30), "no menu after save and quit");
				label = Runner.Find<Text>("SinglePlayerLabel");
				Assert.True(world.RunUntil(() => label.text == "Um Jogador", 5));

				LanguageManager.Instance.CurrentLanguage = SystemLanguage.Unknown;
				Assert.Equal(SystemLanguage.English, LanguageManager.Instance.CurrentLanguage);
				Assert.Equal("Single Player", label.text);
				Assert.Equal("Map saved", LanguageManager.Instance.GetLanguageString("Map Saved"));
			}
			finally
			{
				LanguageManager.Instance.CurrentLanguage = SystemLanguage.English;
			}
		}
	}

	// The game starts in the machine's language (LANG): Portuguese, English, and English when LANG is unset.
	[Fact]
	public void TextsAreInTheMachinesLanguage()
	{
		using (TestWorld world = new TestWorld())
		{
			Assert.Contains("SinglePlayerLabel: Um Jogador", Host(world, "pt_BR.UTF-8"));
			Assert.Contains("SinglePlayerLabel: Single Player", Host(world, "en"));
			Assert.Contains("SinglePlayerLabel: Single Player", Host(world, null));
		}
	}

	// The host program's screen of the menu, run in the data folder with that LANG (none if null).
	static string Host(TestWorld world, string lang)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(System.AppContext.BaseDirectory, "Host.dll") + "\" Menu")
			{ WorkingDirectory = world.Root, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
		foreach (string name in new[] { "LC_ALL", "LC_MESSAGES", "LANG" })
			start.Environment.Remove(name);
		if (lang != null)
			start.Environment["LANG"] = lang;
		using (Process host = Process.Start(start))
		{
			host.StandardInput.Write("frames 60\nscreen\n");
			host.StandardInput.Close();
			string output = host.StandardOutput.ReadToEnd();
			host.WaitForExit();
			return output;
		}
	}

	// The crowdfunding, Facebook and Twitter buttons open their addresses (the stand-in prints them).
	[Fact]
	public void MarketingButtonsOpenTheirAddresses()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("Menu");
			StringWriter output = new StringWriter();
			TextWriter console = System.Console.Out;
			System.Console.SetOut(output);
			try
			{
				Runner.Execute("click Crowdfunding");
				Runner.Execute("click Facebook");
				Runner.Execute("click Twitter");
			}
			finally
			{
				System.Console.SetOut(console);
			}
			Assert.Contains("OpenURL: http://crowdfunding.example/", output.ToString());
			Assert.Contains("OpenURL: https://www.facebook.com/examplestudio/", output.ToString());
			Assert.Contains("OpenURL: https://twitter.com/ExampleStudio", output.ToString());
		}
	}

	// A menu button plays the click sound, the pointer over it the hover sound (its NewSave, as the pointer-enter
	// event calls it); each copy goes away when it has played.
	[Fact]
	public void ButtonsPlayClickAndHoverSounds()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("Menu");
			Runner.Execute("click Options");
			SFX click = Sounds().Single();
			Assert.StartsWith("SFX/Click", click.name);
			Assert.True(world.RunUntil(() => !Sounds().Any(), 5), "the click sound stayed");

			Runner.Execute("hover Quit");
			Assert.StartsWith("SFX/MouseOver", Sounds().Single().name);
		}
	}

	static SFX[] Sounds()
	{
		return AudioManager.Instance.GetComponentsInChildren<SFX>();
	}
}
