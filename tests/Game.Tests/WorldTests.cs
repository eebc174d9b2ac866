// The world of the game: the new region and its maps, the terrain streamed around the player and saved, the blocks a
// player mines and places, and what the world does by itself (clock, light, weather, liquids, grass, creatures).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EntityManager;
using MapEditor;
using UnityEngine;
using Xunit;

public class WorldTests
{
	// A new save places the start cave at the region's initial position, the villages, the temple, the lakes
	// and the desert pools, none overlapping another; the cave's blocks are in the world where the player starts, and
	// the controls window greets the new character.
	[Fact]
	public void NewRegionPlacesTheMapsAroundTheStart()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Planet region = Planet.Instance;
			List<MapLocation> maps = region.maps;

			foreach (string name in new[] { "iniCave", "village1", "village2", "mountainTemple", "DesertVillage", "TundraVillage" })
				Assert.Single(maps, m => m.name == name);
			Assert.Contains(maps, m => m.name.Contains("lake"));
			Assert.Contains(maps, m => m.name.Contains("desertPool"));
			for (int i = 0; i < maps.Count; i++)
				for (int j = i + 1; j < maps.Count; j++)
					Assert.False(maps[i].CheckIntersection(maps[j]), maps[i].name + " overlaps " + maps[j].name);

