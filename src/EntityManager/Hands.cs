/*
 * Drives what a character's hands do: showing held items on the Spine skeleton and running timed
 * hand actions such as melee attacks, mining, plowing, bow shots, eating and placing blocks or
 * items. Assigning MainHand or SecondaryHand chooses the skeleton attachments, the WeaponHandle
 * and the ActionInfo whose timings the attack, mining and plowing coroutines then read.
 * WantsRestritiveMovement and WantsFreeMovement check input and hand contents, and
 * DoRestritiveMovement or DoFreeMovement start the matching action. The flags acting, mining,
 * plowing, holdingBow and usingItem are shared between the coroutines, the properties and DoMove.
 * OnLoseControl stops the tracked coroutines and clears those flags. Init has to run before any
 * event is raised, because it creates the event-args objects that every raise reuses.
 */
using UnityEngine;
using System.Collections;
using System;
using EntityManager;
using UnityEngine.EventSystems;
using DravaRel;
using Spine.Unity;
using Xft;

namespace EntityManager {
	public class Hands : EntityController, IHandsController, IVisibleRefresh {
		/// <summary>
		/// Each raise reuses one shared args object that is updated in place, so a handler that
		/// needs a value later has to copy it.
		/// </summary>
		public event EventHandler<WeaponHandleEventArgs> WeaponHandleChanged;
		public event EventHandler<ActionEventArgs> Acting;
		public event EventHandler<ActionEventArgs> StartHoldingBow;
		public event EventHandler<ActionEventArgs> ReleaseBow;
		public event EventHandler<ActionEventArgs> SecondaryAnimChanged;
		public event EventHandler MainHandChanged;

		/// <summary>
		/// When null, the hands follow the player's menu selection and the mouse cursor; otherwise
		/// the spear facing follows ai.Target.
		/// </summary>
		public BaseMobAI ai;
		/// <summary>
		/// Reach limits in blocks, passed to entity.CheckAllowedDistance by
		/// AllowedDistanceFromHands and AllowedMiningDistanceFromHands.
		/// </summary>
		public int maxBlocksToPlace;
		public int maxBlocksToMine;
		PlaceMark placeMark;
		/// <summary>
		/// Fetched from GameManager on first use and cached after that.
		/// </summary>
		PlaceMark PlaceMark {
			get {
				if(placeMark == null) {
					placeMark = GameManager.Instance.placeMark;
				}
				return placeMark;
			}
		}
		/// <summary>
		/// Spine slot names: weapons and tools attach to mainHandSlot, while bows and secondary
		/// Misc items attach to secondaryHandSlot.
		/// </summary>
		public string mainHandSlot, secondaryHandSlot;
		public SkeletonRenderer skeletonRenderer;

		public float acceleration, maxSpeed;

		/// <summary>
		/// Parent transform for the arrow while the bow is drawn.
		/// </summary>
		public BoneFollowerPlus arrowHold;
		Arrow arrow;

		/// <summary>
		/// Handles kept so that OnLoseControl and OnBackStep can stop the running actions; each
		/// holds only the most recently started coroutine of its kind.
		/// </summary>
		IEnumerator attackCoroutine, mineCoroutine, plowingCoroutine, useItemCoroutine;
		public HitBox[] hitboxes;
		public XWeaponTrail[] weaponTrails;
		/// <summary>
		/// Timing and action events for each weapon type; the MainHand setter copies one of these
		/// into currentActionInfo.
		/// </summary>
		public ActionInfo greatHammer, greatSword, hammer, sword, spear, bow;
		/// <summary>
		/// Tool timings; DoMining and DoPlowing cast currentActionInfo to ToolInfo to read
		/// particlesTime and actionTime.
		/// </summary>
		public ToolInfo pickaxe, axe, hoe;

		[Header("Eat and Drink")]
		public ParticlesDelayActivator bran;
		/// <summary>
		/// eatActionTime is the delay before the food takes effect, and eatDuration is the full
		/// length of eating, so eatDuration should be at least eatActionTime.
		/// </summary>
		public float eatDuration;
		public float eatActionTime;
		public float drinkDuration;
		public float drinkActionTime;

