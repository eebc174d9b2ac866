/*
 * Base component whose subclasses run a custom action given a damage range, an entity and a hit
 * power.
 */
using UnityEngine;

namespace EntityManager{
    public abstract class CustomActionEvent : MonoBehaviour {
        public abstract void CustomAction(int minDamage, int maxDamage, Entity entity, HitPower hitpower);
    }
}
