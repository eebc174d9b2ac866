/*
 * Decides whether a hit interrupts the mammoth: always when it is not aggressive, never during an
 * attack, always for strong hits, and for weak hits only by the configured chance.
 */
using UnityEngine;

namespace EntityManager
{
	public class MammothDamageController : DamageController
	{
		public MammothAI mammothAI;

		public override bool WantsHurt(DamageInfo info)
		{
			if (!mammothAI.IsAgressive)
			{
				return true;
			}

			if (entity.ActiveController is MammothAttackController)
			{
				return false;
			}

			if (info.HitPower == HitPower.Strong)
			{
				return true;
			}

			if (hurtWeakAttacks && Random.value < hurtWeakPorcentage)
			{
				return true;
			}

			return false;
		}
	}
}
