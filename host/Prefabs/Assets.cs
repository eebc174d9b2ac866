// The assets the data files name (Assets/Resources/Database/*.json): blank sprites, sound prefabs, the world-item
// prefabs of the Misc items, the arrow of the Ammo item, and the prefabs both Region and MapEditor use (chunk, pickup,
// block crack, message). Creature prefabs are Creatures.Register's. Register() builds and registers them all, then
// reloads the databases against them and links the item references the JSON holds by id, as Unity's asset
// references would be.
using System.Collections.Generic;
using EntityManager;
using ParticlePlayground;
using UnityEngine;

public static class Assets
{
	// Shared scene prefabs (GameManager.pickupBlock, blockCrackPrefab, Planet.chunkPrefab, MessageManager.messagePrefab)
	public static GameObject Chunk;
	public static GameObject Pickup;
	public static GameObject BlockCrack;
	public static GameObject Message;
	// A fire with its light (TreeItem fires; also usable by the scenes)
	public static GameObject Fire;
	// The blank placeholder sprite every icon, place mark and background layer uses
	public static Sprite Blank;

	// Sounds by the names the data files use; the AudioManager fields take the last eight
	public static readonly string[] SfxNames = {
		"SFX/Footstep", "SFX/Jump", "SFX/Fall", "SFX/Hit", "SFX/Put", "SFX/TreeFall", "SFX/TreeHit", "SFX/Fire",
		"SFX/ChestOpen", "SFX/ChestClose", "SFX/CookerOn", "SFX/CookerOff",
		"SFX/CollectDrop", "SFX/ArrowHit", "SFX/ArrowStick", "SFX/BowPull", "SFX/BowRelease", "SFX/Click", "SFX/MouseOver",
		"SFX/DialogOpen"
	};

	// Items the craft window offers without a table (CraftWindow.defaultItems) and at the crafting table
	public static readonly int[] HandCraftIds = { 5, 5134, 5200, 5202, 5203 };
	public static readonly int[] TableCraftIds = { 5, 5134, 5200, 5203, 5001, 5003, 5004, 5002, 5188, 5189, 5201, 5204 };

	static CraftingTable craftingTable;
	static Arrow arrow;
	static EntityAttractorSpawner nest;

	// Once per engine reset (EngineLoop.Reset destroys the prefabs and clears the registrations); again it does nothing.
	public static void Register()
	{
		if (Chunk)
		{
			return;
		}

		Blank = new Sprite();
		Blank.name = "Blank";
		Resources.Register("Blank", Blank);

		for (int i = 0; i < SfxNames.Length; i++)
		{
			Resources.Register(SfxNames[i], Common.Sound(SfxNames[i]));
		}

		Chunk = Build.Prefab("Chunk", null, typeof(global::Chunk));
		Pickup = PickupPrefab();
		BlockCrack = BlockCrackPrefab();
		Message = MessagePrefab();
		Fire = FirePrefab("Fire");

		Resources.Register("ArrowPrefab", ArrowPrefab());
		Resources.Register("ChestPrefab", ChestPrefab());
		Resources.Register("CookerPrefab", CookerPrefab());
		Resources.Register("CraftingTablePrefab", CraftingTablePrefab());
		Resources.Register("TorchPrefab", TorchPrefab());
		Resources.Register("CityMonumentPrefab", WorldItemPrefab("CityMonument", null, typeof(CityMonument)));
		Resources.Register("TreeSproutPrefab", TreePrefab("TreeSprout", 0));
		Resources.Register("YoungTreePrefab", TreePrefab("YoungTree", 1));
		Resources.Register("TreePrefab", TreePrefab("Tree", 2));
		Resources.Register("AppleTreePrefab", TreePrefab("AppleTree", 2, typeof(FruitTree)));
		Resources.Register("BareAppleTreePrefab", TreePrefab("BareAppleTree", 2));
		Resources.Register("FlowerPrefab", WorldItemPrefab("Flower", null, typeof(SkeletonAnimation), typeof(Flower)));
		Resources.Register("VultureNestPrefab", VultureNestPrefab());

		LoadDatabases();
	}

