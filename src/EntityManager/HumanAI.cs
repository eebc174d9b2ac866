/*
 * Drives an NPC by turning grid paths from a PathFinderRequest into frame-by-frame movement, jump
 * and attack inputs that BaseMobAI reads back through RunButton, MainHandButton and GetKey. FSM
 * runs a Wander or Agressive coroutine. Each one requests paths from the shared Pathfind object
 * and calls FollowPath once per frame. FollowPath advances pathIndex through the node list and
 * sets the inputs; GetContext, GetJumpTime and the reach tests read that same list and index.
 * pathIndex has to be reset to 1 (node 0 is where the path starts) whenever a new request is made.
 * Damage or BecomeAgressive stops all coroutines and restarts FSM in Agressive.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;


namespace EntityManager
{
    public class HumanAI : BaseMobAI
    {
        public enum State
        {
            Wander,
            Agressive,
            JobSchedule
        }


        public NPC npc;
        public short maxJumpHeight;
        /// <summary>
        /// Number of frames with little movement after which a path is abandoned and requested
        /// again. A fifth of it triggers a recovery jump.
        /// </summary>
        public int maxStuckFrames;

        [Tooltip("Max distance from the path goal to still allow it as reached.")]
        public float maxPositionError = 0.2f;

        public bool debugPath;

        float talkDelay;
        bool jump;
        bool run;
        bool backstep;
        bool mainHand;

        float time;
        /// <summary>
        /// Jump timing. newJumpTime is a pending hold length; FollowPath moves it into jumpTime,
        /// which counts down while the jump is held. jumpDelay postpones the press while walking,
        /// and jumpRecover limits stuck-recovery jumps to one per node.
        /// </summary>
        float jumpTime;
        float newJumpTime;
        float jumpDelay;
        bool lastJump;
        int jumpRecover;
        /// <summary>
        /// Index of the node currently being walked to. It starts at 1 because node 0 is the
        /// starting cell.
        /// </summary>
        int pathIndex = 1, stuckFrames;

        Vector3 oldPosition, lastTargetPosition;
        Vector2 prevDest, currentDest, nextDest;
        bool destOnGround, reachedX, reachedY;
        float backstepCooldown;
        float lastAttackTime;

        PathFinderRequest pathfind;

        State currentState;

        /// <summary>
        /// Created on first use, so that every reader shares one request object and its path.
        /// </summary>
        PathFinderRequest Pathfind
        {
            get
            {
                if (pathfind == null)
                {
                    pathfind = new PathFinderRequest();
                }
                return pathfind;
            }
        }

        public State CurrentState { get { return currentState; } }

        /// <summary>
        /// Clears only x, y and jump. run and mainHand are managed by Agressive.
        /// </summary>
        private void ResetInputs()
        {
            this.x = 0;
            this.y = 0;
            jump = false;
        }

        /// <summary>
        /// The first second of waiting comes before the state machine starts or any event handler
        /// is attached.
        /// </summary>
        IEnumerator Start()
        {
            yield return new WaitForSeconds(1); //Await for network instantiation
            currentState = State.Wander;
            StartCoroutine(this.FSM());


            this.entity.Damaged += this.OnDamaged;
            this.entity.Death += this.OnDeath;
            this.vision.PlayerOnSight += this.WhenSeePlayer;
        }

        /// <summary>
        /// Dispatches only Wander and Agressive. Each state coroutine returns once currentState has
        /// moved away from it.
        /// </summary>
        IEnumerator FSM()
        {
            while (true)
            {
                switch (currentState)
                {
                    case State.Wander:
                        yield return StartCoroutine(Wander());
                        break;
                    case State.Agressive:
                        yield return StartCoroutine(Agressive());
                        break;
                }

            }
        }

        /// <summary>
        /// Speaks a random localized line while wandering, at most once every 30 seconds.
        /// </summary>
        void WhenSeePlayer(object sender, System.EventArgs args)
        {
            if(currentState == State.Wander && Time.time > talkDelay)
            {
                talkDelay = Time.time + 30;
                npc.Speak(LanguageManager.Instance.GetLanguageString("ft" + Utils.RandomRange(2, 14)));
            }
        }

        /// <summary>
        /// Targets the player. A restart only happens when the NPC is not already aggressive, so
        /// calling this repeatedly does not interrupt an attack in progress.
        /// </summary>
        public void BecomeAgressive()
        {
            this.Target = GameManager.Instance.player.Entity;
            if (currentState != State.Agressive)
            {
                currentState = State.Agressive;
                StopAllCoroutines();
                StartCoroutine(this.FSM());
            }
        }

        /// <summary>
        /// Keeps picking random destinations and following the paths to them. After four failed
        /// requests, each further attempt first waits 5 s. A path counts only if it has at least
        /// two nodes.
        /// </summary>
        IEnumerator Wander()
        {
            while (currentState == State.Wander)
            {
                int pathCounter = 0;
                do
                {
                    if (pathCounter > 3)
                        yield return new WaitForSeconds(5);
                    Vector2i start = entity.GetStartCoordinates();
                    Vector2i end = RandomPlaceToGo(start);

                    // RandomPlaceToGo can return a block cell once its attempts run out, so this
                    // redraws one candidate per frame until it gets a free cell.
                    while (Planet.Instance.IsBlock(end))
                    {
                        yield return null;
                        end = RandomPlaceToGo(start);
                    }

                    pathIndex = 1;
                    stuckFrames = 0;

                    yield return null;

                    this.Pathfind.DoRequest(start, end, entity.Width, entity.Height, maxJumpHeight);

                    while (!this.Pathfind.isDone)
                    {
                        yield return new WaitForSeconds(0.2f);
                    }

                    pathCounter++;
                }
                while (Pathfind.path == null || Pathfind.path.Count < 2);

                // Precomputes the jump needed for the first segment (node 0 to node 1) before
                // following starts.
                newJumpTime = GetJumpTime();

                while (true)
                {
                    ResetInputs();

                    FollowPath();

                    // FollowPath clears the path after the last node, which triggers a 2–5 s rest
                    // before a new destination. Being stuck instead breaks out at once to get a
                    // new path.
                    if (Pathfind.path == null)
                    {
                        yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 5f));
                        break;
                    }

                    if (stuckFrames >= maxStuckFrames)
                    {
                        break;
                    }

                    yield return null;
                }

            }
        }

        /// <summary>
        /// Chases and attacks the current Target. The path is cleared first so that the first chase
        /// frame requests a fresh one. When Target becomes null, it returns to Wander and stops
        /// running.
        /// </summary>
        IEnumerator Agressive()
        {
            run = true;

            Pathfind.path = null;
            while (currentState == State.Agressive)
            {
                this.ResetInputs();
                mainHand = false;
                if (this.Target != null)
                {

                    float distance = Vector3.Distance(this.Target.TargetablePosition, this.entity.TargetablePosition);
                    float distanceToAttack;
                    // Attack reach is 3 units with a spear and 2 with any other melee weapon or
                    // with none.
                    if (this.npc.NpcData.meleeWeapon != null)
                    {
                        switch (this.npc.NpcData.meleeWeapon.weaponType)
                        {
                            case WeaponType.Spear:
                                distanceToAttack = 3;
                                break;
                            default:
                                distanceToAttack = 2;
                                break;
                        }
                    }
                    else
                    {
                        distanceToAttack = 2;
                    }
                    if (distance < distanceToAttack)
                    {
                        // Presses the attack for exactly one frame, which both MainHandButton and
                        // MainHandButtonDown report, then waits half a second before it can press
                        // again.
                        mainHand = true;
                        yield return null;
                        mainHand = false;
                        yield return new WaitForSeconds(0.5f);
                    }
                    else
                    {

                        // A new path is only requested after the previous request has finished. It
                        // is requested when there is no path, when the NPC is stuck, or when the
                        // target has moved more than 3 units since the last request was aimed.
                        if (Pathfind.isDone)
                        {
                            if (Pathfind.path == null || stuckFrames >= maxStuckFrames || Vector3.Distance(this.Target.TargetablePosition, lastTargetPosition) > 3)
                            {
                                lastTargetPosition = this.Target.TargetablePosition;
                                Vector2i start = this.entity.GetStartCoordinates();
                                Vector2i end = Planet.Instance.GetPlanetCoordinates(this.Target.TargetablePosition);

                                pathIndex = 1;
                                stuckFrames = 0;

                                this.Pathfind.DoRequest(start, end, this.entity.Width, this.entity.Height, maxJumpHeight);
                            }
                        }

                        if (Pathfind.path != null && Pathfind.path.Count > 1)
                        {
                            FollowPath();
                        }
                    }
                    yield return null;
                }
                else
                {
                    currentState = State.Wander;
                    run = false;
                }

            }
        }

        /// <summary>
        /// Sets this frame's inputs from the path. The loop repeats only through continue, after a
        /// node is passed, so several nodes can be consumed in one frame; otherwise it returns
        /// after one pass. Callers must ensure that Pathfind.path is non-null with pathIndex in
        /// range.
        /// </summary>
        void FollowPath()
        {
            while (true)
            {
                GetContext(out prevDest, out currentDest, out nextDest, out destOnGround, out reachedX, out reachedY);

                // entity.Difference converts the transform position into the position that path
                // nodes are measured against.
                Vector2 position = this.transform.position - entity.Difference;

                // When the node lies lower than the NPC by more than the tolerance and a platform
                // is 0.5 below, it presses down and jump together.
                if (position.y - currentDest.y > maxPositionError)
                {
                    if (Planet.Instance.IsPlatform(Planet.Instance.GetPlanetCoordinates(new Vector2(position.x, position.y - 0.5f))))
                    {
                        y = -1;
                        jump = true;
                    }
                }

                if (jumpDelay > 0)
                {
                    jumpDelay -= Time.deltaTime;
                }

                // Loads a pending jump only when none is in progress. When walking rather than
                // running, it waits 0.15 s before pressing.
                if (newJumpTime > 0 && jumpTime <= 0)
                {
                    jumpTime = newJumpTime;
                    newJumpTime = 0;
                    if (run == false)
                    {
                        jumpDelay = 0.15f;
                    }
                }

                if (jumpTime > 0 && jumpDelay <= 0)
                {
                    // The jump is held if it was held last frame, or if the NPC faces toward the
                    // node's x. jumpTime drains by deltaTime only while the jump is held, so a
                    // value of 0.15 is held for about 0.15 s of frames.
                    if (lastJump || (entity.LastFacedDirection > 0 && currentDest.x >= position.x || entity.LastFacedDirection < 0 && currentDest.x <= position.x))
                    {
                        jump = true;
                        jumpTime -= Time.deltaTime;
                    }
                }

                lastJump = jump;

                // Both axes reached: it moves to the next node and resets the recovery-jump
                // allowance. If that was the last node, it clears the path to signal that the path
                // is complete.
                if (reachedX && reachedY)
                {
                    pathIndex++;
                    jumpRecover = 0;
                    if (pathIndex >= Pathfind.path.Count)
                    {
                        Pathfind.path = null;
                        return;
                    }
                    else
                    {
                        newJumpTime = GetJumpTime();
                        continue;
                    }
                }
                if (!reachedX)
                {
                    if (currentDest.x - position.x > maxPositionError)
                    {
                        x = 1;
                    }
                    else if (position.x - currentDest.x > maxPositionError)
                    {
                        x = -1;
                    }
                }
                else
                {
                    // After x is reached on a descending segment, it steps left while the previous
                    // node has no block below it but its right neighbour does, and the NPC's right
                    // half is still past the node by more than the tolerance.
                    if (currentDest.y < prevDest.y && Planet.Instance.IsBlock(Pathfind.path[pathIndex - 1].x, Pathfind.path[pathIndex - 1].y - 1) == false
                        && Planet.Instance.IsBlock(Pathfind.path[pathIndex - 1].x + 1, Pathfind.path[pathIndex - 1].y - 1) && position.x + entity.Width * 0.5f - currentDest.x > maxPositionError)
                    {
                        x = -1;

                    }
                    else if (stuckFrames > 5)
                    {
                        // When stuck for more than 5 frames and facing away from the node, it
                        // steers back with the raw offset as an analog input. For example, a node
                        // 0.3 to the left gives x = -0.3.
                        if (entity.LastFacedDirection > 0 && currentDest.x < position.x || entity.LastFacedDirection < 0 && currentDest.x > position.x)
                        {
                            x = currentDest.x - position.x;
                        }
                    }

                }


                // When the next node changes column, it checks the column just beyond the leading
                // edge: planetPos.x + Width going right, or planetPos.x − 1 going left. The
                // stripeX value 0 means no check is done.
                Vector2i planetPos = Planet.Instance.GetPlanetCoordinates(position);
                int stripeX = 0;
                if (pathIndex + 1 < Pathfind.path.Count)
                {
                    if (Pathfind.path[pathIndex + 1].x != Pathfind.path[pathIndex].x)
                    {
                        if (Pathfind.path[pathIndex + 1].x > Pathfind.path[pathIndex].x)
                        {
                            stripeX = planetPos.x + entity.Width;
                        }
                        else
                        {
                            stripeX = planetPos.x - 1;
                        }
                    }
                }

                if (stripeX != 0)
                {

                    // With no ground in that column between the current row and the next node's
                    // row, it aims straight at the next node. If the NPC is already at the next
                    // node, measured against the current node, it skips the current node.
                    if (!Planet.Instance.AnyGroundInStripe(stripeX, planetPos.y, Pathfind.path[pathIndex + 1].y))
                    {

                        if (nextDest.x - position.x > maxPositionError)
                        {
                            x = 1;
                        }
                        else if (position.x - nextDest.x > maxPositionError)
                        {
                            x = -1;
                        }

                        if (ReachedNodeOnXAxis(position, currentDest, nextDest) && ReachedNodeOnYAxis(position, currentDest, nextDest))
                        {
                            pathIndex++;
                            continue;
                        }

                    }
                }

                // Counts frames during which the NPC stays within 0.1 of an anchor position on
                // both axes. The anchor only moves once the NPC leaves that box, so a slow drift
                // still counts as stuck until it goes 0.1 away.
                if (Mathf.Abs(this.transform.position.x - oldPosition.x) < 0.1f
                    && Mathf.Abs(this.transform.position.y - oldPosition.y) < 0.1f)
                {
                    stuckFrames++;
                }
                else
                {
                    stuckFrames = 0;
                    oldPosition = this.transform.position;
                }

                // For example, with maxStuckFrames = 50, after 10 still frames it schedules one
                // 0.5 s jump per node, provided no other jump is pending.
                if (jumpRecover < 1 && stuckFrames >= maxStuckFrames * 0.2f && newJumpTime <= 0)
                {
                    newJumpTime = 0.5f;
                    jumpRecover++;
                }
                return;
            }
        }

        /// <summary>
        /// Reads the previous, current and next node in world coordinates. nextDest repeats
        /// currentDest at the last node. It also reports whether any cell under the current node,
        /// across the entity's width, is ground, and whether each axis has been reached.
        /// </summary>
        public void GetContext(out Vector2 prevDest, out Vector2 currentDest, out Vector2 nextDest, out bool destOnGround, out bool reachedX, out bool reachedY)
        {
            prevDest = Planet.Instance.GetWorldCoordinates(Pathfind.path[pathIndex - 1]);
            try
            {
                currentDest = Planet.Instance.GetWorldCoordinates(Pathfind.path[pathIndex]);
            }
            catch (ArgumentOutOfRangeException)
            {
                Debug.LogError("Out of range pathindex: " + pathIndex + " count: " + Pathfind.path.Count);
                // Logs the bad index and count before rethrowing, so the failing state is visible
                // in the console.
                throw new ArgumentOutOfRangeException();
            }

            if (Pathfind.path.Count > pathIndex + 1)
            {
                nextDest = Planet.Instance.GetWorldCoordinates(Pathfind.path[pathIndex + 1]);
            }
            else
            {
                nextDest = currentDest;
            }
            destOnGround = false;
            int x;
            for (x = Pathfind.path[pathIndex].x; x < Pathfind.path[pathIndex].x + entity.Width; x++)
            {
                if (Planet.Instance.IsGround(x, Pathfind.path[pathIndex].y - 1))
                {
                    destOnGround = true;
                    break;
                }

            }

            Vector2 pathPosition = this.transform.position - entity.Difference;

            reachedX = ReachedNodeOnXAxis(pathPosition, prevDest, currentDest);
            reachedY = ReachedNodeOnYAxis(pathPosition, prevDest, currentDest);

            // A node that rests on ground is not counted as reached on y while the NPC is still
            // airborne, so pathIndex does not advance in mid-jump.
            if (destOnGround && !this.entity.Grounded)
            {
                reachedY = false;
            }
        }

        /// <summary>
        /// Reached if the NPC has passed the node in the direction of travel from the previous
        /// node, or is within maxPositionError. When both nodes share an x, both direction clauses
        /// hold, so a vertical segment always counts as reached on x.
        /// </summary>
        public bool ReachedNodeOnXAxis(Vector2 pathPosition, Vector2 prevDest, Vector2 currentDest)
        {
            return (prevDest.x <= currentDest.x && pathPosition.x >= currentDest.x
                || prevDest.x >= currentDest.x && pathPosition.x <= currentDest.x
                || Mathf.Abs(pathPosition.x - currentDest.x) <= maxPositionError);
        }

        /// <summary>
        /// Same test on y, with 1.5 times the tolerance. On a level segment, y always counts as
        /// reached.
        /// </summary>
        public bool ReachedNodeOnYAxis(Vector2 pathPosition, Vector2 prevDest, Vector2 currentDest)
        {
            return (prevDest.y <= currentDest.y && pathPosition.y >= currentDest.y
                || prevDest.y >= currentDest.y && pathPosition.y <= currentDest.y
                || Mathf.Abs(pathPosition.y - currentDest.y) <= maxPositionError * 1.5f);
        }

        /// <summary>
        /// Draws offsets of −60..59 in x and −10..49 in y, because the int Range excludes the
        /// maximum. Ten tries are shared across both loops; after they run out, a block cell can be
        /// returned. The outer loop rejects any point within one cell of the start on both axes.
        /// </summary>
        Vector2i RandomPlaceToGo(Vector2i start)
        {
            Vector2i end;
            int attempt = 10;
            do
            {
                do
                {
                    end = new Vector2i(start.x + UnityEngine.Random.Range(-60, 60), start.y + UnityEngine.Random.Range(-10, 50));
                    attempt--;
                } while (attempt > 0 && Planet.Instance.IsBlock(end.x, end.y));
            }
            while (Mathf.Abs(start.x - end.x) < 2 && Mathf.Abs(start.y - end.y) < 2);
            return end;
        }

        /// <summary>
        /// Returns how long to hold jump for the segment into pathIndex. It returns 0 unless that
        /// node is higher than the previous one, the node has no ground under it, and the NPC is
        /// grounded.
        /// </summary>
        float GetJumpTime()
        {
            float result = 0f;
            if (Pathfind.path[pathIndex].y > Pathfind.path[pathIndex - 1].y)
            {
                bool skipJump = true;
                if (!IsNodeAboveGround(pathIndex))
                {
                    skipJump = false;
                }
                // Walks t along consecutive rising nodes. It stops at a node with ground or a
                // platform under it, or, after the first three steps, at a step wider than 3
                // columns. The jump is then sized to the top of that climb.
                int t = pathIndex;
                while (t + 1 < Pathfind.path.Count && Pathfind.path[t + 1].y > Pathfind.path[t].y && (t == pathIndex || !Planet.Instance.IsGround(Pathfind.path[t].x, Pathfind.path[t].y - 1)) && (t - pathIndex <= 2 || Mathf.Abs(Pathfind.path[t + 1].x - Pathfind.path[t].x) <= 3) && (t == pathIndex || !Planet.Instance.IsPlatform(Pathfind.path[t].x, Pathfind.path[t].y - 1)))
                    t++;
                int yDistance = Pathfind.path[t].y - Planet.Instance.GetPlanetCoordinates(this.transform.position - entity.Difference).y;

                if (yDistance > 0 && entity.Grounded && skipJump == false)
                {
                    // For example, a climb whose top is 4 rows above the NPC's cell returns 0.1.
                    // Three rows return 0.1 if the climb spans at least 2 columns, else 0.03.
                    // Seven or more rows return 0.4.
                    switch (yDistance)
                    {
                        case 1:
                            return 0.01f;
                        case 2:
                            return 0.01f;
                        case 3:
                            if (Mathf.Abs(Pathfind.path[t].x - Pathfind.path[pathIndex].x) >= 2) return 0.1f;
                            return 0.03f;
                        case 4:
                            return 0.1f;
                        case 5:
                            return 0.15f;
                        case 6:
                            return 0.3f;
                        default:
                            return 0.4f;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True if any cell in the row below the node, across the entity's width, is ground.
        /// </summary>
        bool IsNodeAboveGround(int nodeIndex)
        {
            bool isAboveGround = false;
            for (int x = 0; x < entity.Width; x++)
            {
                if (Planet.Instance.IsGround(Pathfind.path[nodeIndex].x + x, Pathfind.path[nodeIndex].y - 1))
                {
                    isAboveGround = true;
                    break;
                }
            }
            return isAboveGround;
        }

        /// <summary>
        /// Targets the attacker. The first hit outside Agressive also speaks a localized line and
        /// restarts FSM in Agressive.
        /// </summary>
        private void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            this.Target = args.DamageInfo.Entity;
            if (currentState != State.Agressive)
            {
                npc.Speak(LanguageManager.Instance.GetLanguageString("ft1"));
                currentState = State.Agressive;
                StopAllCoroutines();
                StartCoroutine(this.FSM());
            }
        }

        /// <summary>
        /// StopAllCoroutines also stops any pending path-following, so no inputs are set after
        /// death.
        /// </summary>
        private void OnDeath(object sender, DamageInfoEventArgs args)
        {
            ResetInputs();
            StopAllCoroutines();

            
        }

        public override bool RunButton { get { return run; } }


        public override bool MainHandButton { get { return mainHand; } }
        public override bool MainHandButtonDown { get { return mainHand; } }

        /// <summary>
        /// Maps key names asked for by the base class onto flags. Unknown names read as not
        /// pressed.
        /// </summary>
        public override bool GetKey(string key)
        {
            switch (key)
            {
                case "Jump":
                    return jump;
                case "Backstep":
                    return backstep;
                default:
                    return false;
            }


        }

        /// <summary>
        /// When debugPath is set, draws the start cell, every node (the current target node in red)
        /// and lines joining consecutive nodes.
        /// </summary>
        void OnDrawGizmos()
        {
            if (!debugPath)
                return;

            if (this.Pathfind.path == null || this.Pathfind.path.Count <= 0)
                return;

            Vector2i previousDestination = this.Pathfind.path[0];

            Gizmos.color = new Color(0f, 1f, 0f);
            Gizmos.DrawWireCube(Planet.Instance.GetWorldCoordinates(this.Pathfind.start), new Vector3(0.15f, 0.15f));

            for (int i = 1; i < Pathfind.path.Count; i++)
            {
                Vector2i currentDestination = this.Pathfind.path[i];

                //Draw Destination Node
                if (i == this.pathIndex)
                    Gizmos.color = Color.red;
                else
                    Gizmos.color = new Color(0f, 1f, 0f);

                Gizmos.DrawWireCube(Planet.Instance.GetWorldCoordinates(currentDestination), new Vector3(0.15f, 0.15f));

                //Draw Lines between Nodes
                Gizmos.color = new Color(0, 0.8f, 0f);
                Gizmos.DrawLine(Planet.Instance.GetWorldCoordinates(previousDestination), Planet.Instance.GetWorldCoordinates(currentDestination));

                previousDestination = currentDestination;
            }
        }
    }
}
