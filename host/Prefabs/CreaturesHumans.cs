// Part of Creatures: the humans. The player (male and female prefabs), the portrait cameras of the inventory and the
// human NPC share one body: the controllers of a human, its hands with a hit box per weapon handle, and a Spine
// character whose face/hair/skin tables CharCreation, PlayerCharacter and NPC index.
using System.Collections.Generic;
using System.Reflection;
using DravaRel;
using EntityManager;
using ParticlePlayground;
using UnityEngine;
using Xft;

public static partial class Creatures
{
	const float humanWidth = 0.6f, humanHeight = 1.4f;

	// Suffixes SpineBridgePlayer adds to an animation for each weapon handle
	static readonly string[] handles = { "", " one handed weapon", " two handed weapon", " bow", " spear" };
	static readonly string[] skinColors = { "Skin White", "Skin Brown", "Skin Black", "Skin Pale", "Skin Yellow" };
	static readonly string[] hairColors = { "Black", "Brown", "Redhead", "Blonde", "White" };
	static readonly string[] bodySlots = { "head", "torso", "front arm", "back arm", "front leg", "back leg" };

	static SkeletonDataAsset maleAsset, femaleAsset;

	static GameObject PlayerPrefab(Gender gender)
	{
		return Build.Prefab(gender == Gender.Male ? "HumanMale" : "HumanFemale", go =>
		{
			go.tag = "Player";
			go.AddComponent<PlayerCharacter>();
			Entity entity = Human(go, gender, go.AddComponent<EntityInput>(), HitType.Mob, "isPlayer");
			EntityData data = ScriptableObject.CreateInstance<EntityData>();
			data.entityName = "Player";
			data.width = 2;
			data.height = 4;
			data.density = 0;
			entity.entityData = data;

			EntityInfo info = go.GetComponent<EntityInfo>();
			info.hpRegen = 0.2f;
			info.hungerSpeed = 0.05f;
			info.thirstSpeed = 0.05f;
			info.showFloatBar = false;

			FlyCheatController fly = go.AddComponent<FlyCheatController>();
			fly.acceleration = 60f;
			fly.maxSpeed = 15f;
			fly.drag = 5f;
			CameraModeController cameraMode = go.AddComponent<CameraModeController>();
			cameraMode.acceleration = 60f;
			cameraMode.maxSpeed = 20f;
			cameraMode.drag = 5f;
			cameraMode.charRenderer = go.GetComponentInChildren<MeshRenderer>();
			cameraMode.collidersToDeactivate = new Collider[0];

			go.GetComponentInChildren<SpineCharacter>().updateArmors = true;

			// Pickups are pulled in from around the player, and caught when they touch its body
			Box("PickupAttractor", go.transform, new Vector2(4f, 4f), new Vector2(0f, humanHeight * 0.5f), LayerMask.NameToLayer("Ignore Raycast"))
				.gameObject.AddComponent<PickupAttractor>();
			Box("PickupCatcher", go.transform, new Vector2(humanWidth + 0.2f, humanHeight), new Vector2(0f, humanHeight * 0.5f), LayerMask.NameToLayer("Ignore Raycast"))
				.gameObject.AddComponent<PickupCatcher>();
		});
	}

