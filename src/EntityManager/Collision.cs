/*
 * Resolves an entity's movement against the level by casting four groups of EntityRaycast probes
 * (head, feet, right side, left side) and moving the entity so the nearest hit probe's world end
 * rests on the surface. Init hands the owning Entity to every probe and must run before any cast.
 * DoCollisions handles one direction at a time: it zeroes that velocity axis and translates the
 * entity. IsColliding runs the same casts without moving anything. Crouch, Uncrouch and
 * FlipColliders reshape or mirror the probes in place, sharing the crouched flag, and
 * RemoveFromInsideTerrain pushes the entity out of a solid block.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace EntityManager{
    /// <summary>
    /// Unity adds an Entity component to the same GameObject if one is missing; Init still receives
    /// the entity explicitly.
    /// </summary>
    [RequireComponent(typeof(Entity))]
    public class 
        Collision : MonoBehaviour 
    {
        #region Customizable Variables
        /// <summary>
        /// Layers every probe casts against, whatever the direction.
        /// </summary>
        public LayerMask collisionLayers;
        /// <summary>
        /// Only downward feet casts add these layers, so the entity can land on them while side and
        /// head probes pass through.
        /// </summary>
        public LayerMask passthroughLayers;
        /// <summary>
        /// Downward casts include these layers only while downPassthroughActive is false.
        /// </summary>
        public LayerMask downPassthroughLayers;
        /// <summary>
        /// Init copies this into each feet probe's verticalMinLength, so later changes take effect
        /// only when Init runs again.
        /// </summary>
        public float verticalMinFeetLength = 0.42f;
        /// <summary>
        /// Passed as the second argument to each feet probe's Raycast in DownTheHill.
        /// </summary>
        public float downTheHill;
        #endregion

        #region Other Variables
        /// <summary>
        /// Guards Crouch and Uncrouch, so that two Crouch calls in a row shrink the probes only
        /// once.
        /// </summary>
        private bool crouched;
        /// <summary>
        /// SerializeField lets Unity serialize these private lists so they can be filled in the
        /// Inspector; the public setters let FlipColliders swap left and right.
        /// </summary>
        [SerializeField] private List<EntityRaycast> headColliders = new List<EntityRaycast>();
        [SerializeField] private List<EntityRaycast> feetColliders = new List<EntityRaycast>();
        [SerializeField] private List<EntityRaycast> rightColliders = new List<EntityRaycast>();
        [SerializeField] private List<EntityRaycast> leftColliders = new List<EntityRaycast>();
        /// <summary>
        /// Target of every velocity change and translation; it is set by Init or by the Entity
        /// setter.
        /// </summary>
        private Entity entity;
        #endregion

        public List<EntityRaycast> HeadColliders{
            get{ return headColliders; }
            set{ headColliders = value; }
        }

        public List<EntityRaycast> FeetColliders{
            get{ return feetColliders; }
            set{ feetColliders = value; }
        }

        public List<EntityRaycast> RightColliders{
            get{ return rightColliders; }
            set{ rightColliders = value; }
        }

        public List<EntityRaycast> LeftColliders{
            get{ return leftColliders; }
            set{ leftColliders = value; }
        }

        public Entity Entity {
            get{ return entity; }
            set{ entity = value; }
        }

        /// <summary>
        /// Gives every probe the owning entity. Feet probes also get the minimum vertical length.
        /// </summary>
        public void Init(Entity entity){
            this.entity = entity;

            for (int i = 0; i < HeadColliders.Count; i ++){
                HeadColliders[i].Entity = entity;
            }

            for (int i = 0; i < FeetColliders.Count; i ++){
                FeetColliders[i].Entity = entity;
                FeetColliders[i].verticalMinLength = verticalMinFeetLength;
            }

            for (int i = 0; i < LeftColliders.Count; i ++){
                LeftColliders[i].Entity = entity;
            }

            for (int i = 0; i < RightColliders.Count; i ++){
                RightColliders[i].Entity = entity;
            }
        }

        #region Grounded
        /// <summary>
        /// Cleared at the start of each downward DoCollisions pass and set true when a feet hit is
        /// resolved there or in DownTheHill; nothing else changes it.
        /// </summary>
        private bool grounded;
        public bool Grounded {
            get { return grounded;}
            private set { grounded = value; }
        }
        #endregion

        /// <summary>
        /// Scales only the y of side and head probe ends by 0.65, leaving feet probes unchanged.
        /// For example, an end y of 1.0 becomes 0.65.
        /// </summary>
        public void Crouch(){
            if (!crouched){
                for (int i = 0; i < LeftColliders.Count; i ++){
                    LeftColliders[i].End = new Vector2(LeftColliders[i].End.x, LeftColliders[i].End.y * 0.65F); 
                }
                for (int i = 0; i < RightColliders.Count; i ++){
                    RightColliders[i].End = new Vector2(RightColliders[i].End.x, RightColliders[i].End.y * 0.65F); 
                }
                for (int i = 0; i < HeadColliders.Count; i ++){
                    HeadColliders[i].End = new Vector2(HeadColliders[i].End.x, HeadColliders[i].End.y * 0.65F); 
                }
                crouched = true;
            }
        }

        /// <summary>
        /// 1.538… is 1/0.65, so an end y of 0.65 returns to 1.0 within float rounding.
        /// </summary>
        public void Uncrouch(){
            if (crouched){
                for (int i = 0; i < LeftColliders.Count; i ++){
                    LeftColliders[i].End = new Vector2(LeftColliders[i].End.x, LeftColliders[i].End.y * 1.5384615384615384615384615384615F); 
                }
                for (int i = 0; i < RightColliders.Count; i ++){
                    RightColliders[i].End = new Vector2(RightColliders[i].End.x, RightColliders[i].End.y * 1.5384615384615384615384615384615F); 
                }
                for (int i = 0; i < HeadColliders.Count; i ++){
                    HeadColliders[i].End = new Vector2(HeadColliders[i].End.x, HeadColliders[i].End.y * 1.5384615384615384615384615384615F); 
                }
                crouched = false;
            }
        }

        /// <summary>
        /// Mirrors the probes horizontally. Every end x is negated and side probes toggle their
        /// Direction; the lists are then swapped so RightColliders again holds the right-pointing
        /// probes. For example, a right probe with End (0.4, 0.5) becomes a Left probe with End
        /// (-0.4, 0.5) in LeftColliders.
        /// </summary>
        public void FlipColliders(){
            for (int i = 0; i < LeftColliders.Count; i ++){
                EntityRaycast col = LeftColliders[i];
                col.Direction = col.Direction == RaycastDirection.Left ? RaycastDirection.Right : RaycastDirection.Left;
                col.End = new Vector2(col.End.x * -1, col.End.y);
            }
            for (int i = 0; i < RightColliders.Count; i ++){
                EntityRaycast col = RightColliders[i];
                col.Direction = col.Direction == RaycastDirection.Left ? RaycastDirection.Right : RaycastDirection.Left;
                col.End = new Vector2(col.End.x * -1, col.End.y);
            }
            for (int i = 0; i < HeadColliders.Count; i ++){
                EntityRaycast col = HeadColliders[i];
                col.End = new Vector2(col.End.x * -1, col.End.y);
            }
            for (int i = 0; i < FeetColliders.Count; i ++){
                EntityRaycast col = FeetColliders[i];
                col.End = new Vector2(col.End.x * -1, col.End.y);
            }
            // The swap must come after mirroring, because each loop above walks the list under its
            // old name.
            List<EntityRaycast> temp = LeftColliders;
            LeftColliders = RightColliders;
            RightColliders = temp;
        }

        /// <summary>
        /// Performs all collisions in a direction
        /// </summary>
        /// <returns><c>true</c>, if collision was done, <c>false</c> otherwise.</returns>
        /// <param name="direction">Direction.</param>
        /// <param name="downPassthroughActive">Whether or not downPassthrough is active, controls if it's allowed to collide with 'downPassthrough' blocks.</param>
        public bool DoCollisions(RaycastDirection direction, bool downPassthroughActive = false, bool includeStep = true, bool recheckUp = false){
            // Returns true only when a hit was resolved. A miss returns false, as does any
            // direction other than the four handled here.
            EntityRaycast closestCollider = null;
            bool hitSomething = false;

            // Horizontal (Side) Colliders
            if (direction == RaycastDirection.Right || direction == RaycastDirection.Left){
                // Index 0 of each side list is the probe DoStepCollision casts on its own;
                // includeStep false leaves it out here.
                for (int i = includeStep ? 0 : 1; i < (direction == RaycastDirection.Right ? rightColliders.Count : leftColliders.Count); i ++){
                    EntityRaycast col;
                    
                    if (direction == RaycastDirection.Right){
                        col = rightColliders[i];
                    } else {
                        col = leftColliders[i];
                    }

                    if (col.Raycast(collisionLayers.value)){
                        if (!hitSomething){
                            hitSomething = true;
                            closestCollider = col;
                        } else {
                            // Keeps the hit horizontally nearest the transform position; on a tie
                            // the earlier probe stays.
                            float currentDistance = Mathf.Abs(col.lastHit.point.x - transform.position.x);
                            float closestDistance = Mathf.Abs(closestCollider.lastHit.point.x - transform.position.x);

                            if (currentDistance < closestDistance){
                                closestCollider = col;
                            }
                        }
                    }
                }

                if (hitSomething){
                    // Apply stuff
                    Entity.SetVelocityX(0);
                    // Moves by hit x minus probe end x. For example, an end at 5.3 and a hit at
                    // 5.0 shift the entity by -0.3.
                    Entity.Translate((closestCollider.lastHit.point.x - closestCollider.WorldEnd.x), 0);

                    return true;
                }
            } else if (direction == RaycastDirection.Down){
                // Reset first, so a pass that finds no usable ground reads as airborne.
                Grounded = false;
                
                // Feet Colliders
                for (int i = 0; i < feetColliders.Count; i ++){
                    EntityRaycast col = feetColliders[i];

                    if (col.RaycastAll(collisionLayers.value | (downPassthroughActive ? passthroughLayers.value : passthroughLayers.value | downPassthroughLayers.value))){
                        // Sort 
                        col.lastHits = col.lastHits.OrderByDescending( r => r.point.y ).ToArray();

                        int index = 0;
                        bool found = false;
                        // Walks the hits from the top down until it finds the first usable one.
                        // The body runs before the length test, so index 0 is read whenever
                        // RaycastAll returned true.
                        do {
                            col.lastHit = col.lastHits[index];

                            // Hits on the "Down Passthrough" layer are usable only under the
                            // conditions below; every other hit is accepted at once.
                            if (col.lastHit.collider.gameObject.layer == LayerMask.NameToLayer("Down Passthrough")){
                                if (col.lastHit.collider.transform.localEulerAngles == Vector3.zero){
                                    // Samples 0.01 below the hit, so the coordinate falls in the
                                    // block under the surface. It then converts that block's y
                                    // with the same factor and offset into a height to compare
                                    // against.
                                    float blockY = Planet.Instance.GetPlanetCoordinates(new Vector2(col.lastHit.point.x, col.lastHit.point.y - 0.01F)).y * 0.5F + 0.45F;

                                    // The block is accepted only if the entity was above it last
                                    // frame, so it can be landed on from above but not snapped
                                    // onto from below.
                                    if (entity.lastFramePosition.y > blockY){
                                        found = true;
                                        break;
                                    }
                                } else {
                                    // Take rotation into account
                                    if (col.lastHit.collider.OverlapPoint(new Vector2(col.WorldEnd.x, col.PositionWorldEnd(entity.lastFramePosition).y))){
                                        found = true;
                                        break;
                                    }
                                }
                            } else {
                                found = true;
                                break;
                            }

                            index ++;
                        } while (index < col.lastHits.Length);

                        // If no hit was usable, lastHit holds the last entry examined, but the
                        // probe is not counted.
                        if (found){

                            if (!hitSomething){
                                hitSomething = true;
                                closestCollider = col;
                            } else {
                                // Among feet probes, the highest accepted hit wins.
                                if (col.lastHit.point.y > closestCollider.lastHit.point.y){
                                    closestCollider = col;
                                }
                            }
                        }
                    }
                    
                }
                
                // Do collisions
                if (hitSomething){
                    Grounded = true;
                    Entity.SetVelocityY(0);
                    // Moves up by hit y minus probe end y, so the probe end sits on the surface.
                    Entity.Translate(0, (closestCollider.lastHit.point.y - closestCollider.WorldEnd.y));

                    // Extra
                    // Check for movement
                    if (Mathf.Abs(transform.position.y - entity.lastFramePosition.y) < entity.skinSize){
                        transform.position = new Vector3(transform.position.x, entity.lastFramePosition.y, transform.position.z);
                    }
                    
                    // After landing, any head probe hit puts the whole position back to last
                    // frame's, undoing horizontal movement too. Grounded stays true and vertical
                    // velocity stays zero.
                    if (recheckUp){
                        for (int i = 0; i < headColliders.Count; i ++){
                            if (headColliders[i].Raycast(collisionLayers.value)){
                                transform.position = entity.lastFramePosition;
                            }
                        }
                    }

                    return true;
                }
            } else 
            // Head Colliders
            if (direction == RaycastDirection.Up){
                for (int i = 0; i < headColliders.Count; i ++){
                    EntityRaycast col = headColliders[i];
                    
                    if (col.Raycast(collisionLayers.value)){
                        if (!hitSomething){
                            hitSomething = true;
                            closestCollider = col;
                        } else {
                            // Keeps the hit vertically nearest the transform position.
                            float currentDistance = Mathf.Abs(col.lastHit.point.y - transform.position.y);
                            float closestDistance = Mathf.Abs(closestCollider.lastHit.point.y - transform.position.y);

                            if (currentDistance < closestDistance){
                                closestCollider = col;
                            }
                        }
                    }
                }

                if (hitSomething){
                    // Apply stuff
                    Entity.SetVelocityY(0);
                    // Hit y minus probe end y is negative when the probe end overshoots the
                    // ceiling, so the entity moves down.
                    Entity.Translate(0, (closestCollider.lastHit.point.y - closestCollider.WorldEnd.y));

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns at once if the cell half a unit above the position is empty (ID 0 or below) or a
        /// platform block. Otherwise it searches square rings of growing radius around the entity's
        /// cell and moves the entity to the first empty or platform cell. If none turns up within
        /// 1000 rings, the position is left unchanged.
        /// </summary>
        public void RemoveFromInsideTerrain(){
            BlockID insideBlockID = Planet.Instance.GetBlock(Planet.Instance.GetPlanetCoordinates(new Vector2(transform.position.x, transform.position.y + 0.5F)));
            if (insideBlockID <= 0 || ((Block)ItemDatabase.Instance.items[(int)insideBlockID]).platform)
                return;

            int rangeX = 1;
            int rangeY = 1;

            Vector2i playerCoord = Planet.Instance.GetPlanetCoordinates(transform.position);

            int x = 0;
            int y = 1;

            // Each pass checks one ring of radius rangeX, then widens it by one.
            for (int i = 0; i < 1000; i ++){
                y = rangeY;

                BlockID b = BlockID.None;
                bool platform = false;

                // Top edge, left to right. Each edge stops one short of its end corner, which the
                // next edge starts on. Ring 1 therefore visits (-1,1), (0,1), (1,1), (1,0),
                // (1,-1), (0,-1), (-1,-1), (-1,0): all eight neighbours, each once.
                for (x = -rangeX; x < rangeX; x ++){
                    b = Planet.Instance.GetBlock(playerCoord.x + x, playerCoord.y + y);
                    if (b > 0)
                        platform = ((Block)ItemDatabase.Instance.items[(int)b]).platform;
                    if (b == 0 || platform){
                        transform.position = Planet.Instance.GetWorldCoordinates(playerCoord.x + x, playerCoord.y + y);
                        return;
                    }
                }

                x = rangeX;

                // Right edge, top to bottom.
                for (y = rangeY; y > -rangeY; y --){
                    b = Planet.Instance.GetBlock(playerCoord.x + x, playerCoord.y + y);
                    if (b > 0)
                        platform = ((Block)ItemDatabase.Instance.items[(int)b]).platform;
                    if (b == 0 || platform){
                        transform.position = Planet.Instance.GetWorldCoordinates(playerCoord.x + x, playerCoord.y + y);
                        return;
                    }
                }

                y = -rangeY;

                // Bottom edge, right to left.
                for (x = rangeX; x > -rangeX; x --){
                    b = Planet.Instance.GetBlock(playerCoord.x + x, playerCoord.y + y);
                    if (b > 0)
                        platform = ((Block)ItemDatabase.Instance.items[(int)b]).platform;
                    if (b == 0 || platform){
                        transform.position = Planet.Instance.GetWorldCoordinates(playerCoord.x + x, playerCoord.y + y);
                        return;
                    }
                }

                x = -rangeX;

                // Left edge, bottom to top.
                for (y = -rangeY; y < rangeY; y ++){
                    b = Planet.Instance.GetBlock(playerCoord.x + x, playerCoord.y + y);
                    if (b > 0)
                        platform = ((Block)ItemDatabase.Instance.items[(int)b]).platform;
                    if (b == 0 || platform){
                        transform.position = Planet.Instance.GetWorldCoordinates(playerCoord.x + x, playerCoord.y + y);
                        return;
                    }
                }

                rangeX ++;
                rangeY ++;
            }
        }

        /// <summary>
        /// Uses the same probes and layer masks as DoCollisions but returns on the first hit,
        /// without moving the entity or touching Grounded. It always includes the step probe.
        /// Downward checks use a single Raycast, so the last-frame test for "Down Passthrough"
        /// blocks is not applied.
        /// </summary>
        public bool IsColliding(RaycastDirection direction, bool downPassthroughActive = false){
            if (direction == RaycastDirection.Right || direction == RaycastDirection.Left){
                for (int i = 0; i < (direction == RaycastDirection.Right ? rightColliders.Count : leftColliders.Count); i ++){
                    EntityRaycast col;

                    if (direction == RaycastDirection.Right){
                        col = rightColliders[i];
                    } else {
                        col = leftColliders[i];
                    }

                    if (col.Raycast(collisionLayers.value)){
                        return true;
                    }
                }
            } 

            // A plain if rather than else-if; since direction holds one value, at most one branch
            // ever runs.
            if (direction == RaycastDirection.Down){
                for (int i = 0; i < feetColliders.Count; i ++){
                    EntityRaycast col = feetColliders[i];

                    if (col.Raycast(collisionLayers.value | (downPassthroughActive ? passthroughLayers.value : passthroughLayers.value | downPassthroughLayers.value))){
                        return true;
                    }
                }
            } else 
            if (direction == RaycastDirection.Up){
                for (int i = 0; i < headColliders.Count; i ++){
                    EntityRaycast col = headColliders[i];
                    
                    if (col.Raycast(collisionLayers.value)){
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Used to make sure the player doesn't hit the step ray in the air
        /// </summary>
        public void DoStepCollision(RaycastDirection direction){
            // Casts only probe 0 of the side list, so that list needs at least one probe. A hit
            // gets the same stop-and-align as DoCollisions.
            if (direction == RaycastDirection.Left || direction == RaycastDirection.Right){
                EntityRaycast col = direction == RaycastDirection.Right ? rightColliders[0] : leftColliders[0];

                if (col.Raycast(collisionLayers.value)){
                    Entity.SetVelocityX(0);
                    Entity.Translate((col.lastHit.point.x - col.WorldEnd.x), 0);
                }
            }
        }

        /// <summary>
        /// Keeps a grounded entity on a descending slope by snapping it down to the highest feet
        /// hit within the downTheHill cast. Any flat hit above a probe's end, or any sloped hit
        /// outside the accepted angle, aborts the whole call without moving anything.
        /// </summary>
        public void DownTheHill(bool downPassthroughActive = false){
            EntityRaycast closestCollider = null;
            bool hitSomething = false;
            
            // Feet Colliders
            for (int i = 0; i < feetColliders.Count; i ++){
                EntityRaycast col = feetColliders[i];
                
                if (col.Raycast(collisionLayers.value | (downPassthroughActive ? passthroughLayers.value : passthroughLayers.value | downPassthroughLayers.value), downTheHill)){
                    // On a 45° slope the normal is 135° from down, inside the 130–140 window
                    // checked below.
                    float angleNormal = Vector3.Angle(col.lastHit.normal, Vector3.down);

                    // A flat hit below the probe end stays a candidate, but the final test will
                    // not snap to it if it ends up highest.
                    if (col.lastHit.normal == Vector2.up){
                        if (col.lastHit.point.y > col.WorldEnd.y){
                            return;
                        }
                    } else if (angleNormal < 130 || angleNormal > 140){
                        return;
                    }
                    
                    if (!hitSomething){
                        hitSomething = true;
                        closestCollider = col;
                    } else {
                        if (col.lastHit.point.y > closestCollider.lastHit.point.y){
                            closestCollider = col;
                        }
                    }
                }
            }
            
            // Do collisions
            if (hitSomething && closestCollider.lastHit.normal != Vector2.up){
                Grounded = true;
                Entity.SetVelocityY(0);
                Entity.Translate(0, (closestCollider.lastHit.point.y - closestCollider.WorldEnd.y));
            }
        }
    }
}
