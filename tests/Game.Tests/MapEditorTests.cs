// The map editor: it starts on an empty map, and a block placed with the mouse is saved to a .roamap and read back.
using System.Collections.Generic;
using System.IO;
using MapEditor;
using UnityEngine;
using Xunit;

public class MapEditorTests
{
	// E1: an empty, saved map; the camera looks at its origin, where the chunks are loaded and hold nothing.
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

	// E2, E3, E15, E16: pick stone, click at the map's origin, save as "test" through the save window, start a new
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
}
