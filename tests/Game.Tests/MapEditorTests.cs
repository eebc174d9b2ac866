// The map editor: it starts on an empty map, and a block placed with the mouse is saved to a .roamap and read back;
// the brushes, tools, views, panels, dialogs and backups, through the scene and the input a user gives.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using MapEditor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapEditorTests
{
	// An empty, saved map; the camera looks at its origin, where the chunks are loaded and hold nothing.
	[Fact]
	public void StartsOnAnEmptyMap()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("MapEditor");
			Runner.Execute("frames 60");

			Map map = MapEditorManager.Instance.map;
			Assert.Empty(map.map);
			Assert.True(map.Saved);
			Assert.True(map.GetMapCoordinates(Planet.Instance.GetPlanetCoordinates(Camera.main.transform.position)) == new Vector2i(0, 0));
			Assert.Equal(BlockID.Air, Planet.Instance.GetBlock(map.origin.x, map.origin.y));
		}
	}

	// Pick stone, click at the map's origin, save as "test" through the save window, start a new
	// map, then open "test" again: the stone is in the file and back in the editor's world.
	[Fact]
	public void PlacedBlockIsSavedAndReadBack()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Start("MapEditor");
			Runner.Execute("frames 2");
			Map map = MapEditorManager.Instance.map;
			Vector2i origin = map.origin;

			Runner.Execute("click Pick2");
			Runner.Execute("mouse 2000.25 1010.25");
			Runner.Execute("key Mouse0 1");
			Assert.Equal(BlockID.Stone, Planet.Instance.GetBlock(origin.x, origin.y));
			Assert.False(map.Saved);

			Runner.Execute("click Save");
			Runner.Execute("type FileName test");
			Runner.Execute("click SaveConfirm");
			string path = world.Path("Maps", "test.roamap");
			Assert.True(map.Saved);
			Dictionary<int, MapBlockData> saved = Map.LoadMap(path);
			Assert.Single(saved);
			Assert.Equal((ushort)BlockID.Stone, saved[Utils.ConvertToKeySigned(0, 0)].block);

			Runner.Execute("click New");
			Assert.True(world.RunUntil(() => Planet.Instance.GetBlock(origin.x, origin.y) == BlockID.Air), "the new map kept the block");

			Runner.Execute("click Load");
			Runner.Execute("click test");
			Runner.Execute("click SaveConfirm");
			Assert.Equal(Path.GetFullPath(path), Path.GetFullPath(map.path));
			Assert.True(world.RunUntil(() => Planet.Instance.GetBlock(origin.x, origin.y) == BlockID.Stone), "the opened map has no block");
		}
	}

	// A pick under the pointer shows its name; the last used list and the selected view follow the picks; the
	// brush is 3 wide; the right button paints the back layer; fill leaves placed blocks alone, overlap replaces them;
	// X picks the front block under the mouse; B paints both layers.
	[Fact]
	public void BrushPaintsLayersBySizeAndMode()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("hover Pick1");
			Assert.Contains("Tooltip Text: Dirt", TestWorld.Screen());
			Runner.Execute("click Pick1");
			Assert.Equal("Dirt", Runner.Find<Text>("Selected Name").text);
			Runner.Execute("click ItemWidthUp");
			Runner.Execute("click ItemWidthUp");
			Paint(0, 0, "Mouse0");
			Assert.Equal(3, map.map.Count);
			Assert.All(map.map.Values, b => Assert.Equal(1, b.block));

			Runner.Execute("click Pick2");
			Paint(1, 0, "Mouse1");
			Paint(1, 0, "Mouse0");
			Assert.Equal(new MapBlockData(1, 2), Cell(map, 1, 0));
			Assert.Equal(BlockID.Dirt, Planet.Instance.GetBlock(map.origin.x + 1, map.origin.y));
			Assert.Equal(BlockID.Stone, Planet.Instance.GetBlock(map.origin.x + 1, map.origin.y, true));
			Assert.Equal(new MapBlockData(2, 2), Cell(map, 2, 0));
			Runner.Execute("key S");
			Paint(1, 0, "Mouse0");
			Assert.Equal(new MapBlockData(2, 2), Cell(map, 1, 0));

			Runner.Execute("click Pick2");
			Transform lastUsed = MapEditorManager.Instance.lastUsedItems.transform;
			Assert.Equal(new[] { 2, 1 }, Enumerable.Range(0, lastUsed.childCount).Select(i => lastUsed.GetChild(i).GetComponent<ItemPick>().Item.id));

			Mouse(-1, 0);
			Runner.Execute("key X");
			Assert.Equal(1, MapEditorManager.Instance.SelectedItem.id);
			Runner.Execute("key B");
			Runner.Execute("click ItemWidthDown");
			Runner.Execute("click ItemWidthDown");
			Paint(0, 5, "Mouse0");
			Assert.Equal(new MapBlockData(1, 1), Cell(map, 0, 5));
		}
	}

	// Grass goes only on a block open above, coal only into a block; a block laid over a covered one (where the map
	// holds something already) takes its grass away.
	[Fact]
	public void CoverageNeedsAnOpenTopAndOreABlock()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("click Pick2");
			Paint(0, 0, "Mouse0");
			Paint(1, 0, "Mouse0");
			Paint(1, 1, "Mouse0");
			Runner.Execute("click Pick4001");
			Paint(0, 0, "Mouse0");
			Paint(1, 0, "Mouse0");
			Assert.Equal(4001, Cell(map, 0, 0).coverage);
			Assert.Equal(CoverageID.Grass, Planet.Instance.GetCoverage(map.origin.x, map.origin.y));
			Assert.Equal(0, Cell(map, 1, 0).coverage);

			Runner.Execute("click Pick3001");
			Paint(0, 0, "Mouse0");
			Paint(2, 0, "Mouse0");
			Assert.Equal(3001, Cell(map, 0, 0).ore);
			Assert.Equal((OreID)3001, Planet.Instance.GetOre(map.origin.x, map.origin.y));
			Assert.False(map.map.ContainsKey(Utils.ConvertToKeySigned(2, 0)));

			Runner.Execute("click Pick2");
			Paint(0, 1, "Mouse1");
			Paint(0, 1, "Mouse0");
			Assert.Equal(0, Cell(map, 0, 0).coverage);
		}
	}

	// A chest needs blocks under both its cells; the right button turns it before it is placed, the map keeps it
	// turned; the eraser with the item layer only takes it away and leaves the blocks.
	[Fact]
	public void DecorationIsTurnedPlacedAndErased()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("click Pick2");
			Paint(0, 0, "Mouse0");
			Runner.Execute("click Pick5200");
			Paint(0, 1, "Mouse0");
			Assert.Null(Cell(map, 0, 1).item);

			Runner.Execute("click Pick2");
			Paint(1, 0, "Mouse0");
			Runner.Execute("click Pick5200");
			Paint(0, 1, "Mouse1");
			Paint(0, 1, "Mouse0");
			byte[] item = Cell(map, 0, 1).item;
			Assert.Equal(5200, item[0] | item[1] << 8);
			Assert.Equal((byte)SideDirection.Right, item[2]);
			Assert.NotNull(WorldItemAt(map, 0, 1));

			Runner.Execute("key W");
			foreach (string layer in new[] { "EraseFront", "EraseBack", "EraseCoverage", "EraseOre", "EraseLiquid", "EraseEntity" })
				Runner.Execute("click " + layer);
			Paint(0, 1, "Mouse0");
			Paint(0, 0, "Mouse0");
			Assert.Null(Cell(map, 0, 1).item);
			Assert.Null(WorldItemAt(map, 0, 1));
			Assert.Equal(2, Cell(map, 0, 0).block);
		}
	}

	// Water placed in the air shows in the info bar, then falls: the flow is written into the map.
	[Fact]
	public void WaterIsPlacedShownAndFlowsIntoTheMap()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("click Pick2");
			Paint(0, 0, "Mouse0");
			Runner.Execute("click Liquid1");
			Paint(0, 3, "Mouse0");
			Assert.Equal(new MapBlockData(liquid: LiquidID.Water, liquidMass: 100), Cell(map, 0, 3));
			Runner.Execute("frames 1");
			Assert.Equal("Map  (0, 3)  liquid: 100 Water", Runner.Find<Text>("Info Text").text);
			Assert.True(world.RunUntil(() => Cell(map, 0, 1).liquid == LiquidID.Water && Cell(map, 0, 3).liquidMass == 0, 20), "the water stayed up");
		}
	}

	// A bison is placed with its AI off and written to the map; a second one cannot take its cell; the cursor
	// keeps one creature at most; a 9 wide eraser off its cell takes it away, and so does an erased rectangle.
	[Fact]
	public void CreatureIsPlacedOnceAndErased()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("click Entity1");
			Runner.Execute("click Entity2");
			Paint(0, 2, "Mouse0");
			Paint(0, 2, "Mouse0");
			Assert.Equal(6, MapEditorManager.Instance.placemark.transform.childCount);
			Assert.Single(MapEditorManager.Instance.entities);
			CharacterBounds bison = MapEditorManager.Instance.entities[0];
			Assert.False(bison.GetComponent<EntityManager.BaseMobAI>().enabled);
			Assert.NotNull(Cell(map, 0, 2).entity);

			Runner.Execute("click EraserTool");
			for (int i = 1; i < 9; i++)
				Runner.Execute("click EraserWidthUp");
			Paint(4, 2, "Mouse0");
			Assert.Empty(MapEditorManager.Instance.entities);
			Assert.Null(Cell(map, 0, 2).entity);
			Assert.True(bison == null);

			Runner.Execute("key Q");
			Paint(0, 4, "Mouse0");
			Runner.Execute("key W");
			Drag(-1, 3, 1, 5);
			Assert.Empty(MapEditorManager.Instance.entities);
			Assert.Null(Cell(map, 0, 4).entity);
		}
	}

	// Ctrl and a drag fill a rectangle on both layers; the eraser's options replace the item tool's;
	// with the front layer turned off (key 1) a dragged rectangle takes only the back blocks.
	[Fact]
	public void RectangleIsFilledAndErasedByLayer()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("click Pick2");
			Runner.Execute("key B");
			Drag(0, 0, 3, 2);
			Assert.Equal(12, map.map.Count);
			Assert.All(map.map.Values, b => Assert.Equal(new MapBlockData(2, 2), b));

			Runner.Execute("key W");
			Assert.False(MapEditorManager.Instance.mapTools.tools[0].toolOptions.gameObject.activeSelf);
			Assert.True(MapEditorManager.Instance.mapTools.tools[1].toolOptions.gameObject.activeSelf);
			Runner.Execute("key Alpha1");
			Drag(3, 2, 2, 0);
			Assert.Equal(new MapBlockData(2, 0), Cell(map, 2, 1));
			Assert.Equal(new MapBlockData(2, 2), Cell(map, 1, 1));
			Assert.Equal(BlockID.Air, Planet.Instance.GetBlock(map.origin.x + 3, map.origin.y + 2, true));

			Runner.Execute("key Q");
			Assert.True(MapEditorManager.Instance.mapTools.tools[0].toolOptions.gameObject.activeSelf);
		}
	}

	// L, G and H switch lighting, grid and the origin marker; a middle-button drag moves the view and F brings
	// it back to the origin; the wheel zooms between its limits, but with T or Y held it widens or heightens the brush.
	[Fact]
	public void ViewTogglesFocusAndZoom()
	{
		using (TestWorld world = new TestWorld())
		{
			StartEditor(world);
			MapEditorManager manager = MapEditorManager.Instance;
			bool grid = Planet.Instance.GridVisible;
			foreach (string key in new[] { "L", "G", "H" })
				Runner.Execute("key " + key);
			Assert.True(manager.calculateLighting);
			Assert.NotEqual(grid, Planet.Instance.GridVisible);
			Assert.False(manager.mapOriginMark.gameObject.activeSelf);

			Vector3 start = Camera.main.transform.position;
			Mouse(0, 0);
			Runner.Execute("down Mouse2");
			Mouse(20, 0);
			Runner.Execute("up Mouse2");
			Assert.Equal(start.x - 10f, Camera.main.transform.position.x, 3);
			Runner.Execute("key F");
			Assert.Equal(start, Camera.main.transform.position);

			foreach (string line in new[] { "down T", "wheel 2", "up T", "down Y", "wheel 1", "up Y", "frames 10" })
				Runner.Execute(line);
			ToolGrid brush = ((ItemTool)manager.mapTools.tools[0]).grid;
			Assert.Equal(new[] { 3, 2 }, new[] { brush.x, brush.y });
			Assert.Equal(8f, Camera.main.orthographicSize);
			foreach (string line in new[] { "wheel 10", "frames 120" })
				Runner.Execute(line);
			Assert.Equal(3f, Camera.main.orthographicSize, 1);
			foreach (string line in new[] { "wheel -20", "frames 120" })
				Runner.Execute(line);
			Assert.Equal(20f, Camera.main.orthographicSize, 1);
		}
	}

	// Scrolling the hour and the minute sets the preview time; the minute wraps into the hour; the lighting
	// follows the hour (day at 16:00, night at 23:00).
	[Fact]
	public void ScrollSetsThePreviewTime()
	{
		using (TestWorld world = new TestWorld())
		{
			StartEditor(world);
			MapEditorManager manager = MapEditorManager.Instance;
			Assert.Equal(Color.white, LightingManager.Instance.ambientLightColor);
			Runner.Execute("scroll Hour 7");
			Runner.Execute("scroll Minute -1");
			Assert.Equal(22 * 60 + 59, manager.Time);
			Assert.Equal("22", Runner.Find<Text>("Hour Text").text);
			Assert.Equal("59", Runner.Find<Text>("Minute Text").text);
			Runner.Execute("scroll Minute 1");
			Assert.Equal(23 * 60, manager.Time);
			Assert.Equal(new Color(0.2f, 0.2f, 0.35f), LightingManager.Instance.ambientLightColor);
		}
	}

	// A panel folds to its title bar and opens again; dragging its edge makes it shorter.
	[Fact]
	public void PanelsFoldAndResize()
	{
		using (TestWorld world = new TestWorld())
		{
			StartEditor(world);
			LayoutElement panel = Runner.Find<LayoutElement>("Blocks Panel");
			float open = panel.minHeight;
			Assert.True(open > 24f);
			Runner.Execute("click BlocksFold");
			Assert.Equal(24f, panel.minHeight);
			Runner.Execute("click BlocksFold");
			Assert.Equal(open, panel.minHeight);
			ResizePanel resize = Runner.Find<ResizePanel>("Blocks Resize");
			Runner.Execute("drag Blocks Resize 0 " + (resize.panel.maxHeight - 150f));
			Assert.Equal(150f, panel.minHeight);
			Assert.Equal(150f, resize.panel.maxHeight);
		}
	}

	// Every save with Ctrl+S moves the last file to MapBackup; only the 10 newest copies of each map are kept.
	[Fact]
	public void SavesKeepTenBackups()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("click Pick2");
			foreach (string name in new[] { "xa", "a" })
			{
				Runner.Execute("click New");
				Paint(0, 0, "Mouse0");
				foreach (string line in new[] { "click Save", "type FileName " + name, "click SaveConfirm" })
					Runner.Execute(line);
				for (int i = 1; i <= 11; i++)
				{
					Paint(i, 0, "Mouse0");
					foreach (string line in new[] { "down LeftControl", "key S", "up LeftControl" })
						Runner.Execute(line);
					Assert.True(map.Saved);
				}
				Assert.Equal(12, Map.LoadMap(world.Path("Maps", name + ".roamap")).Count);
				Assert.Equal(2, Map.LoadMap(world.Path("MapBackup", name + ".roamap_bak1")).Count);
				Assert.Equal(11, Map.LoadMap(world.Path("MapBackup", name + ".roamap_bak10")).Count);
			}
			Assert.Equal(20, Directory.GetFiles(world.Path("MapBackup")).Length);
		}
	}

	// Opening a file that is not there says so in an Ok dialog and keeps the open map and its file; while the
	// dialog is open the editor paints nothing.
	[Fact]
	public void OpeningAMissingFileShowsAnError()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("click Pick2");
			Paint(0, 0, "Mouse0");
			foreach (string line in new[] { "click Save", "type FileName test", "click SaveConfirm", "click Load", "type FileName nothing", "click SaveConfirm" })
				Runner.Execute(line);
			Assert.Equal("Invalid file", Runner.Find<Text>("Confirmation Description").text);
			Assert.Equal("Ok", MapEditorManager.Instance.confirmation.cancelText.text);
			Paint(1, 0, "Mouse0");
			Assert.Single(map.map);
			Assert.EndsWith("test.roamap", map.path);
			Runner.Execute("click ConfirmationNo");
			Assert.False(MapEditorManager.Instance.confirmation.gameObject.activeSelf);
			Paint(1, 0, "Mouse0");
			Assert.Equal(2, map.map.Count);
		}
	}

	// With unsaved changes New and Quit ask first; "No" starts a new map without saving, and quits;
	// "Yes" on a map with no name yet saves it through the save window, then starts the new map.
	[Fact]
	public void NewAndQuitAskBeforeDroppingChanges()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("click Pick2");
			Paint(0, 0, "Mouse0");
			Runner.Execute("click New");
			Assert.Equal("Save the map before starting a new one?", Runner.Find<Text>("Confirmation Description").text);
			Assert.Single(map.map);
			Runner.Execute("click ConfirmationNo");
			Assert.Empty(map.map);
			Assert.True(map.Saved);
			Assert.True(world.RunUntil(() => Planet.Instance.GetBlock(map.origin.x, map.origin.y) == BlockID.Air), "the block stayed");
			Paint(0, 0, "Mouse0");
			foreach (string line in new[] { "click New", "click ConfirmationYes", "type FileName test", "click SaveConfirm" })
				Runner.Execute(line);
			Assert.Single(Map.LoadMap(world.Path("Maps", "test.roamap")));
			Assert.Empty(map.map);

			Paint(0, 0, "Mouse0");
			Runner.Execute("click Quit");
			Assert.False(EngineLoop.QuitRequested);
			Assert.Equal("Save the map before quitting?", Runner.Find<Text>("Confirmation Description").text);
			Runner.Execute("click ConfirmationNo");
			Assert.True(EngineLoop.QuitRequested);
			Assert.Null(map.path);
		}
	}

	// Closing the window of a changed map is held back by the save prompt and the editor goes on; "Yes" on a map
	// with no name yet saves it through the save window, then quits.
	[Fact]
	public void ClosingTheWindowSavesAndQuits()
	{
		using (TestWorld world = new TestWorld())
		{
			StartEditor(world);
			Runner.Execute("click Pick2");
			Paint(0, 0, "Mouse0");
			Assert.True(Runner.Execute("close"));
			Assert.False(EngineLoop.QuitRequested);
			Assert.Equal("Save the map before quitting?", Runner.Find<Text>("Confirmation Description").text);
			foreach (string line in new[] { "click ConfirmationYes", "type FileName test", "click SaveConfirm" })
				Runner.Execute(line);
			Assert.Single(Map.LoadMap(world.Path("Maps", "test.roamap")));
			Assert.True(EngineLoop.QuitRequested);
		}
	}

	// The background shows the editor's reference biome: set to the desert (here with higher layers than the
	// grasslands), its layers move to the desert's heights.
	[Fact]
	public void BackgroundFollowsTheReferenceBiome()
	{
		using (TestWorld world = new TestWorld())
		{
			string biomes = Path.Combine(world.AssetsPath, "Resources", "Database", "BiomeDatabase.json");
			JsonNode db = JsonNode.Parse(File.ReadAllText(biomes));
			int desert = db["_keys"].AsArray().Select(k => (string)k).ToList().IndexOf("Desert");
			db["_values"][desert]["layers"][0]["yPosition"] = 1.0;
			File.WriteAllText(biomes, db.ToJsonString());
			StartEditor(world);
			Transform layer = Runner.Find<Background>("Background").fieldLayers[0].transform;
			Assert.Equal(0f, layer.localPosition.y);
			MapEditorManager.Instance.referenceBiome = BiomeID.Desert;
			Assert.True(world.RunUntil(() => layer.localPosition.y == 1f, 10), "the layer stayed at the grasslands' height");
		}
	}

	static Map StartEditor(TestWorld world)
	{
		world.Start("MapEditor");
		Runner.Execute("frames 2");
		return MapEditorManager.Instance.map;
	}

	// The mouse over a cell of the map (map coordinates: x right, y up)
	static void Mouse(int x, int y)
	{
		Vector2i origin = MapEditorManager.Instance.map.origin;
		Runner.Execute("mouse " + ((origin.x + x) * 0.5f + 0.25f) + " " + ((origin.y + y) * 0.5f + 0.25f));
	}

	static void Paint(int x, int y, string button)
	{
		Mouse(x, y);
		Runner.Execute("key " + button + " 1");
	}

	// Holds Ctrl, presses the left button at one cell and lets it go at the other
	static void Drag(int fromX, int fromY, int toX, int toY)
	{
		Mouse(fromX, fromY);
		Runner.Execute("down LeftControl");
		Runner.Execute("down Mouse0");
		Mouse(toX, toY);
		Runner.Execute("up Mouse0");
		Runner.Execute("up LeftControl");
	}

	static MapBlockData Cell(Map map, int x, int y)
	{
		MapBlockData data;
		map.map.TryGetValue(Utils.ConvertToKeySigned(x, y), out data);
		return data;
	}

	static WorldItem WorldItemAt(Map map, int x, int y)
	{
		ChunkBlock cb = Planet.Instance.GetChunkBlock(map.origin.x + x, map.origin.y + y);
		return cb.chunk.registeredBlocks[cb.x, cb.y].worldItem;
	}
}
