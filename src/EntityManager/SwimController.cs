/*
 * Drives an entity while it is in liquid. Each move step applies horizontal drag and input
 * acceleration, then scaled swim gravity; a jump press triggers a swim stroke that sets an upward
 * velocity. Three offset probes (feet, chest, head) sample the planet's liquid mass to rank how
 * deep the entity is, and that depth chooses stroke strength, stroke sound and splash effects.
 * InternalUpdate, which this controller opts into, spawns splashes on entering or leaving water by
 * comparing with the previous call's liquid state, and it resets cooldowns when grounded. Init
 * starts a coroutine that periodically emits bubbles at head height.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    public class SwimController : EntityController, ISwimController
    {
        /// <summary>
        /// Local offsets from transform.position that are sampled for liquid at feet, chest and
        /// head height; GetDeepness checks them from the top down.
        /// </summary>
        [HideInInspector] public Vector2 feetChecker;
        [HideInInspector] public Vector2 chestChecker;
        [HideInInspector] public Vector2 headChecker;

        /// <summary>
        /// x is added along the last faced direction on each stroke; y is the upward speed set for
        /// a stroke while the head is submerged.
        /// </summary>
        public Vector2 swimStrokeVelocity;
        /// <summary>
        /// Upward speed for a stroke while the head is out of liquid; the grounded variant replaces
        /// it when the entity is standing.
        /// </summary>
        public float jumpOutLiquidVelocity;
        public float jumpOutLiquidGroundedVelocity;
        /// <summary>
        /// Fraction of the entity's DefaultGravity applied by MoveInY, because ShouldApplyGravity
        /// turns base gravity off.
        /// </summary>
        [Range(0, 1)] public float swimGravity;
        public float acceleration;
        public float maxSpeed;
        public float drag;
        /// <summary>
        /// Scales the counter-force that pushes vertical speed back toward zero once it passes
        /// terminalVelocity.
        /// </summary>
        public float gravityDrag;
        /// <summary>
        /// Vertical speed below which falling is damped instead of accelerated.
        /// </summary>
        [Range(-40f, 0)] public float terminalVelocity;
        public bool useAnalogueInput;
        
        /// <summary>
        /// Seconds between strokes while the head is submerged; timeToSwimStrokeAgain holds the
        /// Time.time when the next stroke is allowed.
        /// </summary>
        public float swimStrokeDelay;
        float timeToSwimStrokeAgain;
        /// <summary>
        /// Set by SwimStroke. It is cleared by DoMove once the entity is airborne or no longer
        /// rising, and by ForceStop or OnLoseControl. While it is set, the controller wants
        /// control.
        /// </summary>
        protected bool swimStrokeStart;
        /// <summary>
        /// Stays true while the jump key is held after a stroke; while it is true, MoveInY skips
        /// the extra upward braking.
        /// </summary>
        protected bool swimStrokeButtonHeld;
        /// <summary>
        /// One-shot flag that the AnimationState getter consumes to report a single Jump state.
        /// </summary>
        protected bool showSwimStrokeAnimation;

        public GameObject waterSplashParticlesPrefab;
        public GameObject waterSplashInWaterPrefab;
        public GameObject smallWaterSplashParticlesPrefab;
        public GameObject smallWaterSplashInWaterPrefab;
        public SFX waterSplashSound;
        public SFX smallWaterSplashSound;
        public SFX swimStrokeSound;
        /// <summary>
        /// Time.time before which no new splash is spawned; entry splashes set it 0.4 s ahead and
        /// exit splashes 0.3 s ahead.
        /// </summary>
        protected float timeToWaterSplashAgain;

        /// <summary>
        /// Liquid state at the feet as of the previous Splash call, used to detect entering and
        /// leaving liquid.
        /// </summary>
        protected bool insideLiquidLastFrame;
        protected LiquidID lastFrameLiquid;
        
        IAirController airController;

        public float Acceleration => acceleration;
        public float MaxSpeed => maxSpeed;

        /// <summary>
        /// Lazily fetches the entity's air controller and caches it; a null result is looked up
        /// again on the next access.
        /// </summary>
        IAirController AirController
        {
            get
            {
                if (airController != null)
                    return airController;
                
                return airController = entity.AirController;
            }
        }

        /// <summary>
        /// Probes head, then chest, then feet, and returns the highest probe standing in liquid, so
        /// a fully submerged entity reports Head. Any positive liquid mass counts. If the head
        /// probe lies outside any chunk, the result is None.
        /// </summary>
        public LiquidDeepness GetDeepness()
        {
            ChunkBlock cb = Planet.Instance.GetChunkBlock(new Vector2(transform.position.x + headChecker.x,
                transform.position.y + headChecker.y));
            if (cb.chunk)
            {
                if (cb.chunk.liquidMass[cb.x, cb.y] > 0)
                {
                    return LiquidDeepness.Head;
                }
                
                cb = Planet.Instance.GetChunkBlock(new Vector2(transform.position.x + chestChecker.x,
                    transform.position.y + chestChecker.y));
                if (cb.chunk.liquidMass[cb.x, cb.y] > 0)
                {
                    return LiquidDeepness.Chest;
                }
                
                cb = Planet.Instance.GetChunkBlock(new Vector2(transform.position.x + feetChecker.x,
                    transform.position.y + feetChecker.y));
                if (cb.chunk.liquidMass[cb.x, cb.y] > 0)
                {
                    return LiquidDeepness.Feet;
                }
            }

            return LiquidDeepness.None;
        }

        /// <summary>
        /// Reports Jump for exactly one read after a stroke step, then Airborne while rising or
        /// level and Fall while sinking.
        /// </summary>
        public override AnimationState AnimationState
        {
            get
            {
                if (showSwimStrokeAnimation)
                {
                    showSwimStrokeAnimation = false;
                    return AnimationState.Jump;
                }

                if (entity.Velocity.y >= 0)
                    return AnimationState.Airborne;
                
                return AnimationState.Fall;
            }
        }

        /// <summary>
        /// Faces along the current digital horizontal input rather than a stored direction.
        /// </summary>
        public override int FacingDirection => entity.Input.HorizontalAxisDigital;

        /// <summary>
        /// True on the frame Jump is pressed when no stroke is still starting and either the
        /// cooldown has passed or the head is out of liquid, so strokes taken near the surface
        /// ignore the delay.
        /// </summary>
        public bool WantsSwimStroke
        {
            get
            {
                if (Time.time > timeToSwimStrokeAgain || GetDeepness() < LiquidDeepness.Head)
                {
                    if (entity.Input.GetKeyDown("Jump") && !swimStrokeStart)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Starts a stroke by arming the cooldown, marking the jump key as held for this controller
        /// and for the air controller, and then setting velocity by depth.
        /// </summary>
        public void SwimStroke()
        {
            timeToSwimStrokeAgain = Time.time + swimStrokeDelay;
            
            swimStrokeStart = true;
            swimStrokeButtonHeld = true;

            if (AirController != null)
            {
                AirController.JumpButtonHeld = true;
            }
            
            LiquidDeepness deepness = GetDeepness();
            
            // Below head depth the stroke acts as a jump out of liquid, using the grounded speed
            // if the entity is standing; fully submerged, it uses swimStrokeVelocity.y. The x part
            // is added rather than set, so strokes stack with existing drift.
            entity.SetVelocityY(deepness < LiquidDeepness.Head ? 
                (entity.Grounded ? jumpOutLiquidGroundedVelocity : jumpOutLiquidVelocity) : swimStrokeVelocity.y);
            entity.AddVelocity(swimStrokeVelocity.x * entity.LastFacedDirection, 0);
            
            // The stroke sound plays only when at least the chest is in liquid.
            if (deepness >= LiquidDeepness.Chest)
                AudioManager.Instance.Spawn(swimStrokeSound, entity.transform).Play();
        }

        /// <summary>
        /// While a stroke is starting, the flag is kept until the entity leaves the ground or stops
        /// rising, and every such step requests the Jump animation.
        /// </summary>
        public override void DoMove()
        {
            if (swimStrokeStart)
            {
                if (!entity.Grounded || entity.Velocity.y <= 0)
                {
                    swimStrokeStart = false;
                }
                
                showSwimStrokeAnimation = true;
            }

            MoveInX();
            MoveInY();
        }

        /// <summary>
        /// Applies drag in proportion to the current speed and clamps at zero so drag never
        /// reverses direction. It then adds input acceleration capped to plus or minus maxSpeed,
        /// and translates.
        /// </summary>
        protected virtual void MoveInX()
        {
            if (entity.Velocity.x > 0)
            {
                entity.AddVelocity(-entity.Velocity.x * drag * Time.deltaTime, 0);

                if (entity.Velocity.x < 0)
                {
                    entity.SetVelocityX(0);
                }
            }
            else if (entity.Velocity.x < 0)
            {
                entity.AddVelocity(-entity.Velocity.x * drag * Time.deltaTime, 0);

                if (entity.Velocity.x > 0)
                {
                    entity.SetVelocityX(0);
                }
            }

            // Example: with acceleration 20, input 1 and deltaTime 0.02, this adds 0.4; if
            // velocity is already 4.8 and maxSpeed is 5, velocity is set to 5 instead.
            float vel = (useAnalogueInput ? entity.Input.HorizontalAxis : entity.Input.HorizontalAxisDigital) * acceleration * Time.deltaTime;

            if (entity.Velocity.x + vel > maxSpeed)
            {
                entity.SetVelocityX(maxSpeed);
            }
            else if (entity.Velocity.x + vel < -maxSpeed)
            {
                entity.SetVelocityX(-maxSpeed);
            }
            else
            {
                entity.AddVelocity(vel, 0);
            }
            
            entity.Translate(entity.Velocity.x * Time.deltaTime, 0, false);
        }

        /// <summary>
        /// Releasing Jump ends the held state. After that, rising speed gets an extra term each
        /// step, so a released stroke rises less than a held one.
        /// </summary>
        protected virtual void MoveInY()
        {
            if (swimStrokeButtonHeld)
            {
                if (!entity.Input.GetKey("Jump"))
                {
                    swimStrokeButtonHeld = false;

                    if (airController != null)
                    {
                        AirController.JumpButtonHeld = false;
                    }
                }
            }
            else
            {
                if (entity.Velocity.y > 0)
                {
                    // The extra term is zero at a vertical speed of 1 and grows linearly with
                    // speed above it.
                    entity.AddVelocity(0, entity.DefaultGravity * swimGravity * Time.deltaTime * (entity.Velocity.y - 1) * 0.3f);
                }
            }
            

            // Past terminal velocity, gravity is replaced by drag toward zero. For example, speed
            // -50 with gravityDrag 2 and deltaTime 0.02 gains +2 on that step.
            if (entity.Velocity.y < terminalVelocity)
            {
                entity.AddVelocity(0, -entity.Velocity.y * gravityDrag * Time.deltaTime);
            }
            else
            {
                entity.AddVelocity(0, entity.DefaultGravity * swimGravity * Time.deltaTime);
            }

            entity.Translate(0, entity.Velocity.y * Time.deltaTime, true);
        }

        /// <summary>
        /// Compares the feet probe with the previous call's state to spawn entry and exit splashes,
        /// then records the current state. If the feet probe lies outside any chunk, nothing
        /// happens and the stored state is left unchanged.
        /// </summary>
        protected virtual void Splash()
        {
            Planet planet = Planet.Instance;
            ChunkBlock cbFeet = planet.GetChunkBlock(new Vector2(transform.position.x + feetChecker.x,
                transform.position.y + feetChecker.y));
            ChunkBlock cbChest = planet.GetChunkBlock(new Vector2(transform.position.x + chestChecker.x,
                transform.position.y + chestChecker.y));
            ChunkBlock cbHead = planet.GetChunkBlock(new Vector2(transform.position.x + headChecker.x,
                transform.position.y + headChecker.y));
            
            if (cbFeet.chunk)
            {
                // An entry splash needs a fall faster than 1 with the head still dry. It also arms
                // the stroke cooldown, so a stroke cannot fire at once on entry.
                if (cbFeet.chunk.liquidMass[cbFeet.x, cbFeet.y] > 0 && !insideLiquidLastFrame)
                {
                    if (entity.Velocity.y < -1 && cbHead.chunk.liquidMass[cbHead.x, cbHead.y] == 0)
                    {
                        timeToSwimStrokeAgain = Time.time + swimStrokeDelay;
                        // Only water splashes, and the shared cooldown limits splashes to one per
                        // 0.4 s.
                        if (waterSplashParticlesPrefab && cbFeet.chunk.liquidType[cbFeet.x, cbFeet.y] == LiquidID.Water 
                             && Time.time > timeToWaterSplashAgain)
                        {
                            timeToWaterSplashAgain = Time.time + 0.4f;
                            Vector2 splashPos = new Vector2(transform.position.x + feetChecker.x,
                                transform.position.y + feetChecker.y - 0.5f);
                            // A large splash is used when the block below the feet is air and the
                            // cell two blocks down holds more than 90 liquid mass; otherwise a
                            // small one is used.
                            if (planet.GetBlock(cbFeet.chunk, cbFeet.x, cbFeet.y - 1) == BlockID.Air && 
                                planet.GetLiquid(cbFeet.chunk, cbFeet.x, cbFeet.y - 2).mass > 90)
                            {
                                Instantiate(waterSplashParticlesPrefab, splashPos, Quaternion.identity);
                                Instantiate(waterSplashInWaterPrefab, splashPos, Quaternion.identity);
                                AudioManager.Instance.Spawn(waterSplashSound, splashPos).Play();
                            }
                            else
                            {
                                Instantiate(smallWaterSplashParticlesPrefab, splashPos, Quaternion.identity);
                                Instantiate(smallWaterSplashInWaterPrefab, splashPos, Quaternion.identity);
                                AudioManager.Instance.Spawn(smallWaterSplashSound, splashPos).Play();
                            }
                        }
                    }
                }
                else if (cbFeet.chunk.liquidMass[cbFeet.x, cbFeet.y] == 0 && insideLiquidLastFrame)
                {
                    // An exit splash needs a rise faster than 3, a dry chest, more than 90 liquid
                    // mass two blocks below the feet, and water as the liquid just left.
                    if (entity.Velocity.y > 3f)
                    {
                        if (planet.GetLiquid(cbFeet.chunk, cbFeet.x, cbFeet.y - 2).mass > 90 && cbChest.chunk.liquidMass[cbChest.x, cbChest.y] == 0 && waterSplashParticlesPrefab 
                            && lastFrameLiquid == LiquidID.Water && Time.time > timeToWaterSplashAgain)
                        {
                            timeToWaterSplashAgain = Time.time + 0.3f;
                            Vector2 splashPos = new Vector2(transform.position.x + feetChecker.x,
                                transform.position.y + feetChecker.y - (5f/8f));
                            // A large splash is used when the cell three blocks down still holds
                            // more than 90 mass.
                            if (planet.GetLiquid(cbFeet.chunk, cbFeet.x, cbFeet.y - 3).mass > 90)
                            {
                                Instantiate(waterSplashParticlesPrefab, splashPos, Quaternion.identity);
                                Instantiate(waterSplashInWaterPrefab, splashPos, Quaternion.identity);
                                AudioManager.Instance.Spawn(waterSplashSound, splashPos).Play();
                            }
                            else
                            {
                                Instantiate(smallWaterSplashParticlesPrefab, splashPos, Quaternion.identity);
                                Instantiate(smallWaterSplashInWaterPrefab, splashPos, Quaternion.identity);
                                AudioManager.Instance.Spawn(smallWaterSplashSound, splashPos).Play();
                            }
                        }
                    }
                }

                // The state is recorded after the checks so the next call compares against this
                // one.
                if (cbFeet.chunk.liquidMass[cbFeet.x, cbFeet.y] > 0)
                {
                    insideLiquidLastFrame = true;
                    lastFrameLiquid = cbFeet.chunk.liquidType[cbFeet.x, cbFeet.y];
                }
                else
                {
                    insideLiquidLastFrame = false;
                    lastFrameLiquid = LiquidID.None;
                }
            }
        }

        public override bool WantsInternalUpdate => true;

        /// <summary>
        /// Splash runs on every internal update; standing on ground clears both cooldowns so a
        /// stroke or splash can follow at once.
        /// </summary>
        public override void InternalUpdate()
        {
            Splash();
            
            if (entity.Grounded)
            {
                timeToSwimStrokeAgain = 0;
                timeToWaterSplashAgain = 0;
            }
        }

        /// <summary>
        /// Every 2 to 6 seconds, if the head probe is in water or poison, emits five bursts of 1 to
        /// 6 bubbles, 0.04 s apart, one unit further along z and toward the faced direction.
        /// </summary>
        IEnumerator Bubbles()
        {
            while (true)
            {
                yield return new WaitForSeconds(Random.Range(2f, 6f));
                
                Planet planet = Planet.Instance;
                ChunkBlock cb = planet.GetChunkBlock(new Vector2(transform.position.x + headChecker.x,
                    transform.position.y + headChecker.y));

                if (cb.chunk)
                {
                    LiquidID id = planet.GetLiquid(cb.chunk, cb.x, cb.y).id;
                    if (id == LiquidID.Water || id == LiquidID.Poison)
                    {
                        for (int b = 0; b < 5; b++)
                        {
                            planet.waterBubbles.EmitBubbles(Random.Range(1, 7), new Vector3(
                                transform.position.x + headChecker.x, transform.position.y + headChecker.y,
                                transform.position.z + 1), entity.LastFacedDirection == 1 ? Direction.Fwd : Direction.Bwd);
                            yield return new WaitForSeconds(0.04f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels a pending stroke, which also drops WantsControl.
        /// </summary>
        public override void ForceStop()
        {
            swimStrokeStart = false;
        }

        /// <summary>
        /// Claims control only while a stroke is starting.
        /// </summary>
        public override bool WantsControl
        {
            get
            {
                if (swimStrokeStart)
                {
                    return true;
                }

                return false;
            }
        }

        public override void OnLoseControl()
        {
            swimStrokeStart = false;
        }

        /// <summary>
        /// Starts the bubble coroutine after base initialization; the coroutine loops without end.
        /// </summary>
        public override EntityController Init(Entity entity)
        {
            var controller = base.Init(entity);
            StartCoroutine(Bubbles());
            
            return controller;
        }

        /// <summary>
        /// Base gravity is off because MoveInY applies its own scaled gravity.
        /// </summary>
        public override bool ShouldApplyGravity => false;
    }
}
