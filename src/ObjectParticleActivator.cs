/*
 * Switches a group of objects, Playground particle emitters and lights on and off together. While
 * activated, it polls every 0.2 seconds and turns the group off if a light sits in water or
 * poison, and back on once it is dry. The active flag makes each switch act only when the state
 * actually changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ParticlePlayground;

public class ObjectParticleActivator : MonoBehaviour
{
	public List<GameObject> gameObjects;
	public List<PlaygroundParticlesC> particles;
	public List<IndependentLight> lights;

	bool active;

	/// <summary>
	/// Restarting the poll before the state check means calling Activate twice still leaves only
	/// one poll running.
	/// </summary>
	public void Activate()
	{
		StopAllCoroutines();
		StartCoroutine(CheckWater());

		if(!active)
		{
			active = true;
			for(int i = 0; i < gameObjects.Count; i++)
			{
				gameObjects[i].SetActive(true);
			}
			for(int i = 0; i < particles.Count; i++)
			{
				particles[i].Emit(true);
			}
			for(int i = 0; i < lights.Count; i++)
			{
				lights[i].Register();
			}
		}
	}

	/// <summary>
	/// Stops the poll, so once deactivated, water checks no longer turn the group back on.
	/// </summary>
	public void Deactivate()
	{
		StopAllCoroutines();

		if(active)
		{
			active = false;
			for(int i = 0; i < gameObjects.Count; i++)
			{
				gameObjects[i].SetActive(false);
			}
			for(int i = 0; i < particles.Count; i++)
			{
				particles[i].Emit(false);
			}
			for(int i = 0; i < lights.Count; i++)
			{
				lights[i].Unregister();
			}
		}
	}

	IEnumerator CheckWater()
	{
		while(true)
		{
			// Each light can flip the whole group, so with several lights the last one checked in
			// a pass decides the state. For example, a submerged first light followed by a dry
			// second light leaves the group on.
			for(int i = 0; i < lights.Count; ++i)
			{
				// Casting to Vector2 drops z before finding the chunk and cell under the light.
				var chunkBlock = GameManager.Instance.region.GetChunkBlock((Vector2)lights[i].transform.position);
				LiquidBlock liquid = GameManager.Instance.region.GetLiquid(chunkBlock.chunk, chunkBlock.x, chunkBlock.y);
				// Water or poison with mass above 10 counts as submerged. Any other liquid, or
				// mass of 10 or less, counts as dry.
				if((liquid.id == LiquidID.Water || liquid.id == LiquidID.Poison) && liquid.mass > 10f)
				{
					if(active)
					{
						active = false;
						for(int j = 0; j < gameObjects.Count; j++)
						{
							gameObjects[j].SetActive(false);
						}
						for(int j = 0; j < particles.Count; j++)
						{
							particles[j].Emit(false);
						}
						for(int j = 0; j < lights.Count; j++)
						{
							lights[j].Unregister();
						}
					}
				}
				else
				{
					if(!active)
					{
						active = true;
						for(int j = 0; j < gameObjects.Count; j++)
						{
							gameObjects[j].SetActive(true);
						}
						for(int j = 0; j < particles.Count; j++)
						{
							particles[j].Emit(true);
						}
						for(int j = 0; j < lights.Count; j++)
						{
							lights[j].Register();
						}
					}
				}
			}

			yield return new WaitForSeconds(.2f);
		}
	}
}