	// The registered sound prefab of that name
	public static SFX Sfx(string name)
	{
		return Resources.Load(name, typeof(SFX)) as SFX;
	}

	// The databases cached from an earlier reset point at destroyed prefabs: load them again, then link
	static void LoadDatabases()
	{
		ItemDatabase.itemDatabase = null;
		LiquidDatabase.liquidDatabase = null;
		BiomeDatabase.biomeDatabase = null;

		Dictionary<int, Item> items = ItemDatabase.Instance.items;
		foreach (Item item in items.Values)
		{
			for (int i = 0; i < item.recipe.Count; i++)
			{
				item.recipe[i].item = Find(items, item.recipe[i].item);
			}
			Misc misc = item as Misc;
			if (misc)
			{
				LinkDrops(items, misc.drops);
				misc.changeOnFire = Find(items, misc.changeOnFire) as Misc;
				for (int i = 0; i < misc.itemsToGrow.Count; i++)
				{
					misc.itemsToGrow[i].misc = Find(items, misc.itemsToGrow[i].misc) as Misc;
				}
			}
			Consumable consumable = item as Consumable;
			if (consumable)
			{
				consumable.itemOnUse = Find(items, consumable.itemOnUse);
				consumable.itemOnCook = Find(items, consumable.itemOnCook);
			}
			Placeholder placeholder = item as Placeholder;
			if (placeholder)
			{
				for (int i = 0; i < placeholder.items.Count; i++)
				{
					placeholder.items[i] = Find(items, placeholder.items[i]);
				}
			}
		}

		craftingTable.items.Clear();
		for (int i = 0; i < TableCraftIds.Length; i++)
		{
			craftingTable.items.Add(items[TableCraftIds[i]]);
		}
		arrow.ammo = items[5134] as Ammo;
	}

	// The list of items the craft window offers without a table
	public static List<Item> HandCraftItems()
	{
		List<Item> list = new List<Item>();
		for (int i = 0; i < HandCraftIds.Length; i++)
		{
			list.Add(ItemDatabase.Instance.items[HandCraftIds[i]]);
		}
		return list;
	}

	// The creatures' drops and the biomes' spawns point at the items and creatures of the databases; called by
	// Creatures.Register once the creature prefabs that EntityDatabase.json names are registered
	public static void LinkEntities()
	{
		Dictionary<int, Item> items = ItemDatabase.Instance.items;
		Dictionary<int, EntityData> entities = EntityDatabase.Instance.entities;
		foreach (EntityData entity in entities.Values)
		{
			LinkDrops(items, entity.drops);
		}
		// the vultures (EntityDatabase.json id 5)
		nest.entitiesToSpawn = new List<EntityData> { entities[5] };
		foreach (BiomeData biome in BiomeDatabase.Instance.biomes.Values)
		{
			for (int i = 0; i < biome.spawns.Count; i++)
			{
				EntityData entity;
				if (biome.spawns[i].entity && entities.TryGetValue(biome.spawns[i].entity.id, out entity))
				{
					biome.spawns[i].entity = entity;
				}
			}
		}
	}

	static void LinkDrops(Dictionary<int, Item> items, List<Drop> drops)
	{
		for (int i = 0; i < drops.Count; i++)
		{
			drops[i].item = Find(items, drops[i].item);
		}
	}

	// The database item with the id of the reference the JSON held
	static Item Find(Dictionary<int, Item> items, Item reference)
	{
		Item item;
		if ((object)reference != null && items.TryGetValue(reference.id, out item))
		{
			return item;
		}
		return reference;
	}

	static GameObject PickupPrefab()
	{
		return Build.Prefab("Pickup", go =>
		{
			go.layer = LayerMask.NameToLayer("Pickup");
			global::Pickup pickup = go.GetComponent<global::Pickup>();
			pickup.acceleration = 0.5f;
			pickup.rotationSpeed = 5f;
			pickup.rb = go.GetComponent<Rigidbody2D>();
			BoxCollider2D box = go.GetComponent<BoxCollider2D>();
			box.size = new Vector2(0.3f, 0.3f);
			pickup.col = box;
			pickup.spriteRenderer = Build.Sprite("Sprite", go.transform);
		}, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(global::Pickup));
	}

