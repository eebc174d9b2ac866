// Part of Creatures: the animals of the biome spawn tables (bison, bear, mammoth, vulture), each with its AI, the controllers
// its AI's keys drive, its hit and hurt boxes and the animations (lengths, events) of its Spine bridge.
using System.Collections.Generic;
using EntityManager;
using UnityEngine;

public static partial class Creatures
{
	// Grazes, sleeps at night and charges who hurts it.
	static GameObject BisonPrefab()
	{
		// Each call to Anim below looks up the named animation in this asset's skeleton data and
		// sets its length, plus any events. The asset is made once, outside the fill, and the
		// Spine child of every bison instance points at it.
		SkeletonDataAsset asset = Asset("BisonSkeleton");
		// A 1 s walk with Footstep events at 0.25 s and 0.75 s gives one step in each half of the
		// cycle. The run has the same two steps in 0.5 s.
		Anim(asset, "walk", 1f, "Footstep", 0.25f, 0.75f);
		Anim(asset, "run", 0.5f, "Footstep", 0.1f, 0.35f);
		Anim(asset, "kick dirt", 1.25f, "Kick Dirt", 0.3f, 0.8f);
		Anim(asset, "death", 1f, "Tumbling", 0.3f);
		// Sets the 2 s "grazing" length together with the landing, sleep, skid, jump, fall and hit
		// lengths that the bison shares with the bear.
		Animals(asset, "grazing", 2f);
		Anim(asset, "tail", 1f);
		Anim(asset, "tail2", 1f);

		// Build.Prefab turns PrefabMode on while this fill runs, so the root is not queued for
		// EndScene. The children below hang under it through the parent path of Build.Object.
		return Build.Prefab("Bison", go =>
		{
			// These two sizes drive Body's rays and bounds, Info's bar heights, the hurt box and
			// the vision offset. With 1.6 × 1.2, Body casts max(2, ceil(1.6/0.4)) + 1 = 5 feet
			// rays and 5 head rays. Each side gets a step ray plus max(1, ceil(0.55/0.4)) + 1 = 3
			// higher rays.
			const float width = 1.6f, height = 1.2f;
			BisonAI ai = go.AddComponent<BisonAI>();
			// The x value of -0.8 is minus half the body width.
			ai.grassChecker = new Vector3(-0.8f, -0.25f);
			ai.minAtkDmg = 8;
			ai.maxAtkDmg = 14;
			ai.hitPower = HitPower.Strong;
			ai.normalSound = Common.Sound("SFX/Bison");
			ai.attackSound = Common.Sound("SFX/BisonAttack");
			Entity entity = Body(go, width, height);
			// 60 hp. The damage popup sits at height + 0.3 = 1.5 and the floating hp bar at height
			// + 0.2 = 1.4.
			Info(go, 60, 100, height, true);
			SkeletonAnimation skeleton = Skeleton(go, asset);

			// Walk speed 1.5 becomes walkMaxSpeedBoosted 1.95. The air controller's max speed of 6
			// matches the run speed. Its second-jump velocity would be 8 × 0.85 = 6.8, but
			// maxJumps is 1.
			Ground(go, 1.5f, 6f);
			Air(go, 8f, 1, 6f);
			go.AddComponent<GrazingController>();
			go.AddComponent<PreparationController>();
			Sleep(go, height);
			// Damage returns the concrete BisonDamageController, so its bisonAI can be set in the
			// same statement.
			Damage<BisonDamageController>(go, new Vector2(3f, 3f), Common.Sound("SFX/BisonHurt")).bisonAI = ai;
			// With destroy set to true, the skeleton's material fades and the object is destroyed
			// after Death's 3 s delay.
			Death(go, skeleton.GetComponent<MeshRenderer>(), Common.Sound("SFX/BisonDeath"), true);
			// The drops this dropper uses are linked to database items by Assets.LinkEntities at
			// the end of Creatures.Register.
			go.AddComponent<EntityDropper>();
			go.AddComponent<EntitySerializer>();

			// The bridge goes on the Skeleton child, beside the SkeletonAnimation it drives, not
			// on the root.
			SpineBridgeBison bridge = skeleton.gameObject.AddComponent<SpineBridgeBison>();
			bridge.entity = entity;
			bridge.skidWalking = true;
			bridge.kickDirt = Common.Sound("SFX/KickDirt");
			bridge.tumbling = Common.Sound("SFX/Tumbling");

			// The hurt box covers the whole body: its centre at height × 0.5 puts its bottom at
			// the feet (y 0) and its top at 1.2.
			Hurt(entity, "Mob", new Vector2(width, height), new Vector2(0f, height * 0.5f), true);
			// Centred at x 0.9 with width 0.8, the box spans x 0.5 to 1.3, past the body's half
			// width of 0.8. Hit leaves it disabled.
			ai.hitbox = Hit("AttackHitBox", go.transform, HitType.Player, new Vector2(0.8f, 1f), new Vector2(0.9f, 0.6f));
			// The vision trigger reaches 7 units to each side of the bison and is centred at
			// mid-height.
			Sight(go.transform, new Vector2(14f, 5f), height);
		});
	}

