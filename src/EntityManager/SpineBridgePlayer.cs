/*
 * Drives the player's Spine skeleton from gameplay events. Handlers on the entity and its hands
 * pick animations by movement state and weapon handle, each on its own track: body on 0, actions
 * and bow draw on 1, a looping secondary animation on 2, the hit flash on 3. Each update, a hook
 * on the skeleton rotates the arm and chest bones toward an aim point during spear attacks and
 * while a bow is held, then eases them back. Spine events play footstep, jump and fall sounds
 * chosen by the block under the feet. `state`, `angle` and `rotationTimer` carry data from the
 * event handlers into that per-frame hook.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
	public class SpineBridgePlayer : MonoBehaviour, IVisibleRefresh
	{
		/// <summary>
		/// Public, so it is assigned from outside. Start subscribes to its animation, damage and
		/// death events, so it must be set before the first frame ends.
		/// </summary>
		public Entity entity;
		/// <summary>
		/// Start subscribes to its weapon, action and bow events. Its HandWeaponHandle, HoldingBow
		/// and BowReloaded values are read on every update to choose an animation name and an aim
		/// mode.
		/// </summary>
		public Hands hands;
		/// <summary>
		/// Activated whenever track 2 gets a secondary animation and deactivated whenever that
		/// track is cleared.
		/// </summary>
		public ObjectParticleActivator torchFlame;

		/// <summary>
		/// Looked up in Start; every handler here dereferences it, so none of them may run before
		/// Start has resumed.
		/// </summary>
		SkeletonAnimation skeleton;

		/// <summary>
		/// Bones found by name in Start. The aim hook writes their local rotations, and
		/// AnimationStateChanged resets them through SetBonesToSetupPose.
		/// </summary>
		Spine.Bone arms;
		Spine.Bone leftArm;
		Spine.Bone rightArm;
		Spine.Bone chest1;
		Spine.Bone chest2;
		Spine.Bone chest3;
		/// <summary>
		/// Rotations read once in Start. While jumping, airborne or falling they replace the
		/// animated values as the base for aim offsets.
		/// </summary>
		float defaultArmRotation;
		float defaultChest1Rotation;
		float defaultChest2Rotation;
		float defaultChest3Rotation;
		/// <summary>
		/// This frame's base rotations before any aim offset: the animated values, or the defaults
		/// while airborne. They are refreshed at the top of every hook call.
		/// </summary>
		float animArmRotation;
		float animRightArmRotation;
		float animLeftArmRotation;
		float animChest1Rotation;
		float animChest2Rotation;
		float animChest3Rotation;
		/// <summary>
		/// Rotations actually written back to the bones. They persist between frames, so each Lerp
		/// moves from last frame's value toward the target.
		/// </summary>
		float currentArmRotation;
		float currentRightArmRotation;
		float currentLeftArmRotation;
		float currentChest1Rotation;
		float currentChest2Rotation;
		float currentChest3Rotation;
		/// <summary>
		/// Seconds since a spear attack began, or since the bow was last held. Attack and bow
		/// holding reset it to 0. It separates the aim phase from the ease-back phase.
		/// </summary>
		float rotationTimer;
		/// <summary>
		/// Aim angle in degrees. The bow branch sets it while holding, and the release branch keeps
		/// reusing that last value until the ease-back starts.
		/// </summary>
		float angle;
		/// <summary>
		/// Aim point frozen when the Attack state begins, so a spear thrust keeps its direction
		/// even if the cursor or target then moves.
		/// </summary>
		Vector2 mousePosAtAttack;

		/// <summary>
		/// One instance, reused by WeaponHandleChanged to replay the current state instead of
		/// allocating new args each time.
		/// </summary>
		AnimationEventArgs animationEventArgs;
		/// <summary>
		/// Null unless a BaseMobAI sits on this object or a parent. Null means the player aims with
		/// the cursor; otherwise the AI's target is the aim point.
		/// </summary>
		BaseMobAI mobAI;

		/// <summary>
		/// Latest state from AnimationStateChanged. The aim hook reads it on every update.
		/// </summary>
		AnimationState state;

		IEnumerator Start()
		{
			// Waits one frame before doing anything else, so all wiring below happens after the
			// first frame. Any event raised before then is not received.
			yield return null;

			mobAI = GetComponentInParent<BaseMobAI>();

			skeleton = GetComponent<SkeletonAnimation>();
			entity.ChangeAnimationState += AnimationStateChanged;
			entity.Damaged += Damaged;
			// Death reuses Damaged, so dying also plays the hit flash on track 3.
			entity.Death += Damaged;
			entity.RegisterVisibleRefresh(this);
			hands.WeaponHandleChanged += WeaponHandleChanged;
			hands.Acting += Acting;
			hands.StartHoldingBow += StartHoldingBow;
			hands.ReleaseBow += ReleaseBow;
			hands.SecondaryAnimChanged += SecondaryAnim;

			skeleton.state.Event += OnEvent;
			// Applies the hands' current secondary animation at once, since its change event may
			// have fired before this subscription existed.
			SecondaryAnim(this, new ActionEventArgs(hands.SecondaryAnim));
			
			animationEventArgs = new AnimationEventArgs(AnimationState.Idle, AnimationState.Idle);

			arms = skeleton.skeleton.FindBone("arm rotation");
			rightArm = skeleton.skeleton.FindBone("right arm");
			leftArm = skeleton.skeleton.FindBone("left arm");
			chest1 = skeleton.skeleton.FindBone("chest1");
			chest2 = skeleton.skeleton.FindBone("chest2");
			chest3 = skeleton.skeleton.FindBone("chest3");
			// Captured only here; later changes to these bones' rotations never update the
			// defaults.
			defaultArmRotation = arms.rotation;
			defaultChest1Rotation = chest1.rotation;
			defaultChest2Rotation = chest2.rotation;
			defaultChest3Rotation = chest3.rotation;

			// This hook runs after the animation has posed the bones on each update, so rotations
			// written here override the animated pose for that frame. Only one branch runs per
			// call: a spear attack, then a held bow, then an unreloaded bow. With none of these,
			// the bones keep their animated values.
			skeleton.UpdateLocal += (SkeletonRenderer a) =>
										{
											// In the air, aim offsets are built on the stored
											// default rotations rather than the jump or fall pose.
											// Only the base values change here; the bones
											// themselves are written only by the branches below.
											if (state == AnimationState.Airborne || state == AnimationState.Jump ||
												state == AnimationState.Fall)
											{
												animArmRotation = defaultArmRotation;
												animRightArmRotation = defaultArmRotation;
												animLeftArmRotation = defaultArmRotation;
												animChest1Rotation = defaultChest1Rotation;
												animChest2Rotation = defaultChest2Rotation;
												animChest3Rotation = defaultChest3Rotation;
											}
											else
											{
												animArmRotation = arms.rotation;
												animRightArmRotation = rightArm.rotation;
												animLeftArmRotation = leftArm.rotation;
												animChest1Rotation = chest1.rotation;
												animChest2Rotation = chest2.rotation;
												animChest3Rotation = chest3.rotation;
											}

											// Spear attack: for the first 0.5 s the body snaps to
											// the aim offset. After that it eases back toward the
											// animation at a Lerp factor of deltaTime×10, about
											// 17% of the remaining gap per frame at 60 fps.
											if (state == AnimationState.Attack && hands.HandWeaponHandle == WeaponHandle.Spear)
											{
												if (rotationTimer > 0.5f)
												{
													currentRightArmRotation = Mathf.Lerp(currentRightArmRotation,
																						 animRightArmRotation,
																						 Time.deltaTime * 10.0f);
													currentLeftArmRotation = Mathf.Lerp(currentLeftArmRotation,
																						animLeftArmRotation,
																						Time.deltaTime * 10.0f);
													currentChest1Rotation = Mathf.Lerp(currentChest1Rotation,
																					   animChest1Rotation,
																					   Time.deltaTime * 10.0f);
													currentChest2Rotation = Mathf.Lerp(currentChest2Rotation,
																					   animChest2Rotation,
																					   Time.deltaTime * 10.0f);
													currentChest3Rotation = Mathf.Lerp(currentChest3Rotation,
																					   animChest3Rotation,
																					   Time.deltaTime * 10.0f);

													// Only the two arms and three chest bones are
													// written here; the spear branches leave the "arm
													// rotation" bone as animated.
													rightArm.rotation = currentRightArmRotation;
													leftArm.rotation = currentLeftArmRotation;
													chest1.rotation = currentChest1Rotation;
													chest2.rotation = currentChest2Rotation;
													chest3.rotation = currentChest3Rotation;
												}
												else
												{
													// The arm bone's world offset plus the object's
													// position gives the pivot that the aim angle is
													// measured from.
													var pos = new Vector2(transform.position.x + arms.WorldX,
																		  transform.position.y + arms.WorldY);
													// Reflects a point left of the pivot to the same
													// distance on the right, so the angle is always
													// measured as if facing right. Example: pivot x = 5
													// and aim x = 3 gives 3 + (5 − 3) × 2 = 7.
													if (mousePosAtAttack.x < pos.x)
													{
														mousePosAtAttack.x += (pos.x - mousePosAtAttack.x) * 2;
													}
													angle = Mathf.Atan2(mousePosAtAttack.y - pos.y,
																		mousePosAtAttack.x - pos.x) * 180 / Mathf.PI;
             
													// Negative (downward) angles are raised by 10
													// degrees before clamping. Example: raw −30 becomes
													// −20; raw −80 becomes −70, then clamps to −60.
													if (angle < 0)
														angle += 10;
             
													angle = Mathf.Clamp(angle, -60, 75);
													// Upward aims use larger arm factors than downward
													// ones. Example: an angle of 45 gives right arm +27,
													// left arm +40.5, and chests +6.75, +9 and +11.25.
													if (angle >= 0)
													{
														currentRightArmRotation = animRightArmRotation + angle * 0.6f;
														currentLeftArmRotation = animLeftArmRotation + angle * 0.6f * 1.5f;
														currentChest1Rotation = animChest1Rotation + angle * 0.15f;
														currentChest2Rotation = animChest2Rotation + angle * 0.2f;
														currentChest3Rotation = animChest3Rotation + angle * 0.25f;
													}
													else
													{
														// Downward example: an angle of −20 gives right arm
														// −5, left arm −7.5, and chests −4, −5 and −6.
														currentRightArmRotation = animRightArmRotation + angle * 0.25f;
														currentLeftArmRotation = animLeftArmRotation + angle * 0.25f * 1.5f;
														currentChest1Rotation = animChest1Rotation + angle * 0.2f;
														currentChest2Rotation = animChest2Rotation + angle * 0.25f;
														currentChest3Rotation = animChest3Rotation + angle * 0.3f;
													}
													rightArm.rotation = currentRightArmRotation;
													leftArm.rotation = currentLeftArmRotation;
													chest1.rotation = currentChest1Rotation;
													chest2.rotation = currentChest2Rotation;
													chest3.rotation = currentChest3Rotation;
												}
												// Only the spear branch advances the timer here.
												// Elsewhere it is advanced only by the bow release
												// branch.
												rotationTimer += Time.deltaTime;
											}
											else if (hands.HoldingBow)
											{
												rotationTimer = 0.0f;
												// The bow always aims at the cursor's world
												// position, even when a mob AI drives this object.
												// Unlike the spear, the angle is not clamped or
												// shifted.
												var pos = BlockRaycast.GetWorldCoordinates();
												var armPos = new Vector2(transform.position.x + arms.WorldX,
																	   transform.position.y + arms.WorldY);
												if (pos.x < armPos.x)
												{
													// Same reflection as in the spear branch, so aiming
													// left of the arm pivot mirrors to the right.
													pos.x += (armPos.x - pos.x) * 2;
												}
												angle = Mathf.Atan2(pos.y - armPos.y, pos.x - armPos.x) * 180 / Mathf.PI;
              
												if (angle >= 0)
												{
													// Each bone is eased toward its animated rotation
													// plus an angle-scaled offset. The offset moves the
													// "arm rotation" bone rather than the separate arm
													// bones.
													currentArmRotation = Mathf.Lerp(currentArmRotation,
																					animArmRotation + angle * 0.6f,
																					Time.deltaTime * 10.0f);
													currentChest1Rotation = Mathf.Lerp(currentChest1Rotation,
																					   animChest1Rotation + angle * 0.05f,
																					   Time.deltaTime * 10.0f);
													currentChest2Rotation = Mathf.Lerp(currentChest2Rotation,
																					   animChest2Rotation + angle * 0.15f,
																					   Time.deltaTime * 10.0f);
													currentChest3Rotation = Mathf.Lerp(currentChest3Rotation,
																					   animChest3Rotation + angle * 0.2f,
																					   Time.deltaTime * 10.0f);
												}
												else
												{
													currentArmRotation = Mathf.Lerp(currentArmRotation,
																					animArmRotation + angle * 0.25f,
																					Time.deltaTime * 10.0f);
													currentChest1Rotation = Mathf.Lerp(currentChest1Rotation,
																					   animChest1Rotation + angle * 0.2f,
																					   Time.deltaTime * 10.0f);
													currentChest2Rotation = Mathf.Lerp(currentChest2Rotation,
																					   animChest2Rotation + angle * 0.25f,
																					   Time.deltaTime * 10.0f);
													currentChest3Rotation = Mathf.Lerp(currentChest3Rotation,
																					   animChest3Rotation + angle * 0.3f,
																					   Time.deltaTime * 10.0f);
												}
												arms.rotation = currentArmRotation;
												chest1.rotation = currentChest1Rotation;
												chest2.rotation = currentChest2Rotation;
												chest3.rotation = currentChest3Rotation;
											}
											else if (!hands.BowReloaded)
											{
												if (rotationTimer > 0.3f)
												{
													currentArmRotation = Mathf.Lerp(currentArmRotation,
																					animArmRotation,
																					Time.deltaTime * 5.0f);
													currentChest1Rotation = Mathf.Lerp(currentChest1Rotation,
																					   animChest1Rotation,
																					   Time.deltaTime * 5.0f);
													currentChest2Rotation = Mathf.Lerp(currentChest2Rotation,
																					   animChest2Rotation,
																					   Time.deltaTime * 5.0f);
													currentChest3Rotation = Mathf.Lerp(currentChest3Rotation,
																					   animChest3Rotation,
																					   Time.deltaTime * 5.0f);

													arms.rotation = currentArmRotation;
													chest1.rotation = currentChest1Rotation;
													chest2.rotation = currentChest2Rotation;
													chest3.rotation = currentChest3Rotation;
												}
												else
												{
													rotationTimer += Time.deltaTime;

													// Reuses the angle from the last frame the bow was
													// held, so the post-release pose matches that final
													// aim.
													if (angle >= 0)
													{
														// The arm bone is written directly here, without
														// updating currentArmRotation. The later ease-back
														// therefore starts from the value stored while
														// holding.
														arms.rotation = animArmRotation + angle * 0.6f;
														currentChest1Rotation = animChest1Rotation + angle * 0.05f;
														currentChest2Rotation = animChest2Rotation + angle * 0.15f;
														currentChest3Rotation = animChest3Rotation + angle * 0.2f;
													}
													else
													{
														arms.rotation = animArmRotation + angle * 0.25f;
														currentChest1Rotation = animChest1Rotation + angle * 0.2f;
														currentChest2Rotation = animChest2Rotation + angle * 0.25f;
														currentChest3Rotation = animChest3Rotation + angle * 0.3f;
													}
													chest1.rotation = currentChest1Rotation;
													chest2.rotation = currentChest2Rotation;
													chest3.rotation = currentChest3Rotation;
												}
											}
										};

			// Sets the starting body loop on track 0; the first AnimationStateChanged call
			// replaces it.
			skeleton.state.SetAnimation(0, "idle", true);
		}

		/// <summary>
		/// Handles Spine timeline events by name, ignoring case. Only Footstep, Jump and Fall lead
		/// to a sound; any other name leaves type at 0 and the method does nothing.
		/// </summary>
		void OnEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
		{
			int type = 0;
			if (e.Data.Name.Equals("Footstep", System.StringComparison.InvariantCultureIgnoreCase))
				type = 1;
			else if (e.Data.Name.Equals("Jump", System.StringComparison.InvariantCultureIgnoreCase))
				type = 2;
			else if (e.Data.Name.Equals("Fall", System.StringComparison.InvariantCultureIgnoreCase))
				type = 3;

			if (type > 0)
			{
				Vector3 p = transform.position;
				ushort block = 0;
				// Probes below the feet in 0.25 steps. The first pass checks 0.25 down; if nothing
				// is found it checks 0.5 down, then stops because attempts reaches 2.
				int attempts = 0;
				do
				{
					p.y -= 0.25f;
					var data = Planet.Instance.GetChunkBlock(p);
					// A cell's coverage is tried before its block. Only when the coverage is 0 is
					// the block id read.
					block = (ushort)Planet.Instance.GetCoverage(data.chunk, data.x, data.y);
					if (block <= 0)
						block = (ushort)Planet.Instance.GetBlock(data.chunk, data.x, data.y);
					attempts++;
				} while (block == 0 && attempts <= 1);

				Item blockItem;
				// A block id of 0, or an id with no database entry, plays nothing.
				if (ItemDatabase.Instance.items.TryGetValue(block, out blockItem))
				{
					// The Coverage test comes first, so an item matching both types uses its
					// Coverage clips.
					if (blockItem is Coverage)
					{
						switch (type)
						{
							case 1:
								// Each clip field is tested before spawning, so a surface without
								// that sound stays silent.
								if ((blockItem as Coverage).footstep)
									AudioManager.Instance.Spawn((blockItem as Coverage).footstep, transform).Play();
								break;
							case 2:
								if ((blockItem as Coverage).jump)
									AudioManager.Instance.Spawn((blockItem as Coverage).jump, transform).Play();
								break;
							case 3:
								if ((blockItem as Coverage).fall)
									AudioManager.Instance.Spawn((blockItem as Coverage).fall, transform).Play();
								break;
						}
					}
					else if (blockItem is Block)
					{
						switch (type)
						{
							case 1:
								if ((blockItem as Block).footstep)
									AudioManager.Instance.Spawn((blockItem as Block).footstep, transform).Play();
								break;
							case 2:
								if ((blockItem as Block).jump)
									AudioManager.Instance.Spawn((blockItem as Block).jump, transform).Play();
								break;
							case 3:
								if ((blockItem as Block).fall)
									AudioManager.Instance.Spawn((blockItem as Block).fall, transform).Play();
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Mirrors the skeleton from the entity's last facing direction. Only a negative value
		/// flips it; zero counts as facing right.
		/// </summary>
		public void Refresh()
		{
			if (entity.LastFacedDirection < 0)
			{
				skeleton.skeleton.FlipX = true;
			}
			else
			{
				skeleton.skeleton.FlipX = false;
			}
		}

		protected void Damaged(object sender, DamageInfoEventArgs args)
		{
			// Played on its own track 3, so the hit flash layers over whatever the body and action
			// tracks are showing.
			skeleton.state.SetAnimation(3, "hit bright", false);
		}

		protected void SecondaryAnim(object sender, ActionEventArgs args)
		{
			// A null or empty name clears track 2 and turns the torch flame off. Any other name
			// loops on that track and turns the flame on.
			if (args.AnimationName != null && args.AnimationName != "")
			{
				skeleton.state.SetAnimation(2, args.AnimationName, true);
				torchFlame.Activate();
			}
			else
			{
				skeleton.state.ClearTrack(2);
				torchFlame.Deactivate();
			}
		}

		protected void Acting(object sender, ActionEventArgs args)
		{
			// Plays the action once on track 1. Nothing is queued after it here.
			skeleton.state.SetAnimation(1, args.AnimationName, false);
		}

		protected void StartHoldingBow(object sender, ActionEventArgs args)
		{
			// Runs as a coroutine so the fade-in of the draw animation spans several frames.
			StartCoroutine(DoStartHoldingBow(args.AnimationName));
		}

		private IEnumerator DoStartHoldingBow(string animationName)
		{
			// After the draw animation, "bow reloaded" is queued to loop on the same track. The
			// mix starts at 0 so the draw blends in from the body pose.
			Spine.TrackEntry track = skeleton.state.SetAnimation(1, animationName, false);
			skeleton.state.AddAnimation(1, "bow reloaded", true, 0);
			track.Mix = 0.0f;

			// Raises the draw animation's mix at 5 per second: from 0 to 1 in 0.2 s, clamped at 1
			// on the last step.
			while (track.Mix < 1.0f)
			{
				track.Mix += Time.deltaTime * 5.0f;
				if (track.Mix > 1.0f)
				{
					track.Mix = 1.0f;
				}
				yield return null;
			}
		}

		protected void ReleaseBow(object sender, ActionEventArgs args)
		{
			StartCoroutine(DoReleaseBow(args.AnimationName));
		}

		private IEnumerator DoReleaseBow(string animationName)
		{
			// The release animation plays at full weight for 0.333 s. Then its mix drops from 1 to
			// 0 at 5 per second, fading it out over 0.2 s.
			Spine.TrackEntry track = skeleton.state.SetAnimation(1, animationName, false);
			yield return new WaitForSeconds(0.333f);
			track.Mix = 1.0f;

			while (track.Mix > 0.0f)
			{
				track.Mix -= Time.deltaTime * 5.0f;
				if (track.Mix < 0.0f)
				{
					track.Mix = 0.0f;
				}
				yield return null;
			}
		}

		protected void WeaponHandleChanged(object sender, WeaponHandleEventArgs args)
		{
			// Replays the current state with the previous state set equal to it. This skips the
			// transition branches that depend on a different previous state; Idle, for example,
			// falls through to its plain idle loop for the new handle.
			animationEventArgs.UpdateAnimationEventArgs(entity.AnimationState, entity.AnimationState);
			AnimationStateChanged(this, animationEventArgs);
		}

		protected void AnimationStateChanged(object sender, AnimationEventArgs args)
		{
			state = args.State;

			// Resets every bone to its setup pose on each state change, so rotations written by
			// the aim hook do not leak into the next animation.
			skeleton.skeleton.SetBonesToSetupPose();
      
			switch (args.State)
			{
				case AnimationState.Idle:
					// Landing from a fall plays the matching landing animation once, then queues
					// that handle's idle loop.
					if (args.PreviousState == AnimationState.Fall)
					{
						switch (hands.HandWeaponHandle)
						{
							case WeaponHandle.BareHands:
								skeleton.state.SetAnimation(0, "falling end", false);
								skeleton.state.AddAnimation(0, "idle", true, 0);
								break;
							case WeaponHandle.OneHanded:
								skeleton.state.SetAnimation(0, "falling end one handed weapon", false);
								skeleton.state.AddAnimation(0, "idle one handed weapon", true, 0);
								break;
							case WeaponHandle.TwoHanded:
								skeleton.state.SetAnimation(0, "falling end two handed weapon", false);
								skeleton.state.AddAnimation(0, "idle two handed weapon", true, 0);
								break;
							case WeaponHandle.Bow:
								skeleton.state.SetAnimation(0, "falling end bow", false);
								skeleton.state.AddAnimation(0, "idle bow", true, 0);
								break;
							case WeaponHandle.Spear:
								skeleton.state.SetAnimation(0, "falling end spear", false);
								skeleton.state.AddAnimation(0, "idle spear", true, 0);
								break;
						}
					}
					else if (args.PreviousState == AnimationState.Crouch)
					{
						switch (hands.HandWeaponHandle)
						{
							case WeaponHandle.BareHands:
								skeleton.state.SetAnimation(0, "crouch up", false);
								skeleton.state.AddAnimation(0, "idle", true, 0);
								break;
							case WeaponHandle.OneHanded:
								skeleton.state.SetAnimation(0, "crouch up one handed weapon", false);
								skeleton.state.AddAnimation(0, "idle one handed weapon", true, 0);
								break;
							case WeaponHandle.TwoHanded:
								skeleton.state.SetAnimation(0, "crouch up two handed weapon", false);
								skeleton.state.AddAnimation(0, "idle two handed weapon", true, 0);
								break;
							case WeaponHandle.Bow:
								skeleton.state.SetAnimation(0, "crouch up bow", false);
								skeleton.state.AddAnimation(0, "idle bow", true, 0);
								break;
							case WeaponHandle.Spear:
								skeleton.state.SetAnimation(0, "crouch up spear", false);
								skeleton.state.AddAnimation(0, "idle spear", true, 0.0f);
								break;
						}
					}
					else 
					if (args.PreviousState == AnimationState.Slide || args.PreviousState == AnimationState.Attack)
					{
						switch (hands.HandWeaponHandle)
						{
							case WeaponHandle.BareHands:
								skeleton.state.AddAnimation(0, "idle", true, 0);
								break;
							case WeaponHandle.OneHanded:
								skeleton.state.AddAnimation(0, "idle one handed weapon", true, 0);
								break;
							case WeaponHandle.TwoHanded:
								skeleton.state.AddAnimation(0, "idle two handed weapon", true, 0);
								break;
							case WeaponHandle.Bow:
								skeleton.state.AddAnimation(0, "idle bow", true, 0);
								break;
							case WeaponHandle.Spear:
								skeleton.state.AddAnimation(0, "idle spear", true, 0);
								break;
						}
					}
					else
					{
						// Any other previous state switches to the idle loop immediately. A handle
						// with no case here leaves track 0 unchanged.
						switch (hands.HandWeaponHandle)
						{
							case WeaponHandle.BareHands:
								skeleton.state.SetAnimation(0, "idle", true);
								break;
							case WeaponHandle.OneHanded:
								skeleton.state.SetAnimation(0, "idle one handed weapon", true);
								break;
							case WeaponHandle.TwoHanded:
								skeleton.state.SetAnimation(0, "idle two handed weapon", true);
								break;
							case WeaponHandle.Bow:
								skeleton.state.SetAnimation(0, "idle bow", true);
								break;
							case WeaponHandle.Spear:
								skeleton.state.SetAnimation(0, "idle spear", true);
								break;
						}
					}
					break;
				case AnimationState.Walk:
					switch (hands.HandWeaponHandle)
					{
						case WeaponHandle.BareHands:
							skeleton.state.SetAnimation(0, "walk", true);
							break;
						case WeaponHandle.OneHanded:
							skeleton.state.SetAnimation(0, "walk one handed weapon", true);
							break;
						case WeaponHandle.TwoHanded:
							skeleton.state.SetAnimation(0, "walk two handed weapon", true);
							break;
						case WeaponHandle.Bow:
							skeleton.state.SetAnimation(0, "walk bow", true);
							break;
						case WeaponHandle.Spear:
							skeleton.state.SetAnimation(0, "walk spear", true);
							break;
					}      
					break;
				case AnimationState.BackWalk:
					// Only the bow has its own back-walk animation; every other listed handle
					// shares "walk back".
					switch (hands.HandWeaponHandle)
					{
						case WeaponHandle.BareHands:
							skeleton.state.SetAnimation(0, "walk back", true);
							break;
						case WeaponHandle.OneHanded:
							skeleton.state.SetAnimation(0, "walk back", true);
							break;
						case WeaponHandle.TwoHanded:
							skeleton.state.SetAnimation(0, "walk back", true);
							break;
						case WeaponHandle.Bow:
							skeleton.state.SetAnimation(0, "walk back bow", true);
							break;
						case WeaponHandle.Spear:
							skeleton.state.SetAnimation(0, "walk back", true);
							break;
					}
					break;
				case AnimationState.Run:
					switch (hands.HandWeaponHandle)
					{
						case WeaponHandle.BareHands:
							// TimeScale 1.25 plays every run animation 25% faster than authored.
							skeleton.state.SetAnimation(0, "run", true).TimeScale = 1.25f;
							break;
						case WeaponHandle.OneHanded:
							skeleton.state.SetAnimation(0, "run one handed weapon", true).TimeScale = 1.25f;
							break;
						case WeaponHandle.TwoHanded:
							skeleton.state.SetAnimation(0, "run two handed weapon", true).TimeScale = 1.25f;
							break;
						case WeaponHandle.Bow:
							skeleton.state.SetAnimation(0, "run bow", true).TimeScale = 1.25f;
							break;
						case WeaponHandle.Spear:
							skeleton.state.SetAnimation(0, "run spear", true).TimeScale = 1.25f;
							break;
					}
					break;
				case AnimationState.BackRun:
					// As with walking back, only the bow has a dedicated back-run animation.
					switch (hands.HandWeaponHandle)
					{
						case WeaponHandle.BareHands:
							skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
							break;
						case WeaponHandle.OneHanded:
							skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
							break;
						case WeaponHandle.TwoHanded:
							skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
							break;
						case WeaponHandle.Bow:
							skeleton.state.SetAnimation(0, "run back bow", true).TimeScale = 1.25f;
							break;
						case WeaponHandle.Spear:
							skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
							break;
					}
					break;
				case AnimationState.Slide:
					// Skid animations do not loop; the idle branch for a previous Slide queues the
					// loop after them.
					switch (hands.HandWeaponHandle)
					{
						case WeaponHandle.BareHands:
							skeleton.state.SetAnimation(0, "skid", false);
							break;
						case WeaponHandle.OneHanded:
							skeleton.state.SetAnimation(0, "skid one handed weapon", false);
							break;
						case WeaponHandle.TwoHanded:
							skeleton.state.SetAnimation(0, "skid two handed weapon", false);
							break;
						case WeaponHandle.Bow:
							skeleton.state.SetAnimation(0, "skid bow", false);
							break;
						case WeaponHandle.Spear:
							skeleton.state.SetAnimation(0, "skid spear", false);
							break;
					}
					break;
				case AnimationState.Jump:
					switch (hands.HandWeaponHandle)
					{
						case WeaponHandle.BareHands:
							skeleton.state.SetAnimation(0, "jump", false);
							break;
						case WeaponHandle.OneHanded:
							skeleton.state.SetAnimation(0, "jump one handed weapon", false);
							break;
						case WeaponHandle.TwoHanded:
							skeleton.state.SetAnimation(0, "jump two handed weapon", false);
							break;
						case WeaponHandle.Bow:
							skeleton.state.SetAnimation(0, "jump bow", false);
							break;
						case WeaponHandle.Spear:
							skeleton.state.SetAnimation(0, "jump spear", false);
							break;
					}
					break;
				case AnimationState.Airborne:
					// Coming from Jump, the airborne pose is queued after the jump animation
					// finishes. From any other state it replaces the current animation at once.
					if (args.PreviousState == AnimationState.Jump)
					{
						switch (hands.HandWeaponHandle)
						{
							case WeaponHandle.BareHands:
								skeleton.state.AddAnimation(0, "airborne", false, 0);
								break;
							case WeaponHandle.OneHanded:
								skeleton.state.AddAnimation(0, "airborne one handed weapon", false, 0);
								break;
							case WeaponHandle.TwoHanded:
								skeleton.state.AddAnimation(0, "airborne two handed weapon", false, 0);
								break;
							case WeaponHandle.Bow:
								skeleton.state.AddAnimation(0, "airborne bow", false, 0);
								break;
							case WeaponHandle.Spear:
								skeleton.state.AddAnimation(0, "airborne spear", false, 0);
								break;
						}
					}
					else
					{
						switch (hands.HandWeaponHandle)
						{
							case WeaponHandle.BareHands:
								skeleton.state.SetAnimation(0, "airborne", false);
								break;
							case WeaponHandle.OneHanded:
								skeleton.state.SetAnimation(0, "airborne one handed weapon", false);
								break;
							case WeaponHandle.TwoHanded:
								skeleton.state.SetAnimation(0, "airborne two handed weapon", false);
								break;
							case WeaponHandle.Bow:
								skeleton.state.SetAnimation(0, "airborne bow", false);
								break;
							case WeaponHandle.Spear:
								skeleton.state.SetAnimation(0, "airborne spear", false);
								break;
						}
					}
					break;
				case AnimationState.Fall:
					// From Airborne, the falling-start animation is queued, then the falling loop.
					// From other states only the loop is queued, with a 0.2 delay argument.
					if (args.PreviousState == AnimationState.Airborne)
					{
						switch (hands.HandWeaponHandle)
						{
							case WeaponHandle.BareHands:
								skeleton.state.AddAnimation(0, "falling start", false, 0);
								skeleton.state.AddAnimation(0, "falling", true, 0);
								break;
							case WeaponHandle.OneHanded:
								skeleton.state.AddAnimation(0, "falling start one handed weapon", false, 0);
								skeleton.state.AddAnimation(0, "falling one handed weapon", true, 0);
								break;
							case WeaponHandle.TwoHanded:
								skeleton.state.AddAnimation(0, "falling start two handed weapon", false, 0);
								skeleton.state.AddAnimation(0, "falling two handed weapon", true, 0);
								break;
							case WeaponHandle.Bow:
								skeleton.state.AddAnimation(0, "falling start bow", false, 0);
								skeleton.state.AddAnimation(0, "falling bow", true, 0);
								break;
							case WeaponHandle.Spear:
								skeleton.state.AddAnimation(0, "falling start spear", false, 0);
								skeleton.state.AddAnimation(0, "falling spear", true, 0);
								break;
						}
					}
					else
					{
						switch (hands.HandWeaponHandle)
						{
							case WeaponHandle.BareHands:
								skeleton.state.AddAnimation(0, "falling", true, 0.2f, true);
								break;
							case WeaponHandle.OneHanded:
								skeleton.state.AddAnimation(0, "falling one handed weapon", true, 0.2f, true);
								break;
							case WeaponHandle.TwoHanded:
								skeleton.state.AddAnimation(0, "falling two handed weapon", true, 0.2f, true);
								break;
							case WeaponHandle.Bow:
								skeleton.state.AddAnimation(0, "falling bow", true, 0.2f, true);
								break;
							case WeaponHandle.Spear:
								skeleton.state.AddAnimation(0, "falling spear", true, 0.2f, true);
								break;
						}
					}
					break;
				case AnimationState.Crouch:
					switch (hands.HandWeaponHandle)
					{
						case WeaponHandle.BareHands:
							skeleton.state.SetAnimation(0, "crouch down", false);
							skeleton.state.AddAnimation(0, "crouch", true, 0);
							break;
						case WeaponHandle.OneHanded:
							skeleton.state.SetAnimation(0, "crouch down one handed weapon", false);
							skeleton.state.AddAnimation(0, "crouch one handed weapon", true, 0);
							break;
						case WeaponHandle.TwoHanded:
							skeleton.state.SetAnimation(0, "crouch down two handed weapon", false);
							skeleton.state.AddAnimation(0, "crouch two handed weapon", true, 0);
							break;
						case WeaponHandle.Bow:
							skeleton.state.SetAnimation(0, "crouch down bow", false);
							skeleton.state.AddAnimation(0, "crouch bow", true, 0);
							break;
						case WeaponHandle.Spear:
							skeleton.state.SetAnimation(0, "crouch down spear", false);
							skeleton.state.AddAnimation(0, "crouch spear", true, 0);
							break;
					}
					break;
				case AnimationState.Attack:
					// The player aims with the cursor; an AI aims at its target's position. The
					// value stays fixed for the aim hook's spear phase.
					if (mobAI == null)
					{
						mousePosAtAttack = BlockRaycast.GetWorldCoordinates();
					}
					else
					{
						mousePosAtAttack = mobAI.Target.TargetablePosition;
					}
					// Restarts the spear aim phase, so each attack gets its own 0.5 s of aiming.
					rotationTimer = 0.0f;
					
					// Unity's implicit bool check on the component. The attack animation's name
					// and playback speed come from the hands' current action.
					if (hands)
					{
						skeleton.state.SetAnimation(0, hands.CurrentActionInfo.animationName, false).TimeScale = hands.CurrentActionInfo.animationSpeed;
					}
					break;
				case AnimationState.Knockback:
					// One-handed and two-handed weapons share the one-handed knockback animations;
					// the other listed handles have their own.
					switch (hands.HandWeaponHandle)
					{
						case WeaponHandle.BareHands:
							skeleton.state.SetAnimation(0, "knock back intro", false);
							skeleton.state.AddAnimation(0, "knock back", false, 0);
							break;
						case WeaponHandle.OneHanded:
						case WeaponHandle.TwoHanded:
							skeleton.state.SetAnimation(0, "knock back intro one handed weapon", false);
							skeleton.state.AddAnimation(0, "knock back one handed weapon", false, 0);
							break;
						case WeaponHandle.Bow:
							skeleton.state.SetAnimation(0, "knock back intro bow", false);
							skeleton.state.AddAnimation(0, "knock back bow", false, 0);
							break;
						case WeaponHandle.Spear:
							skeleton.state.SetAnimation(0, "knock back intro spear", false);
							skeleton.state.AddAnimation(0, "knock back spear", false, 0);
							break;
					}
					break;
				case AnimationState.KnockbackEnd:
					// Each knockback end is followed by a matching stand-up animation queued on
					// the same track.
					switch (hands.HandWeaponHandle)
					{
						case WeaponHandle.BareHands:
							skeleton.state.SetAnimation(0, "knock back end", false);
							skeleton.state.AddAnimation(0, "stand up", false, 0);
							break;
						case WeaponHandle.OneHanded:
						case WeaponHandle.TwoHanded:
							skeleton.state.SetAnimation(0, "knock back end one handed weapon", false);
							skeleton.state.AddAnimation(0, "stand up one handed weapon", false, 0);
							break;
						case WeaponHandle.Bow:
							skeleton.state.SetAnimation(0, "knock back end bow", false);
							skeleton.state.AddAnimation(0, "stand up bow", false, 0);
							break;
						case WeaponHandle.Spear:
							skeleton.state.SetAnimation(0, "knock back end spear", false);
							skeleton.state.AddAnimation(0, "stand up spear", false, 0);
							break;
					}
					break;
				case AnimationState.Death:
					// Death reuses the knockback-end animations without queuing a stand-up, so the
					// body stays down when the animation ends.
					switch (hands.HandWeaponHandle)
					{
						case WeaponHandle.BareHands:
							skeleton.state.SetAnimation(0, "knock back end", false);
							break;
						case WeaponHandle.OneHanded:
						case WeaponHandle.TwoHanded:
							skeleton.state.SetAnimation(0, "knock back end one handed weapon", false);
							break;
						case WeaponHandle.Bow:
							skeleton.state.SetAnimation(0, "knock back end bow", false);
							break;
						case WeaponHandle.Spear:
							skeleton.state.SetAnimation(0, "knock back end spear", false);
							break;
					}
					break;
				case AnimationState.BackStep:
					// The backstep intro plays once, then the backstep loop is queued until a
					// BackStepEnd state replaces it.
					switch (hands.HandWeaponHandle)
					{
						case WeaponHandle.BareHands:
							skeleton.state.SetAnimation(0, "backstep intro", false);
							skeleton.state.AddAnimation(0, "backstep", true, 0);
							break;
						case WeaponHandle.OneHanded:
							skeleton.state.SetAnimation(0, "backstep intro one handed weapon", false);
							skeleton.state.AddAnimation(0, "backstep one handed weapon", true, 0);
							break;
						case WeaponHandle.TwoHanded:
							skeleton.state.SetAnimation(0, "backstep intro two handed weapon", false);
							skeleton.state.AddAnimation(0, "backstep two handed weapon", true, 0);
							break;
						case WeaponHandle.Bow:
							skeleton.state.SetAnimation(0, "backstep intro bow", false);
							skeleton.state.AddAnimation(0, "backstep bow", true, 0);
							break;
						case WeaponHandle.Spear:
							skeleton.state.SetAnimation(0, "backstep intro spear", false);
							skeleton.state.AddAnimation(0, "backstep spear", true, 0);
							break;
					}
					break;
				case AnimationState.BackStepEnd:
					switch (hands.HandWeaponHandle)
					{
						case WeaponHandle.BareHands:
							skeleton.state.SetAnimation(0, "backstep end", false);
							break;
						case WeaponHandle.OneHanded:
							skeleton.state.SetAnimation(0, "backstep end one handed weapon", false);
							break;
						case WeaponHandle.TwoHanded:
							skeleton.state.SetAnimation(0, "backstep end two handed weapon", false);
							break;
						case WeaponHandle.Bow:
							skeleton.state.SetAnimation(0, "backstep end bow", false);
							break;
						case WeaponHandle.Spear:
							skeleton.state.SetAnimation(0, "backstep end spear", false);
							break;
					}
					break;
				case AnimationState.Plowing:
					// Plowing ignores the weapon handle and always loops the same animation.
					skeleton.state.SetAnimation(0, "plowing", true);
					break;
			}
		}
	}
}
