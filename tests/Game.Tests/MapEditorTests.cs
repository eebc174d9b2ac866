// The map editor: it starts on an empty map; the brushes, tools, views, panels, files, dialogs and backups, through
// the scene and the input a user gives.
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
			Map map = StartEditor(world);
			Runner.Execute("frames 60");
			Assert.Empty(map.map);
			Assert.True(map.Saved);
			// The camera's planet cell, in map coordinates, is the origin cell (0, 0).
			Assert.True(map.GetMapCoordinates(Planet.Instance.GetPlanetCoordinates(Camera.main.transform.position)) == new Vector2i(0, 0));
			Assert.Equal(BlockID.Air, Planet.Instance.GetBlock(map.origin.x, map.origin.y));
		}
	}

	// The pointer over a pick shows its name; a click chooses it, shows it as selected and puts it first in the last
	// used list; X picks the block under the mouse.
	[Fact]
	public void BrushIsChosenFromThePaletteOrTheMap()
	{
		using (TestWorld world = new TestWorld())
		{
			StartEditor(world);
			Runner.Execute("click Pick2");
			Runner.Execute("hover Pick1");
			Assert.Equal("Dirt", Runner.Find<Text>("Tooltip Text").text);
			// Pick1 is dirt and Pick2 stone; dirt is painted at (0, 0) for X to pick up below.
			Runner.Execute("click Pick1");
			Paint(0, 0, "Mouse0");
			Runner.Execute("click Pick2");
			Transform lastUsed = MapEditorManager.Instance.lastUsedItems.transform;
			// The last used list is newest first: stone (2), then dirt (1).
			Assert.Equal(new[] { 2, 1 }, Enumerable.Range(0, lastUsed.childCount).Select(i => lastUsed.GetChild(i).GetComponent<ItemPick>().Item.id));
			Assert.Equal("Stone", Runner.Find<Text>("Selected Name").text);
			Mouse(0, 0);
			Runner.Execute("key X");
			Assert.Equal("Dirt", Runner.Find<Text>("Selected Name").text);
		}
	}

	// The left button paints the front layer, the right one the back, and after B both; fill leaves a placed block
	// alone, overlap (S) replaces it.
	[Fact]
	public void BrushPaintsTheLayersByMode()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("click Pick2");
			Paint(0, 0, "Mouse0");
			Paint(0, 1, "Mouse1");
			// MapBlockData takes the front block, then the back; the right button put stone only
			// on the back.
			Assert.Equal(new MapBlockData(0, 2), Cell(map, 0, 1));
			foreach (string line in new[] { "key B", "click Pick1" })
				Runner.Execute(line);
			Paint(0, 0, "Mouse0");
			// After B, both layers are painted. Fill keeps the stone on the front of (0, 0) and
			// adds dirt behind, giving (2, 1); overlap then replaces the front, giving (1, 1).
			Assert.Equal(new MapBlockData(2, 1), Cell(map, 0, 0));
			Runner.Execute("key S");
			Paint(0, 0, "Mouse0");
			Assert.Equal(new MapBlockData(1, 1), Cell(map, 0, 0));
			Assert.Equal(BlockID.Dirt, Planet.Instance.GetBlock(map.origin.x, map.origin.y));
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
			// Stone at (1, 1) covers (1, 0), so the grass (4001) takes only on (0, 0).
			Paint(1, 0, "Mouse0");
			Paint(1, 1, "Mouse0");
			Runner.Execute("click Pick4001");
			Paint(0, 0, "Mouse0");
			Paint(1, 0, "Mouse0");
			Runner.Execute("click Pick3001");
			Paint(0, 0, "Mouse0");
			// Coal (3001) at (2, 0), where there is no block, adds no entry to the map.
			Paint(2, 0, "Mouse0");
			// The four values are the front block, the back, the coverage and the ore.
			Assert.Equal(new MapBlockData(2, 0, 4001, 3001), Cell(map, 0, 0));
			Assert.Equal(new MapBlockData(2), Cell(map, 1, 0));
			Assert.False(map.map.ContainsKey(Utils.ConvertToKeySigned(2, 0)));

			Runner.Execute("click Pick2");
			// The back layer first puts (0, 1) in the map; the front block on it then covers (0,
			// 0), whose grass goes.
			Paint(0, 1, "Mouse1");
			Paint(0, 1, "Mouse0");
			Assert.Equal(0, Cell(map, 0, 0).coverage);
		}
	}

	// A chest needs blocks under both its cells; the right button turns it before it is placed, the map keeps it
	// turned.
	[Fact]
	public void DecorationIsTurnedAndPlacedOnGround()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("click Pick2");
			Paint(0, 0, "Mouse0");
			Runner.Execute("click Pick5200");
			// With a block only under (0, 1) and none under the chest's other cell, the chest is
			// not placed.
			Paint(0, 1, "Mouse0");
			Assert.Null(Cell(map, 0, 1).item);

			Runner.Execute("click Pick2");
			Paint(1, 0, "Mouse0");
			Runner.Execute("click Pick5200");
			Paint(0, 1, "Mouse1");
			Paint(0, 1, "Mouse0");
			// The item bytes hold the id, low byte first, then the side: 5200 is 80 and 20, as 20
			// × 256 + 80 = 5200.
			Assert.Equal(new byte[] { 5200 & 255, 5200 >> 8, (byte)SideDirection.Right }, Cell(map, 0, 1).item.Take(3));
			Assert.NotNull(WorldItemAt(map, 0, 1));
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
			// The info bar is written a frame after the paint.
			Runner.Execute("frames 1");
			Assert.Equal("Map  (0, 3)  liquid: 100 Water", Runner.Find<Text>("Info Text").text);
			// Stone at (0, 0) holds the falling water on (0, 1), while (0, 3) empties to mass 0.
			Assert.True(world.RunUntil(() => Cell(map, 0, 1).liquid == LiquidID.Water && Cell(map, 0, 3).liquidMass == 0, 20), "the water stayed up");
		}
	}

	// A bison is placed with its AI off and written to the map, once a cell; the cursor shows one creature at a time.
	[Fact]
	public void CreatureIsPlacedOncePerCell()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			WaitForChunks(world);
			foreach (string line in new[] { "click Entity1", "click Entity2" })
				Runner.Execute(line);
			Paint(0, 2, "Mouse0");
			// The second paint on the same cell must add no creature.
			Paint(0, 2, "Mouse0");
			Assert.Equal(6, MapEditorManager.Instance.placemark.transform.childCount);
			CharacterBounds bison = Assert.Single(MapEditorManager.Instance.entities);
			Assert.False(bison.GetComponent<EntityManager.BaseMobAI>().enabled);
			Assert.NotNull(Cell(map, 0, 2).entity);
		}
	}

	// The eraser takes a creature off any cell it covers, not only the one under the mouse: a 9 wide eraser beside
	// it, and an erased rectangle around it.
	[Fact]
	public void EraserTakesCreaturesItCovers()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			WaitForChunks(world);
			Runner.Execute("click Entity2");
			Paint(0, 2, "Mouse0");
			Paint(20, 2, "Mouse0");
			Runner.Execute("click EraserTool");
			// Eight clicks from a width of one make the eraser 9 wide.
			for (int i = 1; i < 9; i++)
				Runner.Execute("click EraserWidthUp");
			// Painted at x 4, the 9 wide eraser reaches the bison at x 0 and leaves the one at x
			// 20.
			Paint(4, 2, "Mouse0");
			Assert.Single(MapEditorManager.Instance.entities);
			Assert.Null(Cell(map, 0, 2).entity);
			// A Ctrl drag from (19, 1) to (21, 3) erases the 3 by 3 cells around (20, 2).
			Drag(19, 1, 21, 3);
			Assert.Empty(MapEditorManager.Instance.entities);
			Assert.Null(Cell(map, 20, 2).entity);
		}
	}

	// Ctrl and a drag fill a rectangle on both layers; the cursor shows the rectangle while it is dragged, and with
	// Alt held it shows the selection (none once filled) in place of the brush.
	[Fact]
	public void RectangleIsShownAndFilled()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			foreach (string line in new[] { "click Pick2", "key B", "down LeftAlt", "down LeftControl" })
				Runner.Execute(line);
			Mouse(0, 0);
			Runner.Execute("down Mouse0");
			// From (0, 0) to (3, 2) is 4 by 3, or 12 cells, each drawn with 4 vertices in the
			// cursor mesh.
			Mouse(3, 2);
			Mesh ghost = MapEditorManager.Instance.placemark.meshRendererBlock.GetComponent<MeshFilter>().mesh;
			Assert.Equal(12 * 4, ghost.vertices.Length);
			foreach (string line in new[] { "up Mouse0", "up LeftControl" })
				Runner.Execute(line);
			Assert.Equal(12, map.map.Count);
			Assert.All(map.map.Values, b => Assert.Equal(new MapBlockData(2, 2), b));
			Assert.Empty(ghost.vertices);
		}
	}

	// The eraser (W, its options in place of the item tool's) takes only the layers left on: with the front layer
	// off (key 1) a block loses its back only; a chest goes and the blocks under it stay.
	[Fact]
	public void EraserTakesOnlyTheLayersLeftOn()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			foreach (string line in new[] { "click Pick2", "key B" })
				Runner.Execute(line);
			Paint(0, 0, "Mouse0");
			Paint(1, 0, "Mouse0");
			Runner.Execute("click Pick5200");
			Paint(0, 1, "Mouse0");
			foreach (string line in new[] { "key W", "key Alpha1" })
				Runner.Execute(line);
			// tools[0] is the item tool, whose options the eraser hides.
			Assert.False(MapEditorManager.Instance.mapTools.tools[0].toolOptions.gameObject.activeSelf);
			// With the front layer off, the eraser still takes the chest, and at (0, 0) only the
			// back.
			Paint(0, 1, "Mouse0");
			Paint(0, 0, "Mouse0");
			Assert.Null(WorldItemAt(map, 0, 1));
			Assert.Equal(new MapBlockData(2), Cell(map, 0, 0));
		}
	}

	// L, G and H switch lighting, grid and the origin marker; a middle-button drag moves the view and F brings it
	// back to the origin.
	[Fact]
	public void ViewTogglesAndFocus()
	{
		using (TestWorld world = new TestWorld())
		{
			StartEditor(world);
			MapEditorManager manager = MapEditorManager.Instance;
			bool grid = Planet.Instance.GridVisible;
			foreach (string key in new[] { "L", "G", "H" })
				Runner.Execute("key " + key);
			// L turns lighting on, G flips the grid and H hides the origin marker.
			Assert.Equal(new[] { true, !grid, false }, new[] { manager.calculateLighting, Planet.Instance.GridVisible, manager.mapOriginMark.gameObject.activeSelf });

			Vector3 start = Camera.main.transform.position;
			Mouse(0, 0);
			Runner.Execute("down Mouse2");
			// A drag of 20 cells is 10 units, and the view moves against the drag.
			Mouse(20, 0);
			Runner.Execute("up Mouse2");
			Assert.Equal(start.x - 10f, Camera.main.transform.position.x, 3);
			Runner.Execute("key F");
			Assert.Equal(start, Camera.main.transform.position);
		}
	}

	// The wheel zooms between its limits; with T or Y held it widens or heightens the brush instead.
	[Fact]
	public void WheelZoomsOrSizesTheBrush()
	{
		using (TestWorld world = new TestWorld())
		{
			StartEditor(world);
			Mouse(0, 0);
			// Wheel 2 with T held widens the brush from 1 to 3, and wheel 1 with Y held heightens
			// it to 2; the zoom stays at 8.
			foreach (string line in new[] { "down T", "wheel 2", "up T", "down Y", "wheel 1", "up Y", "frames 10" })
				Runner.Execute(line);
			ToolGrid brush = ((ItemTool)MapEditorManager.Instance.mapTools.tools[0]).grid;
			Assert.Equal(new[] { 3, 2 }, new[] { brush.x, brush.y });
			Assert.Equal(8f, Camera.main.orthographicSize);
			// 120 frames let the zoom ease to its limit, 3 in and 20 out; scrolls this far only
			// check the clamp.
			foreach (string line in new[] { "wheel 10", "frames 120" })
				Runner.Execute(line);
			Assert.Equal(3f, Camera.main.orthographicSize, 1);
			foreach (string line in new[] { "wheel -20", "frames 120" })
				Runner.Execute(line);
			Assert.Equal(20f, Camera.main.orthographicSize, 1);
		}
	}

	// Scrolling the hour and the minute sets the preview time; the minute wraps into the hour; the lighting
	// follows the hour (night at 23:00).
	[Fact]
	public void ScrollSetsThePreviewTime()
	{
		using (TestWorld world = new TestWorld())
		{
			StartEditor(world);
			// From 16:00, seven hours give 23:00; a minute back wraps into the hour, giving 22:59.
			Runner.Execute("scroll Hour 7");
			Runner.Execute("scroll Minute -1");
			Assert.Equal("22:59", Runner.Find<Text>("Hour Text").text + ":" + Runner.Find<Text>("Minute Text").text);
			Runner.Execute("scroll Minute 1");
			// 23:00 is 1380 minutes.
			Assert.Equal(23 * 60, MapEditorManager.Instance.Time);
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
			Runner.Execute("click BlocksFold");
			// 24 is the folded panel's height, its title bar alone.
			Assert.Equal(24f, panel.minHeight);
			Runner.Execute("click BlocksFold");
			Assert.Equal(open, panel.minHeight);
			ResizePanel resize = Runner.Find<ResizePanel>("Blocks Resize");
			// Dragging the edge by maxHeight − 150 leaves the panel 150 high, and maxHeight
			// follows.
			Runner.Execute("drag Blocks Resize 0 " + (resize.panel.maxHeight - 150f));
			Assert.Equal(150f, panel.minHeight);
			Assert.Equal(150f, resize.panel.maxHeight);
		}
	}

	// Save, a name and the save button write the map to that file in Maps.
	[Fact]
	public void SaveWritesTheMapFile()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("click Pick2");
			Paint(0, 0, "Mouse0");
			foreach (string line in new[] { "click Save", "type FileName test", "click SaveConfirm" })
				Runner.Execute(line);
			Assert.True(map.Saved);
			Assert.Equal(new MapBlockData(2), Map.LoadMap(world.Path("Maps", "test.roamap"))[Utils.ConvertToKeySigned(0, 0)]);
		}
	}

	// Every save with Ctrl+S moves the last file to MapBackup; only the 10 newest copies of each map are kept, and
	// another map's copies (xa beside a) do not count.
	[Fact]
	public void CtrlSKeepsTenBackupsOfEachMap()
	{
		using (TestWorld world = new TestWorld())
		{
			StartEditor(world);
			Runner.Execute("click Pick2");
			foreach (string name in new[] { "xa", "a" })
			{
				Runner.Execute("click New");
				Paint(0, 0, "Mouse0");
				foreach (string line in new[] { "click Save", "type FileName " + name, "click SaveConfirm" })
					Runner.Execute(line);
				// The eleven Ctrl+S saves after the first save make eleven copies holding 1 to 11
				// cells. The oldest is dropped, so bak1 holds 2 and bak10 holds 11.
				for (int i = 1; i <= 11; i++)
				{
					Paint(i, 0, "Mouse0");
					foreach (string line in new[] { "down LeftControl", "key S", "up LeftControl" })
						Runner.Execute(line);
				}
				Assert.Equal(2, Map.LoadMap(world.Path("MapBackup", name + ".roamap_bak1")).Count);
				Assert.Equal(11, Map.LoadMap(world.Path("MapBackup", name + ".roamap_bak10")).Count);
			}
			// There are ten copies for a and ten for xa: the copies of xa, whose name ends in a,
			// were not taken as a's.
			Assert.Equal(20, Directory.GetFiles(world.Path("MapBackup")).Length);
		}
	}

	// Load, a map of the list and the open button show that map in the editor.
	[Fact]
	public void LoadOpensAMapOfTheList()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			// SaveConfirm is also the open button of the load window.
			foreach (string line in new[] { "click Load", "click lake1", "click SaveConfirm" })
				Runner.Execute(line);
			Dictionary<int, MapBlockData> file = Map.LoadMap(world.Path("Maps", "lake1.roamap"));
			Assert.Equal(file.Count, map.map.Count);
			// The first cell with a front block, placed from the map origin, must show on the
			// planet once loaded.
			Vector2i cell = map.origin + Utils.ConvertToCoordSigned(file.First(b => b.Value.block > 0).Key);
			Assert.True(world.RunUntil(() => Planet.Instance.GetBlock(cell.x, cell.y) != BlockID.Air), "the opened map has no block");
		}
	}

	// Opening a file that is not there says so in an Ok dialog and keeps the open map and its file; while the
	// dialog is open the editor paints nothing.
	[Fact]
	public void OpeningAMissingFileKeepsTheOpenMap()
	{
		using (TestWorld world = new TestWorld())
		{
			Map map = StartEditor(world);
			Runner.Execute("click Pick2");
			Paint(0, 0, "Mouse0");
			foreach (string line in new[] { "click Save", "type FileName test", "click SaveConfirm", "click Load", "type FileName nothing", "click SaveConfirm" })
				Runner.Execute(line);
			Assert.Equal("Invalid file", Runner.Find<Text>("Confirmation Description").text);
			// The dialog is still open, so this paint must leave the map at one cell.
			Paint(1, 0, "Mouse0");
			Assert.Single(map.map);
			Assert.EndsWith("test.roamap", map.path);
			// ConfirmationNo dismisses the Ok dialog.
			Runner.Execute("click ConfirmationNo");
			Paint(1, 0, "Mouse0");
			Assert.Equal(2, map.map.Count);
		}
	}

	// With unsaved changes New and Quit ask first; "No" starts a new map without saving, and quits; "Yes" on a map
	// with no name yet saves it through the save window, then starts the new map. A creature painted goes with its map.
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
			Runner.Execute("click ConfirmationNo");
			Assert.Empty(map.map);
			Paint(0, 0, "Mouse0");
			// Yes on a map with no name opens the save window; once the map is saved, the new map
			// starts empty.
			foreach (string line in new[] { "click New", "click ConfirmationYes", "type FileName test", "click SaveConfirm" })
				Runner.Execute(line);
			Assert.Single(Map.LoadMap(world.Path("Maps", "test.roamap")));
			Assert.Empty(map.map);

			// A creature painted goes with its map too: the map saved and loaded again shows it once, New not at all
			WaitForChunks(world);
			Runner.Execute("click Entity2");
			Paint(0, 2, "Mouse0");
			CharacterBounds painted = Assert.Single(MapEditorManager.Instance.entities);
			foreach (string line in new[] { "click Save", "type FileName bison", "click SaveConfirm", "click Load", "type FileName bison", "click SaveConfirm" })
				Runner.Execute(line);
			WaitForChunks(world);
			Runner.Execute("frames 5");
			CharacterBounds loaded = Assert.Single(MapEditorManager.Instance.entities);
			// A destroyed Unity object compares as false: the load took away the painted bison and
			// made a new one.
			Assert.False(painted, "the painted bison stayed");
			Runner.Execute("click New");
			Assert.Empty(MapEditorManager.Instance.entities);
			Assert.False(loaded, "the loaded bison stayed");

			foreach (string line in new[] { "key Mouse0", "click Quit", "click ConfirmationNo" })
				Runner.Execute(line);
			Assert.True(EngineLoop.QuitRequested);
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
			Runner.Execute("close");
			Assert.False(EngineLoop.QuitRequested);
			Assert.Equal("Save the map before quitting?", Runner.Find<Text>("Confirmation Description").text);
			foreach (string line in new[] { "click ConfirmationYes", "type FileName test", "click SaveConfirm" })
				Runner.Execute(line);
			Assert.Single(Map.LoadMap(world.Path("Maps", "test.roamap")));
			Assert.True(EngineLoop.QuitRequested);
		}
	}

	// The background shows the editor's reference biome: set to the desert, its layers move to the heights the
	// shipped biome data gives the desert's layers.
	[Fact]
	public void BackgroundFollowsTheReferenceBiome()
	{
		using (TestWorld world = new TestWorld())
		{
			StartEditor(world);
			Transform layer = Runner.Find<Background>("Background").fieldLayers[1].transform;
			Assert.Equal(0f, layer.localPosition.y);
			MapEditorManager.Instance.referenceBiome = BiomeID.Desert;
			float height = BiomeDatabase.Instance.biomes[BiomeID.Desert].layers[1].yPosition;
			// The layer does not move at once, so it is waited for.
			Assert.True(world.RunUntil(() => layer.localPosition.y == height, 10), "the layer stayed where it was");
		}
	}

	static Map StartEditor(TestWorld world)
	{
		world.Start("MapEditor");
		Runner.Execute("frames 2");
		return MapEditorManager.Instance.map;
	}

	// A creature painted on a chunk still loading comes back a second time from the map that load reads: the
	// creature tests paint once the chunks around the origin are loaded.
	static void WaitForChunks(TestWorld world)
	{
		Vector2i origin = MapEditorManager.Instance.map.origin;
		Assert.True(world.RunUntil(() => TestWorld.Loaded(origin, 24)), "the chunks around the origin were not loaded");
	}

	// The mouse over a cell of the map (map coordinates: x right, y up)
	static void Mouse(int x, int y)
	{
		Vector2i origin = MapEditorManager.Instance.map.origin;
		// Cells are half a unit wide, and the quarter aims at their middle: with the origin at x
		// 10, cell 2 is at 6.25, within 6.0 to 6.5.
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
		// A cell with no entry in the map gives default(MapBlockData).
		map.map.TryGetValue(Utils.ConvertToKeySigned(x, y), out data);
		return data;
	}

	static WorldItem WorldItemAt(Map map, int x, int y)
	{
		// Map cells are offset by the origin to give planet cells; the world item is the one
		// registered at that chunk block.
		ChunkBlock cb = Planet.Instance.GetChunkBlock(map.origin.x + x, map.origin.y + y);
		return cb.chunk.registeredBlocks[cb.x, cb.y].worldItem;
	}
}