	static GameObject BlockCrackPrefab()
	{
		return Build.Prefab("BlockCrack", go =>
		{
			global::BlockCrack crack = go.GetComponent<global::BlockCrack>();
			crack.spriteRenderer = go.GetComponent<SpriteRenderer>();
			crack.stages = new Sprite[0];
		}, typeof(SpriteRenderer), typeof(global::BlockCrack));
	}

	static GameObject MessagePrefab()
	{
		return Build.Prefab("Message", go =>
		{
			go.GetComponent<global::Message>().messageText = Build.Text("Text", go.transform, "");
		}, typeof(RectTransform), typeof(Animator), typeof(global::Message));
	}

	// A fire: particles and a flickering light that Fire lights up when it starts
	static GameObject FirePrefab(string name)
	{
		return Build.Prefab(name, FillFire, typeof(PlaygroundParticlesC), typeof(IndependentLight), typeof(global::Fire));
	}

	static void FillFire(GameObject go)
	{
		IndependentLight light = go.GetComponent<IndependentLight>();
		light.Type = LightType.Flicker;
		light.MinFlicker = 20f;
		light.Color = new Color(1f, 0.6f, 0.2f, 1f);
		go.GetComponent<global::Fire>().fireLight = light;
	}

	static GameObject ArrowPrefab()
	{
		GameObject prefab = Build.Prefab("Arrow", go =>
		{
			// The hit box's trigger, on when the arrow is fired (HitBox.Activate). No solid body: a held arrow would
			// stand in its archer's way
			BoxCollider2D trigger = go.AddComponent<BoxCollider2D>();
			trigger.isTrigger = true;
			trigger.size = new Vector2(0.5f, 0.1f);
			trigger.enabled = false;
			go.GetComponent<Rigidbody2D>().isKinematic = true;
			HitBox hitBox = go.AddComponent<HitBox>();
			hitBox.hitType = HitType.Mob;
			arrow = go.AddComponent<Arrow>();
			arrow.speed = 20f;
			arrow.movementType = ProjectileType.Gravity;
			arrow.hitPower = HitPower.Weak;
			arrow.hitBox = hitBox;
			arrow.maxTime = 5f;
			arrow.attachOnHit = true;
			arrow.arrowSprite = Build.Sprite("Sprite", go.transform);
			arrow.handPosition = Build.Object("HandPosition", go.transform).transform;
			arrow.handPosition.localPosition = new Vector3(-0.3f, 0f, 0f);
		}, typeof(Rigidbody2D));
		return prefab;
	}

	// A Misc prefab: WorldItem and the components of its kind
	static GameObject WorldItemPrefab(string name, System.Action<GameObject> fill, params System.Type[] components)
	{
		System.Type[] all = new System.Type[components.Length + 1];
		all[0] = typeof(WorldItem);
		components.CopyTo(all, 1);
		return Build.Prefab(name, fill, all);
	}

	static GameObject ChestPrefab()
	{
		GameObject go = WorldItemPrefab("Chest", null, typeof(Chest));
		Chest chest = go.GetComponent<Chest>();
		chest.size = ChestSize.Small;
		chest.openSound = Sfx("SFX/ChestOpen");
		chest.closeSound = Sfx("SFX/ChestClose");
		return go;
	}

	// A cooker burns with a fire while it is active (ObjectParticleActivator, started by WorldItem.Enable)
	static GameObject CookerPrefab()
	{
		GameObject go = WorldItemPrefab("Cooker", AddFlame, typeof(Cooker));
		Cooker cooker = go.GetComponent<Cooker>();
		cooker.fuelSize = 2;
		cooker.toCookSize = 2;
		cooker.cookedSize = 2;
		cooker.turnOn = Sfx("SFX/CookerOn");
		cooker.turnOff = Sfx("SFX/CookerOff");
		return go;
	}

	static GameObject CraftingTablePrefab()
	{
		GameObject go = WorldItemPrefab("CraftingTable", null, typeof(CraftingTable));
		craftingTable = go.GetComponent<CraftingTable>();
		return go;
	}

