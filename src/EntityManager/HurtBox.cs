/*
 * Receives hits for an Entity by playing the hit sound, shaking the camera and forwarding the
 * damage, and hides its GameObject from the entity's death until it respawns.
 */
using UnityEngine;

namespace EntityManager
{
	public class HurtBox : MonoBehaviour
	{
		public Entity entity;
		public bool spawnBlood;

		void Start()
		{
			entity.Death += OnDeath;
			entity.Respawn += OnRespawn;
		}

		void OnRespawn(object sender, System.EventArgs args)
		{
			gameObject.SetActive(true);
		}

		public void Hit(DamageInfo info)
		{
			if (info.Sound)
			{
				AudioManager.Instance.Spawn(info.Sound, entity.transform).Play();
			}
			GameManager.Instance.CamTrack.Shake(0.1f, 0.1f);
			entity.Damage(info);
		}

		void OnDeath(object sender, DamageInfoEventArgs args)
		{
			gameObject.SetActive(false);
		}
	}
}
