/*
 * Plays a list of Playground particle systems one after another, each facing left or right by the
 * sign of direction. The active flag makes Activate ignore further calls until the whole sequence
 * has finished.
 */
using System.Collections;
using System.Collections.Generic;
using ParticlePlayground;
using UnityEngine;

public class ParticlesDelayActivator : MonoBehaviour
{
	public List<PlaygroundParticlesC> particles;

	public float initialDelay;

	public float delay;

	private bool active = false;

	public void Activate(int direction)
	{
		if (!active)
		{
			active = true;
			StartCoroutine(DoActivate(direction));
		}
	}

	private IEnumerator DoActivate(int direction)
	{
		yield return new WaitForSeconds(initialDelay);
		for (int i = 0; i < particles.Count; i++)
		{
			PlaygroundParticlesC particle = particles[i];
			// Flips x so the system sits on the side matching the direction; direction 0 keeps its
			// position and, below, faces yaw 0 like a positive direction.
			if ((direction < 0 && particle.transform.localPosition.x > 0f) || (direction > 0 && particle.transform.localPosition.x < 0f))
			{
				particle.transform.localPosition = new Vector3(particle.transform.localPosition.x * -1f, particle.transform.localPosition.y, particle.transform.localPosition.z);
			}
			particle.transform.localEulerAngles = new Vector3(0f, direction < 0 ? 180 : 0, 0f);
			particle.Emit(true);
			yield return new WaitForSeconds(delay);
		}
		// Cleared only after the last system emits, so Activate works again from here.
		active = false;
	}
}
