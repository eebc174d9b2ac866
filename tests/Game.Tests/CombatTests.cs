// Combat, creatures and NPCs: the player fights with a hammer and a bow, creatures die and drop loot, villagers talk,
// find their way and fight back, animals keep to their ways; a city monument founds a city and a nation.
using System;
using System.IO;
using System.Linq;
using EntityManager;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests
{
	// A hammer swing at a bison (mouse on it, left button held) takes its HP and turns it aggressive:
	// it charges and its horns hurt the player. At 0 HP it leaves the game's list of creatures, drops 2-3 raw meat
	// and is destroyed after its death animation.
	[Fact]
	public void HammerHurtsABisonThatChargesBackAndDiesLeavingMeat()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Inventory inventory = (Inventory)MenuManager.Instance.GetWindow("Inventory");
			inventory.AddItem(ItemFactory.CreateFromID(5004), 1);
			Runner.Execute("key Alpha5");
			TestWorld.Flatten(player, 12);
			Entity bison = Spawn(2, player, 0.9f);

			MouseOn(bison);
			Runner.Execute("key Mouse0 40");
			Assert.True(bison.EntityInfo.CurrentHp < 60, "the hammer did not hurt the bison");
			Assert.True(bison.GetComponent<BisonAI>().isAgressive, "the bison did not turn aggressive");
			Assert.True(world.RunUntil(() => player.Entity.EntityInfo.CurrentHp < 100), "the bison never hit the player");

			int meat = Pickups(5120);
			bison.GetComponentInChildren<HurtBox>().Hit(DamageInfoFactory.Create(500, 500, DamageType.Physical, player.Entity, HitPower.Strong, null));
			Assert.True(bison.EntityInfo.CurrentHp <= 0);
			Assert.DoesNotContain(bison, GameManager.Instance.Entities);
			Assert.InRange(Pickups(5120) - meat, 2, 3);
			Assert.True(world.RunUntil(() => bison == null), "the dead bison was never removed");
		}
	}

	// With the bow in hand and arrows in the slot beside it, holding and releasing the left button at a bison
	// shoots one arrow that hurts it. (The stand-in's Spine bones do not aim the bow: the arrow leaves level from the
	// player's feet, so the bison stands still close by.)
	[Fact]
	public void BowShootsAnArrowThatHurtsTheCreatureItHits()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Inventory inventory = (Inventory)MenuManager.Instance.GetWindow("Inventory");
			ItemStack arrows = inventory.hotbarSlots[3].ItemStack;
			arrows.transform.SetParent(inventory.secondaryHotbarSlots[2].transform);
			MenuManager.Instance.ItemChanged();
			Runner.Execute("key Alpha3");
			TestWorld.Flatten(player, 12);
			Entity bison = Spawn(2, player, 0.9f, true);

			MouseOn(bison);
			Runner.Execute("key Mouse0 60");
			Assert.Equal(29, arrows.Quantity);
			Assert.True(world.RunUntil(() => bison.EntityInfo.CurrentHp < 60), "the arrow did not hurt the bison");
		}
	}

	// A villager says a line in a speech bubble when the player comes into his sight; E on him opens his
	// dialogue, an option leads to the next dialogue, "Goodbye" closes it and "Fight me!" makes him follow the player
	// who steps back and strike him. Another villager walks off along a path the path-finder thread found over the blocks.
	[Fact]
	public void VillagersSpeakTalkFightAndWalkByPathFinding()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Entity walker = Spawn(1, player, -1.5f);
			Vector3 from = walker.transform.position;
			Entity villager = Spawn(1, player, 9f);
			NPC npc = villager.GetComponent<NPC>();
			Runner.Execute("frames 60");

			Assert.True(Walk(world, player, villager, 7f), "the villager is out of reach");
			Assert.True(world.RunUntil(() => npc.SpeechBubble != null), "no speech bubble");
			Assert.True(Walk(world, player, villager, 1.5f), "the villager is out of reach");

			MouseOn(villager);
			Runner.Execute("key E");
			Assert.True(npc.inDialogue);
			Assert.Equal("Hello, Villager here. What do you want?", Runner.Find<Text>("DialogueText").text);
			Runner.Execute("click Option1");
			Assert.Equal("Fine, thank you. The harvest was good this year.", Runner.Find<Text>("DialogueText").text);
			Runner.Execute("click OptionClose");
			Assert.False(npc.inDialogue);
			Assert.False(DialogueManager.Instance.IsDialogueOpen());

			MouseOn(villager);
			Runner.Execute("key E");
			Runner.Execute("click Option2");
			Assert.Equal(HumanAI.State.Agressive, villager.GetComponent<HumanAI>().CurrentState);
			Runner.Execute(villager.transform.position.x > player.transform.position.x ? "key A 40" : "key D 40");
			Assert.True(world.RunUntil(() => player.Entity.EntityInfo.CurrentHp < 100), "the villager never hit the player");

			Assert.True(world.RunUntil(() => Mathf.Abs(walker.transform.position.x - from.x) > 2f), "the other villager never walked");
		}
	}

	// Two villagers hurt by the player chase him for half a minute while he runs (Tab) to and fro over the uneven
	// ground; each of his moves asks them for a new path, and none is followed past its end (that threw about every ten
	// seconds).
	[Fact]
	public void AngryVillagersChaseThePlayerOnFreshPaths()
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(TextWriter.Synchronized(log));
		try
		{
			using (TestWorld world = new TestWorld())
			{
				PlayerCharacter player = world.StartGame();
				Entity[] villagers = { Spawn(1, player, 5f), Spawn(1, player, -5f) };
				Runner.Execute("frames 40");
				foreach (Entity villager in villagers)
					villager.GetComponentInChildren<HurtBox>().Hit(DamageInfoFactory.Create(1, 1, DamageType.Physical, player.Entity, HitPower.Weak, null));
				Runner.Execute("down Tab");
				for (int i = 0; i < 15; i++)
					Runner.Execute(i % 2 == 0 ? "key D 120" : "key A 120");
				Runner.Execute("up Tab");
			}
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.DoesNotContain("pathindex", log.ToString());
		Assert.DoesNotContain("Exception:", log.ToString());
	}

	// The villagers the map editor put in village1 and village2 stand in them, not despawned for being far like
	// wildlife: village1's come with its chunks 69 units away, go and return with them as the player flies (over
	// unloaded land) to village2 and back, and after a save and continue.
	[Fact]
	public void VillagersStayInTheirVillages()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Vector2 village1 = Village("village1"), village2 = Village("village2");
			player.transform.position = village1 + new Vector2(-69f, 20f);
			Assert.True(world.RunUntil(() => Villagers(village1, 3f) == 2, 30), "no villagers in village1");
			Runner.Execute("frames 150");
			Assert.Equal(2, Villagers(village1, 40f));

			GameManager.Instance.flyMode = true;
			player.transform.position = village2 + new Vector2(-8f, 10f);
			Assert.True(world.RunUntil(() => Villagers(village2, 3f) == 2 && Villagers(village1, 40f) == 0, 20), "no villagers in village2");
			player.transform.position = village1 + new Vector2(-8f, 10f);
			Assert.True(world.RunUntil(() => Villagers(village1, 40f) == 2, 20), "the villagers did not come back");

			Runner.Execute("click ControlsClose");
			Runner.Execute("key Escape");
			Runner.Execute("click SaveAndQuit");
			Assert.True(world.RunUntil(() => MainMenuManager.Instance != null, 30), "no menu after save and quit");
			world.Start("Region");
			Assert.True(world.RunUntil(() => GameManager.isActive && GameManager.Instance.player != null), "no player");
			Assert.True(world.RunUntil(() => Villagers(village1, 40f) == 2, 20), "no villagers after continuing");
		}
	}

	// A vulture nest the player places on the grasslands (where no vultures live) brings vultures
	// beside it once he is out of its sight (the map editor put one into the desert village); they fly about and land
	// to peck at the ground; a deadly hit brings one down: out of the game's creatures, then removed. In the desert,
	// far from its village, they come by themselves.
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
			player.transform.position += new Vector3(40f, 10f, 0f);
			Assert.True(world.RunUntil(() => Vultures().Any(e => Vector2.Distance(e.transform.position, nest) < 2f), 30), "no vulture at the nest");
			Assert.Contains(MapEditor.Map.LoadMap(world.Path("Maps", "DesertVillage.roamap")).Values, c => c.item != null && (c.item[0] | c.item[1] << 8) == 5220);
			bool flew = false, pecked = false;
			Assert.True(world.RunUntil(() =>
			{
				foreach (Entity e in Vultures())
				{
					flew |= !e.Grounded && e.ActiveController is FlyController && e.Velocity.x != 0f;
					pecked |= e.ActiveController is PeckingController && e.AnimationState == EntityManager.AnimationState.Peck;
				}
				return flew && pecked;
			}, 60), "vultures: flew " + flew + ", pecked " + pecked);

			Entity vulture = Vultures().First();
			vulture.GetComponentInChildren<HurtBox>().Hit(DamageInfoFactory.Create(100, 100, DamageType.Physical, player.Entity, HitPower.Strong, null));
			Assert.True(vulture.ActiveController is FlierDeathController);
			Assert.DoesNotContain(vulture, GameManager.Instance.Entities);
			Assert.True(world.RunUntil(() => vulture == null), "the dead vulture was never removed");

			player.transform.position = new Vector2(1775f, 1015f);
			Assert.True(world.RunUntil(() => Vultures().Any(e => e.transform.position.x < 1850f), 60), "no vulture in the desert");
		}
	}

	static System.Collections.Generic.IEnumerable<Entity> Vultures()
	{
		return GameManager.Instance.Entities.Where(e => e.GetComponent<VultureAI>());
	}

	static Vector2 Village(string name)
	{
		return Planet.Instance.maps.Single(m => m.name == name).location * 0.5f;
	}

	// The villagers at most `distance` to the side of the point
	static int Villagers(Vector2 at, float distance)
	{
		return GameManager.Instance.Entities.Count(e => e.GetComponent<NPC>() && Mathf.Abs(e.transform.position.x - at.x) <= distance);
	}

	// A bear that has the player in sight turns aggressive, comes at him and strikes.
	[Fact]
	public void BearAttacksThePlayerOnSight()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			TestWorld.Flatten(player, 12);
			Entity bear = Spawn(3, player, 1.5f);
			BearAI ai = bear.GetComponent<BearAI>();
			Assert.Equal(BearAI.State.Agressive, ai.CurrentState);
			Assert.True(world.RunUntil(() => player.Entity.EntityInfo.CurrentHp < 100), "the bear never hit the player");
		}
	}

	// A city monument placed beside the player asks for the names; a short name is refused (its message goes
	// off the screen when it expires), good names found the city and the player's nation (saved to nations.nt); E on the
	// monument then opens the city's window. The windows' titles are texts, not their keys.
	[Fact]
	public void CityMonumentFoundsACityAndANationAndOpensTheCityWindow()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Inventory inventory = (Inventory)MenuManager.Instance.GetWindow("Inventory");
			Misc monument = (Misc)ItemFactory.CreateFromID(5204);
			inventory.AddItem(monument, 1);
			Runner.Execute("key Alpha5");
			Vector2 cell = TestWorld.Place(player, monument, 2);
			Runner.Execute("frames 2");
			Window create = MenuManager.Instance.GetWindow("createCity");
			Assert.True(create.isOpen, "no create city window");

			Runner.Execute("type CityName Ro");
			Runner.Execute("type NationName Latium");
			Runner.Execute("click Create");
			Assert.True(create.isOpen);
			Assert.Empty(GameManager.Instance.nations);
			Assert.Contains("createCity Title: Found a City", TestWorld.Screen());
			Assert.Contains(": Invalid city name", TestWorld.Screen());
			Assert.True(world.RunUntil(() => !TestWorld.Screen().Contains("Invalid city name"), 10), "the message stays on the screen");

			Runner.Execute("type CityName Rome");
			Runner.Execute("click Create");
			Assert.False(create.isOpen);
			Assert.Equal("Latium", player.nationName);
			Assert.Equal("Latium", GameManager.Instance.GetNation("Latium").GetCity("Rome").nationName);
			Assert.True(File.Exists(world.Path("Save", "test", "nations.nt")));

			Runner.Execute("mouse " + cell.x + " " + cell.y);
			Runner.Execute("key E");
			Assert.True(MenuManager.Instance.GetWindow("city").isOpen, "no city window");
			Assert.Contains("city Title: City", TestWorld.Screen());
		}
	}

	// A creature of EntityDatabase.json instantiated as the spawners do (EntityGlobalSpawner.Spawn): on the ground of the
	// column dx units beside the player, on the first free place up from it. Runs until it has started and landed.
	static Entity Spawn(int id, PlayerCharacter player, float dx, bool still = false)
	{
		EntityData data = EntityDatabase.Instance.entities[id];
		Vector2i cell = Planet.Instance.GetPlanetCoordinates((Vector2)player.transform.position + new Vector2(dx, 0f));
		int y = cell.y + 4;
		while (Planet.Instance.GetBlock(cell.x, y) != BlockID.Air)
			y++;
		while (Planet.Instance.GetBlock(cell.x, y - 1) == BlockID.Air)
			y--;
		Vector2 point = EntityGlobalSpawner.FindNearSpawnPoint(cell.x, y, data.width, data.height);
		ChunkBlock cb = Planet.Instance.GetChunkBlock((int)point.x, (int)point.y);
		point = new Vector2(cb.chunk.transform.position.x + 0.5f * cb.x, cb.chunk.transform.position.y + 0.5f * cb.y);
		Entity entity = UnityEngine.Object.Instantiate(data.prefab, point, Quaternion.identity) as Entity;
		entity.entityData = data;
		// a still creature's AI never starts, as the map editor places them
		entity.GetComponent<BaseMobAI>().enabled = !still;
		Runner.Execute("frames 30");
		return entity;
	}

	// Runs (D or A with Tab held) toward the creature until it is at most distance away, jumping (Space) when a step
	// stops the player; false if that takes over a minute.
	static bool Walk(TestWorld world, PlayerCharacter player, Entity entity, float distance)
	{
		KeyCode key = entity.transform.position.x > player.transform.position.x ? KeyCode.D : KeyCode.A;
		Input.SetKey(key, true);
		Input.SetKey(KeyCode.Tab, true);
		float last = player.transform.position.x;
		int frames = 0;
		bool reached = world.RunUntil(() =>
		{
			if (++frames % 10 == 0)
			{
				Input.SetKey(KeyCode.Space, Mathf.Abs(player.transform.position.x - last) < 0.1f);
				last = player.transform.position.x;
			}
			return Mathf.Abs(entity.transform.position.x - player.transform.position.x) <= distance;
		});
		Input.SetKey(key, false);
		Input.SetKey(KeyCode.Tab, false);
		Input.SetKey(KeyCode.Space, false);
		Runner.Frames(1);
		return reached;
	}

	// The mouse on the middle of the creature's body (its hurt box)
	static void MouseOn(Entity entity)
	{
		Vector2 at = entity.GetComponentInChildren<HurtBox>().GetComponent<Collider2D>().bounds.center;
		Runner.Execute("mouse " + at.x + " " + at.y);
	}

	// Loose pickups of the item in the world
	static int Pickups(int id)
	{
		return UnityEngine.Object.FindObjectsOfType(typeof(Pickup)).Cast<Pickup>().Count(p => p.Item != null && p.Item.id == id);
	}

	// A grazing mammoth hurt by the player turns on him; from afar it takes a stone in its trunk and throws it on
	// an arc that comes down on the player and hurts him.
	[Fact]
	public void HurtMammothThrowsAStoneAtThePlayer()
	{
		using (TestWorld world = new TestWorld())
		{
			PlayerCharacter player = world.StartGame();
			Entity mammoth = Spawn(4, player, 6f);
			MammothAI ai = mammoth.GetComponent<MammothAI>();
			Assert.False(ai.IsAgressive);

			mammoth.GetComponentInChildren<HurtBox>().Hit(DamageInfoFactory.Create(5, 5, DamageType.Physical, player.Entity, HitPower.Weak, null));
			Assert.True(ai.IsAgressive, "the mammoth did not turn aggressive");
			Assert.Equal(player.Entity, ai.Target);
			Assert.True(world.RunUntil(() => UnityEngine.Object.FindObjectOfType<ThrowProjectile>() != null), "no stone thrown");
			Assert.True(world.RunUntil(() => player.Entity.EntityInfo.CurrentHp < 100), "the stone never hit the player");
		}
	}
}
