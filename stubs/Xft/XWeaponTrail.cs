// Stand-in for Xft.XWeaponTrail (X-WeaponTrail): a weapon's trail effect; nothing is drawn.
using UnityEngine;

namespace Xft
{
	public class XWeaponTrail : MonoBehaviour
	{
		// Fades the trail out over fadeTime seconds: there is no trail to fade.
		public void StopSmoothly(float fadeTime)
		{
		}
	}
}
