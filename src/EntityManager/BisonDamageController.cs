/*
 * Strong hits hurt the bison at any time; other hits hurt it only while its bisonAI is not
 * aggressive.
 */
using EntityManager;
using UnityEngine;

namespace EntityManager
{
    public class BisonDamageController : DamageController
    {
        public BisonAI bisonAI;
        public override bool WantsHurt(DamageInfo info)
        {
            if (info.HitPower == HitPower.Strong)
            {
                return true;
            }
            else if(!bisonAI.isAgressive)
            {
                return true;
            }
            return false;
        }
    }
}
