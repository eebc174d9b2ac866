// The creatures the scenes instantiate, built in code as Unity's prefab assets would hold them: the player (male and
// female) with the portrait cameras of the inventory, the human NPC and the animals of the biome spawn tables, with
// their controllers, hit/hurt boxes, colliders on the layers their ray casts use and their Spine animation data.
// Parts: Creatures.cs (entry points, shared body parts), CreaturesHumans.cs, CreaturesAnimals.cs.
using System.Collections.Generic;
using EntityManager;
using ParticlePlayground;
using UnityEngine;

public static partial class Creatures
{
	static GameObject male, female;

	// The portrait cameras of the inventory window (GameManager.maleCharCamera / femaleCharCamera)
	public static GameObject MaleCamera, FemaleCamera;

	// Ids of EntityDatabase.json (names.md) and the names the data files give the prefabs
	const int humanId = 1, bisonId = 2, bearId = 3, mammothId = 4, vultureId = 5;

	static readonly int environment = 1 << LayerMask.NameToLayer("Environment");
	static readonly int downPassthrough = 1 << LayerMask.NameToLayer("Down Passthrough");

	// Builds every prefab once per engine reset and registers the creatures by the names EntityDatabase.json uses.
	// The database links each EntityData to its prefab, and each prefab to its EntityData.
	public static void Register()
	{
		if (male)
			return;
		male = PlayerPrefab(Gender.Male);
		female = PlayerPrefab(Gender.Female);
		MaleCamera = PortraitCamera(Gender.Male);
		FemaleCamera = PortraitCamera(Gender.Female);

		Dictionary<int, Entity> prefabs = new Dictionary<int, Entity>();
		prefabs[humanId] = Link("HumanPrefab", HumanPrefab());
		prefabs[bisonId] = Link("BisonPrefab", BisonPrefab());
		prefabs[bearId] = Link("BearPrefab", BearPrefab());
		prefabs[mammothId] = Link("MammothPrefab", MammothPrefab());
		prefabs[vultureId] = Link("VulturePrefab", VulturePrefab());

		EntityDatabase database = EntityDatabase.Instance;
		foreach (KeyValuePair<int, Entity> pair in prefabs)
		{
			EntityData data;
			if (database.entities.TryGetValue(pair.Key, out data))
			{
				data.prefab = pair.Value;
				pair.Value.entityData = data;
			}
		}
		Assets.LinkEntities();
	}

	// The player prefab GameManager instantiates (humanMalePrefab / humanFemalePrefab)
	public static GameObject Player(Gender gender)
	{
		Register();
		return gender == Gender.Male ? male : female;
	}

	static Entity Link(string name, GameObject prefab)
	{
		Entity entity = prefab.GetComponent<Entity>();
		Resources.Register(name, entity);
		return entity;
	}

	// ---- parts every creature shares ----

	// Entity, Gravity (the planet's), Collision with its rays, EntityInfo and CharacterBounds for a body of width x
	// height world units standing on the position of the object.
	static Entity Body(GameObject go, float width, float height)
	{
		Entity entity = go.AddComponent<Entity>();
		entity.terminalVelocity = -20f;
		entity.skinSize = 0.01f;
		entity.speedToIgnoreCollision = 5f;

		go.AddComponent<Gravity>().gravityType = GravityType.FromPlanet;

		Collision collision = go.AddComponent<Collision>();
		collision.collisionLayers = new LayerMask { value = environment };
		collision.passthroughLayers = new LayerMask { value = 0 };
		collision.downPassthroughLayers = new LayerMask { value = downPassthrough };
		collision.verticalMinFeetLength = 0.42f;
		collision.downTheHill = 0.25f;
		Rays(collision, go.transform, width, height);

		CharacterBounds bounds = go.AddComponent<CharacterBounds>();
		bounds.size = new Vector2(width, height);
		bounds.bottom = 0f;
		return entity;
	}

