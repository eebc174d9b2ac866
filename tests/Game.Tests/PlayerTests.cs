// The player in the game scene: moving over the terrain, swimming, the camera, the HUD, its bars, death, and the
// admin console with its keys and cheats.
using System.Linq;
using EntityManager;
using UnityEngine;
using Xunit;

public class PlayerTests
{
	// D walks right and the camera follows; Tab held with D runs farther in the same time; Space jumps
	// and the player lands again; a second Space in the air jumps higher than one jump.
	[Fact]
	public void WalksRunsAndJumps()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			TestWorld.Flatten(player, 12);

			float x = player.transform.position.x;
			Runner.Execute("key D 30");
			float walked = player.transform.position.x - x;
			Assert.True(walked > 1f, "walked " + walked);
			Runner.Execute("frames 60");
			Assert.Equal(player.transform.position.x, Camera.main.transform.position.x, 1);

			x = player.transform.position.x;
			foreach (string line in new[] { "down Tab", "key D 30", "up Tab" })
				Runner.Execute(line);
			Assert.True(player.transform.position.x - x > walked * 1.3f, "ran " + (player.transform.position.x - x) + ", walked " + walked);
			Runner.Execute("frames 30");
			TestWorld.Flatten(player, 4);

			float single = JumpHeight(player, false);
			float twice = JumpHeight(player, true);
			Assert.True(single > 0.5f, "jumped " + single);
			Assert.True(twice > single + 0.3f, "double jump " + twice + ", one jump " + single);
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
			for (int x = feet.x - 3; x <= feet.x + 3; x++)
			{
				for (int y = feet.y - 5; y < feet.y; y++)
					Planet.Instance.RemoveBlock(x, y, false, false);
				Planet.Instance.SetBlock(x, feet.y - 6, BlockID.Stone);
				Planet.Instance.SetBlock(x, feet.y - 1, (BlockID)5);
			}
			Runner.Execute("frames 30");
			float y0 = player.transform.position.y;
			Assert.True(player.Entity.Grounded);

			Runner.Execute("down S");
			Runner.Execute("frames 20");
			Assert.Equal(AnimationState.Crouch, player.Entity.AnimationState);
			Assert.Equal(y0, player.transform.position.y, 2);

