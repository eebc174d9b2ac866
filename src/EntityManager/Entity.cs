/*
 * Drives a game actor each frame by choosing one of several EntityController components as the
 * active one and letting it move the entity. Init gathers the Gravity, Collision, BaseInput and
 * EntityInfo components, records the index of each controller kind found on the GameObject and
 * starts on the ground controller. LateUpdate then runs a fixed order: controller selection by
 * priority, collider mirroring on a direction change, the active controller's DoMove, collision or
 * plain gravity resolution, grounded tracking and the animation update. Controllers move the
 * entity through AddVelocity, SetVelocityX, SetVelocityY and Translate, which share the Velocity
 * state, and other code reacts through the events.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EntityManager
{
    /// <summary>
    /// Makes a click on any child in the Unity scene view select this GameObject instead.
    /// </summary>
    [SelectionBase]
    /// <summary>
    /// The entity class represent any actor in the game world, an enemy or any non NPC friendly actor also inclues
    /// the player
    /// </summary>
    public class Entity : MonoBehaviour
    {
        /// <summary>
        /// Stopped makes LateUpdate return right after refreshing the entity info, so no controller
        /// is chosen, nothing moves and no collisions are resolved.
        /// </summary>
        public enum State
        {
            Normal,
            Stopped
        }

        // Events and delegates

        public event System.EventHandler<AnimationEventArgs> ChangeAnimationState;
        /// <summary>
        /// Damaged and Death are handed the same DamageInfoEventArgs object on every raise,
        /// refreshed through UpdateArgs just before, so a handler should read it during the call
        /// rather than keep it.
        /// </summary>
        public event System.EventHandler<DamageInfoEventArgs> Damaged;
        public event System.EventHandler<DamageInfoEventArgs> Death;
        public event System.EventHandler<System.EventArgs> Respawn;
        public event System.EventHandler<GroundedEventArgs> GroundedChange;

        /* Components */
        private Gravity gravity;
        /// <summary>
        /// Called by LateUpdate and DoCollisions to resolve movement against terrain; it is also
        /// the source of the grounded flag while the active controller wants collisions.
        /// </summary>
        private Collision collision;

        /// <summary>
        /// Units per second; ApplyGravity scales y by Time.deltaTime before moving. The setter is
        /// public, so only AddVelocity and SetVelocityY apply the terminal velocity clamp.
        /// </summary>
        public Vector2 Velocity { get; set; }

        public Entity.State state;

        /// <summary>
        /// The value returned is dependend a value changed on update to avoid
        /// wrong positions when flipping position.
        /// </summary>
        [HideInInspector]
        public Vector3 targetablePosition;

        /// <summary>
        /// It's used in the switching direction to keep the correct
        /// position over the direction change.
        /// </summary>
        [HideInInspector]
        public Vector3 lastFramePosition;

        /// <summary>
        /// Decides which facing counts as the starting side: it flips the sign of the x offset in
        /// TargetablePosition and changes which first facing in LateUpdate skips mirroring the
        /// colliders.
        /// </summary>
        [Tooltip("Check this if the initial direction is left.")]
        public bool invertedDirection;

        /// <summary>
        /// Lower bound on Velocity.y kept by AddVelocity and SetVelocityY; with -20, adding -5 to a
        /// Velocity.y of -18 gives -20 rather than -23.
        /// </summary>
        [Range(-40, 0)]
        public float terminalVelocity = -20.0f;
        public virtual Vector2 PreviousVelocity { get; set; }

        /// <summary>
        /// Translate ignores a move whose x and y both lie within plus or minus this value.
        /// </summary>
        public float skinSize = 0.01f;
        /// <summary>
        /// DoCollisions casts upward only while Velocity.y is above the negative of this value.
        /// </summary>
        public float speedToIgnoreCollision = 5.0f;
        /// <summary>
        /// When false, LateUpdate still records the new facing but never mirrors the colliders.
        /// </summary>
        public bool switchCollidersOnDirectionChange = true;

        /// <summary>
        /// The getter mirrors the stored offset's x by the last faced direction, and once more when
        /// invertedDirection is set, then adds the world position; offset (0.3, 1), facing -1, not
        /// inverted, at (10, 5) gives (9.7, 6). The setter stores the raw offset, so reading back
        /// does not return the value written.
        /// </summary>
        public Vector3 TargetablePosition
        {
            get
            {
                return new Vector3(targetablePosition.x * LastFacedDirection * (invertedDirection ? -1 : 1), targetablePosition.y) + transform.position;
            }
            set { targetablePosition = value; }
        }

        /// <summary>
        /// All EntityController components on this GameObject in GetComponents order; every index
        /// field below points into this array, with -1 meaning no controller of that kind.
        /// </summary>
        protected EntityController[] controllers;

        /// <summary>
        /// Controllers whose WantsInternalUpdate was true during Init; LateUpdate calls
        /// InternalUpdate on them every frame whether they are active or not.
        /// </summary>
        protected List<EntityController> controllersToUpdate;

        /// <summary>
        /// Index of the controller that moves the entity this frame; change it through
        /// SetActiveController so the outgoing controller gets OnLoseControl.
        /// </summary>
        protected int activeController;

        protected int groundControllerIndex;

        protected int airControllerIndex;

        protected int swimControllerIndex;

        protected int deathControllerIndex;

        protected int attackControllerIndex;

        protected int damageControllerIndex;

        protected int crouchControllerIndex;

        protected int handsControllerIndex;

        protected int flyCheatControllerIndex;

        protected int cameraModeControllerIndex;

        /// <summary>
        /// Indices of every ICustomController in array order; ActiveControllerControl tries them in
        /// this order and takes the first that wants action.
        /// </summary>
        protected List<int> customControllerIndex;
        
        /// <summary>
        /// Offset from the transform that CheckAllowedDistance uses as the entity's own reference
        /// point.
        /// </summary>
        [HideInInspector]
        public Vector3 center;

        private BaseInput input;
        private EntityInfo entityInfo;
        private CharacterBounds characterBounds;

        private AnimationState animationState;
        private AnimationState previousAnimationState;

        // used to help the crouching state.
        protected int currentFacingDirection;

        /// <summary>
        /// Raw result of the last SetGrounded, without the leeway that the Grounded getter adds.
        /// </summary>
        private bool grounded;
        /// <summary>
        /// Time.time up to which down passthrough stays on after ActivateDownPassthrough.
        /// </summary>
        private float downPasstroughTimer;
        /// <summary>
        /// Keeps passthrough on while Jump stays held; LateUpdate clears it on the first frame the
        /// key is up.
        /// </summary>
        private bool passthroughJumpHeld;

        /// <summary>
        /// Refreshed by LateUpdate only while CharacterBounds reports the entity visible.
        /// </summary>
        private readonly List<IVisibleRefresh> visibleRefresh = new List<IVisibleRefresh>();

        public EntityData entityData;

        /// <summary>
        /// Seconds after leaving the ground during which Grounded still reports true, so with 0.2
        /// the ground controller stays selected for 0.2 s after walking off an edge.
        /// </summary>
        [SerializeField]
        private float groundedLeeway = 0.2f;
        /// <summary>
        /// The AnimationState setter holds back Fall and Airborne until TimeSinceGrounded exceeds
        /// this.
        /// </summary>
        public float timeForFallState = 0.1f;
        /// <summary>
        /// Seconds added to Time.time by ActivateDownPassthrough.
        /// </summary>
        public float downPassthroughTime = 0.2f;


        //event
        protected AnimationEventArgs animationEventArgs;
        /// <summary>
        /// These args objects are created once in Init and reused for each raise, so Init must run
        /// before any event with subscribers is raised.
        /// </summary>
        protected DamageInfoEventArgs damageInfoEventArgs;
        protected GroundedEventArgs groundedEventArgs;


        /// <summary>
        /// Called before the animator has been updated.
        /// </summary>
        protected virtual void OnChangeAnimationState(AnimationState state, AnimationState previousState)
        {
            // Recorded before the handlers run, so PreviousAnimationState is already current
            // inside them.
            this.previousAnimationState = previousState;

            if (ChangeAnimationState != null)
            {
                this.animationEventArgs.UpdateAnimationEventArgs(state, previousState);
                // we don't check for the controller because maybe the controller changes animation during the call
                ChangeAnimationState(this, this.animationEventArgs);
            }
        }

        public EntityController ActiveController
        {
            get { return controllers[activeController]; }
        }

        /// <summary>
        /// Returns the first controller that is a T, in component order, or null if none is. The
        /// new() constraint requires a concrete class with a parameterless constructor, so
        /// interface types cannot be passed here.
        /// </summary>
        public EntityController GetControllerOfType<T>() where T : new()
        {
            for (int i = 0; i < controllers.Length; i++)
            {
                if (controllers[i] is T)
                {
                    return controllers[i];
                }
            }
            return null;
        }

        public BaseInput Input
        {
            get { return input; }
        }

        public EntityInfo EntityInfo
        {
            get { return entityInfo; }
        }

        public CharacterBounds CharacterBounds
        {
            get { return characterBounds; }
        }

        public AnimationState AnimationState
        {
            get
            {
                return animationState;
            }
            protected set
            {
                // A value is accepted when it differs from the current one, or when the active
                // controller's animation expires so the same state can start again. Fall and
                // Airborne are also held back until TimeSinceGrounded passes timeForFallState: at
                // 0.05 s airborne with a 0.1 threshold the Fall request is dropped and the old
                // state stays, and no event is raised.
                if (value != animationState || controllers[activeController].AnimationExpires)
                {
                    if (value != AnimationState.Fall && value != AnimationState.Airborne || TimeSinceGrounded > timeForFallState)
                    {
                        OnChangeAnimationState(value, animationState);

                        animationState = value;
                    }
                }
            }
        }

        public AnimationState PreviousAnimationState
        {
            get { return previousAnimationState; }
            protected set { this.previousAnimationState = value; }
        }

        /// <summary>
        /// While the hands controller holds a bow, facing is -1 when BlockRaycast's world x lies
        /// left of the entity and 1 otherwise; while the bow is not reloaded the stored facing is
        /// kept; otherwise the active controller decides.
        /// </summary>
        public virtual int FacingDirection
        {
           get
            {
                if (handsControllerIndex != -1 && (controllers[handsControllerIndex] as Hands).HoldingBow)
                {
                    if (BlockRaycast.GetWorldCoordinates().x < transform.position.x)
                    {
                        return -1;
                    }
                    return 1;
                }
                else if (handsControllerIndex != -1 && !(controllers[handsControllerIndex] as Hands).BowReloaded)
                {
                    // this allow drawing and shooting
                    return currentFacingDirection;
                }
               return controllers[activeController].FacingDirection;
            }
        }

        /// <summary>
        /// Falls back to currentFacingDirection when the active controller reports 0 or the bow is
        /// not reloaded, so a standing controller keeps the last facing. Unlike FacingDirection it
        /// does not look at HoldingBow.
        /// </summary>
        public virtual int LastFacedDirection
        {
            get
            {
                if (controllers[activeController].FacingDirection == 0 ||
    (handsControllerIndex != -1 && !(controllers[handsControllerIndex] as Hands).BowReloaded))
                {
                    // this allow drawing and shooting
                    return currentFacingDirection;
                }
                return controllers[activeController].FacingDirection;
            }
        }

        public float GroundedLeeway
        {
            get { return groundedLeeway; }
        }

        /// <summary>
        /// True while really grounded or within groundedLeeway seconds of the last grounded frame.
        /// The setter raises GroundedChange before storing, and only when the raw flag actually
        /// changes.
        /// </summary>
        public virtual bool Grounded
        {
            get
            {
                if (grounded || TimeSinceGrounded < groundedLeeway)
                {
                    return true;
                }
                return false;
            }
            protected set
            {
                if (grounded != value)
                {
                    OnGroundedChange(value);
                }
                grounded = value;
            }
        }

        public virtual bool ReallyGrounded
        {
            get { return grounded;}
        }

        /// <summary>
        /// SetGrounded resets this to 0 on grounded frames and adds Time.deltaTime on the others.
        /// </summary>
        public virtual float TimeSinceGrounded
        {
            get; protected set;
        }

        public virtual float DefaultGravity
        {
            get { return gravity.Value; }
        }

        /// <summary>
        /// Per-controller value; the EntityController base returns DefaultGravity from the Gravity
        /// component.
        /// </summary>
        public virtual float Gravity
        {
            get { return controllers[activeController].CurrentGravity; }
        }

        /// <summary>
        /// Velocity changes before position: gravity is added to Velocity.y (with the AddVelocity
        /// clamp), then the entity moves by the new y. With a gravity of -30 and deltaTime 0.02,
        /// Velocity.y drops by 0.6 in that frame. Only the y axis moves here.
        /// </summary>
        public virtual void ApplyGravity()
        {
            if (controllers[activeController].ShouldApplyGravity)
            {
                AddVelocity(0, Time.deltaTime * Gravity);
                Translate(0.0f, Velocity.y * Time.deltaTime);
            }
        }

        /// <summary>
        /// This and the two getters below return null when Init found no controller of that kind;
        /// the cast is sound because Init set the index from the matching type check.
        /// </summary>
        public IAirController AirController
        {
            get
            {
                if (airControllerIndex != -1)
                {
                    return (IAirController)controllers[airControllerIndex];
                }
                return null;
            }
        }

        public IGroundController GroundController
        {
            get
            {
                if (groundControllerIndex != -1)
                {
                    return (IGroundController)controllers[groundControllerIndex];
                }
                return null;
            }
        }

        public ISwimController SwimController
        {
            get
            {
                if (swimControllerIndex != -1)
                {
                    return (ISwimController)controllers[swimControllerIndex];
                }
                return null;
            }
        }

        /// <summary>
        /// Compares indices, so it is true only while the attack controller is the active one.
        /// </summary>
        public bool IsAttacking()
        {
            if (activeController == attackControllerIndex)
            {
                return true;
            }
            return false;
        }

        private Vector3 difference;
        /// <summary>
        /// 
        /// Gets the difference between the unity object representation
        /// and the corner of the bottom left block.
        /// 
        /// </summary>
        public Vector3 Difference
        {
            get
            {
                // Computed on first read and cached. Zero marks the value as not yet computed; a
                // computed value always has y -0.25, so it is never zero and never recomputed,
                // even if Width changes later.
                if (this.difference == Vector3.zero)
                {
                    CalculateDifference();
                }

                return difference;
            }
        }

        public int Width
        {
            get
            {
                return entityData.width;
            }
        }

        public int Height
        {
            get
            {
                return entityData.height;
            }
        }

        /// <summary>
        /// Nothing happens unless EntityInfo accepts the hit. Then the damage controller, if
        /// present and willing, becomes active and plays the hurt, the camera shifts down 0.05 for
        /// weak hits or 0.1 for others, and Damaged is raised last.
        /// </summary>
        public void Damage(DamageInfo info)
        {
            if (entityInfo.Damage(info))
            {
                if (damageControllerIndex != -1)
                {
                    IDamageController damageController = (IDamageController)controllers[damageControllerIndex];
                    if (damageController.WantsHurt(info))
                    {
                        // Switching first lets the previously active controller get OnLoseControl
                        // before Hurt runs.
                        SetActiveController(damageControllerIndex);
                        ((IDamageController)controllers[damageControllerIndex]).Hurt(info);
                    }
                }
                if (info.HitPower == HitPower.Weak)
                {
                    GameManager.Instance.CamTrack.Shift(Direction.Down, 0.05f);
                }
                else
                {
                    GameManager.Instance.CamTrack.Shift(Direction.Down, 0.1f);
                }                
                OnDamaged(info);
            }

        }

        /// <summary>
        /// Kills without the accept check Damage makes and uses deathControllerIndex without
        /// testing for -1, so it expects a death controller. Death is raised after Die, the death
        /// controller's switch and the camera shift.
        /// </summary>
        public void Kill(DamageInfo info)
        {
            entityInfo.Kill(info);
            SetActiveController(deathControllerIndex);
            ((IDeathController)controllers[deathControllerIndex]).Die();
            if (info.HitPower == HitPower.Weak)
            {
                GameManager.Instance.CamTrack.Shift(Direction.Down, 0.05f);
            }
            else
            {
                GameManager.Instance.CamTrack.Shift(Direction.Down, 0.1f);
            }
            OnDeath(info);
        }

        protected virtual void OnDamaged(DamageInfo info)
        {
            if (Damaged != null)
            {
                damageInfoEventArgs.UpdateArgs(info);
                Damaged(this, damageInfoEventArgs);
            }
        }

        protected virtual void OnDeath(DamageInfo info)
        {
            if (Death != null)
            {
                damageInfoEventArgs.UpdateArgs(info);
                Death(this, damageInfoEventArgs);
            }
        }

        protected virtual void OnRespawn()
        {
            if (Respawn != null)
            {
                Respawn(this, System.EventArgs.Empty);
            }
        }

        protected virtual void OnGroundedChange(bool grounded)
        {
            if (GroundedChange != null)
            {
                groundedEventArgs.UpdateArgs(grounded);
                GroundedChange(this, this.groundedEventArgs);
            }
        }

        private void Start()
        {
            // If the character is not a player character, init it. (the player uses its own init method)
            if (!gameObject.CompareTag("Player"))
            {
                Init();
            }
        }

        /// <summary>
        /// Top-level child colliders that LateUpdate mirrors on a direction change; filled by Init.
        /// </summary>
        protected List<Transform> collidersForSwitching = new List<Transform>();
        /// <summary>
        /// Must run before LateUpdate or any getter that reads the controllers. A second call would
        /// append to collidersForSwitching again and register with the GameManager again.
        /// </summary>
        public void Init()
        {
            // A missing required component only logs an error; Init carries on with that field
            // left null.
            gravity = GetComponent<Gravity>();
            if (gravity != null)
            {
                gravity.Init(this);
            }
            else
            {
                Debug.LogError("A Entity must have a Gravity");
            }

            collision = GetComponent<Collision>();
            if (collision != null)
            {
                collision.Init(this);
            }
            else
            {
                Debug.LogError("A Entity must have a Collision");
            }

            input = GetComponent<BaseInput>();
            if (input != null)
            {
                input.Init(this);
            }
            else
            {
                Debug.LogError("A Entity must have a Input");
            }

            // Optional; LateUpdate checks it before use.
            characterBounds = GetComponent<CharacterBounds>();

            entityInfo = GetComponent<EntityInfo>();
            if (entityInfo != null)
            {
                entityInfo.Init(this);
            }
            else
            {
                Debug.LogError("A Entity must have a entity info.");
            }


            // Every index starts at -1 for none, since the GameObject may lack any kind.
            this.groundControllerIndex = -1;
            this.airControllerIndex = -1;
            this.swimControllerIndex = -1;
            this.deathControllerIndex = -1;
            this.attackControllerIndex = -1;
            this.damageControllerIndex = -1;
            this.handsControllerIndex = -1;
            this.crouchControllerIndex = -1;
            this.flyCheatControllerIndex = -1;
            this.cameraModeControllerIndex = -1;
            this.customControllerIndex = new List<int>();
            this.controllersToUpdate = new List<EntityController>();

            controllers = GetComponents<EntityController>();
            if (controllers.Length > 0)
            {
                // Defaults to the first component; replaced below by the ground controller when
                // one exists.
                activeController = 0;
                // The else-if chain gives each controller only the first kind it matches, in this
                // order, so one implementing several interfaces is recorded once. If two
                // controllers share a kind the later index wins, except custom controllers, which
                // are all kept.
                for (int i = 0; i < controllers.Length; i++)
                {
                    if (controllers[i] is IGroundController)
                    {
                        this.groundControllerIndex = i;
                    }
                    else if (controllers[i] is IAirController)
                    {
                        this.airControllerIndex = i;
                    }
                    else if (controllers[i] is ISwimController)
                    {
                        this.swimControllerIndex = i;
                    }
                    else if (controllers[i] is IDeathController)
                    {
                        this.deathControllerIndex = i;
                    }
                    else if (controllers[i] is IAttackController)
                    {
                        this.attackControllerIndex = i;
                    }
                    else if (controllers[i] is IDamageController)
                    {
                        this.damageControllerIndex = i;
                    }
                    else if (controllers[i] is ICrouchController)
                    {
                        this.crouchControllerIndex = i;
                    }
                    else if (controllers[i] is IHandsController)
                    {
                        this.handsControllerIndex = i;
                    }
                    else if (controllers[i] is FlyCheatController)
                    {
                        this.flyCheatControllerIndex = i;
                    }
                    else if (controllers[i] is CameraModeController)
                    {
                        this.cameraModeControllerIndex = i;
                    }
                    else if (controllers[i] is ICustomController)
                    {
                        this.customControllerIndex.Add(i);
                    }
                    // Every controller is initialised, whatever its kind, in array order.
                    controllers[i].Init(this);
                    if (controllers[i].WantsInternalUpdate)
                    {
                        controllersToUpdate.Add(controllers[i]);
                    }
                }

                // set active controller
                if (this.groundControllerIndex != -1)
                {
                    activeController = groundControllerIndex;
                }
            }
            this.animationEventArgs = new AnimationEventArgs(AnimationState.None, AnimationState.None);
            this.damageInfoEventArgs = new DamageInfoEventArgs();
            this.groundedEventArgs = new GroundedEventArgs(false);

            Collider2D[] cols = GetComponentsInChildren<Collider2D>();
            for (int i = 0; i < cols.Length; i++)
            {
                // Keeps only colliders with no Collider2D on their parent or above, so nested
                // colliders move with the outermost one instead of being mirrored twice.
                if (cols[i].transform.parent.GetComponentInParent<Collider2D>() == null)
                {
                    this.collidersForSwitching.Add(cols[i].transform);
                }
            }

            // register the entity to the gamemanager so it can be updated and despawned
            if (!SceneDefinitions.Instance.inMapEditor)
                GameManager.Instance.RegisterEntity(this);
        }

        /// <summary>
        /// No duplicate check; a component registered twice is refreshed twice per frame.
        /// </summary>
        public void RegisterVisibleRefresh(IVisibleRefresh component)
        {
            visibleRefresh.Add(component);
        }

        /// <summary>
        /// Unregisters before destroying so the GameManager stops tracking the entity; Unity
        /// carries out Destroy at the end of the frame.
        /// </summary>
        public void Despawn()
        {
            GameManager.Instance.UnregisterEntity(this);
            Destroy(gameObject);
        }

        /// <summary>
        /// Returns to the ground controller and refills the bars before raising Respawn, so
        /// handlers see the restored state.
        /// </summary>
        public void Reset()
        {
            SetActiveController(groundControllerIndex);
            EntityInfo.FillBars();

            OnRespawn();
        }

        /// <summary>
        /// Order matters: the controller is chosen before DoMove so the chosen one moves this
        /// frame, collisions run before SetGrounded so grounded reflects the resolved position, and
        /// the animation state is read after movement.
        /// </summary>
        void LateUpdate()
        {
            if (SceneDefinitions.Instance.inMapEditor)
            {
                return;
            }
            // Update the state bars
            this.entityInfo.Refresh();

            if (state == State.Stopped)
            {
                // disable all interactivity.
                return;
            }

            ActiveControllerControl();

            // if its not 0 we update. Allow check in Crouch() for the last direction
            if (FacingDirection != 0)
            {
                // Any change of facing mirrors the colliders except the very first nonzero facing
                // when it equals the starting side, 1 or -1 if invertedDirection is set. Not
                // inverted, 0 to 1 mirrors nothing while 0 to -1 mirrors.
                if (switchCollidersOnDirectionChange && FacingDirection != currentFacingDirection)
                {
                    // switch the colliders starting this way
                    if (!(currentFacingDirection == 0 && FacingDirection == (invertedDirection ? -1 : 1)))
                    {
                        collision.FlipColliders();
                        for (int i = 0; i < collidersForSwitching.Count; i++)
                        {
                            Transform col = collidersForSwitching[i];

                            // Mirroring negates x position, x scale and z rotation, so doing it
                            // twice restores the original.
                            col.localPosition = new Vector3(col.localPosition.x * -1, col.localPosition.y, col.localPosition.z);
                            col.localScale = new Vector3(col.localScale.x * -1, col.localScale.y, col.localScale.z);
                            col.localEulerAngles = new Vector3(col.localEulerAngles.x, col.localEulerAngles.y, col.localEulerAngles.z * -1);

                        }
                    }
                }
                // Stored only when nonzero, so frames with facing 0 keep the last value.
                currentFacingDirection = FacingDirection;
            }


            // The collision shape follows the active controller's Crouching flag each frame,
            // before the move.
            if (controllers[activeController].Crouching)
            {
                collision.Crouch();
            }
            else
            {
                collision.Uncrouch();
            }

            controllers[activeController].DoMove();

            // Controllers that skip collisions still get gravity, which ApplyGravity applies only
            // if the controller allows it.
            if (controllers[activeController].ShouldDoCollisions)
            {
                DoCollisions(controllers[activeController].ShouldDoPassthroughCollisions);
            }
            else
            {
                ApplyGravity();
            }

            lastFramePosition = transform.position;
            SetGrounded();


            // Saved after the move, so next frame's code can compare with this frame's final
            // velocity.
            PreviousVelocity = Velocity;

            // Goes through the setter, so the fall delay and change event apply.
            this.AnimationState = controllers[activeController].AnimationState;

            for (int i = 0; i < controllersToUpdate.Count; i++)
            {
                controllersToUpdate[i].InternalUpdate();
            }

            // Input here is the entity's BaseInput property, not UnityEngine.Input. Releasing Jump
            // ends the held passthrough, leaving only the timer.
            if (!Input.GetKey("Jump"))
            {
                passthroughJumpHeld = false;
            }

            // Also skipped when no CharacterBounds was found.
            if (this.CharacterBounds && this.CharacterBounds.IsVisible(10f))
            {
                for (int i = 0; i < this.visibleRefresh.Count; i++)
                {
                    this.visibleRefresh[i].Refresh();
                }
            }
        }


        /// <summary>
        /// Detarmine the active Contoller for the entity.
        /// </summary>
        private void ActiveControllerControl()
        {
            // CAMERA MODE
            if (GameManager.Instance.cameraMode && cameraModeControllerIndex != -1)
            {
                // Camera mode and then fly mode override everything, including a controller that
                // wants total control.
                SetActiveController(cameraModeControllerIndex);
                return;
            }

            // FLY MODE
            if (GameManager.Instance.flyMode && flyCheatControllerIndex != -1)
            {
                SetActiveController(flyCheatControllerIndex);
                return;
            }

            // After the cheat modes the order is: a controller wanting total control keeps it;
            // free hand movement may run alongside; custom controllers able to stop other
            // movement; a controller wanting control keeps it; restrictive hand movement; other
            // custom controllers; swimming; crouch; jump; then ground or air by Grounded.
            if (controllers[activeController].WantsTotalControl)
            {
                return;
            }

            // Free hand movement runs alongside the active controller without taking over; if
            // nothing below returns first, the later check can call DoFreeMovement a second time
            // this frame.
            if (controllers[activeController].AllowFreeMovement && handsControllerIndex != -1 && ((IHandsController)controllers[handsControllerIndex]).WantsFreeMovement)
            {
                ((IHandsController)controllers[handsControllerIndex]).DoFreeMovement();
            }

            for (int i = 0; i < customControllerIndex.Count; i++)
            {
                int index = customControllerIndex[i];
                // These custom controllers are tried before the active controller's WantsControl,
                // so they can interrupt it.
                if (((ICustomController)controllers[index]).CanStopOtherMovement && 
                    ((ICustomController)controllers[index]).WantsAction)
                {
                    SetActiveController(index);
                    ((ICustomController)controllers[index]).Action();
                    return;
                }
            }


            // From here a controller wanting control keeps it against everything below.
            if (controllers[activeController].WantsControl)
            {
                return;
            }

            if (handsControllerIndex != -1 && ((IHandsController)controllers[handsControllerIndex]).WantsRestritiveMovement)
            {
                SetActiveController(handsControllerIndex);
                ((IHandsController)controllers[handsControllerIndex]).DoRestritiveMovement();
                return;
            }



            if (handsControllerIndex != -1 && ((IHandsController)controllers[handsControllerIndex]).WantsFreeMovement)
            {
                ((IHandsController)controllers[handsControllerIndex]).DoFreeMovement();
            }

            for (int i = 0; i < customControllerIndex.Count; i++)
            {
                int index = customControllerIndex[i];
                if (((ICustomController)controllers[index]).WantsAction)
                {
                    SetActiveController(index);
                    ((ICustomController)controllers[index]).Action();
                    return;
                }
            }

            // Deepness is cast to int, so 1.7 counts as 1. At 1 or more a wanted stroke swims,
            // otherwise a grounded entity walks; at 2 or more it swims without a stroke; at 1
            // while airborne it falls through to crouch, jump or air.
            if (swimControllerIndex != -1 && (int)((ISwimController)controllers[swimControllerIndex]).GetDeepness() >= 1)
            {
                if (((ISwimController)controllers[swimControllerIndex]).WantsSwimStroke)
                {
                    SetActiveController(swimControllerIndex);
                    ((ISwimController)controllers[swimControllerIndex]).SwimStroke();
                    return;
                }
                else if (Grounded)
                {
                    SetActiveController(groundControllerIndex);
                    return;
                }
                // if deep enought, swim
                else if ((int)((ISwimController)controllers[swimControllerIndex]).GetDeepness() >= 2)
                {
                    SetActiveController(swimControllerIndex);
                    return;
                }
            }

            if (crouchControllerIndex != -1 && ((ICrouchController)controllers[crouchControllerIndex]).WantsCrouch)
            {
                SetActiveController(crouchControllerIndex);
                ((ICrouchController)controllers[crouchControllerIndex]).Crouch();
                return;
            }
            else if (airControllerIndex != -1 && ((IAirController)controllers[airControllerIndex]).WantsJump)
            {
                // Jump is reached through activeController, which has just been set to
                // airControllerIndex.
                SetActiveController(airControllerIndex);
                ((IAirController)controllers[activeController]).Jump();
                return;
            }
            else if (Grounded || airControllerIndex == -1)
            {
                // Ground is also the fallback when no air controller exists.
                SetActiveController(groundControllerIndex);
            }
            else
            {
                SetActiveController(airControllerIndex);
            }
        }

        /// <summary>
        /// Only the outgoing controller is notified, and only when the index actually changes; the
        /// incoming one gets no call.
        /// </summary>
        private void SetActiveController(int controllerIndex)
        {
            if (activeController != controllerIndex)
            {
                controllers[activeController].OnLoseControl();
                activeController = controllerIndex;
            }

        }

        /// <summary>
        /// Called at time 10 with downPassthroughTime 0.2, passthrough stays on until 10.2 or until
        /// Jump is released, whichever comes later.
        /// </summary>
        public void ActivateDownPassthrough()
        {
            downPasstroughTimer = Time.time + downPassthroughTime;
            passthroughJumpHeld = true;
        }

        public bool IsDownPassthroughActive()
        {
            return passthroughJumpHeld || downPasstroughTimer > Time.time;
        }


        /// <summary>
        /// Casts run horizontally in the direction of movement, then up unless falling fast, then
        /// gravity is applied, then down, then step and hill handling. Gravity sits between the up
        /// and down casts, so the down cast works with this frame's fall.
        /// </summary>
        private void DoCollisions(bool shouldDoPassthroughCollisions)
        {
            if (IsDownPassthroughActive())
            {
                shouldDoPassthroughCollisions = false;
            }
            
            bool collisionRequested = false;
            if (Velocity.x > 0)
            {
                collision.DoCollisions(RaycastDirection.Right, false, false, false);
            }
            else if (Velocity.x < 0)
            {
                collision.DoCollisions(RaycastDirection.Left, false, false, false);
            }


            // With speedToIgnoreCollision 5, a Velocity.y of -4 checks upward and -6 does not.
            if (Velocity.y > -speedToIgnoreCollision)
            {
                collisionRequested = true;
                collision.DoCollisions(RaycastDirection.Up, false, true, false);
            }

            ApplyGravity();

            // The second argument is true when rising or when passthrough collisions are off; the
            // last tells the down cast whether the up cast ran this frame.
            collision.DoCollisions(RaycastDirection.Down, Velocity.y > 0 || !shouldDoPassthroughCollisions, true, collisionRequested);

            if (Velocity.x > 0)
            {
                collision.DoStepCollision(RaycastDirection.Right);
            }
            else if (Velocity.x < 0)
            {
                collision.DoStepCollision(RaycastDirection.Left);
            }

            // Hill following runs only when not rising.
            if (Velocity.y <= 0)
            {
                collision.DownTheHill(!shouldDoPassthroughCollisions);
            }

            // RemoveFromInsideTerrain runs only for the object tagged Player.
            if (gameObject.CompareTag("Player"))
            {
                collision.RemoveFromInsideTerrain();
            }
        }

        public bool IsColliding(RaycastDirection direction, bool downPassthroughActive = false)
        {
            return collision.IsColliding(direction, downPassthroughActive);
        }

        /// <summary>
        ///  The differences are caculated based on where the grid is and all the even/odd numers
        ///  in it's width and height. Probably look funky, but it works.
        /// </summary>
        private void CalculateDifference()
        {
            // x: from the block position unity, get half its width, take the Floor from it.
            // if odd numbers, we remove 1 because floor would ignore the second part of the odd number
            Vector2 initialPosition = new Vector2(
                transform.position.x - ((this.Width % 2 == 0 ? this.Width / 2 : (this.Width - 1) / 2) * 0.5f) + 0.25f,
                transform.position.y + 0.25f);
            // Reduces to difference.x = floor(Width / 2) * 0.5 - 0.25 and difference.y = -0.25;
            // Width 4 gives 0.75, Width 3 gives 0.25 and Width 1 gives -0.25. The position cancels
            // out.
            this.difference.x = this.transform.position.x - (initialPosition.x);
            this.difference.y = this.transform.position.y - (initialPosition.y);
        }

        /// <summary>
        /// Converts the bottom-left corner, position minus Difference, to planet coordinates and
        /// moves one row up when the block there has an id above 0 whose item is not a platform;
        /// otherwise the row stays.
        /// </summary>
        public Vector2i GetStartCoordinates()
        {
            Vector2i entityCoords = Planet.Instance.GetPlanetCoordinates(transform.position - this.Difference);
            BlockID aboveBlock = Planet.Instance.GetBlock(entityCoords.x, entityCoords.y, false);
            if ((int)aboveBlock > 0 && !(ItemDatabase.Instance.items[(int)aboveBlock] as Block).platform)
            {
                entityCoords.y++;
            }
            return entityCoords;
        }

        protected virtual void SetGrounded()
        {
            // If we are using Collisions, we set the bool based on the Collision.Grounded property.
            if (controllers[activeController].ShouldDoCollisions)
            {
                Grounded = collision.Grounded;
            }
            // Otherwise we use the grounded defined by the controller.
            else
            {
                Grounded = controllers[activeController].Grounded;
            }

            // Uses the raw field, so the leeway never resets the timer; TimeSinceGrounded counts
            // from the last really grounded frame.
            if (this.grounded)
            {
                TimeSinceGrounded = 0;
            }
            else
            {
                TimeSinceGrounded += Time.deltaTime;
            }
        }

        /// <summary>
        /// Translates the position of the Entity taking collisions in account. Use this if you are setting velocity directly
        /// and need collisions. and is not already doing that internally.
        /// </summary>
        public virtual void Translate(float x, float y, bool applyYTransformsInWorldSpace = false)
        {
            // Moves only when some axis exceeds skinSize in magnitude, and then moves both axes;
            // with 0.01, (0.005, -0.02) moves and (0.005, 0.005) does not. The world-space option
            // moves y along world up first, then x along the local right.
            if (x > skinSize || y > skinSize || x < -skinSize || y < -skinSize)
            {
                if (applyYTransformsInWorldSpace)
                {
                    transform.Translate(0, y, 0, Space.World);
                    transform.Translate(x, 0, 0, Space.Self);
                }
                else
                {
                    transform.Translate(x, y, 0, Space.Self);
                }
            }
        }

        /// <summary>
        /// Only y is clamped, and only from below; x is unbounded.
        /// </summary>
        public virtual void AddVelocity(float x, float y)
        {
            Velocity = new Vector2(Velocity.x + x, Velocity.y + y);
            if (Velocity.y < terminalVelocity)
            {
                Velocity = new Vector2(Velocity.x, terminalVelocity);
            }
        }

        public virtual void SetVelocityX(float x)
        {
            Velocity = new Vector2(x, Velocity.y);
        }

        public virtual void SetVelocityY(float y)
        {
            Velocity = new Vector2(Velocity.x, y);
            if (Velocity.y < terminalVelocity)
            {
                Velocity = new Vector2(Velocity.x, terminalVelocity);
            }
        }

        /// <summary>
        /// Measures against the world coordinates BlockRaycast reports.
        /// </summary>
        public bool CheckAllowedDistance(int maxDistance)
        {
            return CheckAllowedDistance(maxDistance, BlockRaycast.GetWorldCoordinates());
        }

        public bool CheckAllowedDistance(int maxDistance, Vector2 worldPosition)
        {
            // Both points are floored to 0.5-unit cells and each axis must be strictly under
            // maxDistance; entity cell (4, 2), target cell (7, 2) and maxDistance 3 give 3 < 3, so
            // false.
            worldPosition.x = Mathf.Floor(worldPosition.x / 0.5f); //Planet.blockSizeFactor
            worldPosition.y = Mathf.Floor(worldPosition.y / 0.5f);

            // The entity side uses transform.position plus center.
            Vector2 playerCoordinate = transform.position + center;
            playerCoordinate.x = Mathf.Floor(playerCoordinate.x / 0.5f); //Planet.blockSizeFactor
            playerCoordinate.y = Mathf.Floor(playerCoordinate.y / 0.5f);


            Vector2 difference = new Vector2(Mathf.Abs(playerCoordinate.x - worldPosition.x), Mathf.Abs(playerCoordinate.y - worldPosition.y));
            if (difference.x < maxDistance && difference.y < maxDistance)
            {
                return true;
            }
            return false;
        }
    }
}