	// A lit torch: E (Activator) puts it out and lights it again
	static GameObject TorchPrefab()
	{
		GameObject go = WorldItemPrefab("Torch", AddFlame, typeof(Activator));
		go.GetComponent<WorldItem>().active = true;
		return go;
	}

	// A "Flame" child, off until the world item is enabled
	static void AddFlame(GameObject go)
	{
		GameObject flame = Build.Object("Flame", go.transform, typeof(PlaygroundParticlesC), typeof(IndependentLight), typeof(global::Fire));
		FillFire(flame);
		flame.transform.localPosition = new Vector3(0.25f, 0.5f, 0f);
		flame.SetActive(false);
		ObjectParticleActivator activator = go.AddComponent<ObjectParticleActivator>();
		activator.gameObjects = new List<GameObject> { flame };
		activator.particles = new List<PlaygroundParticlesC>();
		activator.lights = new List<IndependentLight> { flame.GetComponent<IndependentLight>() };
	}

	// Vultures come to it (EntityAttractorSpawner): beside it while it is out of sight, else out of sight around it
	static GameObject VultureNestPrefab()
	{
		GameObject go = WorldItemPrefab("VultureNest", null, typeof(EntityAttractorSpawner));
		EntityAttractorSpawner spawner = go.GetComponent<EntityAttractorSpawner>();
		spawner.worldItem = go.GetComponent<WorldItem>();
		spawner.spawnInterval = 5f;
		spawner.maxEntities = 4;
		nest = spawner;
		spawner.size = new Vector2(1f, 1f);
		return go;
	}

	// A tree of the growth stage (its Misc's cells, up to three high): falls (Rigidbody2D and two colliders, off while
	// it stands), drops its Misc's drops and sways in the wind (SpineBridgeTree)
	static GameObject TreePrefab(string name, int stage, params System.Type[] components)
	{
		System.Type[] all = new System.Type[components.Length + 5];
		all[0] = typeof(MeshRenderer);
		all[1] = typeof(Rigidbody2D);
		all[2] = typeof(TreeItem);
		all[3] = typeof(SkeletonAnimation);
		all[4] = typeof(SpineBridgeTree);
		components.CopyTo(all, 5);
		GameObject go = WorldItemPrefab(name, t =>
		{
			BoxCollider2D trunk = t.AddComponent<BoxCollider2D>();
			trunk.size = new Vector2(0.3f, 1.5f);
			trunk.offset = new Vector2(0.25f, 0.75f);
			trunk.enabled = false;
			BoxCollider2D crown = t.AddComponent<BoxCollider2D>();
			crown.size = new Vector2(1f, 0.5f);
			crown.offset = new Vector2(0.25f, 1.25f);
			crown.enabled = false;
		}, all);

		go.GetComponent<Rigidbody2D>().isKinematic = true;
		TreeItem tree = go.GetComponent<TreeItem>();
		tree.worldItem = go.GetComponent<WorldItem>();
		typeof(TreeItem).GetField("growthStage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(tree, stage);
		go.GetComponent<SpineBridgeTree>().tree = tree;
		tree.dustPrefab = Build.Prefab(name + "Dust", d => d.GetComponent<DelayDestroy>().destroyDelay = 1f, typeof(DelayDestroy));
		tree.smallFirePrefab = Fire;
		tree.bigFirePrefab = Fire;
		tree.fallingSound = Sfx("SFX/TreeFall");
		tree.hitGroundSound = Sfx("SFX/TreeHit");
		tree.fireSound = Sfx("SFX/Fire");
		tree.dustSpawnPositions = new List<Vector3> { new Vector3(0.25f, 0.5f, 0f), new Vector3(0.25f, 1.25f, 0f) };
		tree.dropSpawnPositions = new List<Vector3> { new Vector3(0.25f, 0.5f, 0f), new Vector3(0.25f, 1f, 0f), new Vector3(0.25f, 1.5f, 0f) };
		tree.smallFireSpawnPositions = new List<Vector3> { new Vector3(0.25f, 0.5f, 0f) };
		tree.bigFireSpawnPositions = new List<Vector3> { new Vector3(0.25f, 1.25f, 0f) };
		return go;
	}
}