	// Wanders, stands up to look around, sleeps at night and attacks the player on sight.
	static GameObject BearPrefab()
	{
		SkeletonDataAsset asset = Asset("BearSkeleton");
		Anim(asset, "walk", 1f, "Footstep", 0.25f, 0.75f);
		Anim(asset, "walk agressive", 0.9f, "Footstep", 0.2f, 0.65f);
		Anim(asset, "run", 0.5f, "Footstep", 0.1f, 0.35f);
		Anim(asset, "kick dirt", 1.25f);
		Anim(asset, "attack", 0.8f);
		Anim(asset, "stand up intro", 0.5f);
		Anim(asset, "stand up end", 0.4f);
		Anim(asset, "stand up hit", 0.4f);
		Anim(asset, "stand up death", 1f);
		// The bear's extra shared-set animation is "walk back", 1 s long.
		Animals(asset, "walk back", 1f);

		return Build.Prefab("Bear", go =>
		{
			// For 1.4 × 1.1, Body gives 5 feet rays and 3 side rays above each step ray, since
			// ceil(0.45/0.4) = 2.
			const float width = 1.4f, height = 1.1f;
			BearAI ai = go.AddComponent<BearAI>();
			ai.agressiveNature = true;
			ai.attackDistance = 1.8f;
			ai.attackCooldown = 1.5f;
			ai.loseTargetDistance = 30f;
			ai.normalSound = Common.Sound("SFX/Bear");
			ai.angrySound = Common.Sound("SFX/BearAngry");
			Entity entity = Body(go, width, height);
			Info(go, 120, 100, height, true);
			SkeletonAnimation skeleton = Skeleton(go, asset);

			Ground(go, 1.5f, 5.5f);
			Air(go, 8f, 1, 5.5f);
			Sleep(go, height);
			go.AddComponent<StandController>();
			go.AddComponent<PreparationController>();
			// The hit box delay of 0.3 s plus its active time of 0.25 s ends at 0.55 s, inside the
			// 0.8 s "attack" animation set above.
			MobAttackController attack = go.AddComponent<MobAttackController>();
			attack.minAtkDmg = 12;
			attack.maxAtkDmg = 20;
			attack.damageType = DamageType.Physical;
			attack.hitPower = HitPower.Strong;
			attack.sound = Common.Sound("SFX/BearAttack");
			attack.soundDelay = 0.1f;
			attack.hitboxActivateDelay = 0.3f;
			attack.hitboxActiveTime = 0.25f;
			// This lowers the hurtWeakPorcentage of 1 that Damage sets for every creature.
			Damage<BearDamageController>(go, new Vector2(3f, 3f), Common.Sound("SFX/BearHurt")).hurtWeakPorcentage = 0.3f;
			Death(go, skeleton.GetComponent<MeshRenderer>(), Common.Sound("SFX/BearDeath"), true);
			go.AddComponent<EntityDropper>();
			go.AddComponent<EntitySerializer>();

			SpineBridgeBear bridge = skeleton.gameObject.AddComponent<SpineBridgeBear>();
			bridge.entity = entity;
			bridge.ai = ai;

			Hurt(entity, "Mob", new Vector2(width, height), new Vector2(0f, height * 0.5f), true);
			// The box spans x 0.4 to 1.8, and its far edge equals attackDistance.
			attack.hitbox = Hit("AttackHitBox", go.transform, HitType.Player, new Vector2(1.4f, 1.2f), new Vector2(1.1f, 0.6f));
			Sight(go.transform, new Vector2(12f, 5f), height);
		});
	}

