/*
 * Wraps one pooled effect: a Playground particle system, a Unity ParticleSystem or a
 * SpriteRenderer, chosen by type. Awake fetches only the component for that type, so type must be
 * set before Awake. Emit starts the effect and, for non-looping particle types, returns it to
 * ParticleManager after timeToDespawn. Stop only halts emission and never despawns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ParticlePlayground;

public class Particle : MonoBehaviour
{
	[HideInInspector]
	public Particle prefab;

	public enum ParticleType
	{
		PlaygroundParticles,
		ParticleSystem,
		SpriteRenderer
	}
	public ParticleType type;
	public float timeToDespawn;

	PlaygroundParticlesC playground;
	ParticleSystem partSystem;
	SpriteRenderer spriteRenderer;
	[HideInInspector]
	public WorldItem worldItem;
	
	void Awake()
	{
		switch(type)
		{
			case ParticleType.PlaygroundParticles:
				playground = GetComponent<PlaygroundParticlesC>();
				break;
			case ParticleType.ParticleSystem:
				partSystem = GetComponent<ParticleSystem>();
				break;
			case ParticleType.SpriteRenderer:
				spriteRenderer = GetComponent<SpriteRenderer>();
				break;
		}
	}

	public void Emit()
	{
		switch(type)
		{
			case ParticleType.PlaygroundParticles:
				playground.Emit(true);
				if(!playground.loop)
				{
					StartCoroutine(DoDespawn());
				}
				break;
			case ParticleType.ParticleSystem:
				// The emission module is a struct that refers back to its system, so setting
				// enabled on this copy changes the system itself.
				var emission = partSystem.emission;
				emission.enabled = true;
				if(!partSystem.loop)
				{
					StartCoroutine(DoDespawn());
				}
				break;
			case ParticleType.SpriteRenderer:
				// Sprites never schedule a despawn, so whatever spawned them must stop or return
				// them.
				spriteRenderer.enabled = true;
				break;
		}
	}

	public void Stop()
	{
		switch(type)
		{
			case ParticleType.PlaygroundParticles:
				playground.Emit(false);
				break;
			case ParticleType.ParticleSystem:
				var emission = partSystem.emission;
				emission.enabled = false;
				break;
			case ParticleType.SpriteRenderer:
				spriteRenderer.enabled = false;
				break;
		}
	}

	/// <summary>
	/// Hands the effect back to ParticleManager, then deactivates the object.
	/// </summary>
	IEnumerator DoDespawn()
	{
		yield return new WaitForSeconds(timeToDespawn);

		ParticleManager.Instance.Despawn(this);
		gameObject.SetActive(false);
	}
}
