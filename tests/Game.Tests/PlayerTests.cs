// The player in the game scene: moving over the terrain, swimming, the camera, the HUD, its bars, death, and the
// admin cheats.
using System.Linq;
using EntityManager;
using UnityEngine;
using Xunit;

public class PlayerTests
{
	// D walks right and the camera follows; with Tab held D runs farther in the same time.
	[Fact]
	public void WalksAndRuns()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			// Flatten returns the feet cell, which the step test builds on.
			TestWorld.Flatten(player, 12);
			float x = player.transform.position.x;
			Run("key D 30;frames 60");
			float walked = player.transform.position.x - x;
			Assert.True(walked > 1f, "walked " + walked);
			Assert.Equal(player.transform.position.x, Camera.main.transform.position.x, 1);
			Run("down Tab;key D 30;up Tab;frames 60");
			// This is measured from the first x, so the run alone must exceed 1.3 times the walk.
			// For example, if walked is 2, the total must pass 4.6, which leaves 2.6 for the run.
			Assert.True(player.transform.position.x - x > walked * 2.3f, "ran " + (player.transform.position.x - x - walked));
		}
	}

	// Space jumps and the player lands again; Space again in the air jumps higher than one jump.
	[Fact]
	public void JumpsAndJumpsAgainInTheAir()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			TestWorld.Flatten(player, 4);
			float once = Jump(world, player, "key Space 12");
			Assert.True(once > 0.5f, "jumped " + once);
			// The second press comes 5 frames after the first, while the player is still in the
			// air.
			Assert.True(Jump(world, player, "key Space 12;frames 5;key Space 12") > once + 0.3f);
		}
	}

	// S crouches on a wooden platform without falling; S held with Space drops through it to the ground below.
	[Fact]
	public void CrouchesAndDropsThroughAPlatform()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Vector2i feet = Planet.Instance.GetPlanetCoordinates(player.transform.position);
			// These loops build seven columns: five rows cleared under the feet, a stone floor six
			// rows down, and block 5 as the platform the player stands on.
			for (int x = feet.x - 3; x <= feet.x + 3; x++)
			{
				for (int y = feet.y - 5; y < feet.y; y++)
					Planet.Instance.RemoveBlock(x, y, false, false);
				Planet.Instance.SetBlock(x, feet.y - 6, BlockID.Stone);
				Planet.Instance.SetBlock(x, feet.y - 1, (BlockID)5);
			}
			// 30 frames let the player settle on the platform before crouching.
			Run("frames 30;down S;frames 20");
			float y0 = player.transform.position.y;
			Assert.Equal(AnimationState.Crouch, player.Entity.AnimationState);
			Assert.True(player.Entity.Grounded);
			Run("key Space 5;up S");
			// The ground is 5 blocks below the platform. At 0.5 units per block, as the step test
			// expects, that is 2.5 units, past the 2 asserted.
			Assert.True(world.RunUntil(() => player.Entity.Grounded && player.transform.position.y < y0 - 2f, 5), "did not drop through");
		}
	}

	// LeftShift hops backwards from the way the player faces and spends stamina; with none left it says "No Stamina"
	// till the message expires. The stamina comes back after a while; hunger and thirst fall.
	[Fact]
	public void BackstepsSpendStaminaThatComesBackWhileHungerFalls()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			TestWorld.Flatten(player, 30);
			EntityInfo info = player.Entity.EntityInfo;
			float hunger = info.HungerPercentage, thirst = info.ThirstPercentage;
			Run("key D 3;frames 30");
			float x = player.transform.position.x;
			Run("key LeftShift 1;frames 30");
			Assert.True(player.transform.position.x < x - 1f, "backstep moved " + (player.transform.position.x - x));
			// This spends the stamina, capped at nine more backsteps so the loop always ends. The
			// backstep after it finds none left.
			for (int i = 0; i < 9 && info.CurrentStamina > 0; i++)
				Run("key LeftShift 1;frames 30");
			Run("key LeftShift 1;frames 30");
			// The text goes through the language table, so the check matches whatever language is
			// current.
			string no = "Text: " + LanguageManager.Instance.GetLanguageString("No Stamina");
			Assert.Contains(no, TestWorld.Screen());
			Assert.True(world.RunUntil(() => !TestWorld.Screen().Contains(no), 10), "the message stays");
			Assert.True(world.RunUntil(() => info.CurrentStamina == info.MaxStamina, 10) && info.HungerPercentage < hunger && info.ThirstPercentage < thirst);
		}
	}

	// Falling into a pool splashes; under water the swim controller takes over, Space strokes upwards and the
	// head is under water, where the bubbles rise from.
	[Fact]
	public void SwimsInAPool()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Vector2i feet = Planet.Instance.GetPlanetCoordinates(player.transform.position);
			// The pool is nine columns, feet.x+6 to feet.x+14, walled one column outside each side
			// and floored at feet.y-12.
			int left = feet.x + 6, right = feet.x + 14, bottom = feet.y - 12;
			for (int x = left - 1; x <= right + 1; x++)
			{
				for (int y = bottom; y < feet.y + 10; y++)
				{
					bool wall = x < left || x > right || y == bottom;
					// The walls stop below the feet row, so the top stays open. Water fills up to
					// feet.y-3, and everything above is air.
					if (wall && y < feet.y)
						Planet.Instance.SetBlock(x, y, BlockID.Stone, false, true);
					else if (!wall)
						Planet.Instance.RemoveBlock(x, y, false, false);
					if (!wall && y < feet.y - 2)
						Planet.Instance.SetLiquid(x, y, LiquidID.Water, 100);
				}
			}
			// Splashes are counted before the drop, so only a new one raises the count.
			int splashes = Splashes();
			// The player is dropped four blocks above the feet row, over the middle of the pool.
			player.transform.position = Planet.Instance.GetWorldCoordinates((left + right) / 2, feet.y + 4);
			Assert.True(world.RunUntil(() => player.Entity.ActiveController is SwimController, 5), "never swam");
			Assert.True(Splashes() > splashes, "no splash");
			// The test waits until the player sinks, so the upward velocity comes from the stroke.
			world.RunUntil(() => player.Entity.Velocity.y < 0f, 5);
			Run("key Space 1");
			Assert.True(player.Entity.Velocity.y > 0f);
			Assert.True(world.RunUntil(() => player.GetComponentInChildren<SwimController>().GetDeepness() == LiquidDeepness.Head, 5), "no bubbles");
		}
	}

	// Walking into a one-block step climbs it; a block set inside the player pushes it out of the terrain.
	[Fact]
	public void StepsUpAndIsPushedOutOfTerrain()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Vector2i feet = TestWorld.Flatten(player, 12);
			// The step is one block high and starts three blocks ahead of the feet.
			for (int x = feet.x + 3; x <= feet.x + 12; x++)
				Planet.Instance.SetBlock(x, feet.y, BlockID.Stone);
			float y0 = player.transform.position.y;
			Run("frames 5;key D 40");
			Assert.True(world.RunUntil(() => player.Entity.Grounded, 3));
			Assert.Equal(y0 + 0.5f, player.transform.position.y, 1);
			// Half a unit above the position lies inside the player's body. The block set there
			// must end up outside it after 5 frames.
			Vector2i inside = Planet.Instance.GetPlanetCoordinates(player.transform.position + new Vector3(0f, 0.5f));
			Planet.Instance.SetBlock(inside.x, inside.y, BlockID.Stone);
			Run("frames 5");
			Assert.NotEqual(inside, Planet.Instance.GetPlanetCoordinates(player.transform.position + new Vector3(0f, 0.5f)));
		}
	}

	// The mouse wheel zooms in down to the lower limit, and out up to the upper one; not over the UI.
	[Fact]
	public void WheelZoomsTheCameraWithinItsLimits()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			OrthographicZoom zoom = Camera.main.GetComponent<OrthographicZoom>();
			// The pointer is placed over the world, not the UI, so the wheel zooms. zoom.size.x is
			// the lower limit and zoom.size.y the upper one.
			Run("mouse " + player.transform.position.x + " " + (player.transform.position.y + 2f) + ";wheel 40;frames 120");
			Assert.Equal(zoom.size.x, Camera.main.orthographicSize, 1);
			// After reaching the upper limit, the wheel over the Attack button must leave the size
			// at that limit.
			Run("wheel -40;frames 120;hover Attack;wheel 5;frames 60");
			Assert.Equal(zoom.size.y, Camera.main.orthographicSize, 1);
		}
	}

	// A hit on the player lowers the HP on the HUD, shows the damage number for a second and shakes the camera from side to side
	// for a moment (the hit's kick is only downwards); then the camera settles back on the player.
	[Fact]
	public void AHitShowsOnTheHudAndShakesTheCamera()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			EntityInfo info = player.Entity.EntityInfo;
			Transform camera = Camera.main.transform;
			Vector2 offset = camera.GetComponent<CameraTrack>().offset;
			// The camera counts as on the player when it sits at the player's position plus the
			// track offset, within 0.001.
			System.Func<bool> onPlayer = () => Vector2.Distance(camera.position, (Vector2)player.transform.position + offset) < 0.001f;
			// Starting from a resting camera, any x offset must come from the shake.
			world.RunUntil(onPlayer);
			player.GetComponentInChildren<HurtBox>().Hit(DamageInfoFactory.Create(10, 10, DamageType.Physical, null, HitPower.Weak));
			Assert.True(world.RunUntil(() => Mathf.Abs(camera.position.x - player.transform.position.x - offset.x) > 0.01f, 1), "no shake");
			Assert.Contains("HP: " + info.CurrentHp + " / " + info.MaxHp, TestWorld.Screen());
			// The damage number is expected to equal MaxHp - CurrentHp, which holds because the
			// player starts at full HP.
			Assert.Contains("Damage: " + (info.MaxHp - info.CurrentHp), TestWorld.Screen());
			Assert.True(world.RunUntil(onPlayer), "the camera did not settle back on the player");
			Run("frames 60");
			Assert.DoesNotContain("Damage: ", TestWorld.Screen());
		}
	}

	// A deadly hit kills the player (hurt box off, no healing while dead, walking does not get it up); after a while
	// it is back at the spawn point with full HP.
	[Fact]
	public void ADeadlyHitKillsTillTheRespawn()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			float spawn = player.transform.position.x;
			// Walking away from the spawn makes the return at the respawn measurable.
			Run("key D 60");
			EntityInfo info = player.Entity.EntityInfo;
			HurtBox hurtBox = player.GetComponentInChildren<HurtBox>();
			hurtBox.Hit(DamageInfoFactory.Create(10000, 10000, DamageType.Physical, null, HitPower.Strong));
			// Walking while dead must not get the player up.
			Run("key D 30");
			Assert.True(player.Entity.ActiveController is DeathController && !hurtBox.gameObject.activeSelf);
			Assert.Equal(0f, info.HpPercentage);
			Assert.True(world.RunUntil(() => info.CurrentHp == info.MaxHp, 10) && hurtBox.gameObject.activeSelf, "no respawn");
			Assert.Equal(spawn, player.transform.position.x, 1);
		}
	}

	// F11 toggles full screen, Ctrl+F9 the FPS counter, Ctrl+F10 the extra info, Ctrl+H the whole HUD (off the
	// screen and back); the hotbar shows its keys' labels.
	[Fact]
	public void HudTogglesAndKeyLabels()
	{
		using (TestWorld world = new TestWorld())
		{
			world.StartGame();
			bool full = Screen.fullScreen;
			// Control stays held for F9, F10 and both H presses, and is released only afterwards.
			Run("key F11 1;down LeftControl;key F9 1;key F10 1");
			Assert.NotEqual(full, Screen.fullScreen);
			string screen = TestWorld.Screen();
			Assert.True(screen.Contains("FPS: FPS") && screen.Contains("X: X:") && screen.Contains("Hotkey10: 0"), screen);
			Run("key H 1");
			Assert.DoesNotContain("Hotkey1: 1", TestWorld.Screen());
			Run("key H 1;up LeftControl");
			Assert.Contains("Hotkey1: 1", TestWorld.Screen());
		}
	}

	// The pointer over the attack shows its tooltip, over a hotbar slot the item's description instead, once it stops
	// there; over the next slot that slot's item.
	[Fact]
	public void TooltipsShowWhatThePointerIsOver()
	{
		using (TestWorld world = new TestWorld())
		{
			world.StartGame();
			Run("hover Attack");
			Assert.Contains("TooltipText: Damage", TestWorld.Screen());
			// 40 frames give the pointer time to stop over the slot, since the description waits
			// for that.
			Run("hover Hotbar1;frames 40");
			string screen = TestWorld.Screen();
			Assert.DoesNotContain("TooltipText", screen);
			Assert.Contains("DescriptionName: Stone Pickaxe", screen);
			Run("hover Hotbar3;frames 40");
			Assert.Contains("DescriptionName: Bow", TestWorld.Screen());
		}
	}

	// The backquote key opens the console, "admin" + Return turns admin mode on; F8 flies up with W; F4 hides the
	// player as a free camera and shows it again.
	[Fact]
	public void AdminFliesAndMovesTheCameraAlone()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			float height = player.transform.position.y;
			TestWorld.Admin("key F8 1;key W 60");
			Assert.True(player.Entity.ActiveController is FlyCheatController);
			Assert.True(player.transform.position.y > height + 3f);
			MeshRenderer renderer = player.GetComponentInChildren<MeshRenderer>();
			// F8 again leaves flying before F4 switches to the camera mode.
			Run("key F8 1;key F4 1");
			Assert.True(player.Entity.ActiveController is CameraModeController && !renderer.enabled);
			Run("key F4 1");
			Assert.True(renderer.enabled);
		}
	}

	// Highest rise over the start of a jump the input lines make, landed again at the start height.
	static float Jump(TestWorld world, PlayerCharacter player, string lines)
	{
		float y0 = player.transform.position.y, top = y0;
		Run(lines);
		// The predicate updates top every frame. The `> y0` check keeps the wait from ending
		// before the player leaves the ground, since GroundController is already active at the
		// start.
		Assert.True(world.RunUntil(() => (top = Mathf.Max(top, player.transform.position.y)) > y0 && player.Entity.ActiveController is GroundController, 5), "never landed");
		Assert.Equal(y0, player.transform.position.y, 1);
		return top - y0;
	}

	// Splash particles in the scene.
	static int Splashes()
	{
		// Inactive splash objects are left out of the count.
		return Object.FindObjectsOfType(typeof(Transform)).Count(t => t.name.Contains("WaterSplash") && ((Transform)t).gameObject.activeInHierarchy);
	}

	// Plays the input lines, split at ';'.
	static void Run(string lines)
	{
		// Because lines are split at ';', no single input line can contain one.
		foreach (string line in lines.Split(';'))
			Runner.Execute(line);
	}
}