	// Feet rays along the bottom, head rays along the top, and on each side a low step ray (index 0, used by
	// DoStepCollision) under rays that start above one block, so single blocks are climbed and walls stop the body.
	// The outer feet rays reach a step before the step ray does, so they lift the body onto it.
	static void Rays(Collision collision, Transform t, float width, float height)
	{
		float half = width * 0.5f;
		int across = Mathf.Max(2, Mathf.CeilToInt(width / 0.4f)) + 1;
		List<EntityRaycast> feet = new List<EntityRaycast>();
		List<EntityRaycast> head = new List<EntityRaycast>();
		for (int i = 0; i < across; i++)
		{
			float x = Mathf.Lerp(-half + 0.02f, half - 0.02f, i / (float)(across - 1));
			feet.Add(Ray(t, RaycastDirection.Down, x, 0f));
			head.Add(Ray(t, RaycastDirection.Up, x * 0.8f, height));
		}
		List<EntityRaycast> right = new List<EntityRaycast> { Ray(t, RaycastDirection.Right, half - 0.05f, 0.15f) };
		List<EntityRaycast> left = new List<EntityRaycast> { Ray(t, RaycastDirection.Left, -half + 0.05f, 0.15f) };
		int up = Mathf.Max(1, Mathf.CeilToInt((height - 0.65f) / 0.4f)) + 1;
		for (int i = 0; i < up; i++)
		{
			float y = Mathf.Lerp(0.6f, height - 0.05f, i / (float)(up - 1));
			right.Add(Ray(t, RaycastDirection.Right, half, y));
			left.Add(Ray(t, RaycastDirection.Left, -half, y));
		}
		collision.FeetColliders = feet;
		collision.HeadColliders = head;
		collision.RightColliders = right;
		collision.LeftColliders = left;
	}

	static EntityRaycast Ray(Transform t, RaycastDirection direction, float x, float y)
	{
		EntityRaycast ray = new EntityRaycast();
		ray.Transform = t;
		ray.Direction = direction;
		ray.End = new Vector2(x, y);
		return ray;
	}

	static EntityInfo Info(GameObject go, int hp, int stamina, float height, bool floatBar)
	{
		EntityInfo info = go.AddComponent<EntityInfo>();
		info.initialHp = hp;
		info.initialStamina = stamina;
		info.initialStaminaRegen = 20;
		info.staminaRegenCooldown = 1f;
		info.staminaRegenCooldownZero = 2f;
		info.invulnerableTime = 0.3f;
		info.healSpeed = 0.1f;
		info.showFloatBar = floatBar;
		info.damagePopupPos = new Vector3(0f, height + 0.3f);
		info.floatHpPos = new Vector3(0f, height + 0.2f);
		return info;
	}

	static GroundController Ground(GameObject go, float walk, float run)
	{
		GroundController ground = go.AddComponent<GroundController>();
		ground.acceleration = 50f;
		ground.walkMaxSpeed = walk;
		ground.walkMaxSpeedBoosted = walk * 1.3f;
		ground.runMaxSpeed = run;
		ground.friction = 7f;
		ground.ignoreSpeed = 0.3f;
		ground.ignoreForce = 0.01f;
		return ground;
	}

	static AirController Air(GameObject go, float jumpVelocity, int maxJumps, float maxSpeed)
	{
		AirController air = go.AddComponent<AirController>();
		air.jumpVelocity = jumpVelocity;
		air.consecutiveJumpVelocity = jumpVelocity * 0.85f;
		air.jumpDelay = 0.05f;
		air.runningJumpDelay = 0f;
		air.maxJumps = maxJumps;
		air.acceleration = 20f;
		air.maxSpeed = maxSpeed;
		air.drag = 2f;
		return air;
	}

	static T Damage<T>(GameObject go, Vector2 knockback, SFX hitSound) where T : DamageController
	{
		T damage = go.AddComponent<T>();
		damage.weakHurtTime = 0.3f;
		damage.strongHurtTime = 0.6f;
		damage.minKnockbackTime = 0.3f;
		damage.knockbackStrength = knockback;
		damage.hurtWeakAttacks = true;
		damage.hurtWeakPorcentage = 1f;
		damage.hurtWeakCooldown = 1f;
		damage.knockbackWithStrongAttacks = true;
		damage.wantsControlUntilGrounded = true;
		damage.hitSound = hitSound;
		return damage;
	}