	// Wanders the tundra; when hurt it stomps and tusks close by and throws stones from afar.
	static GameObject MammothPrefab()
	{
		SkeletonDataAsset asset = Asset("MammothSkeleton");
		Anim(asset, "walk", 1.2f, "footstep", 0.3f, 0.9f);
		Anim(asset, "run", 0.8f, "footstep", 0.2f, 0.6f);
		Anim(asset, "stomp", 1.2f, "stomp", 0.5f);
		Anim(asset, "tusk attack", 1f);
		Anim(asset, "throw stone", 1.5f);
		Anim(asset, "trunk", 1.5f);
		Anim(asset, "trunk2", 1.5f);
		Anim(asset, "hit", 0.5f);
		Anim(asset, "death", 1.5f);
		Anim(asset, "hit bright", 0.2f);
		// One stone prefab is built before the mammoth and shared by every mammoth instance,
		// through the MammothStoneAttack below.
		GameObject stone = Stone();

		return Build.Prefab("Mammoth", go =>
		{
			// For 2.9 × 2.9, Body casts max(2, ceil(7.25)) + 1 = 9 feet rays. Each side gets
			// ceil(2.25/0.4) + 1 = 7 rays above its step ray.
			const float width = 2.9f, height = 2.9f;
			MammothAI ai = go.AddComponent<MammothAI>();
			// These strings match the name fields of the MobAttack entries below, not their
			// animation names ("tusk attack", "throw stone").
			ai.meleeAttacks = new[] { "stomp", "tusk" };
			ai.rangedAttacks = new[] { "stone" };
			ai.meleeDistance = 4f;
			ai.rangedDistance = 15f;
			ai.attackCooldown = 2f;
			ai.loseTargetDistance = 35f;
			ai.normalSound = Common.Sound("SFX/Mammoth");
			Entity entity = Body(go, width, height);
			Info(go, 400, 100, height, true);
			SkeletonAnimation skeleton = Skeleton(go, asset);

			Ground(go, 1.2f, 4f);
			Air(go, 6f, 1, 4f);

			// The stomp box spans x 0.55 to 3.05 at ground level. The tusk box spans x 1.45 to
			// 2.95 and y 0.6 to 1.8, starting at the body's edge of 1.45.
			HitBox stompBox = Hit("StompHitBox", go.transform, HitType.Player, new Vector2(2.5f, 1f), new Vector2(1.8f, 0.5f));
			HitBox tuskBox = Hit("TuskHitBox", go.transform, HitType.Player, new Vector2(1.5f, 1.2f), new Vector2(2.2f, 1.2f));
			// The stone slot sits high on the +x side. The MammothStoneAttack on it is the custom
			// action fired by the stone attack.
			Transform stoneSlot = Build.Object("StoneSlot", go.transform).transform;
			stoneSlot.localPosition = new Vector3(2f, 2.8f, 0f);
			MammothStoneAttack throwStone = stoneSlot.gameObject.AddComponent<MammothStoneAttack>();
			throwStone.stonePrefab = stone;
			throwStone.stoneSlot = stoneSlot;
			throwStone.ai = ai;

			// The AI and the attack controller hold references to each other, and the bridge below
			// gets the controller too.
			MammothAttackController attacks = go.AddComponent<MammothAttackController>();
			attacks.mammothAI = ai;
			ai.attackController = attacks;
			SFX hit = Common.Sound("SFX/MammothHit");
			// The stomp's 1.2 s matches its animation, and its hit box comes on at 0.5 s, the same
			// time as the keyed "stomp" event. The stone attack has no hit box: at 0.3 s it calls
			// throwStone instead.
			attacks.attacks = new List<MobAttack>
			{
				MobHit("stomp", "stomp", 1.2f, stompBox, 20, 30, HitPower.Strong, 0.5f, 0.7f, hit),
				MobHit("tusk", "tusk attack", 1f, tuskBox, 15, 25, HitPower.Strong, 0.35f, 0.55f, hit),
				new MobAttack
				{
					name = "stone", animationName = "throw stone", time = 1.5f, minDamage = 10, maxDamage = 18,
					damageType = DamageType.Physical, hitpower = HitPower.Weak,
					actionEvents = new List<MobActionEvent> { new MobActionEvent { time = 0.3f, type = ActionEventType.CustomAction, customAction = throwStone } }
				}
			};
			// The lighter knockback and hurtWeakAttacks = false replace the Damage defaults of
			// true.
			MammothDamageController damage = Damage<MammothDamageController>(go, new Vector2(1f, 1f), Common.Sound("SFX/MammothHurt"));
			damage.mammothAI = ai;
			damage.hurtWeakAttacks = false;
			Death(go, skeleton.GetComponent<MeshRenderer>(), Common.Sound("SFX/MammothDeath"), true);
			go.AddComponent<EntityDropper>();
			go.AddComponent<EntitySerializer>();

			SpineBridgeMammoth bridge = skeleton.gameObject.AddComponent<SpineBridgeMammoth>();
			bridge.entity = entity;
			bridge.attackController = attacks;
			bridge.footstep = Common.Sound("SFX/MammothStep");
			bridge.skidWalking = true;

			// Unlike the bison and the bear, the mammoth gets no Vision trigger and no
			// SleepController.
			Hurt(entity, "Mob", new Vector2(width, height), new Vector2(0f, height * 0.5f), true);
		});
	}

