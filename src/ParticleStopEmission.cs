/*
 * After a delay, turns off emission on every particle system in this object and its children, then
 * destroys the object after a second delay, so live particles can fade out first.
 */
using System.Collections;
using UnityEngine;

public class ParticleStopEmission : MonoBehaviour
{
	private ParticleSystem[] particles;

	public float delayToStop = 1f;

	public float delayToDestroy = 1f;

	private void Start()
	{
		particles = GetComponentsInChildren<ParticleSystem>();
		StartCoroutine(StopParticle());
	}

	private IEnumerator StopParticle()
	{
		yield return new WaitForSeconds(delayToStop);
		for (int i = 0; i < particles.Length; i++)
		{
			// The module is a struct, but setting enabled on it still changes the particle system.
			ParticleSystem.EmissionModule emission = particles[i].emission;
			emission.enabled = false;
		}
		yield return new WaitForSeconds(delayToDestroy);
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
