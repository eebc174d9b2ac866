// The world of the game: the new region and its maps, the terrain streamed around the player and saved, and what
// the world does by itself (clock, light, weather, liquids, grass, plants). Mining and placing are in ItemTests.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MapEditor;
using UnityEngine;
using Xunit;

public class WorldTests
{
	// A new save places the start cave at the region's initial position, the villages, the temple, the lakes and the
	// desert pools, none overlapping another; the cave's blocks are in the world.
	[Fact]
	public void NewRegionPlacesTheMapsAroundTheStart()
	{
		using (TestWorld world = new TestWorld())
		{
			world.StartGame();
			List<MapLocation> maps = Planet.Instance.maps;
			foreach (string name in new[] { "iniCave", "village1", "village2", "mountainTemple", "DesertVillage", "TundraVillage", "lake", "desertPool" })
				Assert.Contains(maps, m => m.name.Contains(name));
			// Every pair of distinct maps is checked, and a map is never compared with itself.
			Assert.DoesNotContain(maps, a => maps.Any(b => a != b && a.CheckIntersection(b)));
			MapLocation cave = maps.Single(m => m.name == "iniCave");
			Assert.Equal(Planet.Instance.iniPos, cave.location);
			// Spawner cells are left out, and every other cell of the cave map must appear in the
			// world unchanged.
			foreach (KeyValuePair<int, MapBlockData> cell in Map.LoadMap(world.Path("Maps", "iniCave.roamap")).Where(c => c.Value.block != (ushort)BlockID.Spawner))
			{
				// The map key is turned into a signed offset from the cave's location.
				Vector2i at = cave.location + Utils.ConvertToCoordSigned(cell.Key);
				Assert.Equal((BlockID)cell.Value.block, Planet.Instance.GetBlock(at.x, at.y));
			}
		}
	}