	// A villager: wanders by path finding, talks (DialogueCollider on layer "Dialogue") and fights back.
	static GameObject HumanPrefab()
	{
		return Build.Prefab("Human", go =>
		{
			HumanAI ai = go.AddComponent<HumanAI>();
			ai.maxJumpHeight = 3;
			ai.maxStuckFrames = 60;
			Entity entity = Human(go, Gender.Male, ai, HitType.Player, "Mob");
			go.GetComponent<Hands>().ai = ai;
			go.GetComponent<EntityInfo>().hpRegen = 0.5f;

			NPC npc = go.AddComponent<NPC>();
			npc.ai = ai;
			ai.npc = npc;
			npc.npcName = "Villager";
			npc.isPermanent = true;
			npc.randomAppearance = true;
			npc.updateAtStart = true;
			npc.speechBubblePosition = new Vector3(0f, humanHeight + 0.6f);
			NPCData npcData = new NPCData();
			Dialogue dialogue;
			DialogueDatabase.Instance.dialogues.TryGetValue("villager", out dialogue);
			npcData.dialogue = dialogue;
			npcData.meleeWeapon = Item<Weapon>(5003);
			npcData.chestEquip = Item<Armor>(5142);
			npcData.pantsEquip = Item<Armor>(5143);
			npcData.workPositions = new List<ItemPosition>();
			npcData.jobs = new List<JobLevel>();
			// a serialized private field, as the prefab asset holds it (the NpcData setter would dress a live NPC)
			typeof(NPC).GetField("npcData", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(npc, npcData);

			go.AddComponent<DialogueController>().npc = npc;
			go.GetComponent<DeathController>().npc = npc;
			go.GetComponent<DeathController>().destroyOnDeath = true;
			go.GetComponent<DeathController>().useShaderHideEffect = true;
			go.AddComponent<EntityDropper>();
			go.AddComponent<EntitySerializer>();

			Box("DialogueCollider", go.transform, new Vector2(humanWidth + 0.2f, humanHeight), new Vector2(0f, humanHeight * 0.5f), LayerMask.NameToLayer("Dialogue"))
				.gameObject.AddComponent<DialogueCollider>().npc = npc;
			Sight(go.transform, new Vector2(16f, 6f), humanHeight);
		});
	}

	// The body, controllers, hands and Spine character of a human; input is the player's keys or the NPC's AI.
	static Entity Human(GameObject go, Gender gender, BaseInput input, HitType hits, string hurtTag)
	{
		Entity entity = Body(go, humanWidth, humanHeight);
		EntityInfo info = Info(go, 100, 100, humanHeight, hurtTag != "isPlayer");

		SkeletonAnimation skeleton = Skeleton(go, HumanAsset(gender));
		MeshRenderer renderer = skeleton.GetComponent<MeshRenderer>();
		Appearance(skeleton.gameObject.AddComponent<SpineCharacter>(), gender);

		GroundController ground = Ground(go, 3f, 5.5f);
		Air(go, 9f, 2, 4f);
		SwimController swim = go.AddComponent<SwimController>();
		swim.feetChecker = new Vector2(0f, 0.1f);
		swim.chestChecker = new Vector2(0f, humanHeight * 0.6f);
		swim.headChecker = new Vector2(0f, humanHeight - 0.1f);
		swim.swimStrokeVelocity = new Vector2(0f, 5f);
		swim.jumpOutLiquidVelocity = 7f;
		swim.jumpOutLiquidGroundedVelocity = 9f;
		swim.swimGravity = 0.3f;
		swim.acceleration = 15f;
		swim.maxSpeed = 2.5f;
		swim.drag = 3f;
		swim.gravityDrag = 2f;
		swim.terminalVelocity = -3f;
		swim.swimStrokeDelay = 0.5f;
		swim.waterSplashParticlesPrefab = Particles("WaterSplash", 1f);
		swim.waterSplashInWaterPrefab = Particles("WaterSplashInWater", 1f);
		swim.smallWaterSplashParticlesPrefab = Particles("SmallWaterSplash", 1f);
		swim.smallWaterSplashInWaterPrefab = Particles("SmallWaterSplashInWater", 1f);
		swim.waterSplashSound = Common.Sound("SFX/WaterSplash");
		swim.smallWaterSplashSound = Common.Sound("SFX/SmallWaterSplash");
		swim.swimStrokeSound = Common.Sound("SFX/SwimStroke");
		go.AddComponent<CrouchController>();

		Hands hands = go.AddComponent<Hands>();
		Hands(hands, skeleton, hits);
		ground.hands = hands;

		BackStepController backStep = go.AddComponent<BackStepController>();
		backStep.staminaCost = 15;
		backStep.distance = new Vector2(6f, 3f);
		backStep.startDelay = 0.05f;
		backStep.minDuration = 0.3f;
		backStep.endDuration = 0.2f;
		backStep.sound = Common.Sound("SFX/BackStep");

		Damage<DamageController>(go, new Vector2(4f, 4f), Common.Sound("SFX/HumanHurt"));
		Death(go, renderer, Common.Sound("SFX/HumanDeath"), false);

		SpineBridgePlayer bridge = skeleton.gameObject.AddComponent<SpineBridgePlayer>();
		bridge.entity = entity;
		bridge.hands = hands;
		bridge.torchFlame = Torch(skeleton.transform);

		Hurt(entity, hurtTag, new Vector2(humanWidth, humanHeight), new Vector2(0f, humanHeight * 0.5f), true);
		return entity;
	}

	// What the hands hold and do: a hit box for each weapon handle (0 one handed, 1 two handed, 2 spear), weapon
	// trails, the bow's arrow point, crumbs when eating, and the actions of each kind of weapon and tool.
	static void Hands(Hands hands, SkeletonAnimation skeleton, HitType hits)
	{
		Transform parent = hands.transform;
		hands.maxBlocksToPlace = 8;
		hands.maxBlocksToMine = 8;
		hands.mainHandSlot = "main hand";
		hands.secondaryHandSlot = "secondary hand";
		hands.skeletonRenderer = skeleton;
		hands.acceleration = 10f;
		hands.maxSpeed = 1.5f;
		hands.hitboxes = new[]
		{
			Hit("OneHandedHitBox", parent, hits, new Vector2(1.4f, 1.2f), new Vector2(0.9f, 0.8f)),
			Hit("TwoHandedHitBox", parent, hits, new Vector2(1.5f, 1.6f), new Vector2(0.9f, 0.8f)),
			Hit("SpearHitBox", parent, hits, new Vector2(1.6f, 0.5f), new Vector2(1.1f, 0.9f))
		};
		hands.weaponTrails = new[]
		{
			Build.Add<XWeaponTrail>("MainHandTrail", skeleton.transform)
		};

		BoneFollowerPlus arrowHold = Build.Add<BoneFollowerPlus>("ArrowHold", skeleton.transform);
		arrowHold.skeletonRenderer = skeleton;
		arrowHold.boneName = "arrow";
		hands.arrowHold = arrowHold;

		ParticlesDelayActivator bran = Build.Add<ParticlesDelayActivator>("Bran", skeleton.transform);
		PlaygroundParticlesC crumbs = Build.Add<PlaygroundParticlesC>("Crumbs", bran.transform);
		crumbs.emit = false;
		crumbs.loop = false;
		crumbs.transform.localPosition = new Vector3(0.2f, 1.2f, 0f);
		bran.particles = new List<PlaygroundParticlesC> { crumbs };
		bran.initialDelay = 0.3f;
		bran.delay = 0.4f;
		hands.bran = bran;
		hands.eatDuration = 1.5f;
		hands.eatActionTime = 1f;
		hands.drinkDuration = 1.5f;
		hands.drinkActionTime = 1f;

		SFX weak = Common.Sound("SFX/WeaponHit");
		SFX strong = Common.Sound("SFX/WeaponStrongHit");
		hands.sword = Attack("attack sword", 0.5f, 10, 0, 0.15f, 0.3f, HitPower.Weak, weak);
		hands.hammer = Attack("attack hammer", 0.6f, 12, 0, 0.2f, 0.35f, HitPower.Strong, strong);
		hands.greatSword = Attack("attack great sword", 0.8f, 18, 1, 0.3f, 0.5f, HitPower.Strong, strong);
		hands.greatHammer = Attack("attack great hammer", 0.9f, 20, 1, 0.4f, 0.55f, HitPower.Strong, strong);
		hands.spear = Attack("attack spear", 0.6f, 12, 2, 0.2f, 0.35f, HitPower.Weak, weak);
		hands.bow = new ActionInfo
		{
			animationName = "bow release",
			time = 0.4f,
			prepAnimationName = "bow pull",
			prepTime = 0.5f,
			actionEvents = new List<ActionEvent> { new ActionEvent { time = 0f, type = ActionEventType.SpendStamina, stamina = 5 } }
		};
		hands.pickaxe = Tool("mine", 0.5f, 0.2f, 0.25f);
		hands.axe = Tool("chop", 0.5f, 0.2f, 0.25f);
		hands.hoe = Tool("plow", 0.6f, 0.25f, 0.3f);
	}

	// A swing: stamina at its start, the hit box on between the times on and off (seconds).
	static ActionInfo Attack(string animation, float time, int stamina, int hitbox, float on, float off, HitPower power, SFX sound)
	{
		return new ActionInfo
		{
			animationName = animation,
			time = time,
			actionEvents = new List<ActionEvent>
			{
				new ActionEvent { time = 0f, type = ActionEventType.SpendStamina, stamina = stamina },
				new ActionEvent { time = on, type = ActionEventType.ActivateHitbox, hitbox = hitbox, hitPower = power, sound = sound },
				new ActionEvent { time = off, type = ActionEventType.DeactivateHitbox, hitbox = hitbox }
			}
		};
	}

	static ToolInfo Tool(string animation, float time, float particlesTime, float actionTime)
	{
		return new ToolInfo { animationName = animation, time = time, particlesTime = particlesTime, actionTime = actionTime };
	}

	// The flame of a torch held in the secondary hand: a flickering light, lit while a torch is held.
	static ObjectParticleActivator Torch(Transform parent)
	{
		ObjectParticleActivator torch = Build.Add<ObjectParticleActivator>("Torch", parent);
		GameObject flame = Build.Object("Flame", torch.transform, typeof(PlaygroundParticlesC), typeof(IndependentLight));
		flame.transform.localPosition = new Vector3(-0.3f, 1f, 0f);
		flame.SetActive(false);
		IndependentLight light = flame.GetComponent<IndependentLight>();
		light.Type = LightType.Flicker;
		light.Color = new Color(1f, 0.75f, 0.45f);
		light.MaxDistance = 7f;
		light.MinFlicker = 6f;
		torch.gameObjects = new List<GameObject> { flame };
		torch.particles = new List<PlaygroundParticlesC> { flame.GetComponent<PlaygroundParticlesC>() };
		torch.lights = new List<IndependentLight> { light };
		return torch;
	}

	// The portrait of the inventory window: a camera looking at a skeleton of the player's gender far from the world.
	static GameObject PortraitCamera(Gender gender)
	{
		return Build.Prefab(gender == Gender.Male ? "MaleCharCamera" : "FemaleCharCamera", go =>
		{
			Camera camera = go.GetComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 1f;
			go.transform.position = new Vector3(-1000f, -1000f, -10f);
			SkeletonAnimation skeleton = Skeleton(go, HumanAsset(gender));
			skeleton.transform.localPosition = new Vector3(0f, -0.8f, 10f);
		}, typeof(Camera));
	}

	// A Spine character of the player's look (also the menu's character preview): the human skeleton data of the
	// gender, and the face, hair, beard, skin colour and armour tables, with the attachments its skins hold.
	public static void Appearance(SpineCharacter character, Gender gender)
	{
		string folder = "Humano/" + (gender == Gender.Male ? "Man/" : "Woman/");
		SkeletonDataAsset asset = HumanAsset(gender);
		Spine.SkeletonData data = asset.GetSkeletonData(true);
		character.GetComponent<SkeletonAnimation>().skeletonDataAsset = asset;
		character.gender = gender;

		character.faceSlot = "face";
		character.faces = new string[6];
		for (int i = 0; i < character.faces.Length; i++)
			character.faces[i] = folder + "Face" + (i + 1);

		// Hair 0 is bald; beard 0 is none
		character.frontHairSlot = "front hair";
		character.backHairSlot = "back hair";
		character.facialHairSlot = "facial hair";
		character.hairs = new HairList[hairColors.Length];
		character.facialHairs = new FacialHairList[hairColors.Length];
		for (int c = 0; c < hairColors.Length; c++)
		{
			character.hairs[c].hairs = new HairAttachment[6];
			for (int i = 1; i < 6; i++)
			{
				character.hairs[c].hairs[i].frontHair = folder + "Hair" + i + "/" + hairColors[c] + "/Front";
				character.hairs[c].hairs[i].backHair = folder + "Hair" + i + "/" + hairColors[c] + "/Back";
			}
			character.hairs[c].hairs[0].frontHair = string.Empty;
			character.hairs[c].hairs[0].backHair = string.Empty;
			character.facialHairs[c].facialHairs = new string[4];
			character.facialHairs[c].facialHairs[0] = string.Empty;
			for (int i = 1; i < 4; i++)
				character.facialHairs[c].facialHairs[i] = gender == Gender.Male ? folder + "Beard" + i + "/" + hairColors[c] : string.Empty;
		}

		character.bodyParts = new SlotAttachmentList[bodySlots.Length];
		for (int i = 0; i < bodySlots.Length; i++)
		{
			character.bodyParts[i].slot = bodySlots[i];
			character.bodyParts[i].attachments = new[] { bodySlots[i] };
		}
		character.skins = new SkinColorList[skinColors.Length];
		for (int c = 0; c < skinColors.Length; c++)
		{
			character.skins[c].skinName = skinColors[c];
			Skin(data, skinColors[c], folder, bodySlots);
		}

		character.headEquip = "head equip";
		character.backEquip = Slots("cape");
		character.chestEquip = Slots("torso armor", "front arm armor", "back arm armor");
		character.pantsEquip = Slots("front leg armor", "back leg armor");
		character.underwearSkin = "Underwear";
		character.underwearEquip = Slots("underwear");
		Skin(data, "Underwear", folder, "underwear");
		// The armour skins the items name (Armor.skin)
		Skin(data, "Shirt", folder, "torso armor", "front arm armor", "back arm armor");
		Skin(data, "Pants", folder, "front leg armor", "back leg armor");
	}

	static SlotAttachment[] Slots(params string[] slots)
	{
		SlotAttachment[] list = new SlotAttachment[slots.Length];
		for (int i = 0; i < slots.Length; i++)
		{
			list[i].slot = slots[i];
			list[i].attachment = slots[i];
		}
		return list;
	}

	static void Skin(Spine.SkeletonData data, string skin, string folder, params string[] slots)
	{
		foreach (string slot in slots)
			data.FindSkin(skin).AddAttachment(data.FindSlotIndex(slot), slot, new Spine.Attachment(folder + skin + "/" + slot));
	}

	// The skeleton data of a human of the gender: the bones from the body to the arrow, the animations
	// SpineBridgePlayer plays, their lengths and the footstep, jump and fall events it turns into sounds.
	static SkeletonDataAsset HumanAsset(Gender gender)
	{
		SkeletonDataAsset asset = gender == Gender.Male ? maleAsset : femaleAsset;
		if (asset)
			return asset;
		asset = Asset(gender == Gender.Male ? "HumanMaleSkeleton" : "HumanFemaleSkeleton");
		if (gender == Gender.Male)
			maleAsset = asset;
		else
			femaleAsset = asset;
		// The chest bones and the arm pivot SpineBridgePlayer turns to aim; the bow in the left hand, the arrow drawn
		// behind it (ArrowHold follows it). In units from the feet
		Spine.SkeletonData data = asset.GetSkeletonData(true);
		data.AddBone("chest1", null, 0f, 0.8f, 0f);
		data.AddBone("chest2", "chest1", 0f, 0.15f, 0f);
		data.AddBone("chest3", "chest2", 0f, 0.15f, 0f);
		data.AddBone("arm rotation", "chest3", 0f, 0.1f, 0f);
		data.AddBone("left arm", "arm rotation", 0.05f, 0f, 0f);
		data.AddBone("left hand", "left arm", 0.35f, 0f, 0f);
		data.AddBone("arrow", "left hand", -0.25f, 0f, 0f);
		foreach (string handle in handles)
		{
			Anim(asset, "walk" + handle, 0.8f, "Footstep", 0.2f, 0.6f);
			Anim(asset, "run" + handle, 0.6f, "Footstep", 0.15f, 0.45f);
			Anim(asset, "jump" + handle, 0.25f, "Jump", 0f);
			Anim(asset, "falling end" + handle, 0.25f, "Fall", 0f);
			Anim(asset, "crouch down" + handle, 0.2f);
			Anim(asset, "crouch up" + handle, 0.2f);
			Anim(asset, "skid" + handle, 0.3f);
			Anim(asset, "airborne" + handle, 0.3f);
		}
		Anim(asset, "walk back", 0.8f, "Footstep", 0.2f, 0.6f);
		Anim(asset, "walk back bow", 0.8f, "Footstep", 0.2f, 0.6f);
		Anim(asset, "run back", 0.6f, "Footstep", 0.15f, 0.45f);
		Anim(asset, "run back bow", 0.6f, "Footstep", 0.15f, 0.45f);
		Anim(asset, "hit bright", 0.2f);
		Anim(asset, "attack sword", 0.5f);
		Anim(asset, "attack hammer", 0.6f);
		Anim(asset, "attack great sword", 0.8f);
		Anim(asset, "attack great hammer", 0.9f);
		Anim(asset, "attack spear", 0.6f);
		Anim(asset, "bow pull", 0.5f);
		Anim(asset, "bow release", 0.4f);
		Anim(asset, "mine", 0.5f);
		Anim(asset, "chop", 0.5f);
		Anim(asset, "plow", 0.6f);
		Anim(asset, "eat", 1.5f);
		return asset;
	}
}