	// A desert flyer: flies about, lands to peck at the ground, flies off when hurt and falls dead.
	static GameObject VulturePrefab()
	{
		// The vulture does not use Animals, so only the lengths listed here are set.
		SkeletonDataAsset asset = Asset("VultureSkeleton");
		Anim(asset, "idle2", 4f);
		Anim(asset, "flapping wings", 0.5f);
		Anim(asset, "flapping wings2", 0.5f);
		Anim(asset, "falling end", 0.3f);
		Anim(asset, "hit", 0.4f);
		Anim(asset, "fly hit", 0.4f);
		Anim(asset, "hit bright", 0.2f);
		Anim(asset, "death", 1f);
		Anim(asset, "pecking ground", 1f);

		return Build.Prefab("Vulture", go =>
		{
			// For 0.9 × 0.8, Body casts 4 feet rays. ceil(0.15/0.4) = 1 gives 2 side rays, at y
			// 0.6 and 0.75.
			const float width = 0.9f, height = 0.8f;
			go.AddComponent<VultureAI>().flyHeight = 5f;
			Entity entity = Body(go, width, height);
			Info(go, 30, 100, height, true);
			SkeletonAnimation skeleton = Skeleton(go, asset);

			// It walks on the ground, but a FlyController takes the place of the AirController the
			// other animals get.
			Ground(go, 1f, 2f);
			FlyController fly = go.AddComponent<FlyController>();
			fly.accelerationRange = new Vector2(15f, 25f);
			fly.maxSpeed = 4f;
			fly.drag = 2f;
			go.AddComponent<PeckingController>();
			// The vulture uses the base DamageController and turns off the "until grounded"
			// default.
			Damage<DamageController>(go, new Vector2(2f, 2f), Common.Sound("SFX/VultureHurt")).wantsControlUntilGrounded = false;
			// This death controller is set by hand with the same values Death(..., true) would
			// give.
			FlierDeathController death = go.AddComponent<FlierDeathController>();
			death.destroyOnDeath = true;
			death.destroyDelay = 3f;
			death.useShaderHideEffect = true;
			death.renderer = skeleton.GetComponent<MeshRenderer>();
			death.deathSound = Common.Sound("SFX/VultureDeath");
			// Unlike the other animals, the vulture gets no EntityDropper.
			go.AddComponent<EntitySerializer>();

			skeleton.gameObject.AddComponent<SpineBridgeVulture>().entity = entity;
			FlierSoundHandler sound = go.AddComponent<FlierSoundHandler>();
			sound.entity = entity;
			sound.fly = Common.Sound("SFX/VultureFly");

			Hurt(entity, "Mob", new Vector2(width, height), new Vector2(0f, height * 0.5f), true);
		});
	}

