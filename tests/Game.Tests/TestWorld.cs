// A temporary data folder for one test: a copy of the repository's Assets/Resources and Maps under a new temp dir, so
// saves, maps and player prefs written by the game stay out of the repository. Tests never run in parallel: the game
// keeps static singletons and the engine stand-in is one static world.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class TestWorld : IDisposable
{
	// <temp>/Assets: Application.dataPath (holds Resources/); saves go to <temp>/Save, maps are read from <temp>/Maps
	public readonly string Root;
	public readonly string AssetsPath;

	public TestWorld()
	{
		string repo = RepositoryRoot();
		// The new Guid gives each test its own folder, so nothing left by an earlier run is read
		// back.
		Root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		AssetsPath = System.IO.Path.Combine(Root, "Assets");
		Copy(System.IO.Path.Combine(repo, "Assets", "Resources"), System.IO.Path.Combine(AssetsPath, "Resources"));
		Copy(System.IO.Path.Combine(repo, "Maps"), System.IO.Path.Combine(Root, "Maps"));
		// This is set before any scene starts, so the game reads Resources from the copy and
		// writes beside it.
		Application.SetDataPath(AssetsPath);
	}

	// Path of a file under the temp root, e.g. Path("Save", "test", "Player", "player.pf")
	public string Path(params string[] parts)
	{
		return System.IO.Path.Combine(Root, System.IO.Path.Combine(parts));
	}

	// Builds the scene afresh in this data folder.
	public void Start(string scene)
	{
		Runner.Start(AssetsPath, scene);
	}

	// A new game (save "test") in the Region scene, run until the player stands on the generated ground.
	public PlayerCharacter StartGame()
	{
		PlayerPrefs.SetString("saveName", "test");
		Start("Region");
		Assert.True(RunUntil(() => GameManager.isActive && GameManager.Instance.player != null), "no player");
		PlayerCharacter player = GameManager.Instance.player;
		Assert.True(RunUntil(() => player.Entity.Grounded), "the player never landed");
		// a chunk not loaded yet reads as air, and a block set in it is lost
		Assert.True(RunUntil(() => Loaded(Planet.Instance.GetPlanetCoordinates(player.transform.position), 16)), "the land around the player was not loaded");
		return player;
	}

	// Makes the ground level for half blocks each side of the player (stone up to the block under its feet, air above),
	// once their chunks are loaded.
	public static Vector2i Flatten(PlayerCharacter player, int half)
	{
		Vector2i feet = Planet.Instance.GetPlanetCoordinates(player.transform.position);
		// It waits at most 1800 frames, 30 s of game time. It then flattens even if the chunks are
		// still unloaded, and those blocks are lost.
		for (int i = 0; i < 1800 && !Loaded(feet, half); i++)
			Runner.Frames(1);
		for (int x = feet.x - half; x <= feet.x + half; x++)
		{
			// Rows run from feet.y - 3 to feet.y + 7, the same 11 rows that Loaded(cell, half)
			// waits for.
			for (int y = feet.y - 3; y < feet.y + 8; y++)
			{
				if (y < feet.y)
					Planet.Instance.SetBlock(x, y, BlockID.Stone, false, true);
				else
					Planet.Instance.RemoveBlock(x, y, false, false);
			}
		}
		// These frames let the changed chunks rebuild before the caller looks at them.
		Runner.Execute("frames 5");
		return feet;
	}

	// Places the item in the player's hand on the first free cell at least from blocks to the right of the player, as
	// the player does: the mouse on the cell, a left click. Returns the cell's centre.
	public static Vector2 Place(PlayerCharacter player, Misc misc, int from)
	{
		Vector2 feet = player.transform.position;
		// The search covers four columns from the given offset and seven rows, 1.5 units above to
		// 1.5 below, top row first.
		for (int dx = from; dx < from + 4; dx++)
		{
			for (int dy = 3; dy >= -3; dy--)
			{
				ChunkBlock cb = Planet.Instance.GetChunkBlock(feet + new Vector2(dx * 0.5f, dy * 0.5f));
				// A cell is used only when the marked-blocks check passes and the needed-blocks
				// check does not return -1.
				if (cb.chunk.CheckMarkedBlocks(misc.markedBlocks, cb.x, cb.y) && cb.chunk.CheckNeededBlocks(misc.neededBlocks, cb.x, cb.y) != -1)
				{
					Vector2 centre = Centre(cb);
					Runner.Execute("mouse " + centre.x + " " + centre.y);
					Runner.Execute("key Mouse0 1");
					// The click must have made a world item in that exact cell.
					Assert.NotNull(WorldItemAt(centre));
					return centre;
				}
			}
		}
		throw new InvalidOperationException("no free cell for " + misc.itemName);
	}

	public static Vector2 Centre(ChunkBlock cb)
	{
		// Cells are 0.5 units wide, so + 0.25 is the centre. For example, a chunk at x 16 with
		// cb.x 3 gives 16 + 1.5 + 0.25 = 17.75.
		return new Vector2(cb.chunk.cachedPosition.x + cb.x * 0.5f + 0.25f, cb.chunk.cachedPosition.y + cb.y * 0.5f + 0.25f);
	}

	// The light on a block's face as its chunk's mesh shows it (red of the quad's first corner), -1 with no quad
	public static float Face(Vector2i cell)
	{
		ChunkBlock cb = Planet.Instance.GetChunkBlock(cell.x, cell.y);
		Mesh mesh = cb.chunk.GetComponentsInChildren<MeshFilter>().First(f => f.name == "Blocks").mesh;
		Vector3[] corners = mesh.vertices;
		Color[] colors = mesh.colors;
		// Each quad has four vertices, so only every fourth one is a quad's first corner. The
		// position must equal the block's local corner exactly.
		for (int i = 0; i < corners.Length && i < colors.Length; i += 4)
		{
			if (corners[i].x == cb.x * 0.5f && corners[i].y == cb.y * 0.5f)
				return colors[i].r;
		}
		return -1f;
	}

	// Opens the command line with the back quote, turns the admin keys on and plays the input lines (split at ';').
	public static void Admin(string lines)
	{
		// The line cannot hold a ';' of its own, since every ';' starts a new line.
		foreach (string line in ("key BackQuote;type Command admin;key Return;" + lines).Split(';'))
			Runner.Execute(line);
	}

	// What the host's screen command prints
	public static string Screen()
	{
		StringWriter output = new StringWriter();
		TextWriter was = Runner.Out;
		// The output is swapped only for this one command, then put back.
		Runner.Out = output;
		Runner.Execute("screen");
		Runner.Out = was;
		return output.ToString();
	}

	public static WorldItem WorldItemAt(Vector2 point)
	{
		ChunkBlock cb = Planet.Instance.GetChunkBlock(point);
		return cb.chunk.registeredBlocks[cb.x, cb.y].worldItem;
	}

	// Runs frames until the condition holds; false when the time limit passes first. A frame is 1/60 s of game time
	// and worker threads work in real time, so it gives up only once both that many game seconds and clock seconds
	// have passed.
	public bool RunUntil(Func<bool> condition, double seconds = 60)
	{
		Stopwatch clock = Stopwatch.StartNew();
		int frames = 0;
		while (!condition())
		{
			// At the default 60, it gives up only after more than 3600 frames and more than 60 s
			// on the clock. A quit request ends the wait at once.
			if ((frames > seconds * 60 && clock.Elapsed.TotalSeconds > seconds) || EngineLoop.QuitRequested)
				return false;
			Runner.Frames(1);
			frames++;
		}
		return true;
	}

	// Fly mode off once the player's chunk and the five under it are loaded (one not loaded yet reads as air, and he
	// fell through it into the rock); true when he stands on the ground.
	public bool Land(PlayerCharacter player)
	{
		Vector2i at = Planet.Instance.GetPlanetCoordinates(player.transform.position);
		// It checks the player's cell and five cells 8, 16, 24, 32 and 40 below it.
		bool below = RunUntil(() => Enumerable.Range(0, 6).All(i => Loaded(new Vector2i(at.x, at.y - 8 * i))), 30);
		// Fly mode goes off even when the wait failed, and false is then returned without waiting
		// to land.
		GameManager.Instance.flyMode = false;
		return below && RunUntil(() => player.Entity.Grounded, 10);
	}

	// The chunk holding the cell is loaded.
	public static bool Loaded(Vector2i cell)
	{
		ChunkBlock block = Planet.Instance.GetChunkBlock(cell.x, cell.y);
		// The Unity bool test is false for a missing or destroyed chunk.
		return block.chunk && block.chunk.Loaded;
	}

	// The chunks of the cells half blocks to each side of the cell, from 3 below it to 7 above, are loaded.
	public static bool Loaded(Vector2i cell, int half)
	{
		// For example, half 6 checks 13 columns by 11 rows, 143 cells.
		return Enumerable.Range(cell.x - half, 2 * half + 1).All(x => Enumerable.Range(cell.y - 3, 11).All(y => Loaded(new Vector2i(x, y))));
	}

	// What the game wrote to the console while the action ran
	public static string Log(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		// The writer is synchronized because the game's worker threads write to the console at the
		// same time as the test thread.
		Console.SetOut(TextWriter.Synchronized(log));
		try
		{
			action();
		}
		finally
		{
			// Restoring the console even when the action throws keeps later output out of this
			// log.
			Console.SetOut(console);
		}
		return log.ToString();
	}

	// Quits the game (its worker threads stop on it) and removes the folder.
	public void Dispose()
	{
		// A game already ended by a "quit" command is not quit a second time. Reset clears the
		// static loop for the next test.
		if (!EngineLoop.QuitRequested)
			Application.Quit();
		EngineLoop.Reset();
		try
		{
			// A file still held open leaves the folder behind instead of failing the test.
			Directory.Delete(Root, true);
		}
		catch (IOException)
		{
		}
		catch (UnauthorizedAccessException)
		{
		}
	}

	// The folder holding Game.sln, walking up from the test's base directory (or, when the build went to another
	// artifacts folder, from this source file).
	static string RepositoryRoot([CallerFilePath] string sourceFile = "")
	{
		// CallerFilePath is fixed at build time, so the fallback still finds the repository when
		// the binaries sit elsewhere.
		string root = Above(AppContext.BaseDirectory) ?? Above(System.IO.Path.GetDirectoryName(sourceFile));
		if (root == null)
			throw new InvalidOperationException("Game.sln not found above " + AppContext.BaseDirectory);
		return root;
	}

	static string Above(string start)
	{
		DirectoryInfo dir = string.IsNullOrEmpty(start) ? null : new DirectoryInfo(start);
		while (dir != null && !File.Exists(System.IO.Path.Combine(dir.FullName, "Game.sln")))
			dir = dir.Parent;
		return dir == null ? null : dir.FullName;
	}

	static void Copy(string from, string to)
	{
		// The target is made even when the source is missing, so the game finds an empty folder.
		Directory.CreateDirectory(to);
		if (!Directory.Exists(from))
			return;
		foreach (string file in Directory.GetFiles(from))
			File.Copy(file, System.IO.Path.Combine(to, System.IO.Path.GetFileName(file)));
		foreach (string dir in Directory.GetDirectories(from))
			Copy(dir, System.IO.Path.Combine(to, System.IO.Path.GetFileName(dir)));
	}
}
