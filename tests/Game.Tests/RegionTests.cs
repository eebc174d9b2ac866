// The game scene: a session starts from a new save, the world is made around the player, and quitting saves it.
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class RegionTests
{
	// No save yet, so a new character is placed on a newly generated region; the chunks around it are
	// loaded and built, the player lands and stands on the ground; closing the game writes the save. No script throws.
	[Fact]
	public void NewSaveGeneratesTheWorldAroundThePlayerAndSavesOnQuit()
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(TextWriter.Synchronized(log));
		try
		{
			using (TestWorld world = new TestWorld())
			{
				PlayerPrefs.SetString("saveName", "test");
				world.Start("Region");
				Assert.True(world.RunUntil(() => GameManager.isActive && GameManager.Instance.player != null), "no player");
				PlayerCharacter player = GameManager.Instance.player;

				Assert.True(world.RunUntil(() => player.Entity.Grounded && OnGround(player)), "the player never landed on generated ground");
				float y = player.transform.position.y;
				Runner.Execute("frames 60");
				Assert.Equal(y, player.transform.position.y, 2);

				Runner.Run(new StringReader("quit"));
				Assert.True(File.Exists(world.Path("Save", "test", "Player", "player.pf")));
				Assert.True(File.Exists(world.Path("Save", "test", "gameData.dat")));
				Assert.True(File.Exists(world.Path("Save", "test", "Regions", "region1", "region.pd")));
				Assert.NotEmpty(Directory.GetFiles(world.Path("Save", "test", "Regions", "region1", "Zones"), "*.rf"));
			}
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.DoesNotContain("Exception:", log.ToString());
	}

	// The block just under the player's feet is loaded and solid.
	static bool OnGround(PlayerCharacter player)
	{
		ChunkBlock below = Planet.Instance.GetChunkBlock((Vector2)player.transform.position - new Vector2(0f, 0.25f));
		if (!below.chunk || !below.chunk.Loaded)
			return false;
		BlockID block = Planet.Instance.GetBlock(below.chunk, below.x, below.y);
		return block != BlockID.Air && block != BlockID.None;
	}
}