		/// <summary>
		/// Only the weapon and tool branches of the MainHand setter assign this, so after a switch
		/// to a block, Misc or bare hands it still holds the previous item's action.
		/// </summary>
		ActionInfo currentActionInfo;
		public ActionInfo CurrentActionInfo {
			get { return currentActionInfo; }
		}
		/// <summary>
		/// When true, placing the last item of the main-hand stack makes HandBack restore
		/// AuxMainHand.
		/// </summary>
		bool inAux;
		[SerializeField] ItemStack mainHand;
		[SerializeField] ItemStack secondaryHand;
		public ItemStack AuxMainHand {
			get;
			set;
		}
		/// <summary>
		/// The setter clears holdingBow, raises MainHandChanged, refreshes the secondary animation,
		/// then sets attachments, HandWeaponHandle and currentActionInfo by item kind. Assigning
		/// the current value again (MainHand = MainHand) reapplies all of this and is used to
		/// restore the hands after eating or a back step.
		/// </summary>
		public ItemStack MainHand {
			get {
				return this.mainHand;
			}
			set {
				this.holdingBow = false;
				this.mainHand = value;
				OnMainHandChanged();
				CheckSecondaryAnim();
				if(!value) {
					skeletonRenderer.skeleton.SetAttachment(mainHandSlot, null);
					// With empty hands, a secondary item stays visible unless it is Ammo, which is
					// only drawn through the bow.
					if(!secondaryHand || secondaryHand.Item is Ammo) {
						skeletonRenderer.skeleton.SetAttachment(secondaryHandSlot, null);
					}
					this.HandWeaponHandle = WeaponHandle.BareHands;
				}
				else {
					// Each weapon type chooses its own secondary-slot handling: two-handed weapons
					// and spears clear it, a hammer clears it only when the secondary hand is
					// empty, and a sword leaves it untouched.
					if(mainHand.Item is Weapon) {
						switch (((Weapon)mainHand.Item).weaponType) {
						case WeaponType.GreatHammer:
							skeletonRenderer.skeleton.SetAttachment(mainHandSlot, ((Weapon)mainHand.Item).attachmentName);
							skeletonRenderer.skeleton.SetAttachment(secondaryHandSlot, null);
							this.HandWeaponHandle = WeaponHandle.TwoHanded;

							currentActionInfo = greatHammer;
							break;
						case WeaponType.GreatSword:
							skeletonRenderer.skeleton.SetAttachment(mainHandSlot, ((Weapon)mainHand.Item).attachmentName);
							skeletonRenderer.skeleton.SetAttachment(secondaryHandSlot, null);
							this.HandWeaponHandle = WeaponHandle.TwoHanded;

							currentActionInfo = greatSword;
							break;
						case WeaponType.Hammer:
							skeletonRenderer.skeleton.SetAttachment(mainHandSlot, ((Weapon)mainHand.Item).attachmentName);
							if(!secondaryHand) {
								skeletonRenderer.skeleton.SetAttachment(secondaryHandSlot, null);
							}
							this.HandWeaponHandle = WeaponHandle.OneHanded;

							currentActionInfo = hammer;
							break;
						case WeaponType.Sword:
							skeletonRenderer.skeleton.SetAttachment(mainHandSlot, ((Weapon)mainHand.Item).attachmentName);
							this.HandWeaponHandle = WeaponHandle.OneHanded;
							currentActionInfo = sword;
							break;
						case WeaponType.Spear:
							skeletonRenderer.skeleton.SetAttachment(mainHandSlot, ((Weapon)mainHand.Item).attachmentName);
							skeletonRenderer.skeleton.SetAttachment(secondaryHandSlot, null);
							this.HandWeaponHandle = WeaponHandle.Spear;

							currentActionInfo = spear;
							break;
						case WeaponType.Bow:
							// A bow is drawn in the secondary slot and leaves the main slot empty,
							// which is why the other methods skip clearing secondaryHandSlot for
							// bows.
							skeletonRenderer.skeleton.SetAttachment(mainHandSlot, null);
							skeletonRenderer.skeleton.SetAttachment(secondaryHandSlot, ((Weapon)mainHand.Item).attachmentName);
							this.HandWeaponHandle = WeaponHandle.Bow;

							currentActionInfo = bow;
							break;
						// Unknown weapon types only change the handle and leave the attachments
						// and currentActionInfo as they were.
						default:
							this.HandWeaponHandle = WeaponHandle.OneHanded;
							break;
						}
					}
					else if(mainHand.Item is ToolItem) {
						// Both slots are set before the tool switch, so an unknown tool type has
						// to clear them again in its default branch.
						skeletonRenderer.skeleton.SetAttachment(mainHandSlot, ((ToolItem)mainHand.Item).attachmentName);
						skeletonRenderer.skeleton.SetAttachment(secondaryHandSlot, null);
						switch (((ToolItem)mainHand.Item).toolType) {
						case ToolType.Pickaxe:
							this.HandWeaponHandle = WeaponHandle.OneHanded;

							currentActionInfo = pickaxe;
							break;
						case ToolType.Axe:
							this.HandWeaponHandle = WeaponHandle.OneHanded;

							currentActionInfo = axe;
							break;
						case ToolType.Hoe:
							this.HandWeaponHandle = WeaponHandle.TwoHanded;

							currentActionInfo = hoe;
							break;
						default:
							skeletonRenderer.skeleton.SetAttachment(mainHandSlot, null);
							skeletonRenderer.skeleton.SetAttachment(secondaryHandSlot, null);
							this.HandWeaponHandle = WeaponHandle.BareHands;
							break;
						}
					}
					else {
						// Blocks and Misc items are not drawn in the hands; instead they configure
						// the placement preview that Refresh positions.
						skeletonRenderer.skeleton.SetAttachment(mainHandSlot, null);
						skeletonRenderer.skeleton.SetAttachment(secondaryHandSlot, null);
						this.HandWeaponHandle = WeaponHandle.BareHands;

						if(mainHand.Item is Misc) {
							this.PlaceMark.SetSprite(((Misc)mainHand.Item).placeMark, ((Misc)mainHand.Item).placeMarkPosition, ((Misc)mainHand.Item).defaultSide);
						}
						else if(mainHand.Item is Block) {
							this.PlaceMark.SetBlock((BlockID)mainHand.Item.id);
						}
					}
				}
			}
		}
		public ItemStack SecondaryHand {
			get {
				return this.secondaryHand;
			}
			set {
				// CheckSecondaryAnim runs before the empty-hand check so that the animation is
				// cleared even when the slot is left alone.
				this.secondaryHand = value;
				CheckSecondaryAnim();
				if(!value) {
					// Clearing the secondary hand hides its slot, except under a bow, whose
					// attachment lives in that same slot.
					if(!mainHand || !(mainHand.Item is Weapon) || (mainHand.Item as Weapon).weaponType != WeaponType.Bow) {
						skeletonRenderer.skeleton.SetAttachment(secondaryHandSlot, null);
					}
				}
			}
		}
		/// <summary>
		/// A Misc item in the secondary hand supplies both the animation name and the attachment;
		/// for example, a sword in the main hand with a Misc item in the secondary hand shows that
		/// item's secondaryAttachment. Without one, the animation is cleared and the slot is
		/// emptied only for non-bow weapons.
		/// </summary>
		public void CheckSecondaryAnim() {
			if(secondaryHand && secondaryHand.Item is Misc) {
				SecondaryAnim = (secondaryHand.Item as Misc).secondaryAnim;
				skeletonRenderer.skeleton.SetAttachment(secondaryHandSlot, (secondaryHand.Item as Misc).secondaryAttachment);
			}
			else {
				SecondaryAnim = null;
				if(mainHand && mainHand.Item is Weapon && (mainHand.Item as Weapon).weaponType != WeaponType.Bow) {
					skeletonRenderer.skeleton.SetAttachment(secondaryHandSlot, null);
				}
			}
		}
		private void OnChangeWeaponHandle(WeaponHandle weaponHandle) {
			// The shared args are only updated when someone is subscribed.
			if(WeaponHandleChanged != null) {
				handleEventArgs.UpdateArgs(weaponHandle);
				WeaponHandleChanged(this, handleEventArgs);
			}
		}
		string secondaryAnim;
		public string SecondaryAnim {
			get {
				return this.secondaryAnim;
			}
			private set {
				// The event fires before the field is stored, so handlers that read SecondaryAnim
				// still see the previous value.
				if(value != secondaryAnim) {
					OnChangeSecondaryAnim(value);
				}
				secondaryAnim = value;
			}
		}
		private void OnChangeSecondaryAnim(string animationName) {
			if(SecondaryAnimChanged != null) {
				actionEventArgs.UpdateArgs(animationName);
				SecondaryAnimChanged(this, actionEventArgs);
			}
		}
		private void OnActing(string animationName) {
			if(Acting != null) {
				actionEventArgs.UpdateArgs(animationName);
				Acting(this, actionEventArgs);
			}
		}
		private void OnStartHoldingBow(string animationName) {
			// The sound spawns 1.5 units above the entity. bowReloaded stays false until BowAttack
			// finishes its cooldown, which blocks a second draw.
			AudioManager.Instance.Spawn(AudioManager.Instance.bowPull, transform, new Vector2(0, 1.5f)).Play();
			bowReloaded = false;
			holdingBow = true;
			if(StartHoldingBow != null) {
				actionEventArgs.UpdateArgs(animationName);
				StartHoldingBow(this, actionEventArgs);
			}
		}
		private void OnReleaseBow(string animationName) {
			AudioManager.Instance.Spawn(AudioManager.Instance.bowRelease, transform, new Vector2(0, 1.5f)).Play();
			holdingBow = false;
			if(ReleaseBow != null) {
				actionEventArgs.UpdateArgs(animationName);
				ReleaseBow(this, actionEventArgs);
			}
		}