			MapLocation cave = maps.Single(m => m.name == "iniCave");
			Assert.Equal(region.iniPos, cave.location);
			Assert.InRange(region.GetPlanetCoordinates(player.transform.position).x, region.iniPos.x - 20, region.iniPos.x + 20);
			foreach (KeyValuePair<int, MapBlockData> cell in Map.LoadMap(world.Path("Maps", "iniCave.roamap")).Where(c => c.Value.block != (ushort)BlockID.Spawner))
			{
				Vector2i at = cave.location + Utils.ConvertToCoordSigned(cell.Key);
				Assert.Equal((BlockID)cell.Value.block, region.GetBlock(at.x, at.y));
				Assert.Equal((BlockID)cell.Value.backBlock, region.GetBlock(at.x, at.y, true));
			}
			Assert.True(MenuManager.Instance.GetWindow("Controls").isOpen);
		}
	}

	// With the pickaxe the player mines a floor block (left button) and a wall behind him (right
	// button) and picks up their drops; with the block in hand the preview shows, and the blocks go in front (left) and
	// back (right). One more block is mined just before save and quit to the menu; play again: the edits were saved
	// with their chunks and read back, the last block is in the inventory, and the controls window no longer opens.
	[Fact]
	public void MinedAndPlacedBlocksSurviveARestart()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Planet region = Planet.Instance;
			Hands hands = player.GetComponentInChildren<Hands>();
			Inventory inventory = MenuManager.Instance.Inventory;
			Runner.Execute("click ControlsClose");
			Vector2i c = region.GetPlanetCoordinates(player.transform.position);
			Vector2i floor = new Vector2i(c.x + 2, c.y - 1), wall = new Vector2i(c.x - 2, c.y + 1), air = new Vector2i(c.x + 2, c.y + 1);
			Assert.NotEqual(BlockID.Air, region.GetBlock(floor.x, floor.y));
			Assert.NotEqual(BlockID.Air, region.GetBlock(wall.x, wall.y, true));
			Assert.Equal(BlockID.Air, region.GetBlock(air.x, air.y));

			Runner.Execute("key Alpha1");
			Assert.Equal(5189, hands.MainHand.Item.id);
			Assert.True(Hold("Mouse0", floor, () => region.GetBlock(floor.x, floor.y) == BlockID.Air), "the floor was not mined");
			Assert.True(Hold("Mouse1", wall, () => region.GetBlock(wall.x, wall.y, true) == BlockID.Air), "the wall was not mined");
			Assert.True(world.RunUntil(() => BlockSlot(inventory) >= 0, 10), "no drop picked up");
			Assert.True(world.RunUntil(hands.CanChangeHandItem, 10), "still mining");

			Runner.Execute("key Alpha" + (BlockSlot(inventory) + 1));
			Runner.Execute(Mouse(air));
			Assert.True(GameManager.Instance.placeMark.gameObject.activeSelf, "no preview");
			Runner.Execute("key Mouse0");
			BlockID front = region.GetBlock(air.x, air.y);
			Assert.NotEqual(BlockID.Air, front);
			Assert.True(world.RunUntil(() => BlockSlot(inventory) >= 0, 10), "the second drop was not picked up");
			Runner.Execute("key Alpha" + (BlockSlot(inventory) + 1));
			Runner.Execute(Mouse(wall));
			Runner.Execute("key Mouse1");
			BlockID back = region.GetBlock(wall.x, wall.y, true);
			Assert.NotEqual(BlockID.Air, back);
			Vector2i under = new Vector2i(floor.x, floor.y - 1);
			BlockID last = region.GetBlock(under.x, under.y);
			Runner.Execute("key Alpha1");
			Assert.Equal(-1, Slot(inventory, (int)last));
			Assert.True(Hold("Mouse0", under, () => region.GetBlock(under.x, under.y) == BlockID.Air), "the last block was not mined");
			Assert.True(world.RunUntil(() => Slot(inventory, (int)last) >= 0, 10), "the last drop was not picked up");

			Runner.Execute("key Escape");
			Runner.Execute("click SaveAndQuit");
			Assert.True(world.RunUntil(() => MainMenuManager.Instance != null, 30), "no menu after save and quit");

			world.Start("Region");
			Assert.True(world.RunUntil(() => GameManager.isActive && GameManager.Instance.player != null), "no player");
			Assert.True(world.RunUntil(() => Loaded(floor) && Loaded(wall) && Loaded(air)), "the chunks were not loaded again");
			Assert.Equal(BlockID.Air, Planet.Instance.GetBlock(floor.x, floor.y));
			Assert.Equal(front, Planet.Instance.GetBlock(air.x, air.y));
			Assert.Equal(back, Planet.Instance.GetBlock(wall.x, wall.y, true));
			Assert.True(Slot(MenuManager.Instance.Inventory, (int)last) >= 0, "the last block is not in the inventory");
			Assert.False(MenuManager.Instance.GetWindow("Controls").isOpen);
		}
	}

	// Five floor blocks mined beside the player drop pickups that the player catches; walking over the spot again
	// and again meets no caught pickup's collider: nothing logs an exception.
	[Fact]
	public void WalkingOverMinedBlocksLogsNoException()
	{
		TextWriter console = System.Console.Out;
		StringWriter log = new StringWriter();
		System.Console.SetOut(TextWriter.Synchronized(log));
		try
		{
			using (TestWorld world = new TestWorld())
			{
				PlayerCharacter player = world.StartGame();
				Vector2i c = Planet.Instance.GetPlanetCoordinates(player.transform.position);
				Runner.Execute("click ControlsClose");
				Runner.Execute("key Alpha1");
				for (int x = c.x + 1; x <= c.x + 5; x++)
					Assert.True(Hold("Mouse0", new Vector2i(x, c.y - 1), () => Planet.Instance.GetBlock(x, c.y - 1) == BlockID.Air), "not mined");
				for (int i = 0; i < 10; i++)
					Runner.Execute(i % 2 == 0 ? "key D 40" : "key A 40");
			}
		}
		finally
		{
			System.Console.SetOut(console);
		}
		Assert.DoesNotContain("Exception:", log.ToString());
	}

	// The admin forces rain: the weather turns rainy, the wind strong, the rain falls on the
	// grasslands and lightning may strike. In the desert the player's biome is found and the rain turns to sandstorm.
	// Rain forced off, the weather is sunny again, the wind calms and no more lightning strikes are scheduled.
	[Fact]
	public void RainWindAndLightningFollowTheWeatherAndTheBiome()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			GameManager game = GameManager.Instance;
			WeatherEffects weather = Object.FindObjectOfType<WeatherEffects>();
			Admin();
			Assert.Equal(Weather.Sunny, game.Weather);
			Assert.False(Running(Planet.Instance, "CheckLightning"));

			Runner.Execute("key F6");
			Assert.True(world.RunUntil(() => game.Weather == Weather.Rainy, 10), "no rain");
			Assert.Equal(WindForce.Strong, game.Wind);
			Assert.True(Running(Planet.Instance, "CheckLightning"));
			Assert.True(world.RunUntil(() => weather.rainParticles.emit, 20), "the rain does not fall");

			int desertX = 3300;
			player.transform.position = new Vector3(desertX * 0.5f, (BiomeGeneration.SurfaceLayerIncludeLowLayer(BiomeID.Desert, desertX) + 12) * 0.5f, 0f);
			Assert.True(world.RunUntil(() => Planet.Instance.GetPlayerBiome() == BiomeID.Desert && weather.sandstormParticles.emit, 20), "no sandstorm in the desert");
			Assert.False(weather.rainParticles.emit);

			Runner.Execute("key F6");
			Runner.Execute("key F5");
			Assert.True(world.RunUntil(() => game.Weather == Weather.Sunny, 10), "the rain never stops");
			Assert.Equal(WindForce.Normal, game.Wind);
			Assert.False(weather.sandstormParticles.emit);
			Assert.False(Running(Planet.Instance, "CheckLightning"));
		}
	}

	// In fast time (admin F7) the clock runs through a day: the day's light is brighter than the night's,
	// and the light thread carries it onto the terrain: open sky gets the ambient light, the face of the top block is
	// lit by day, deep rock stays dark. Meanwhile the game keeps the clock and the player's place in the save.
	[Fact]
	public void ClockDrivesDayNightAndTheLightAndIsAutosaved()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			GameManager game = GameManager.Instance;
			Vector2i c = Planet.Instance.GetPlanetCoordinates(player.transform.position);
			Vector2i sky = new Vector2i(c.x, c.y + 8), deep = new Vector2i(c.x, c.y - 16), top = sky;
			while (Planet.Instance.GetBlock(top.x, top.y) == BlockID.Air)
				top.y--;
			Admin();
			Runner.Execute("key F7");

			Assert.True(world.RunUntil(() => game.Hour > 10f && game.Hour < 14f, 30), "the clock does not run");
			Assert.True(world.RunUntil(() => Light(sky) > 0.5f, 10), "no daylight on the open sky");
			float day = Light(sky);
			Assert.True(Light(deep) < day / 4f, "daylight deep in the rock");
			Assert.True(world.RunUntil(() => TestWorld.Face(top) > 0.3f, 10), "the top block is not lit");
			float face = TestWorld.Face(top);
			Assert.True(TestWorld.Face(deep) < face / 4f, "a lit face deep in the rock");
			Assert.True(world.RunUntil(() => game.Hour > 22f, 30), "no night");
			Assert.True(world.RunUntil(() => Light(sky) < day / 2f && TestWorld.Face(top) < face / 2f, 10), "the night is as light as the day");

			Assert.True(world.RunUntil(() => Saved(world.Path("Save", "test", "gameData.dat"), r => r.ReadDouble()) > 0.0, 30), "the clock was not saved");
			Assert.True(world.RunUntil(() => Saved(world.Path("Save", "test", "Player", "player.pf"), r => { r.ReadByte(); r.ReadString(); return r.ReadSingle(); }) == player.transform.position.x, 30), "the player's place was not saved");
		}
	}

	// The light of a loaded cell, as the light thread left it.
	static float Light(Vector2i cell)
	{
		ChunkBlock block = Planet.Instance.GetChunkBlock(cell.x, cell.y);
		if (!block.chunk)
			return -1f;
		Color light = block.chunk.GetLightColor(block.x, block.y);
		return (light.r + light.g + light.b) / 3f;
	}

	// A value read from a save file the game keeps open, or -1 while it is too short.
	static double Saved(string path, System.Func<BinaryReader, double> read)
	{
		if (!File.Exists(path))
			return -1;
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

	// Water poured in the air (admin T) falls and spreads on the floor with its mass kept; dirt bared
	// to the sky beside grass grows grass, dirt under a block does not; creatures of the biome appear near the player
	// and go when the player is far from them.
	[Fact]
	public void WaterFlowsGrassSpreadsAndCreaturesComeAndGo()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Planet region = Planet.Instance;
			Vector2i c = region.GetPlanetCoordinates(player.transform.position);
			Admin();
			Vector2i source = new Vector2i(c.x + 2, c.y + 2);
			Runner.Execute(Mouse(source));
			Runner.Execute("key T");
			int poured = Water(source.x, source.y);
			Assert.True(poured > 0, "no water poured");
			Assert.True(world.RunUntil(() => Water(source.x, source.y) == 0 && Water(source.x, c.y) > 0, 10), "the water did not fall");
			int total = 0;
			for (int x = c.x - 3; x <= c.x + 3; x++)
				for (int y = c.y; y <= c.y + 3; y++)
					total += Water(x, y);
			Assert.InRange(total, poured - 2, poured);

			int column = c.x + 8;
			while (column < c.x + 60 && (Top(column - 1) != Top(column) || Top(column + 1) != Top(column) || region.GetCoverage(column - 1, Top(column)) != CoverageID.Grass))
				column++;
			Assert.True(column < c.x + 60, "no flat grass near the start");
			int top = Top(column);
			Assert.True(region.SetBlock(column, top + 1, BlockID.Dirt));
			Assert.Equal(CoverageID.None, region.GetCoverage(column, top));
			ChunkBlock bare = region.GetChunkBlock(column, top + 1), covered = region.GetChunkBlock(column, top);
			for (int i = 0; i < 500; i++)
			{
				bare.chunk.SpreadGrass();
				covered.chunk.SpreadGrass();
			}
			Assert.Equal(CoverageID.Grass, region.GetCoverage(column, top + 1));
			Assert.Equal(CoverageID.None, region.GetCoverage(column, top));

			Assert.True(world.RunUntil(() => GameManager.Instance.Entities.Any(e => e != player.Entity), 30), "no creature spawned");
			Entity creature = GameManager.Instance.Entities.First(e => e != player.Entity);
			player.transform.position += new Vector3(150f, 0f, 0f);
			Assert.True(world.RunUntil(() => !creature, 10), "the far creature stayed");
		}
	}

	// The highest solid block of the column near the surface.
	static int Top(int x)
	{
		int y = 2040;
		while (Planet.Instance.GetBlock(x, y) == BlockID.Air)
			y--;
		return y;
	}

	static int Water(int x, int y)
	{
		ChunkBlock block = Planet.Instance.GetChunkBlock(x, y);
		LiquidBlock liquid = Planet.Instance.GetLiquid(block.chunk, block.x, block.y);
		return liquid.id == LiquidID.Water ? liquid.mass : 0;
	}

	// Walking out of the cave the player's steps sound; a hoe plows the dirt under the mouse; a tree
	// planted beside him falls to the axe and its wood is picked up.
	[Fact]
	public void FootstepsPlowingAndChoppingATree()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Planet region = Planet.Instance;
			Hands hands = player.GetComponentInChildren<Hands>();
			Inventory inventory = MenuManager.Instance.Inventory;
			Runner.Execute("click ControlsClose");
			inventory.AddItem(ItemFactory.CreateFromID(5002), 1);
			inventory.AddItem(ItemFactory.CreateFromID(5205), 1);

			// held as "key D" holds it, watched every frame: a step's sound lasts one frame (the placeholder clip is empty)
			Input.SetKey(KeyCode.D, true);
			bool step = world.RunUntil(() => Object.FindObjectsOfType(typeof(SFX)).Any(sound => sound.name.Contains("Footstep")), 2);
			Input.SetKey(KeyCode.D, false);
			Assert.True(step, "no footstep sound");
			Assert.True(world.RunUntil(() => player.Entity.Grounded, 10));

			int start = region.GetPlanetCoordinates(player.transform.position).x + 3, x = start;
			while (x < start + 5 && (Top(x - 1) != Top(x) || region.GetBlock(x, Top(x)) != BlockID.Dirt || region.GetBlock(x + 2, Top(x + 2)) != BlockID.Dirt))
				x++;
			Assert.True(x < start + 5, "no dirt for a tree and a field within reach");
			Vector2i tree = new Vector2i(x, Top(x) + 1), field = new Vector2i(x + 2, Top(x + 2));
			Runner.Execute("key Alpha" + (Slot(inventory, 5205) + 1));
			Runner.Execute(Mouse(tree));
			Runner.Execute("key Mouse0");
			ChunkBlock treeCell = region.GetChunkBlock(tree.x, tree.y);
			WorldItem planted = treeCell.chunk.registeredBlocks[treeCell.x, treeCell.y].worldItem;
			Assert.True(planted && planted.GetComponent<TreeItem>(), "no tree planted");

			Runner.Execute("key Alpha" + (Slot(inventory, 5002) + 1));
			Assert.True(Hold("Mouse0", field, () => region.GetCoverage(field.x, field.y) == CoverageID.PlowedDirt), "the dirt was not plowed");

			Assert.True(world.RunUntil(hands.CanChangeHandItem, 10), "still plowing");
			Runner.Execute("key Alpha2");
			Assert.Equal(5188, hands.MainHand.Item.id);
			Assert.True(Hold("Mouse0", tree, () => !planted), "the tree did not fall");
			Assert.True(world.RunUntil(() => Slot(inventory, 4) >= 0, 20), "no wood picked up");
		}
	}

	// The hotbar slot (0-9) holding the item, or -1.
	static int Slot(Inventory inventory, int id)
	{
		for (int i = 0; i < inventory.hotbarSlots.Length; i++)
		{
			ItemStack stack = inventory.hotbarSlots[i].GetComponentInChildren<ItemStack>();
			if (stack && stack.Item.id == id)
				return i;
		}
		return -1;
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
			List<Vector2i> cells = new List<Vector2i>();
			for (int x = c.x + 12; x < c.x + 40; x++)
				for (int y = c.y - 12; y < c.y + 12; y++)
					cells.Add(new Vector2i(x, y));
			Assert.True(world.RunUntil(() => cells.All(Loaded)), "the chunks were not loaded");
			string before = Terrain(cells);
			Runner.Run(new StringReader("quit"));
			Directory.Delete(world.Path("Save", "test", "Regions", "region1", "Zones"), true);

			world.Start("Region");
			Assert.True(world.RunUntil(() => GameManager.isActive && GameManager.Instance.player != null), "no player");
			Assert.True(world.RunUntil(() => cells.All(Loaded)), "the chunks were not loaded again");
			Assert.Equal(before, Terrain(cells));
		}
	}

	static string Terrain(List<Vector2i> cells)
	{
		return string.Join(",", cells.Select(cell => (int)Planet.Instance.GetBlock(cell.x, cell.y) + "/" + (int)Planet.Instance.GetBlock(cell.x, cell.y, true)));
	}

	// A chunk's zone record reads back what was saved: written into the zone file, then written again larger (a tree
	// added) over its old record; a chunk loaded from the zone each time holds the same as the one saved.
	[Fact]
	public void ChunkZoneRecordReadsBackWhatWasSaved()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Planet region = Planet.Instance;
			// a column whose ground has room above it for a tree inside the same chunk
			int x = region.GetPlanetCoordinates(player.transform.position).x + 10;
			while (region.GetChunkBlock(x, Top(x) + 1).y >= 6 || region.GetChunkBlock(x, Top(x) + 1).chunk != region.GetChunkBlock(x, Top(x)).chunk)
				x++;
			Chunk chunk = region.GetChunkBlock(x, Top(x)).chunk;
			Assert.Equal(ZoneCopy(world, chunk), Bytes(chunk));

			ChunkBlock ground = region.GetChunkBlock(x, Top(x) + 1);
			Assert.NotNull(chunk.SetItem(ground.x, ground.y, (Misc)ItemDatabase.Instance.items[5205], false));
			Assert.Equal(ZoneCopy(world, chunk), Bytes(chunk));
		}
	}

	// Writes the chunk to its zone through the save threads, then loads a new chunk of the same place from the zone.
	static byte[] ZoneCopy(TestWorld world, Chunk chunk)
	{
		Planet.Instance.SaveChunk(chunk);
		Assert.True(world.RunUntil(() => !chunk.NeedSave && !chunk.SavedWaitingToZone, 10), "the chunk was not written");
		Chunk copy = Object.Instantiate(Planet.Instance.chunkPrefab).GetComponent<Chunk>();
		copy.Init();
		copy.NewChunk(chunk.ChunkId.x, chunk.ChunkId.y, chunk.cachedPosition.x, Planet.Instance, true);
		byte[] bytes = Bytes(copy);
		Object.Destroy(copy.gameObject);
		return bytes;
	}

	static byte[] Bytes(Chunk chunk)
	{
		byte[] bytes = chunk.Save();
		chunk.FreeFromWaitingToZone();
		return bytes;
	}

	// Opens the command line with the back quote and turns the admin keys on.
	static void Admin()
	{
		Runner.Execute("key BackQuote");
		Runner.Execute("type Command admin");
		Runner.Execute("key Return");
		Assert.True(GameManager.Instance.AdminMode);
	}

	// Whether a coroutine made by the named iterator method runs on the behaviour (the engine's own list).
	static bool Running(MonoBehaviour behaviour, string method)
	{
		System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
		System.Collections.IEnumerable coroutines = (System.Collections.IEnumerable)typeof(MonoBehaviour).GetField("coroutines", flags).GetValue(behaviour);
		foreach (Coroutine coroutine in coroutines)
		{
			object routine = typeof(Coroutine).GetField("routine", flags).GetValue(coroutine);
			bool done = (bool)typeof(Coroutine).GetField("done", flags).GetValue(coroutine);
			if (!done && routine.GetType().Name.Contains("<" + method + ">"))
				return true;
		}
		return false;
	}

	static string Mouse(Vector2i cell)
	{
		return "mouse " + (cell.x * 0.5f + 0.25f) + " " + (cell.y * 0.5f + 0.25f);
	}

	// Holds the mouse button on the cell until the condition holds (or 10 s of frames pass).
	static bool Hold(string button, Vector2i cell, System.Func<bool> done)
	{
		Runner.Execute(Mouse(cell));
		for (int i = 0; i < 60 && !done(); i++)
			Runner.Execute("key " + button + " 10");
		return done();
	}

	// The first hotbar slot (0-9) holding a block, or -1.
	static int BlockSlot(Inventory inventory)
	{
		for (int i = 0; i < inventory.hotbarSlots.Length; i++)
		{
			ItemStack stack = inventory.hotbarSlots[i].GetComponentInChildren<ItemStack>();
			if (stack && stack.Item is Block)
				return i;
		}
		return -1;
	}

	static bool Loaded(Vector2i cell)
	{
		ChunkBlock block = Planet.Instance.GetChunkBlock(cell.x, cell.y);
		return block.chunk && block.chunk.Loaded;
	}

	// In the rain (admin F6) a lightning strike on a tree, on the first free cell over the ground of its column
	// as Planet.CheckLightning picks it, flashes (the lightning light lights up and goes out again) and sets the tree
	// on fire: its flames burn, then the burnt tree leaves its cell.
	[Fact]
	public void LightningSetsATreeOnFire()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Planet region = Planet.Instance;
			int x = region.GetPlanetCoordinates(player.transform.position).x + 10;
			while (region.GetChunkBlock(x, Top(x) + 1).y >= 6)
				x++;
			ChunkBlock cell = region.GetChunkBlock(x, Top(x) + 1);
			WorldItem tree = cell.chunk.SetItem(cell.x, cell.y, (Misc)ItemDatabase.Instance.items[5205], false);
			Admin();
			Runner.Execute("key F6");
			Assert.True(world.RunUntil(() => GameManager.Instance.Weather == Weather.Rainy), "no rain");

			// the strike the lightning coroutine makes when its random chance comes up on this column
			region.SpawnLightning(cell.chunk, cell.x, cell.y);
			IndependentLight flash = region.lightningLight;
			Assert.Contains(flash, region.independentLightRegistry);
			Assert.True(flash.MaxDistance > 0f);
			Assert.True(tree.GetComponent<TreeItem>().Burning);
			Assert.True(world.RunUntil(() => tree.GetComponentsInChildren<Fire>().Length == 2), "the tree did not catch fire");
			Assert.True(world.RunUntil(() => !region.independentLightRegistry.Contains(flash)), "the flash never went out");
			Assert.True(world.RunUntil(() => !region.GetRegisteredBlock(cell.chunk, cell.x, cell.y).worldItem), "the burnt tree stayed");
		}
	}

	// A harvested apple tree and a young tree planted beside a flower grow on across a save: after the
	// rest of their time (admin F7) the bare tree bears apples again and the young tree is grown, while the apple tree
	// (ICustomGrow) stays; rain (admin F6) brings the strong wind to the trees' and the flower's animations.
	[Fact]
	public void TreesGrowOnAcrossASaveAndSwayInTheWind()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Runner.Execute("click ControlsClose");
			TestWorld.Flatten(player, 8);
			Vector2[] cells = new Vector2[3];
			int[] ids = { 5206, 5209, 5210 };
			for (int i = 0; i < 3; i++)
			{
				MenuManager.Instance.Inventory.AddItem(ItemFactory.CreateFromID(ids[i]), 1);
				Runner.Execute("key Alpha" + (Slot(MenuManager.Instance.Inventory, ids[i]) + 1));
				cells[i] = TestWorld.Place(player, (Misc)ItemDatabase.Instance.items[ids[i]], 2 + i);
			}
			Runner.Execute("mouse " + cells[0].x + " " + cells[0].y);
			Runner.Execute("key E");
			Admin();
			Runner.Execute("key F7");
			double harvest = GameManager.Instance.CurrentTime;
			Assert.True(world.RunUntil(() => GameManager.Instance.CurrentTime > harvest + 400));
			Assert.Equal(new[] { 5207, 5209 }, cells.Take(2).Select(c => TestWorld.WorldItemAt(c).misc.id));
			Runner.Run(new StringReader("quit"));

			world.Start("Region");
			Assert.True(world.RunUntil(() => GameManager.isActive && cells.All(c => Loaded(Planet.Instance.GetPlanetCoordinates(c)) && TestWorld.WorldItemAt(c))));
			double start = GameManager.Instance.CurrentTime;
			Admin();
			Runner.Execute("key F7");
			Assert.True(world.RunUntil(() => TestWorld.WorldItemAt(cells[0]).misc.id == 5206 && TestWorld.WorldItemAt(cells[1]).misc.id == 5205), "no growth");
			Assert.True(GameManager.Instance.CurrentTime - start < 600, "the growth started again");
			Assert.Equal(2, TestWorld.WorldItemAt(cells[1]).GetComponent<TreeItem>().GrowthStage);

			Runner.Execute("key F6");
			Assert.True(world.RunUntil(() => GameManager.Instance.Wind == WindForce.Strong), "no strong wind");
			Runner.Execute("frames 2");
			SkeletonAnimation[] skeletons = cells.Select(c => TestWorld.WorldItemAt(c).GetComponent<SkeletonAnimation>()).ToArray();
			Assert.All(skeletons.Take(2), s => Assert.Contains("strongwind2", s.state.GetCurrent(0).Animation.Name));
			Assert.True(skeletons[2].state.GetCurrent(0).TimeScale >= 0.8f);
			Assert.Equal(5206, TestWorld.WorldItemAt(cells[0]).misc.id);
		}
	}
}