	// A floor block mined and its drop picked up just before Esc and Save and Quit: playing on, the block is still
	// gone (saved with its chunk) and its drop is in the inventory (saved on quit). No thread of the last game runs
	// on in the next one, started at once.
	[Fact]
	public void AMinedBlockAndItsDropSurviveSaveAndQuit()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			// This is the count of worker threads in the first game; the second game may not end
			// with more.
			int threads = Workers();
			// The floor cell is two columns right of the feet and one row below them.
			Vector2i floor = Planet.Instance.GetPlanetCoordinates(player.transform.position) + new Vector2i(2, -1);
			int block = (int)Planet.Instance.GetBlock(floor.x, floor.y);
			Runner.Execute("key Escape");
			Runner.Execute("key Alpha1");
			Assert.True(Hold(world, floor, () => Planet.Instance.GetBlock(floor.x, floor.y) == BlockID.Air), "not mined");
			// The drop counts once an item with the mined block's id is in the slots or the
			// hotbar.
			Assert.True(world.RunUntil(() => Count(block) > 0, 10), "no drop picked up");
			Runner.Execute("key Escape");
			Runner.Execute("click SaveAndQuit");
			Assert.True(world.RunUntil(() => MainMenuManager.Instance != null, 30), "no menu");
			world.StartGame();
			// Old threads may take a moment to stop, so this waits up to 10 s for the count to
			// fall back.
			Assert.True(world.RunUntil(() => Workers() <= threads, 10), "a thread of the last game runs on");
			Assert.True(world.RunUntil(() => TestWorld.Loaded(floor)), "the chunk was not loaded again");
			Assert.Equal(BlockID.Air, Planet.Instance.GetBlock(floor.x, floor.y));
			// Exactly one must remain: the drop is neither lost nor doubled by saving and loading.
			Assert.Equal(1, Count(block));
		}
	}

	// The player's steps sound as he walks; walking to and fro over five mined blocks whose pickups he caught meets
	// no dead collider: nothing logs an exception.
	[Fact]
	public void StepsSoundAndWalkingOverMinedBlocksLogsNoException()
	{
		string log = TestWorld.Log(() =>
		{
			using (TestWorld world = new TestWorld())
			{
				PlayerCharacter player = world.StartGame();
				Vector2i c = Planet.Instance.GetPlanetCoordinates(player.transform.position);
				Runner.Execute("key Escape");
				Runner.Execute("key Alpha1");
				for (int x = c.x + 1; x <= c.x + 5; x++)
					Assert.True(Hold(world, new Vector2i(x, c.y - 1), () => Planet.Instance.GetBlock(x, c.y - 1) == BlockID.Air), "not mined");
				// a step's sound lasts its placeholder clip's 0.2 s: watched every frame
				Runner.Execute("down D");
				Assert.True(world.RunUntil(() => player.GetComponentsInChildren<SFX>().Any(s => s.name.Contains("Footstep")), 2), "no step sound");
				Runner.Execute("up D");
				// The player walks back and forth ten times over the dug cells.
				for (int i = 0; i < 10; i++)
					Runner.Execute(i % 2 == 0 ? "key A 40" : "key D 40");
			}
		});
		Assert.DoesNotContain("Exception:", log);
	}

	// Rain forced on (admin F6) brings the strong wind; in the desert the player's biome is found and the rain turns
	// to sandstorm; lightning (admin Y) on a tree sets it on fire and it burns away. Rain off, the sun and calm return;
	// the next storm is heard again.
	[Fact]
	public void WeatherFollowsTheBiomeAndLightningBurnsATree()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			GameManager game = GameManager.Instance;
			TestWorld.Flatten(player, 6);
			MenuManager.Instance.Inventory.AddItem(ItemDatabase.Instance.items[5205], 1);
			Run("key Escape;key Alpha5");
			Vector2 cell = TestWorld.Place(player, (Misc)ItemDatabase.Instance.items[5205], 2);
			WorldItem tree = TestWorld.WorldItemAt(cell);
			TestWorld.Admin("key F6;key Y");
			Assert.True(world.RunUntil(() => game.Weather == Weather.Rainy && game.Wind == WindForce.Strong, 10), "no rain");
			Assert.True(tree.GetComponent<TreeItem>().Burning && world.RunUntil(() => !tree, 30), "the tree did not burn");
			// This is a column in blocks; positions below are in units, half a block each, 12
			// blocks above the desert surface.
			int desert = 3300;
			game.flyMode = true; // over land not loaded yet
			player.transform.position = new Vector3(desert * 0.5f, (BiomeGeneration.SurfaceLayerIncludeLowLayer(BiomeID.Desert, desert) + 12) * 0.5f, 0f);
			GameObject sand = Object.FindObjectOfType<WeatherEffects>().sandstormBack.gameObject;
			Assert.True(world.RunUntil(() => Planet.Instance.GetPlayerBiome() == BiomeID.Desert && sand.activeSelf, 20), "no sandstorm");
			// The order here is the reverse of the next pair, which brings a second storm.
			Run("key F6;key F5");
			Assert.True(world.RunUntil(() => game.Weather == Weather.Sunny && game.Wind == WindForce.Normal && !sand.activeSelf, 20), "the storm stays");
			AudioSource sound = ((Ambient)Object.FindObjectOfType<WeatherEffects>().sandstormAmbient).source;
			Run("key F5;key F6");
			Assert.True(world.RunUntil(() => sound.isPlaying && sound.volume > 0f, 20), "the second storm is silent");
		}
	}

	// In fast time (admin F7) the clock runs through a day: the top block's face is lit by day, deep rock stays dark,
	// and the night is darker. Meanwhile the autosave keeps the clock and the player's place.
	[Fact]
	public void ClockDrivesDayNightAndTheLightAndIsAutosaved()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			GameManager game = GameManager.Instance;
			Vector2i c = Planet.Instance.GetPlanetCoordinates(player.transform.position);
			// The deep cell is 16 rows below the feet. The top cell starts 8 rows above and walks
			// down to the first solid block.
			Vector2i deep = new Vector2i(c.x, c.y - 16), top = new Vector2i(c.x, c.y + 8);
			while (Planet.Instance.GetBlock(top.x, top.y) == BlockID.Air)
				top.y--;
			TestWorld.Admin("key F7");
			Assert.True(world.RunUntil(() => game.Hour > 10f && game.Hour < 14f && TestWorld.Face(top) > 0.3f, 30), "no daylight");
			float day = TestWorld.Face(top);
			// Deep rock must get less than a quarter of the day's light on the top face.
			Assert.True(TestWorld.Face(deep) < day / 4f, "a lit face deep in the rock");
			Assert.True(world.RunUntil(() => game.Hour > 22f && TestWorld.Face(top) < day / 2f, 40), "the night is as light as the day");
			Assert.True(world.RunUntil(() => Saved(world.Path("Save", "test", "gameData.dat"), r => r.ReadDouble()) > 0.0
				&& Saved(world.Path("Save", "test", "Player", "player.pf"), r => { r.ReadByte(); r.ReadString(); return r.ReadSingle(); }) == player.transform.position.x, 30), "not autosaved");
		}
	}

	// A value read from a save file the game keeps open, or -1 while it is too short.
	static double Saved(string path, System.Func<BinaryReader, double> read)
	{
		// A missing file reads as -1, the same as one too short.
		if (!File.Exists(path))
			return -1;
		// FileShare.ReadWrite lets the test read the file while the game keeps it open for
		// writing.
		using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
		using (BinaryReader reader = new BinaryReader(file))
		{
			try
			{
				return read(reader);
			}
			catch (EndOfStreamException)
			{
				return -1;
			}
		}
	}

	// Water poured in the air (admin T) falls and spreads on the floor with its mass kept. The grassy top blocks
	// beside grass dug away (admin J), the dirt bared under them grows grass.
	[Fact]
	public void WaterFlowsAndGrassSpreads()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Planet region = Planet.Instance;
			Vector2i c = region.GetPlanetCoordinates(player.transform.position), source = c + new Vector2i(2, 2);
			TestWorld.Admin(Mouse(source) + ";key T");
			int poured = Water(source.x, source.y);
			Assert.True(world.RunUntil(() => Water(source.x, source.y) == 0 && Water(source.x, c.y) > 0, 10), "the water did not fall");
			// The area is seven columns by four rows from the floor. Up to 2 units of mass may go
			// missing; for example, 100 poured allows 98 to 100.
			Assert.InRange(Enumerable.Range(c.x - 3, 7).Sum(x => Enumerable.Range(c.y, 4).Sum(y => Water(x, y))), poured - 2, poured);

			// three spots, for the chunks take turns at spreading
			List<Vector2i> bared = new List<Vector2i>();
			// The search covers columns c.x + 8 to c.x + 89. The skip of 6 plus the loop step puts
			// the next spot at least 7 columns on, so digs do not overlap.
			for (int d = c.x + 8; d < c.x + 90 && bared.Count < 3; d++)
			{
				// A spot needs grass on the left column's top, a right column no lower and at most
				// 2 higher, and dirt just under the right top.
				if (region.GetCoverage(d - 1, Top(d - 1)) == CoverageID.Grass && Top(d) - Top(d - 1) <= 2 && Top(d - 1) <= Top(d) && region.GetBlock(d, Top(d) - 1) == BlockID.Dirt)
				{
					bared.Add(new Vector2i(d, Top(d) - 1));
					Run(Mouse(new Vector2i(d + 2, Top(d) + 2)) + ";key J");
					d += 6;
				}
			}
			// The dig must have cleared the block above the first bared dirt.
			Assert.Equal(BlockID.Air, region.GetBlock(bared[0].x, bared[0].y + 1));
			// each frame one of the 37 x 17 chunks spreads grass, to a bared block 1 time in 10: in 240 s all three stay
			// bare 1 time in 1000
			Assert.True(world.RunUntil(() => bared.Any(b => region.GetCoverage(b.x, b.y) == CoverageID.Grass), 240), "no grass grew");
		}
	}

	// The highest solid block of the column near the surface.
	static int Top(int x)
	{
		// The scan starts at row 2040 and walks down, so the surface must lie below that row.
		int y = 2040;
		while (Planet.Instance.GetBlock(x, y) == BlockID.Air)
			y--;
		return y;
	}

	static int Water(int x, int y)
	{
		ChunkBlock block = Planet.Instance.GetChunkBlock(x, y);
		LiquidBlock liquid = Planet.Instance.GetLiquid(block.chunk, block.x, block.y);
		// Other liquids and empty cells count as 0.
		return liquid.id == LiquidID.Water ? liquid.mass : 0;
	}

	// A harvested apple tree and a young tree grow on across a save (admin F7): the bare tree bears apples again, the
	// young tree is grown; the rain's strong wind (admin F6) sways the trees and the flower planted beside them.
	[Fact]
	public void TreesGrowOnAcrossASaveAndSwayInTheWind()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Run("key Escape");
			TestWorld.Flatten(player, 8);
			int[] ids = { 5206, 5209, 5210 };
			Vector2[] cells = new Vector2[3];
			for (int i = 0; i < 3; i++)
			{
				MenuManager.Instance.Inventory.AddItem(ItemDatabase.Instance.items[ids[i]], 1);
				Run("key Alpha5");
				cells[i] = TestWorld.Place(player, (Misc)ItemDatabase.Instance.items[ids[i]], 2 + i);
			}
			// The first item is harvested with E before fast time starts.
			TestWorld.Admin("mouse " + cells[0].x + " " + cells[0].y + ";key E;key F7");
			double time = GameManager.Instance.CurrentTime;
			// Growth must finish within 400 units of game time before saving.
			Assert.True(world.RunUntil(() => GameManager.Instance.CurrentTime > time + 400));
			Assert.Equal(new[] { 5207, 5209 }, cells.Take(2).Select(c => TestWorld.WorldItemAt(c).misc.id));
			Runner.Run(new StringReader("quit"));

			world.Start("Region");
			// Each cell's chunk must be loaded and still hold an item before growth is watched
			// again.
			Assert.True(world.RunUntil(() => GameManager.isActive && cells.All(c => TestWorld.Loaded(Planet.Instance.GetPlanetCoordinates(c)) && TestWorld.WorldItemAt(c))));
			time = GameManager.Instance.CurrentTime;
			TestWorld.Admin("key F7");
			// a cell with no item for a moment (seen on a busy machine) has not grown yet
			System.Func<int, int> id = i => TestWorld.WorldItemAt(cells[i]) ? TestWorld.WorldItemAt(cells[i]).misc.id : 0;
			Assert.True(world.RunUntil(() => id(0) == 5206 && id(1) == 5205), "no growth");
			// Growth must finish in under 600 units, so the saved progress carries over rather
			// than restarting.
			Assert.True(GameManager.Instance.CurrentTime - time < 600, "the growth started again");
			Run("key F6");
			Assert.True(world.RunUntil(() => GameManager.Instance.Wind == WindForce.Strong), "no strong wind");
			// Two frames let the animations change after the wind turns strong.
			Run("frames 2");
			SkeletonAnimation[] skeletons = cells.Select(c => TestWorld.WorldItemAt(c).GetComponent<SkeletonAnimation>()).ToArray();
			Assert.All(skeletons.Take(2), s => Assert.Contains("strongwind", s.state.GetCurrent(0).Animation.Name));
			// The planted flower's animation speeds up, but its name is not checked.
			Assert.True(skeletons[2].state.GetCurrent(0).TimeScale >= 0.8f);
		}
	}

	// The terrain rests on the region's seed: with the saved chunks gone, the next start generates them again from
	// the seed in region.pd, block for block.
	[Fact]
	public void TheSameSeedGeneratesTheSameTerrain()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Vector2i c = Planet.Instance.GetPlanetCoordinates(player.transform.position);
			// The area is 28 columns by 24 rows, 672 cells, starting 12 columns right of the
			// player.
			List<Vector2i> cells = Enumerable.Range(c.x + 12, 28).SelectMany(x => Enumerable.Range(c.y - 12, 24).Select(y => new Vector2i(x, y))).ToList();
			// Each cell is compared in both of the block reads, with the flag off and on.
			System.Func<string> terrain = () => string.Join(",", cells.Select(b => (int)Planet.Instance.GetBlock(b.x, b.y) + "/" + (int)Planet.Instance.GetBlock(b.x, b.y, true)));
			Assert.True(world.RunUntil(() => cells.All(TestWorld.Loaded)), "the chunks were not loaded");
			string before = terrain();
			Runner.Run(new StringReader("quit"));
			// Only the zones are deleted, so region.pd and its seed stay for the next start.
			Directory.Delete(world.Path("Save", "test", "Regions", "region1", "Zones"), true);
			world.Start("Region");
			Assert.True(world.RunUntil(() => GameManager.isActive && GameManager.Instance.player != null && cells.All(TestWorld.Loaded)), "the chunks were not loaded again");
			Assert.Equal(before, terrain());
		}
	}

	static string Mouse(Vector2i cell)
	{
		// The mouse goes to the cell's centre: 0.5 units a block plus 0.25.
		return "mouse " + (cell.x * 0.5f + 0.25f) + " " + (cell.y * 0.5f + 0.25f);
	}

	// Holds the left button on the cell until the condition holds (false after 20 s).
	static bool Hold(TestWorld world, Vector2i cell, System.Func<bool> done)
	{
		Run(Mouse(cell) + ";down Mouse0");
		bool held = world.RunUntil(done, 20);
		Run("up Mouse0");
		return held;
	}

	static int Count(int id)
	{
		Inventory inventory = MenuManager.Instance.Inventory;
		// Both the main slots and the hotbar count, and empty stacks are skipped.
		return inventory.slots.Cast<ItemSlot>().Concat(inventory.hotbarSlots).Select(s => s.ItemStack).Where(s => s && s.Item.id == id).Sum(s => s.Quantity);
	}

	// The process's threads running long tasks, as the game's worker threads do (the names Linux gives them)
	static int Workers()
	{
		int count = 0;
		// /proc exists only on Linux.
		foreach (string thread in Directory.GetDirectories("/proc/self/task"))
		{
			try
			{
				if (File.ReadAllText(System.IO.Path.Combine(thread, "comm")).StartsWith(".NET Long Run"))
					count++;
			}
			catch (IOException)
			{
			}
		}
		return count;
	}

	// Plays the input lines, split at ';'.
	static void Run(string lines)
	{
		foreach (string line in lines.Split(';'))
			Runner.Execute(line);
	}
}