		private void OnMainHandChanged() {
			if(MainHandChanged != null) {
				MainHandChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Horizontal direction at the start of an action: -1, 0 or 1. FacingDirection returns it,
		/// and DoMove compares input against it.
		/// </summary>
		int initialDirection;
		bool bowReloaded = true;
		/// <summary>
		/// While false and airborne, DoMove applies no steering input.
		/// </summary>
		bool hasReceivedCounterInput;
		WeaponHandle handWeaponHandle;
		/// <summary>
		/// The event fires only on a real change and after the field already holds the new value.
		/// </summary>
		public WeaponHandle HandWeaponHandle {
			get {
				return this.handWeaponHandle;
			}
			private set {
				if(value != handWeaponHandle) {
					handWeaponHandle = value;
					OnChangeWeaponHandle(value);
				}
				this.handWeaponHandle = value;
			}
		}
		/// <summary>
		/// Set for exactly one frame between chained attacks, so the attack animation can restart.
		/// </summary>
		bool animationExpires;

		bool acting, mining, plowing, holdingBow;

		private float actionTime;
		WeaponHandleEventArgs handleEventArgs;
		ActionEventArgs actionEventArgs;

		bool wantUseItem, usingItem;
		Entity useItemEntity;
		ItemStack useItemStack;

		/// <summary>
		/// Fires the action's events at their times, then waits until the action's total time. The
		/// list is walked in order, so events need ascending times. Example: events at 0.2 and 0.5
		/// with a total time of 0.8 wait 0.2, fire the first, wait 0.3, fire the second, then wait
		/// 0.3 more before ending or repeating.
		/// </summary>
		IEnumerator DoAttack(bool isMainHand) {
			acting = true;
			float totalTime = 0, waitTime = currentActionInfo.time;
			int currentActionEvent = 0;
			bool keepAttacking = true;
			if(currentActionInfo.actionEvents.Count > 0) {
				waitTime = currentActionInfo.actionEvents[0].time;
			}
			else {
				waitTime = currentActionInfo.time;
			}
			while(keepAttacking) {
				yield return new WaitForSeconds(waitTime);
				totalTime += waitTime;
				// Fires every event that is due at this point, so events that share a time all
				// fire after one wait.
				while(currentActionEvent < currentActionInfo.actionEvents.Count && currentActionInfo.actionEvents[currentActionEvent].time <= totalTime) {
					currentActionInfo.actionEvents[currentActionEvent].DoAction(isMainHand);
					currentActionEvent++;
				}
				if(currentActionEvent < currentActionInfo.actionEvents.Count) {
					waitTime = currentActionInfo.actionEvents[currentActionEvent].time - totalTime;
				}
				else if(totalTime < currentActionInfo.time) {
					waitTime = currentActionInfo.time - totalTime;
				}
				// Automatic Attacking
				else if(entity.Input.MainHandButton && mainHand != null && mainHand.Item is Weapon && entity.EntityInfo.CurrentStamina > 0 && ((Weapon)mainHand.Item).weaponType != WeaponType.Bow) {
					animationExpires = true;
					yield return null;
					animationExpires = false;
					totalTime = 0;
					if(currentActionInfo.actionEvents.Count > 0) {
						waitTime = currentActionInfo.actionEvents[0].time;
						currentActionEvent = 0;
					}
					else {
						waitTime = currentActionInfo.time;
					}
				}
				else {
					keepAttacking = false;
				}
			}
			acting = false;
		}

		/// <summary>
		/// Each cycle captures the cell under the cursor, spawns particles at particlesTime,
		/// damages the block at actionTime and finishes at time. Example: 0.1, 0.3 and 0.5 give
		/// waits of 0.1, 0.2 and 0.2. The target chosen at the start of a cycle is used for the
		/// whole cycle, even if the cursor moves.
		/// </summary>
		IEnumerator DoMining() {
			acting = true;
			mining = true;
			// An action started without the main button came from the secondary button, which
			// mines the background layer.
			bool isback = !entity.Input.MainHandButton;
			bool keepMining = true;
			while(keepMining) {
				OnActing(currentActionInfo.animationName);
				ChunkBlock cb = Planet.Instance.GetChunkBlock();
				yield return new WaitForSeconds(((ToolInfo)currentActionInfo).particlesTime);
				cb.chunk.SpawnBlockOrItemParticleAndSound(cb.x, cb.y, isback);
				yield return new WaitForSeconds(((ToolInfo)currentActionInfo).actionTime - ((ToolInfo)currentActionInfo).particlesTime);
				cb.chunk.DamageBlock(((ToolItem)mainHand.Item).strength, cb.x, cb.y, FacingDirection, isback);
				yield return new WaitForSeconds(currentActionInfo.time - ((ToolInfo)currentActionInfo).actionTime);
				// After each cycle the target is read again, and mining only continues while
				// reach, tool type, a held button and a breakable block all allow it.
				cb = Planet.Instance.GetChunkBlock();
				if(mainHand != null && mainHand.Item is ToolItem && AllowedMiningDistanceFromHands() && AllowedMiningType()) {
					// The main button wins over the secondary button, and each one switches isback
					// to its own layer.
					if(entity.Input.MainHandButton && Planet.Instance.HasSomething(false)) {

						isback = false;
						BlockID id = Planet.Instance.GetBlock(cb.chunk, cb.x, cb.y, isback);
						// An id of 0 skips the breakability check, and tools other than pickaxe or
						// axe keep going without one.
						if(id > 0) {
							Block block = (Block)ItemDatabase.Instance.items[(int)id];
							switch (((ToolItem)mainHand.Item).toolType) {
							case ToolType.Pickaxe:
								if(!block.breakableByPickaxe) {
									keepMining = false;
								}
								break;
							case ToolType.Axe:
								if(!block.breakableByAxe) {
									keepMining = false;
								}
								break;
							default:
								break;
							}
						}
					}
					else if(entity.Input.SecondaryHandButton && Planet.Instance.HasSomething(true)) {

						isback = true;
						BlockID id = Planet.Instance.GetBlock(cb.chunk, cb.x, cb.y, isback);
						if(id > 0) {
							Block block = (Block)ItemDatabase.Instance.items[(int)id];
							switch (((ToolItem)mainHand.Item).toolType) {
							case ToolType.Pickaxe:
								if(!block.breakableByPickaxe) {
									keepMining = false;
								}
								break;
							case ToolType.Axe:
								if(!block.breakableByAxe) {
									keepMining = false;
								}
								break;
							default:
								break;
							}
						}
					}
					else {
						keepMining = false;
					}
				}
				else {
					keepMining = false;
				}
			}
			mining = false;
			acting = false;
		}

		/// <summary>
		/// Same three-stage timing as mining, without particles: the cell is marked as PlowedDirt
		/// at actionTime, and plowing repeats while the main button is held and the cursor cell is
		/// still good for plowing.
		/// </summary>
		IEnumerator DoPlowing() {
			acting = true;
			plowing = true;
			bool keepPlowing = true;
			while(keepPlowing) {
				ChunkBlock cb = Planet.Instance.GetChunkBlock();
				yield return new WaitForSeconds(((ToolInfo)currentActionInfo).particlesTime);
				yield return new WaitForSeconds(((ToolInfo)currentActionInfo).actionTime - ((ToolInfo)currentActionInfo).particlesTime);
				Planet.Instance.SetCoverage(cb.chunk, cb.x, cb.y, CoverageID.PlowedDirt);
				yield return new WaitForSeconds(currentActionInfo.time - ((ToolInfo)currentActionInfo).actionTime);
				if(mainHand != null && mainHand.Item is ToolItem && AllowedMiningDistanceFromHands()) {
					// The empty branch means continue; any other outcome ends the loop.
					if(entity.Input.MainHandButton && Planet.Instance.IsGoodForPlowing()) {

					}
					else {
						keepPlowing = false;
					}
				}
				else {
					keepPlowing = false;
				}
			}
			plowing = false;
			acting = false;
		}

		/// <summary>
		/// Stops the tracked coroutines, clears the action flags, switches off every hitbox and
		/// fades the weapon trails out over 0.5 seconds.
		/// </summary>
		public override void OnLoseControl() {
			if(attackCoroutine != null) {
				StopCoroutine(attackCoroutine);
			}
			if(mineCoroutine != null) {
				StopCoroutine(mineCoroutine);
			}
			if(plowingCoroutine != null) {
				StopCoroutine(plowingCoroutine);
			}
			if(useItemCoroutine != null) {
				StopCoroutine(useItemCoroutine);
			}
			acting = false;
			animationExpires = false;
			mining = false;
			plowing = false;
			usingItem = false;
			wantUseItem = false;
			for(int i = 0; i < hitboxes.Length; i++) {
				hitboxes[i].Deactivate();
			}
			for(int i = 0; i < weaponTrails.Length; i++) {
				weaponTrails[i].StopSmoothly(0.5f);
			}
		}

		public override EntityController Init (Entity entity) {
			base.Init(entity);
			// These two objects are reused for every event raise, so they have to exist before any
			// setter or coroutine raises an event.
			this.handleEventArgs = new WeaponHandleEventArgs(WeaponHandle.BareHands);
			this.actionEventArgs = new ActionEventArgs(string.Empty);

			entity.Damaged += OnDamage;
			entity.Death += OnDeath;
			// Only the player-tagged entity is registered for the visible refresh.
			if(gameObject.CompareTag("Player")) {
				entity.RegisterVisibleRefresh(this);
			}
			greatHammer.InitEvents(this, entity);
			greatSword.InitEvents(this, entity);
			hammer.InitEvents(this, entity);
			sword.InitEvents(this, entity);
			spear.InitEvents(this, entity);
			bow.InitEvents(this, entity);
			pickaxe.InitEvents(this, entity);
			// If the entity has a BackStepController, a back step cancels eating through
			// OnBackStep.
			BackStepController backStepController = entity.GetControllerOfType<BackStepController>() as BackStepController;
			if(backStepController != null) {
				backStepController.BackStep += OnBackStep;
			}
			return this;
		}

		/// <summary>
		/// Cancels any item use and reassigns MainHand to itself so that the attachments and handle
		/// match the held item again.
		/// </summary>
		public void OnBackStep(object sender, EventArgs args) {
			if(useItemCoroutine != null) {
				StopCoroutine(useItemCoroutine);
			}
			usingItem = false;
			wantUseItem = false;
			MainHand = MainHand;
		}

		public void OnDamage(object sender, DamageInfoEventArgs args) {
			// Only strong hits cancel the active hitboxes; weaker hits let the swing keep hitting.
			if(args.DamageInfo.HitPower == HitPower.Strong) {
				for(int i = 0; i < hitboxes.Length; i++) {
					hitboxes[i].Deactivate();
				}
			}
		}

		public void OnDeath(object sender, DamageInfoEventArgs args) {
			for(int i = 0; i < hitboxes.Length; i++) {
				hitboxes[i].Deactivate();
			}
		}

		/// <summary>
		/// Player only. While a Block or Misc item is dragged in the menu it is previewed in the
		/// main hand with the secondary hand emptied; otherwise both hands follow the menu
		/// selection.
		/// </summary>
		public void DraggingItemOnHand() {
			if(ai == null) {
				if(MenuManager.Instance.DraggingItem) {
					if(MenuManager.Instance.DraggingItem.Item is Block || MenuManager.Instance.DraggingItem.Item is Misc) {
						MainHand = MenuManager.Instance.DraggingItem;
						SecondaryHand = null;
						return;
					}
				}
				MainHand = MenuManager.Instance.MainSelectedItem();
				SecondaryHand = MenuManager.Instance.SecondarySelectedItem();
			}
		}

		/// <summary>
		/// Resolves the starting direction and then starts the action for the held item. If an item
		/// use is under way, it starts another use instead.
		/// </summary>
		public void DoRestritiveMovement() {
			if(usingItem) {
				StartUsingItem();
			}
			else {
				if(HandWeaponHandle == WeaponHandle.Spear) {
					// The && operators bind tighter than ||, so this reads as (player and cursor
					// to the left) or (AI and target to the left).
					if(ai == null && BlockRaycast.GetWorldCoordinates().x < entity.TargetablePosition.x
						|| ai != null && ai.Target.TargetablePosition.x < entity.TargetablePosition.x) {
						initialDirection = -1;
					}
					else {
						initialDirection = 1;
					}
				}
				else if(entity.Velocity.x > 0) {
					initialDirection = 1;
				}
				else if(entity.Velocity.x < 0) {
					initialDirection = - 1;
				}
				else {
					initialDirection = 0;
				}
				// Cleared so that DoMove ignores steering input in the air until a counter input
				// arrives.
				hasReceivedCounterInput = false;
				if(entity.Input.MainHandButton && mainHand != null) {
					if(mainHand.Item is Weapon) {
						Attack(true);
					}
					else if(mainHand.Item is ToolItem) {
						switch (((ToolItem)mainHand.Item).toolType) {
						case ToolType.Pickaxe:
							Mine();
							break;
						case ToolType.Axe:
							Mine();
							break;
						case ToolType.Hoe:
							Plowing();
							break;
						}
					}
				}
				else if(entity.Input.SecondaryHandButton && mainHand != null && mainHand.Item is ToolItem) {
					Mine();
				}
			}
		}

		/// <summary>
		/// Free-movement actions keep the entity's last facing direction.
		/// </summary>
		public void DoFreeMovement() {
			initialDirection = entity.LastFacedDirection;
			if(wantUseItem) {
				StartUsingItem();
			}
			else {
				// A shot starts only when the bow is reloaded and ammo is in the secondary hand,
				// so a bow already drawn or cooling down is not started twice.
				if(mainHand && mainHand.Item is Weapon && ((Weapon)mainHand.Item).weaponType == WeaponType.Bow && bowReloaded && secondaryHand && secondaryHand.Item is Ammo) {
					StartCoroutine(BowAttack());
				}
				if(mainHand != null && mainHand.Item is Block) {
					if(entity.Input.MainHandButton) {
						PlaceBlock(false);
					}
					else if(entity.Input.SecondaryHandButton) {
						PlaceBlock(true);
					}
				}
				if(mainHand != null && mainHand.Item is Misc && entity.Input.MainHandButton) {
					PlaceItem();
				}
			}
		}

		/// <summary>
		/// Spawns the arrow on the hold bone, waits at least prepTime and then until the main
		/// button is released, fires, uses one unit of ammo and runs the bow action's attack
		/// events. After bow.time it marks the bow reloaded.
		/// </summary>
		private IEnumerator BowAttack() {
			OnStartHoldingBow(bow.prepAnimationName);
			arrow = Instantiate(((Ammo)secondaryHand.Item).prefab).GetComponent<Arrow>();
			// The offset is read before reparenting and negated, so that with unit scale and zero
			// rotation the arrow's hand point sits on the hold origin. Example: a hand point at
			// (0.4, 0) places the arrow at (-0.4, 0).
			Vector3 localPos = arrow.handPosition.transform.localPosition * -1;
			arrow.transform.SetParent(arrowHold.transform);
			arrow.transform.localScale = Vector3.one;
			arrow.transform.localPosition = localPos;
			arrow.transform.localEulerAngles = Vector3.zero;
			yield return new WaitForSeconds(bow.prepTime);
			while(entity.Input.MainHandButton) {
				yield return null;
			}
			OnReleaseBow(bow.animationName);
			arrow.Fire((Weapon)mainHand.Item, entity);
			secondaryHand.Quantity--;
			Attack(true);
			yield return new WaitForSeconds(bow.time);
			bowReloaded = true;
		}

		public bool CanChangeHandItem() {
			// Hand items may change only when no action runs, no bow is drawn and nothing is
			// dragged in the menu.
			return !acting && !holdingBow && !MenuManager.Instance.DraggingItem;
		}

		/// <summary>
		/// Updates the placement preview. Misc items may switch side with the Left and Right keys
		/// and are valid when their marked blocks check passes and their needed blocks are found (a
		/// result other than -1). Blocks are valid when the front layer accepts them outside every
		/// bound. The preview is hidden over UI, beyond reach, or when the mouse is off screen.
		/// </summary>
		public void Refresh() {
			if(mainHand && mainHand.Item is Misc) {
				if((mainHand.Item as Misc).allowChangeSide) {
					if(entity.Input.GetKeyDown("Left")) {
						PlaceMark.SetSide(SideDirection.Left);
					}
					else if(entity.Input.GetKeyDown("Right")) {
						PlaceMark.SetSide(SideDirection.Right);
					}
				}

				if(Utils.IsMouseOnScreen()) {
					ChunkBlock cb = Planet.Instance.GetChunkBlock();
					if(EventSystem.current.IsPointerOverGameObject()
						|| !AllowedDistanceFromHands()) {
						PlaceMark.Hide();
					}
					else if(cb.chunk.CheckMarkedBlocks(((Misc)mainHand.Item).markedBlocks, cb.x, cb.y, null) && cb.chunk.CheckNeededBlocks(((Misc)mainHand.Item).neededBlocks, cb.x, cb.y) != -1) {
						PlaceMark.SetPlace(true, false);
					}
					else {
						PlaceMark.SetPlace(false, false);
					}
				}
				else {
					PlaceMark.Hide();
				}
			}
			else if(mainHand && mainHand.Item is Block) {  
				if(Utils.IsMouseOnScreen()) {
					ChunkBlock cb = Planet.Instance.GetChunkBlock();
					if(EventSystem.current.IsPointerOverGameObject()
						|| !AllowedDistanceFromHands()) {
						PlaceMark.Hide();
					}
					else if(cb.chunk.CanPlaceBlock(cb.x, cb.y, false)
						&& !GameManager.Instance.IsInsideAnyBound(cb.chunk, cb.x, cb.y)) {
						PlaceMark.SetPlace(true, false);
					}
					else {
						PlaceMark.SetPlace(false, false);
					}
				}
				else {
					PlaceMark.Hide();
				}
			}
			else {
				PlaceMark.Hide();
			}
		}

		public void UseItem(Entity entity, ItemStack itemStack) {
			// Requests made during an action are ignored; otherwise the request is stored and
			// DoFreeMovement starts it through StartUsingItem.
			if(!acting) {
				wantUseItem = true;
				useItemEntity = entity;
				useItemStack = itemStack;
			}
		}

		void StartUsingItem() {
			useItemCoroutine = DoUseItem();
			StartCoroutine(useItemCoroutine);
		}

		/// <summary>
		/// Requires useItemStack to hold a Consumable. Food plays the eat animation, applies its
		/// effect and uses one unit at eatActionTime, then waits out the rest of eatDuration. Drink
		/// and any other type finish at once. Every path reassigns MainHand to restore the hands.
		/// </summary>
		IEnumerator DoUseItem() {
			usingItem = true;
			switch (((Consumable)useItemStack.Item).type) {
			case Consumable.ConsumableType.Food:
				OnActing("eat");
				bran.Activate(entity.LastFacedDirection);
				yield return new WaitForSeconds(eatActionTime);
				((Consumable)useItemStack.Item).Use(useItemEntity);
				useItemStack.Quantity--;
				yield return new WaitForSeconds(eatDuration - eatActionTime);
				break;
			case Consumable.ConsumableType.Drink:
				break;
			default:
				break;
			}
			MainHand = MainHand;
			usingItem = false;
			wantUseItem = false;
		}

		/// <summary>
		/// There is no guard here, so each call starts a new DoAttack and only the newest one is
		/// tracked for stopping.
		/// </summary>
		void Attack(bool isMainHand) {
			attackCoroutine = DoAttack(isMainHand);
			StartCoroutine(attackCoroutine);
		}
			
		void Mine() {
			// The mining flag keeps a second DoMining from starting while one runs.
			if(!mining) {
				mineCoroutine = DoMining();
				StartCoroutine(mineCoroutine);
			}
		}
		void Plowing() {
			// Plowing starts only when no other action runs and the cursor is within placing
			// reach.
			if(!acting && AllowedDistanceFromHands()) {
				plowingCoroutine = DoPlowing();
				StartCoroutine(plowingCoroutine);
			}
		}

		/// <summary>
		/// Out-of-reach placements are ignored, and front-layer blocks may not go inside any bound,
		/// while back-layer blocks may. One unit is used only when both CanPlaceBlock and SetBlock
		/// succeed.
		/// </summary>
		void PlaceBlock(bool isBack) {
			if(!AllowedDistanceFromHands()) {
				return;
			}
			ChunkBlock cb = Planet.Instance.GetChunkBlock();
			if(!isBack && GameManager.Instance.IsInsideAnyBound(cb.chunk, cb.x, cb.y)) {
				return;
			}
			if(cb.chunk.CanPlaceBlock(cb.x, cb.y, isBack) && cb.chunk.SetBlock(cb.x, cb.y, (BlockID)((Block)mainHand.Item).id, isBack, false, true)) {
				mainHand.Quantity--;
			}
		}
			
			
		void PlaceItem() {
			if(!AllowedDistanceFromHands()) {
				return;
			}
			ChunkBlock cb = Planet.Instance.GetChunkBlock();
			// The stack is only reduced when SetItem reports success.
			if(cb.chunk.SetItem(cb.x, cb.y, (Misc)mainHand.Item, true, PlaceMark.Side, true, true, true)) {
				// This check runs before the decrement, so Quantity == 1 means this placement uses
				// the last item of the stack.
				if(inAux && mainHand.Quantity == 1) {
					StartCoroutine(HandBack());
				}
				mainHand.Quantity--;
				return;
			}
		}

		/// <summary>
		/// Waits 0.05 seconds before swapping the main hand back to AuxMainHand.
		/// </summary>
		IEnumerator HandBack() {
			yield return new WaitForSeconds(0.05f);
			MainHand = AuxMainHand;
			inAux = false;
		}

		/// <summary>
		/// Checks only world items registered on the target cell. With no world item the answer is
		/// true; a pickaxe or axe then needs the item's matching breakable flag; other items always
		/// pass. An empty main hand gives false.
		/// </summary>
		public bool AllowedMiningType() {
			if(MainHand) {
				ChunkBlock cb = Planet.Instance.GetChunkBlock();
				BlockItemMarked bim = Planet.Instance.GetRegisteredBlock(cb.chunk, cb.x, cb.y);
				if(MainHand.Item is ToolItem && ((ToolItem)MainHand.Item).toolType == ToolType.Pickaxe) {
					if(!bim.worldItem) {
						return true;
					}
					else {
						if(bim.worldItem.misc.breakableByPickaxe) {
							return true;
						}
						else {
							return false;
						}
					}
				}
				else if(MainHand.Item is ToolItem && ((ToolItem)MainHand.Item).toolType == ToolType.Axe) {
					if(!bim.worldItem) {
						return true;
					}
					else {
						if(bim.worldItem.misc.breakableByAxe) {
							return true;
						}
						else {
							return false;
						}
					}
				}
				else {
					return true;
				}
			}
			return false;
		}

		public bool AllowedMiningDistanceFromHands() {
			return entity.CheckAllowedDistance(maxBlocksToMine);
		}

		public bool AllowedDistanceFromHands() {
			return entity.CheckAllowedDistance(maxBlocksToPlace);
		}

		/// <summary>
		/// Damps horizontal speed toward zero and then applies steering only after counter input.
		/// On the ground no steering is applied; in the air it resumes once the start direction is
		/// 0, the input opposes it, or the speed is at most maxSpeed.
		/// </summary>
		public override void DoMove() {
			float reductionRatio = 5f;
			if(entity.Grounded) {
				hasReceivedCounterInput = false;
			}
			else if(!hasReceivedCounterInput) {
				if(initialDirection == 0 || entity.Input.HorizontalAxisDigital == -initialDirection || Mathf.Abs(entity.Velocity.x) <= maxSpeed) {
					hasReceivedCounterInput = true;
				}
			}

			if(entity.Velocity.x > 0) {
				// At 60 fps a ratio of 5 removes about 8.3% per frame, so 6 becomes 5.5; the check
				// after it stops the damping from crossing zero.
				entity.AddVelocity(-entity.Velocity.x * reductionRatio * Time.deltaTime, 0);
				if(entity.Velocity.x < 0) {
					entity.SetVelocityX(0);
				}
			}
			else if(entity.Velocity.x < 0) {
				entity.AddVelocity(-entity.Velocity.x * reductionRatio * Time.deltaTime, 0);
				if(entity.Velocity.x > 0) {
					entity.SetVelocityX(0);
				}
			}

			if(hasReceivedCounterInput) {
				// Clamping to maxSpeed happens only when the step would cross the limit from
				// inside it; otherwise the step is added in full.
				float velocityX = entity.Input.HorizontalAxisDigital * acceleration * Time.deltaTime;
				if(entity.Velocity.x + velocityX > maxSpeed && entity.Velocity.x < maxSpeed) {
					entity.SetVelocityX(maxSpeed);
				}
				else if(entity.Velocity.x + velocityX < -maxSpeed && entity.Velocity.x > -maxSpeed) {
					entity.SetVelocityX(-maxSpeed);
				}
				else {
					entity.AddVelocity(velocityX, 0);
				}
			}

			// Only x moves; vertical motion is left to other code.
			entity.Translate(entity.Velocity.x * Time.deltaTime, 0, false);
		}

		public override AnimationState AnimationState {
			get {
				// Mining wins over plowing; every other action, including bow shots and eating,
				// reports Attack.
				if(mining) {
					return EntityManager.AnimationState.Mine;
				}
				else if(plowing) {
					return EntityManager.AnimationState.Plowing;
				}
				else {
					return EntityManager.AnimationState.Attack;
				}
			}
		}

		public override bool AnimationExpires {
			get {
				return animationExpires;
			}
		}

		public override bool WantsControl {
			get {
				// True only while DoAttack, DoMining or DoPlowing runs, since those are the only
				// coroutines that set acting.
				if(acting) {
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// True for held melee weapons with stamina, and for tools whose target block in the chosen
		/// layer is breakable. It has a side effect: with no stamina it queues a message on each
		/// read.
		/// </summary>
		public bool WantsRestritiveMovement {
			get {
				if(usingItem) {
					return false;
				}
				if(entity.Input.MainHandButton && mainHand != null) {
					if(mainHand.Item is Weapon) {
						if(entity.EntityInfo.CurrentStamina <= 0) {
							MessageManager.Instance.AddLangMessage("No Stamina");
							return false;
						}
						switch(((Weapon)mainHand.Item).weaponType) {
						case WeaponType.GreatHammer:
							return true;
						case WeaponType.GreatSword:
							return true;
						case WeaponType.Hammer:
							return true;						
						case WeaponType.Spear:
							return true;
						case WeaponType.Sword:
							return true;
						case WeaponType.Bow:
							return false;
						}

					}
					else if(mainHand.Item is ToolItem && AllowedMiningDistanceFromHands() && AllowedMiningType() && Planet.Instance.HasSomething(false)) {
						ChunkBlock cb = Planet.Instance.GetChunkBlock();
						BlockID id = Planet.Instance.GetBlock(cb.chunk, cb.x, cb.y, false);
						if(id > 0) {
							Block block = (Block)ItemDatabase.Instance.items[(int)id];
							switch (((ToolItem)mainHand.Item).toolType) {
							case ToolType.Pickaxe:
								if(block.breakableByPickaxe) {
									return true;
								}
								return false;
							case ToolType.Axe:
								if(block.breakableByAxe) {
									return true;
								}
								return false;
							case ToolType.Hoe:
								if(Planet.Instance.IsGoodForPlowing()) {
									return true;
								}
								return false;
							default:
								break;
							}
						}
						return true;
					}
				}
				// The secondary button checks the background layer, and tools other than pickaxe
				// or axe fall to false here.
				if(entity.Input.SecondaryHandButton && mainHand != null && mainHand.Item is ToolItem && AllowedMiningDistanceFromHands() && Planet.Instance.HasSomething(true)) {
					ChunkBlock cb = Planet.Instance.GetChunkBlock();
						BlockID id = Planet.Instance.GetBlock(cb.chunk, cb.x, cb.y, true);
						if(id > 0) {
							Block block = (Block)ItemDatabase.Instance.items[(int)id];
							switch (((ToolItem)mainHand.Item).toolType) {
							case ToolType.Pickaxe:
								if(block.breakableByPickaxe) {
									return true;
								}
								return false;
							case ToolType.Axe:
								if(block.breakableByAxe) {
									return true;
								}
								return false;
							default:
								break;
							}
						}
				}
				return false;
			}
		}

		/// <summary>
		/// True for a pending item use, a Misc press (on button down only), a held block, a bow
		/// with Arrow ammo and stamina, or the secondary button with a block in the main hand or a
		/// Misc item in the secondary hand.
		/// </summary>
		public bool WantsFreeMovement {
			get {
				if(usingItem) {
					return false;
				}
				if(wantUseItem) {
					return true;
				}

				if(entity.Input.MainHandButtonDown && mainHand != null && mainHand.Item is Misc) {
					return true;
				}

				if(entity.Input.MainHandButton && mainHand != null) {
					if(mainHand && mainHand.Item is Weapon && ((Weapon)mainHand.Item).weaponType == WeaponType.Bow) {
						if(secondaryHand && secondaryHand.Item is Ammo && ((Ammo)secondaryHand.Item).ammoType == Ammo.AmmoType.Arrow) {
							if(entity.EntityInfo.CurrentStamina <= 0) {
								MessageManager.Instance.AddLangMessage("No Stamina");
								return false;
							}
							return true;
						}
						else {
							// A bow without arrows posts a warning and falls through to the
							// remaining checks.
							MessageManager.Instance.AddLangMessage("No Arrows");					
						}
					}
					if(mainHand.Item is Block) {
						return true;
					}
				}
				if(entity.Input.SecondaryHandButton) {
					if(mainHand != null && mainHand.Item is Block) {
						return true;
					}
					else if(secondaryHand != null && secondaryHand.Item is Misc) {
						return true;
					}
				}
				return false;
			}
		}

		public override int FacingDirection {
			get {
				// While mining or plowing the entity faces the cursor; otherwise it uses
				// initialDirection, which can be 0.
				if(mining || plowing) {
					if(BlockRaycast.GetWorldCoordinates().x < transform.position.x) {
						return -1;
					}
					else {
						return 1;
					}
				}
				else {
					return initialDirection;
				}
			}
		}

		public override float CurrentGravity {
			get {
				// Depth values below 2 use normal gravity; deeper water scales it, so a default of
				// 20 with a swimGravity of 0.3 gives 6.
				if((int)entity.SwimController.GetDeepness() < 2) {
					return entity.DefaultGravity;
				}
				return entity.DefaultGravity * ((SwimController)entity.SwimController).swimGravity;
			}
		}

		public bool BowReloaded {
			get {
				return bowReloaded;
			}
		}

		public bool UsingItem {
			get {
				return usingItem;
			}
		}

		public bool HoldingBow {
			get {
				return holdingBow;
			}
		}
	}
}
