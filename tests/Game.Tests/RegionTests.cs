// The game scene: a session starts from a new save, the world is made around the player, and quitting saves it.
using System.IO;
using UnityEngine;
using Xunit;

public class RegionTests
{
	// No save yet, so a new character is placed at the start of a newly generated region and lands on its solid
	// ground; closing the game writes the region and its zones. No script throws.
	[Fact]
	public void NewSaveStartsOnGeneratedGroundAndSavesOnQuit()
	{
		// The log wraps the whole using block, so exceptions thrown while the game quits in
		// Dispose are also caught.
		string log = TestWorld.Log(() =>
		{
			using (TestWorld world = new TestWorld())
			{
				PlayerCharacter player = world.StartGame();
				// A quarter unit is half a block, so this point lies in the cell under the
				// player's feet.
				ChunkBlock below = Planet.Instance.GetChunkBlock((Vector2)player.transform.position - new Vector2(0f, 0.25f));
				Assert.True(Planet.Instance.GetBlock(below.chunk, below.x, below.y) > BlockID.Air);
				// The player's column must be the region's initial column, where the start cave is
				// put.
				Assert.Equal(Planet.Instance.iniPos.x, Planet.Instance.GetPlanetCoordinates(player.transform.position).x);
				Runner.Run(new StringReader("quit"));
				Assert.True(File.Exists(world.Path("Save", "test", "Regions", "region1", "region.pd")));
				Assert.NotEmpty(Directory.GetFiles(world.Path("Save", "test", "Regions", "region1", "Zones"), "*.rf"));
			}
		});
		Assert.DoesNotContain("Exception:", log);
	}
}
