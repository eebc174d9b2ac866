// Combat, creatures and NPCs: the player fights with a hammer and a bow, creatures die and drop loot, villagers talk,
// find their way and fight back, animals keep to their ways; a city monument founds a city and a nation.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EntityManager;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests
{
	// A bison the spawner brought to the grasslands is hit with the hammer (mouse on it, left button): it loses HP,
	// its damage number shows, and it charges, its horns hurt the player. Hammered to 0 HP it leaves the game's
	// creatures, drops 2-3 raw meat and is removed.
	[Fact]
	public void HammerHurtsABisonThatChargesBackAndDiesLeavingMeat()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			// Key 5 is pressed to take the item just added into the hand before any strike.
			MenuManager.Instance.Inventory.AddItem(ItemFactory.CreateFromID(5004), 1);
			Runner.Execute("key Alpha5");
			// The player lands 1 unit left of the leftmost grounded bison.
			Entity bison = Beside<BisonAI>(world, player, 1f);
			// the rest of its herd leaves, so the hammer kills only this one
			foreach (Entity other in Creatures<BisonAI>().Where(e => e != bison).ToArray())
				other.Despawn();
			// Holds the left button for 40 frames with the mouse on the bison's hurt box.
			Strike(bison, 40);
			Assert.True(bison.EntityInfo.CurrentHp < 60, "the hammer did not hurt the bison");
			Assert.Matches("Damage: [1-9]", TestWorld.Screen());
			// Nothing is pressed while waiting, so any HP the player loses here comes from the
			// bison.
			Assert.True(world.RunUntil(() => player.Entity.EntityInfo.CurrentHp < 100), "the bison never hit the player");

			// Counted before the kill, as pickups near the bison plus the inventory. The
			// difference below is then this bison's drop, even if some meat is picked up on the
			// spot.
			int meat = Pickups(5120, bison.TargetablePosition);
			// Step always returns true. It sits in the condition only to close in each round, so
			// Strike's HP, after 10 frames of hitting per round, decides.
			Assert.True(world.RunUntil(() => Step(player, bison) && Strike(bison, 10) <= 0), "the bison did not die");
			// Checked at once after the killing round: the entity leaves the list before its
			// object is gone.
			Assert.DoesNotContain(bison, GameManager.Instance.Entities);
			Assert.InRange(Pickups(5120, bison.TargetablePosition) - meat, 2, 3);
			// Under Unity's equality a destroyed object compares equal to null, though the
			// reference is still held.
			Assert.True(world.RunUntil(() => bison == null), "the dead bison was never removed");
		}
	}

	// The bow in hand and arrows clicked into the slot beside it: the left button held and released shoots an arrow
	// from the slot toward the mouse, up when it is 3 units above the player, down when below; key 1 pressed while the
	// bow is drawn leaves it in hand, and it shoots on (the release threw and the bow stayed unloaded); arrows hurt a
	// bison put on a ledge 2 units higher, out of a level shot's line (and it charges back, so it comes last).
	[Fact]
	public void BowShootsAnArrowThatHurtsABison()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Inventory inventory = MenuManager.Instance.Inventory;
			Runner.Execute("key V");
			Runner.Execute("click Hotbar4");
			Runner.Execute("click SecondaryHotbar3");
			Runner.Execute("key V");
			Runner.Execute("key Alpha3");
			Entity bison = Beside<BisonAI>(world, player, 1f);
			Vector2i feet = TestWorld.Flatten(player, 16);
			Runner.Execute("frames 120"); // the camera comes over the player
			// Shoot aims 3 to the left. A rise of more than half a unit in the 5 measured frames
			// counts as up, and less than -0.5 as down.
			Assert.True(Shoot(player, 3f) > 0.5f, "the arrow did not fly up");
			Assert.True(Shoot(player, -3f) < -0.5f, "the arrow did not fly down");
			// The bow is drawn for 40 frames and key 1 is pressed while it is drawn. The button
			// then goes up with the other slot selected, and 60 frames later key 3 takes the bow
			// back.
			Runner.Execute("down Mouse0");
			Runner.Execute("frames 40");
			Runner.Execute("key Alpha1");
			Runner.Execute("up Mouse0");
			Runner.Execute("frames 60");
			Runner.Execute("key Alpha3");
			Assert.True(Shoot(player, 3f) > 0.5f, "the bow no longer shoots");
			// Stone over the columns 6 to 16 cells right of his feet, 4 rows up from them, makes
			// the ledge.
			for (int x = feet.x + 6; x <= feet.x + 16; x++)
				for (int y = feet.y; y < feet.y + 4; y++)
					Planet.Instance.SetBlock(x, y, BlockID.Stone, false, true);
			// 5.5 to the right of the player and 2.5 up, over that stone.
			bison.transform.position = player.transform.position + new Vector3(5.5f, 2.5f, 0f);
			// Here Strike aims the bow: the mouse is on the bison and the button is held 60
			// frames, then released, which is a shot at it. RunUntil repeats this until the
			// bison's HP falls below 60.
			Assert.True(world.RunUntil(() => Strike(bison, 60) < 60, 30), "no arrow hurt the bison");
			// Arrows were spent from the third secondary slot (index 2), and the range bounds the
			// count on both sides.
			Assert.InRange(inventory.secondaryHotbarSlots[2].ItemStack.Quantity, 20, 27);
		}
	}

	// In the tundra a mammoth the spawner brought, hit with the hammer, turns on the player; as he runs off it takes a
	// stone in its trunk and throws it at him, and standing after the throw it plays its idle (the throw stayed on).
	// From 14 away, out of the stone's reach at its speed, it throws it half as fast again.
	[Fact]
	public void HurtMammothThrowsAStoneAtThePlayer()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			MenuManager.Instance.Inventory.AddItem(ItemFactory.CreateFromID(5004), 1);
			Runner.Execute("key Alpha5");
			FlyToTheTundra(world, player);
			Runner.Execute("down Tab");
			Entity mammoth = Beside<MammothAI>(world, player, 1f);
			TestWorld.Flatten(player, 32);
			// Hits go on in 5-frame strikes while the mammoth lives, until it is aggressive.
			Assert.True(world.RunUntil(() => Step(player, mammoth) && Strike(mammoth, 5) > 0 && mammoth.GetComponent<MammothAI>().IsAgressive, 20), "the hammer did not turn the mammoth");
			Runner.Execute("down A");
			// The result is not asserted, because this run only puts distance between them before
			// the wait for a throw.
			world.RunUntil(() => mammoth.transform.position.x - player.transform.position.x > 7f, 10);
			Runner.Execute("up A");
			Runner.Execute("up Tab");
			// Any ThrowProjectile in the scene counts as the first throw.
			Assert.True(world.RunUntil(() => Object.FindObjectOfType<ThrowProjectile>() != null, 30), "no stone thrown");
			Assert.True(world.RunUntil(() => mammoth.AnimationState == EntityManager.AnimationState.Idle, 10), "the mammoth did not stand");
			// The state and the animation played on track 1 must agree.
			Assert.Equal("idle", mammoth.GetComponentInChildren<SkeletonAnimation>().state.GetCurrent(1).Animation.Name);
			Assert.True(world.RunUntil(() => player.Entity.EntityInfo.CurrentHp < 100, 30), "the mammoth never hurt the player");
			Runner.Execute("down A");
			Assert.True(world.RunUntil(() => mammoth.transform.position.x - player.transform.position.x > 14f, 10), "the player could not run off");
			Runner.Execute("up A");
			// Stones present now are left out, so only one from the second throw counts. A
			// kinematic body is taken as still held, and a moving one as thrown.
			Object[] held = Object.FindObjectsOfType(typeof(ThrowProjectile));
			Rigidbody2D stone = null;
			Assert.True(world.RunUntil(() => (stone = Object.FindObjectsOfType(typeof(ThrowProjectile)).Except(held).Select(t => ((ThrowProjectile)t).GetComponent<Rigidbody2D>()).FirstOrDefault(b => !b.isKinematic)) != null, 20), "no stone thrown from afar");
			Assert.True(stone.velocity.magnitude > 15f, "the stone left at " + stone.velocity.magnitude);
		}
	}

	// A bear the spawner brought near the player flying over the tundra has him in sight: it turns aggressive, comes at
	// him and strikes. A weak hit during a strike that does not hurt it (two in three) leaves it free after the strike
	// (it stayed in the strike).
	[Fact]
	public void BearAttacksThePlayerOnSight()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			FlyToTheTundra(world, player);
			// on, till one comes (bears are rare)
			Runner.Execute("down D");
			Assert.True(world.RunUntil(() => Creatures<BearAI>().Any(e => e.Grounded), 180), "no bear");
			Runner.Execute("up D");
			Entity bear = Beside<BearAI>(world, player, 4f);
			Assert.True(world.RunUntil(() => bear.GetComponent<BearAI>().CurrentState == BearAI.State.Agressive, 30), "the bear did not see the player");
			Assert.True(world.RunUntil(() => player.Entity.EntityInfo.CurrentHp < 100, 30), "the bear never hit the player");
			// Each hit refills the player's bars, so the strikes below cannot kill him.
			player.Entity.Damaged += (sender, args) => player.Entity.EntityInfo.FillBars();
			HurtBox box = bear.GetComponentInChildren<HurtBox>();
			// Each round during a strike lands a weak hit of 1 damage. The wait ends at the first
			// hit after which the bear is still in its strike, the case the next assert is about.
			Assert.True(world.RunUntil(() =>
			{
				if (!(bear.ActiveController is MobAttackController))
					return false;
				box.Hit(DamageInfoFactory.Create(1, 1, DamageType.Physical, player.Entity, HitPower.Weak, null));
				return bear.ActiveController is MobAttackController;
			}, 60), "no hit during a strike");
			// The bear must then leave that strike soon after.
			Assert.True(world.RunUntil(() => !(bear.ActiveController is MobAttackController), 2), "the bear stayed in its strike");
		}
	}

	// Before any dialogue its options are hidden: a click on one finds no button. A villager of village1 says a line
	// in a speech bubble when the player comes into his sight; E on him opens his dialogue, an option leads to the
	// next dialogue and "Goodbye" closes it: its texts and options are gone.
	[Fact]
	public void VillagerSpeaksAndTalks()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Runner.Execute("click Option2");
			Assert.Null(Runner.Find<Button>("Option2"));
			Entity villager = Visit(world, player, "village1")[0];
			NPC npc = villager.GetComponent<NPC>();
			// above his sight for the 30 s he keeps between lines (he may have seen the player land), then down onto him
			// (walking up to him, walls stopped the player)
			GameManager.Instance.flyMode = true;
			player.transform.position += new Vector3(0f, 12f, 0f);
			Runner.Execute("frames 1800");
			player.transform.position = villager.transform.position + new Vector3(0f, 12f, 0f);
			Assert.True(world.Land(player), "the player did not land again");
			// Step closes in on the villager each round while waiting for the bubble.
			Assert.True(world.RunUntil(() => Step(player, villager) && npc.SpeechBubble != null, 20), "no speech bubble");

			Assert.True(Talk(world, player, villager), "the villager died or turned hostile");
			// These are the exact texts of the villager's first dialogue and of the one Option1
			// leads to.
			Assert.Equal("Hello, Villager here. What do you want?", Runner.Find<Text>("DialogueText").text);
			Runner.Execute("click Option1");
			Assert.Equal("Fine, thank you. The harvest was good this year.", Runner.Find<Text>("DialogueText").text);
			Runner.Execute("click OptionClose");
			Assert.False(DialogueManager.Instance.IsDialogueOpen());
			Assert.DoesNotContain("DialogueText", TestWorld.Screen());
			Assert.Null(Runner.Find<Button>("Option2"));
		}
	}

	// The two villagers of village1, both asked "Fight me!", chase the player while he runs (Tab) to and fro on
	// levelled ground; each of his moves asks them for a new path, none is followed past its end (that threw about
	// every ten seconds), and they reach him and strike.
	[Fact]
	public void AngryVillagersChaseThePlayerOnFreshPaths()
	{
		// Log collects what the game logs during the run. The asserts at the end read it after the
		// world is disposed.
		string log = TestWorld.Log(() =>
		{
			using (TestWorld world = new TestWorld())
			{
				PlayerCharacter player = world.StartGame();
				bool hit = false;
				// healed after each hit, he lives through the chase (and is not sent back to the spawn point)
				player.Entity.Damaged += (sender, args) =>
				{
					hit = true;
					player.Entity.EntityInfo.FillBars();
				};
				foreach (Entity villager in Visit(world, player, "village1"))
				{
					// one that died or joined the fight has no dialogue
					if (Talk(world, player, villager))
						Runner.Execute("click Option2");
				}
				TestWorld.Flatten(player, 24); // no pit in the village's ground that they can't reach him in
				// Reset here, so hits taken during the talks do not count for the chase.
				hit = false;
				Runner.Execute("down Tab");
				// Twelve moves of 100 frames, right and left in turn: 1200 frames with six turns
				// each way, each giving their paths a new target.
				for (int i = 0; i < 12; i++)
					Runner.Execute(i % 2 == 0 ? "key D 100" : "key A 100");
				Runner.Execute("up Tab");
				Assert.True(world.RunUntil(() => hit, 30), "the villagers never hit the player");
			}
		});
		Assert.DoesNotContain("pathindex", log);
		Assert.DoesNotContain("Exception:", log);
	}

	// The villagers the map editor put in village1 and village2 stand in them, not despawned for being far like the
	// wildlife: village1's come with its chunks 69 units away, go and return with them as the player flies (over
	// unloaded land) to village2 and back, and after a save and continue; a bison left behind is gone.
	[Fact]
	public void VillagersStayInTheirVillages()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Vector2 village1 = Village("village1"), village2 = Village("village2");
			Entity bison = Beside<BisonAI>(world, player, 3f);
			GameManager.Instance.flyMode = true;
			// 69 units left of village1 and 20 up, the distance at which its chunks come in.
			player.transform.position = village1 + new Vector2(-69f, 20f);
			// They must be within 3 to the side at first, and still within 40 after 150 frames.
			Assert.True(world.RunUntil(() => Villagers(village1, 3f) == 2, 30), "no villagers in village1");
			Runner.Execute("frames 150");
			Assert.Equal(2, Villagers(village1, 40f));

			player.transform.position = village2 + new Vector2(-8f, 10f);
			// !bison is true once the bison is destroyed (Unity's bool conversion), so this checks
			// that the bison left behind is gone.
			Assert.True(world.RunUntil(() => Villagers(village2, 3f) == 2 && Villagers(village1, 40f) == 0 && !bison, 20), "no villagers in village2, or the bison stayed");
			player.transform.position = village1 + new Vector2(-8f, 10f);
			Assert.True(world.RunUntil(() => Villagers(village1, 40f) == 2, 20), "the villagers did not come back");

			Runner.Execute("key Escape");
			Runner.Execute("key Escape");
			Runner.Execute("click SaveAndQuit");
			Assert.True(world.RunUntil(() => MainMenuManager.Instance != null, 30), "no menu after save and quit");
			world.Start("Region");
			// GameManager.isActive makes the wait hold off counting until the game runs again.
			Assert.True(world.RunUntil(() => GameManager.isActive && Villagers(village1, 40f) == 2), "no villagers after continuing");
		}
	}

	// A vulture nest the player places on the grasslands (where no vultures live) brings vultures beside it once he is
	// out of its sight (the map editor put one into the desert village); they fly about and land to peck at the
	// ground; a deadly hit brings one down: out of the game's creatures, then removed. In the desert, far from its
	// village, they come by themselves (the player flies there and lands once the land under him is loaded).
	[Fact]
	public void VulturesComeToTheNestAndToTheDesertFlyPeckAndDie()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Misc item = (Misc)ItemFactory.CreateFromID(5220);
			MenuManager.Instance.Inventory.AddItem(item, 1);
			Runner.Execute("key Alpha5");
			TestWorld.Flatten(player, 6);
			Vector2 nest = TestWorld.Place(player, item, 2);
			// 40 right and 10 up, out of the nest's sight, so vultures may come.
			player.transform.position += new Vector3(40f, 10f, 0f);
			Assert.True(world.RunUntil(() => Creatures<VultureAI>().Any(e => Vector2.Distance(e.transform.position, nest) < 2f), 30), "no vulture at the nest");
			// The flags accumulate across frames and vultures, so flying and pecking need not
			// happen at the same time or by the same bird.
			bool flew = false, pecked = false;
			Assert.True(world.RunUntil(() =>
			{
				foreach (Entity e in Creatures<VultureAI>())
				{
					flew |= !e.Grounded && e.ActiveController is FlyController && e.Velocity.x != 0f;
					pecked |= e.ActiveController is PeckingController && e.AnimationState == EntityManager.AnimationState.Peck;
				}
				return flew && pecked;
			}, 60), "vultures: flew " + flew + ", pecked " + pecked);

			Entity vulture = Creatures<VultureAI>().First();
			// A strong hit of 100 damage. The assert just after shows the vulture leaves the
			// creatures at once.
			vulture.GetComponentInChildren<HurtBox>().Hit(DamageInfoFactory.Create(100, 100, DamageType.Physical, player.Entity, HitPower.Strong, null));
			Assert.DoesNotContain(vulture, GameManager.Instance.Entities);
			Assert.True(world.RunUntil(() => vulture == null), "the dead vulture was never removed");

			GameManager.Instance.flyMode = true;
			// A position in the desert. Fly mode stays on so that Land can wait for the ground
			// there.
			player.transform.position = new Vector2(1775f, 1015f);
			Assert.True(world.Land(player), "the player did not land in the desert");
			Assert.True(world.RunUntil(() => Creatures<VultureAI>().Any(e => e.transform.position.x < 1850f), 90), "no vulture in the desert");
		}
	}

	// Flying 60 units over the start (admin F8, W held), above the land loaded around him, the game goes on answering
	// (the spawner stepped down into land not loaded without end); back on the ground and walking, creatures come.
	[Fact]
	public void SpawnerSkipsLandNotLoadedUnderAFlyingPlayer()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			// Height at the start, to measure the 60 units of climb from.
			float ground = player.transform.position.y;
			Runner.Execute("key Escape");
			TestWorld.Admin("key F8;down W");
			Assert.True(world.RunUntil(() => player.transform.position.y > ground + 60f, 30), "the player did not fly up");
			Runner.Execute("up W");
			// Frames run on a background thread, so a hung frame loop fails the 60 000 ms Join
			// instead of blocking the test. Being a background thread, it does not keep the
			// process alive.
			Thread flight = new Thread(() => Runner.Execute("frames 1000")) { IsBackground = true };
			flight.Start();
			Assert.True(flight.Join(60000), "the game stopped answering");
			// Entities existing now are left out, so only a newly spawned one counts. The player
			// is excluded below.
			List<Entity> before = GameManager.Instance.Entities.ToList();
			Runner.Execute("key F8");
			Assert.True(world.RunUntil(() => player.Entity.Grounded, 30), "the player did not land");
			Runner.Execute("down D");
			Assert.True(world.RunUntil(() => GameManager.Instance.Entities.Any(e => !before.Contains(e) && e.Grounded && !e.GetComponent<PlayerCharacter>()), 60), "no creature spawned");
			Runner.Execute("up D");
		}
	}

	// A city monument placed beside the player asks for the names; a short name is refused (its message goes off the
	// screen when it expires), good names found the city and the player's nation (saved to nations.nt); E on the
	// monument then opens the city's window. The windows' titles are texts, not their keys. A second monument founds
	// a second city of that nation (refused as an existing nation, then its save threw on the closed file).
	[Fact]
	public void CityMonumentFoundsACityAndANationAndOpensTheCityWindow()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Misc monument = (Misc)ItemFactory.CreateFromID(5204);
			MenuManager.Instance.Inventory.AddItem(monument, 2);
			Runner.Execute("key Alpha5");
			Vector2 cell = TestWorld.Place(player, monument, 2);
			// "Ro", two letters, is the short name that gets refused.
			Runner.Execute("type CityName Ro");
			Runner.Execute("type NationName Latium");
			Runner.Execute("click Create");
			Assert.Contains("createCity Title: Found a City", TestWorld.Screen());
			Assert.Contains(": Invalid city name", TestWorld.Screen());
			// Waits up to 10 for the message to leave the screen.
			Assert.True(world.RunUntil(() => !TestWorld.Screen().Contains("Invalid city name"), 10), "the message stays on the screen");

			Runner.Execute("type CityName Rome");
			Runner.Execute("click Create");
			Assert.Equal("Latium", GameManager.Instance.GetNation("Latium").GetCity("Rome").nationName);
			Assert.True(File.Exists(world.Path("Save", "test", "nations.nt")));
			// Puts the mouse on the monument's cell, so E opens its window.
			Runner.Execute("mouse " + cell.x + " " + cell.y);
			Runner.Execute("key E");
			Assert.Contains("city Title: City", TestWorld.Screen());

			Runner.Execute("key Alpha5");
			// The nation name is not typed again, yet Veii must join Latium.
			TestWorld.Place(player, monument, 6);
			Runner.Execute("type CityName Veii");
			Runner.Execute("click Create");
			Assert.NotNull(GameManager.Instance.GetNation("Latium").GetCity("Veii"));
		}
	}

	// The creatures of the game with that AI
	static IEnumerable<Entity> Creatures<T>() where T : Component
	{
		// Lazy, so it is evaluated again at each use and callers see the current entities. Unity's
		// bool conversion drops those without T. Callers that change the set while walking it,
		// like the herd despawn, copy it with ToArray first.
		return GameManager.Instance.Entities.Where(e => e.GetComponent<T>());
	}

	// Flies (admin F8, Tab and D held) to the tundra.
	static void FlyToTheTundra(TestWorld world, PlayerCharacter player)
	{
		Runner.Execute("key Escape");
		TestWorld.Admin("key F8;down Tab;down D");
		Assert.True(world.RunUntil(() => player.transform.position.x > 2640f), "the player did not fly to the tundra");
		Runner.Execute("up D");
		Runner.Execute("up Tab");
	}

	// Waits for the spawner to bring a creature with that AI and puts the player dx to its left, where a user would
	// have walked to; the player lands there once the land under him is loaded.
	static Entity Beside<T>(TestWorld world, PlayerCharacter player, float dx) where T : Component
	{
		Assert.True(world.RunUntil(() => Creatures<T>().Any(e => e.Grounded), 60), "no " + typeof(T).Name);
		// Takes the leftmost grounded one. The player goes dx to its left and 1 up, from where he
		// lands.
		Entity creature = Creatures<T>().Where(e => e.Grounded).OrderBy(e => e.transform.position.x).First();
		GameManager.Instance.flyMode = true;
		player.transform.position = creature.transform.position + new Vector3(-dx, 1f, 0f);
		Assert.True(world.Land(player), "the player did not land beside the " + typeof(T).Name);
		return creature;
	}

	// Flies to the village (over land not loaded yet) and lands beside it once its two villagers and the land under him
	// are there.
	static Entity[] Visit(TestWorld world, PlayerCharacter player, string name)
	{
		Vector2 village = Village(name);
		GameManager.Instance.flyMode = true;
		// 16 left of the village and 4 up.
		player.transform.position = village + new Vector2(-16f, 4f);
		Assert.True(world.RunUntil(() => Villagers(village, 6f) == 2, 30), "no villagers in " + name);
		Assert.True(world.Land(player), "the player did not land in " + name);
		// The same 6-unit band as the wait, measured along x only.
		return Creatures<NPC>().Where(e => Mathf.Abs(e.transform.position.x - village.x) <= 6f).ToArray();
	}

	static Vector2 Village(string name)
	{
		return Planet.Instance.maps.Single(m => m.name == name).location * 0.5f;
	}

	// The villagers at most distance to the side of the point
	static int Villagers(Vector2 at, float distance)
	{
		// Only the horizontal distance counts; height is ignored.
		return Creatures<NPC>().Count(e => Mathf.Abs(e.transform.position.x - at.x) <= distance);
	}

	// A few steps towards the creature (D or A)
	static bool Step(PlayerCharacter player, Entity creature)
	{
		Runner.Execute(creature.transform.position.x > player.transform.position.x ? "key D 5" : "key A 5");
		// Always true, so it can sit inside RunUntil conditions joined with &&.
		return true;
	}

	// Stands where the villager stands and presses E on him; false when he died or joined a fight (the wildlife's or
	// another villager's) before.
	static bool Talk(TestWorld world, PlayerCharacter player, Entity villager)
	{
		// !villager is true for a destroyed villager as well as for null.
		if (!villager || villager.GetComponent<HumanAI>().CurrentState == HumanAI.State.Agressive)
			return false;
		player.transform.position = villager.transform.position;
		// E again, as a user would, while the camera still comes after the player and the mouse misses him
		Assert.True(world.RunUntil(() =>
		{
			// Zero frames moves the mouse onto his hurt box without a press, so that E finds him.
			Strike(villager, 0);
			Runner.Execute("key E");
			return DialogueManager.Instance.IsDialogueOpen();
		}, 2), "no dialogue");
		return true;
	}

	// The mouse on the middle of the creature's body (its hurt box), the left button held for that many frames; its HP
	// after it.
	static int Strike(Entity creature, int frames)
	{
		HurtBox box = creature.GetComponentInChildren<HurtBox>();
		// Without a hurt box nothing is aimed or pressed.
		if (!box)
			return creature.EntityInfo.CurrentHp;
		// The centre of the hurt box's collider bounds, in world units.
		Vector2 at = box.GetComponent<Collider2D>().bounds.center;
		Runner.Execute("mouse " + at.x + " " + at.y);
		if (frames > 0)
			Runner.Execute("key Mouse0 " + frames);
		return creature.EntityInfo.CurrentHp;
	}

	// The item's loose pickups within 3 of the point (another creature's drop farther off is not counted) and its count
	// in the inventory
	static int Pickups(int id, Vector2 near)
	{
		Inventory inventory = MenuManager.Instance.Inventory;
		// Loose pickups within 3 of the point plus the stacks in all three slot groups. Empty
		// stacks are skipped.
		return Object.FindObjectsOfType(typeof(Pickup)).Cast<Pickup>()
			.Count(p => p.Item != null && p.Item.id == id && Vector2.Distance(p.transform.position, near) < 3f)
			+ inventory.slots.Cast<ItemSlot>().Concat(inventory.hotbarSlots).Concat(inventory.secondaryHotbarSlots)
			.Select(s => s.ItemStack).Where(s => s && s.Item.id == id).Sum(s => s.Quantity);
	}

	// The bow drawn with the mouse dy above the player and 3 to its left, released: how far the arrow rose in 5 frames.
	static float Shoot(PlayerCharacter player, float dy)
	{
		Vector3 at = player.transform.position;
		Runner.Execute("mouse " + (at.x - 3f) + " " + (at.y + dy));
		Runner.Execute("down Mouse0");
		Runner.Execute("frames 40");
		// Taken before release, when the arrow not yet fired is the one on the bow.
		Transform arrow = Object.FindObjectsOfType(typeof(Arrow)).Cast<Arrow>().First(a => !a.Fired).transform;
		Runner.Execute("up Mouse0");
		// Two frames after release let the arrow leave, then its rise over 5 frames is measured.
		// Positive is up.
		Runner.Execute("frames 2");
		at = arrow.position;
		Runner.Execute("frames 5");
		dy = arrow.position.y - at.y;
		Runner.Execute("frames 30"); // the bow reloads
		return dy;
	}
}