	// An attack that switches its hit box on and off at the given times.
	static MobAttack MobHit(string name, string animation, float time, HitBox hitbox, int min, int max, HitPower power, float on, float off, SFX sound)
	{
		// Two action events: the hit box switches on at "on" with the sound and off at "off"
		// silently. For the stomp that is 0.5 to 0.7 s, so the box is live for 0.2 s.
		return new MobAttack
		{
			name = name, animationName = animation, time = time, hitbox = hitbox, minDamage = min, maxDamage = max,
			damageType = DamageType.Physical, hitpower = power,
			actionEvents = new List<MobActionEvent>
			{
				new MobActionEvent { time = on, type = ActionEventType.ActivateHitbox, sound = sound },
				new MobActionEvent { time = off, type = ActionEventType.DeactivateHitbox }
			}
		};
	}

	// The mammoth's stone: held in the trunk, then thrown on a ballistic arc; it hurts the player it touches.
	static GameObject Stone()
	{
		// The stone's hit box targets the player, starts disabled and has deactivateOnHit set. Its
		// kinematic body leaves the flight to ThrowProjectile (delay 0.6, velocity 12).
		return Build.Prefab("MammothStone", go =>
		{
			go.GetComponent<SpriteRenderer>().sprite = new Sprite();
			go.GetComponent<Rigidbody2D>().isKinematic = true;
			BoxCollider2D box = go.GetComponent<BoxCollider2D>();
			box.size = new Vector2(0.5f, 0.5f);
			box.enabled = false;
			HitBox hit = go.GetComponent<HitBox>();
			hit.hitType = HitType.Player;
			hit.deactivateOnHit = true;
			ThrowProjectile projectile = go.GetComponent<ThrowProjectile>();
			projectile.delay = 0.6f;
			projectile.velocity = 12f;
		}, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(HitBox), typeof(ThrowProjectile));
	}

	// Sleeps (crouch key held by the AI) with zzz above its head.
	static SleepController Sleep(GameObject go, float height)
	{
		// Each call builds its own "Zzz" prefab, which destroys itself 60 s after it is made. The
		// bison and the bear therefore each hold one.
		SleepController sleep = go.AddComponent<SleepController>();
		sleep.zzzParticle = Particles("Zzz", 60f);
		// The zzz appear 0.2 above the head, for example at y 1.4 for the bison.
		sleep.zzzPos = new Vector3(0.4f, height + 0.2f);
		return sleep;
	}

	// The lengths of the four-legged animations the bridges chain (AddAnimation waits for them).
	static void Animals(SkeletonDataAsset asset, string extra, float extraDuration)
	{
		// The caller's own animation comes first, followed by the lengths that both the bison and
		// the bear share.
		Anim(asset, extra, extraDuration);
		Anim(asset, "idle falling end", 0.25f);
		Anim(asset, "running falling end", 0.25f);
		Anim(asset, "sleep down", 0.5f);
		Anim(asset, "sleep up", 0.5f);
		Anim(asset, "skid", 0.3f);
		Anim(asset, "falling skid", 0.3f);
		Anim(asset, "running jump", 0.3f);
		Anim(asset, "idle jump", 0.3f);
		Anim(asset, "airborne", 0.3f);
		Anim(asset, "falling start", 0.2f);
		Anim(asset, "hit", 0.4f);
		Anim(asset, "hit bright", 0.2f);
	}
}