			Runner.Execute("key Space 5");
			Runner.Execute("up S");
			Assert.True(world.RunUntil(() => player.Entity.Grounded && player.transform.position.y < y0 - 2f, 5), "did not drop through");
		}
	}

	// LeftShift hops backwards from the way the player faces and spends stamina; with no stamina left it only
	// says "No Stamina".
	[Fact]
	public void BackstepsAgainstTheFacingAndNeedsStamina()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			TestWorld.Flatten(player, 12);
			EntityInfo info = player.Entity.EntityInfo;
			Runner.Execute("key D 3");
			Runner.Execute("frames 30");
			float x = player.transform.position.x;
			float stamina = info.CurrentStamina;

			Runner.Execute("key LeftShift 1");
			Runner.Execute("frames 30");
			Assert.True(player.transform.position.x < x - 1f, "backstep moved " + (player.transform.position.x - x));
			Assert.True(info.CurrentStamina < stamina);
			Runner.Execute("frames 60");

			info.SpendStamina(1000);
			x = player.transform.position.x;
			Runner.Execute("key LeftShift 1");
			Runner.Execute("frames 30");
			Assert.Equal(x, player.transform.position.x, 2);
			Assert.Contains(All<Message>(), m => m.gameObject.activeInHierarchy && m.Text == LanguageManager.Instance.GetLanguageString("No Stamina"));
		}
	}

	// Falling into a pool splashes; under water the swim controller takes over, Space strokes upwards and
	// bubbles rise from the head.
	[Fact]
	public void SwimsInAPool()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Vector2i feet = Planet.Instance.GetPlanetCoordinates(player.transform.position);
			int left = feet.x + 6, right = feet.x + 14, bottom = feet.y - 12;
			for (int x = left - 1; x <= right + 1; x++)
			{
				for (int y = bottom; y < feet.y + 10; y++)
				{
					bool wall = x < left || x > right || y == bottom;
					if (wall && y < feet.y)
						Planet.Instance.SetBlock(x, y, BlockID.Stone, false, true);
					else if (!wall)
						Planet.Instance.RemoveBlock(x, y, false, false);
				}
			}
			for (int x = left; x <= right; x++)
			{
				for (int y = bottom + 1; y < feet.y - 2; y++)
					Planet.Instance.SetLiquid(x, y, LiquidID.Water, 100);
			}
			int splashes = Splashes();
			player.transform.position = Planet.Instance.GetWorldCoordinates((left + right) / 2, feet.y + 4);

			Assert.True(world.RunUntil(() => player.Entity.ActiveController is SwimController, 5), "never swam");
			Assert.True(Splashes() > splashes, "no splash");
			Assert.True(world.RunUntil(() => player.Entity.Velocity.y < 0f, 5));

			Runner.Execute("key Space 1");
			Assert.True(player.Entity.Velocity.y > 0f);

			int bubbles = Planet.Instance.waterBubbles.particles.emitted;
			Assert.True(world.RunUntil(() => Planet.Instance.waterBubbles.particles.emitted > bubbles, 10), "no bubbles");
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
			for (int x = feet.x + 3; x <= feet.x + 12; x++)
				Planet.Instance.SetBlock(x, feet.y, BlockID.Stone);
			Runner.Execute("frames 5");
			float y0 = player.transform.position.y;

			Runner.Execute("key D 40");
			Assert.True(world.RunUntil(() => player.Entity.Grounded, 3));
			Assert.Equal(y0 + 0.5f, player.transform.position.y, 1);

			Vector2i inside = Planet.Instance.GetPlanetCoordinates(player.transform.position + new Vector3(0f, 0.5f));
			Planet.Instance.SetBlock(inside.x, inside.y, BlockID.Stone);
			Runner.Execute("frames 5");
			Assert.NotEqual(inside, Planet.Instance.GetPlanetCoordinates(player.transform.position + new Vector3(0f, 0.5f)));
		}
	}

	// The mouse wheel zooms in down to the lower limit, and out up to the upper one; not over the UI.
	[Fact]
	public void WheelZoomsTheCamera()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Runner.Execute("mouse " + player.transform.position.x + " " + (player.transform.position.y + 2f));
			OrthographicZoom zoom = Camera.main.GetComponent<OrthographicZoom>();
			foreach (string line in new[] { "wheel 40", "frames 120" })
				Runner.Execute(line);
			Assert.Equal(zoom.size.x, Camera.main.orthographicSize, 1);
			foreach (string line in new[] { "wheel -40", "frames 120", "hover Attack", "wheel 5", "frames 60" })
				Runner.Execute(line);
			Assert.Equal(zoom.size.y, Camera.main.orthographicSize, 1);
		}
	}

	// A hit on the hurt box lowers the HP on the HUD and shows a damage number; a deadly hit kills the
	// player (death controller, hurt box off, no healing while dead); after a while it is back at the spawn point with
	// full HP.
	[Fact]
	public void HitsShowOnTheHudAndADeadlyHitKillsTillTheRespawn()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			float spawnX = player.transform.position.x;
			Runner.Execute("key D 60");
			Assert.True(player.transform.position.x - spawnX > 1f);
			EntityInfo info = player.Entity.EntityInfo;
			HurtBox hurtBox = player.GetComponentInChildren<HurtBox>();
			UnityEngine.UI.Text hp = Runner.Find<UnityEngine.UI.Text>("HP");
			Assert.Equal(info.MaxHp + " / " + info.MaxHp, hp.text);

			hurtBox.Hit(DamageInfoFactory.Create(10, 10, DamageType.Physical, null, HitPower.Weak));
			Assert.True(info.CurrentHp < info.MaxHp);
			Assert.Equal(info.CurrentHp + " / " + info.MaxHp, hp.text);
			Assert.Contains(All<DamagePopup>(), p => p.gameObject.activeInHierarchy);

			Runner.Execute("frames 60");
			hurtBox.Hit(DamageInfoFactory.Create(10000, 10000, DamageType.Physical, null, HitPower.Strong));
			Assert.Equal(0f, info.CurrentHp);
			Assert.True(player.Entity.ActiveController is DeathController);
			Assert.False(hurtBox.gameObject.activeSelf);
			Runner.Execute("key D 30");
			Assert.True(player.Entity.ActiveController is DeathController);
			Assert.Equal(0f, info.HpPercentage);
			Assert.Equal("0 / " + info.MaxHp, hp.text);

			Assert.True(world.RunUntil(() => info.CurrentHp == info.MaxHp, 10), "no respawn");
			Assert.Equal(spawnX, player.transform.position.x, 1);
			Assert.True(hurtBox.gameObject.activeSelf);
			Assert.Equal(info.MaxHp + " / " + info.MaxHp, hp.text);
			Assert.True(world.RunUntil(() => player.Entity.Grounded && player.Entity.ActiveController is GroundController, 10), "not standing after the respawn");
		}
	}

	// Hunger and thirst fall over time and the HUD follows; spent stamina comes back after the cooldown.
	[Fact]
	public void BarsChangeOverTime()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			EntityInfo info = player.Entity.EntityInfo;
			float hunger = info.CurrentHunger, thirst = info.CurrentThirst;
			info.SpendStamina(30);
			float stamina = info.CurrentStamina;
			Runner.Execute("frames 30");
			Assert.Equal(stamina, info.CurrentStamina);
			Assert.True(world.RunUntil(() => info.CurrentStamina == info.MaxStamina, 10), "stamina never came back");
			Assert.True(world.RunUntil(() => info.CurrentHunger < hunger && info.CurrentThirst < thirst, 30), "hunger or thirst stayed");
			Assert.Equal(info.CurrentHunger + " / " + info.MaxHunger, Runner.Find<UnityEngine.UI.Text>("Hunger").text);
		}
	}

	// F11 toggles full screen, Ctrl+F9 the FPS counter, Ctrl+F10 the extra info, Ctrl+H the whole UI (off the
	// screen and back); the hotbar shows its key labels; the pointer over the attack shows its tooltip, over a hotbar
	// slot the item's.
	[Fact]
	public void HudTogglesAndKeyLabels()
	{
		using (TestWorld world = new TestWorld())
		{
			world.StartGame();
			GameManager manager = GameManager.Instance;
			Assert.Equal("1", Runner.Find<UnityEngine.UI.Text>("Hotkey1").text);
			Assert.Equal("0", Runner.Find<UnityEngine.UI.Text>("Hotkey10").text);

			bool full = Screen.fullScreen;
			Runner.Execute("key F11 1");
			Assert.NotEqual(full, Screen.fullScreen);

			Runner.Execute("hover Attack");
			Assert.Contains("TooltipText: Damage", TestWorld.Screen());
			Runner.Execute("hover Hotbar1");
			Runner.Execute("frames 5");
			Assert.DoesNotContain("TooltipText", TestWorld.Screen());
			Assert.Contains("DescriptionName: Stone Pickaxe", TestWorld.Screen());

			bool fps = manager.fpsHud.gameObject.activeSelf;
			Runner.Execute("down LeftControl");
			Runner.Execute("key F9 1");
			Assert.NotEqual(fps, manager.fpsHud.gameObject.activeSelf);
			Runner.Execute("key F10 1");
			Assert.True(manager.extraInfo.gameObject.activeSelf);
			Assert.Contains("Hotkey1: 1", TestWorld.Screen());
			Runner.Execute("key H 1");
			Assert.False(manager.GetComponentInChildren<Canvas>().enabled);
			Assert.DoesNotContain("Hotkey1: 1", TestWorld.Screen());
			Runner.Execute("key H 1");
			Runner.Execute("up LeftControl");
			Assert.Contains("Hotkey1: 1", TestWorld.Screen());
		}
	}

	// The backquote key opens the console, "admin" + Return turns admin mode on; J then digs at the mouse and T
	// pours water; F8 flies up through the air with W; F4 hides the player as a free camera and shows it again.
	[Fact]
	public void AdminConsoleKeysAndCheats()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			GameManager manager = GameManager.Instance;
			Runner.Execute("key BackQuote 1");
			Runner.Execute("type Command admin");
			Runner.Execute("key Return 1");
			Assert.True(manager.AdminMode);
			Assert.False(manager.commandLine.inputField.gameObject.activeSelf);

			Vector2i feet = Planet.Instance.GetPlanetCoordinates(player.transform.position);
			Vector2 target = Planet.Instance.GetWorldCoordinates(feet.x + 6, feet.y - 3);
			Runner.Execute("mouse " + target.x + " " + target.y);
			Runner.Execute("key J 1");
			Assert.Equal(BlockID.Air, Planet.Instance.GetBlock(feet.x + 6, feet.y - 3));
			Runner.Execute("key T 3");
			int water = 0;
			for (int x = feet.x + 4; x <= feet.x + 8; x++)
			{
				for (int y = feet.y - 5; y <= feet.y - 1; y++)
				{
					ChunkBlock cell = Planet.Instance.GetChunkBlock(x, y);
					water += Planet.Instance.GetLiquid(cell.chunk, cell.x, cell.y).mass;
				}
			}
			Assert.True(water > 0, "no water poured");

			float height = player.transform.position.y;
			Runner.Execute("key F8 1");
			Runner.Execute("key W 60");
			Assert.True(manager.flyMode);
			Assert.True(player.Entity.ActiveController is FlyCheatController);
			Assert.True(player.transform.position.y > height + 3f);
			Runner.Execute("key F8 1");

			MeshRenderer renderer = player.GetComponentInChildren<MeshRenderer>();
			Runner.Execute("key F4 1");
			Assert.True(player.Entity.ActiveController is CameraModeController);
			Assert.False(renderer.enabled);
			Runner.Execute("key F4 1");
			Assert.True(renderer.enabled);
		}
	}

	// Highest rise over the starting height of a jump with Space held (and pressed again in the air when twice),
	// landed again.
	static float JumpHeight(PlayerCharacter player, bool twice)
	{
		float y0 = player.transform.position.y, top = y0;
		bool left = false;
		for (int i = 0; i < 150 && !(left && player.Entity.Grounded); i++)
		{
			Input.SetKey(KeyCode.Space, i < 12 || twice && i >= 18 && i < 30);
			Runner.Execute("frames 1");
			top = Mathf.Max(top, player.transform.position.y);
			left |= !player.Entity.Grounded;
		}
		Input.SetKey(KeyCode.Space, false);
		Assert.True(left && player.Entity.Grounded, "never landed");
		Assert.Equal(y0, player.transform.position.y, 1);
		return top - y0;
	}

	// Splash particles in the scene.
	static int Splashes()
	{
		return All<Transform>().Count(t => t.name.Contains("WaterSplash") && t.gameObject.activeInHierarchy);
	}

	static T[] All<T>() where T : Object
	{
		return Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
	}

	// A hit on the player's hurt box shakes the camera from side to side for a moment (the hit's kick is only
	// downwards); then it settles back on the player.
	[Fact]
	public void AHitShakesTheCameraThenItSettles()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Transform camera = Camera.main.transform;
			Vector2 offset = camera.GetComponent<CameraTrack>().offset;
			System.Func<bool> onPlayer = () => Vector2.Distance(camera.position, (Vector2)player.transform.position + offset) < 0.001f;
			Assert.True(world.RunUntil(onPlayer), "the camera is not on the player");

			player.GetComponentInChildren<HurtBox>().Hit(DamageInfoFactory.Create(10, 10, DamageType.Physical, null, HitPower.Weak));
			float shake = 0f;
			for (int i = 0; i < 6; i++)
			{
				Runner.Execute("frames 1");
				shake = Mathf.Max(shake, Mathf.Abs(camera.position.x - player.transform.position.x - offset.x));
			}
			Assert.True(shake > 0.01f, "the camera did not shake");
			Assert.True(world.RunUntil(onPlayer), "the camera did not settle back on the player");
		}
	}
}