	// Mobs fade out (_Blend of the skeleton's materials) and are destroyed; the player stays and respawns (PlayerCharacter).
	static DeathController Death(GameObject go, MeshRenderer renderer, SFX sound, bool destroy)
	{
		DeathController death = go.AddComponent<DeathController>();
		death.destroyOnDeath = destroy;
		death.destroyDelay = 3f;
		death.useShaderHideEffect = destroy;
		death.renderer = renderer;
		death.deathSound = sound;
		return death;
	}

	// The Spine skeleton on a child: SkeletonAnimation drawn by its MeshRenderer.
	static SkeletonAnimation Skeleton(GameObject go, SkeletonDataAsset asset)
	{
		GameObject child = Build.Object("Skeleton", go.transform, typeof(MeshRenderer), typeof(SkeletonAnimation));
		child.GetComponent<MeshRenderer>().material = new Material();
		SkeletonAnimation skeleton = child.GetComponent<SkeletonAnimation>();
		skeleton.skeletonDataAsset = asset;
		return skeleton;
	}

	// The box that takes hits: a trigger on layer "Hurt", tagged "isPlayer" for the player and "Mob" for the others
	// (HitBox.hitType checks the tag).
	static HurtBox Hurt(Entity entity, string tag, Vector2 size, Vector2 offset, bool blood)
	{
		BoxCollider2D box = Box("HurtBox", entity.transform, size, offset, LayerMask.NameToLayer("Hurt"));
		box.gameObject.tag = tag;
		HurtBox hurt = box.gameObject.AddComponent<HurtBox>();
		hurt.entity = entity;
		hurt.spawnBlood = blood;
		return hurt;
	}

	// A box that deals hits while an attack has it switched on.
	static HitBox Hit(string name, Transform parent, HitType type, Vector2 size, Vector2 offset)
	{
		BoxCollider2D box = Box(name, parent, size, offset, LayerMask.NameToLayer("Default"));
		box.enabled = false;
		HitBox hit = box.gameObject.AddComponent<HitBox>();
		hit.hitType = type;
		return hit;
	}

	// The sight of a creature: a wide trigger that tells when the player's hurt box comes in.
	static Vision Sight(Transform parent, Vector2 size, float height)
	{
		BoxCollider2D box = Box("Vision", parent, size, new Vector2(0f, height * 0.5f), LayerMask.NameToLayer("Ignore Raycast"));
		return box.gameObject.AddComponent<Vision>();
	}

	static BoxCollider2D Box(string name, Transform parent, Vector2 size, Vector2 offset, int layer)
	{
		GameObject go = Build.Object(name, parent, typeof(BoxCollider2D));
		go.layer = layer;
		BoxCollider2D box = go.GetComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = size;
		box.offset = offset;
		return box;
	}

	// Particles that play once where they are made (splashes, zzz)
	static GameObject Particles(string name, float lifetime)
	{
		GameObject prefab = Build.Prefab(name, null, typeof(PlaygroundParticlesC), typeof(DelayDestroy));
		prefab.GetComponent<DelayDestroy>().destroyDelay = lifetime;
		return prefab;
	}

	// An animation of the skeleton data: its length and the events keyed in it (a negative time is left out).
	static void Anim(SkeletonDataAsset asset, string name, float duration, string eventName = null, params float[] times)
	{
		Spine.SkeletonData data = asset.GetSkeletonData(true);
		data.FindAnimation(name).Duration = duration;
		foreach (float time in times)
			data.AddEvent(name, eventName, time);
	}

	// An item of the database the data files hold (names.md), null when it has none by that id.
	static T Item<T>(int id) where T : Item
	{
		Item item;
		ItemDatabase.Instance.items.TryGetValue(id, out item);
		return item as T;
	}

	static SkeletonDataAsset Asset(string name)
	{
		SkeletonDataAsset asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
		asset.name = name;
		return asset;
	}
}
