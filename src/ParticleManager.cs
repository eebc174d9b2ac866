/*
 * Keeps one queue of reusable particles per prefab, so Spawn hands back a queued instance when one
 * exists and instantiates otherwise. Despawn parents the instance under this manager and queues it
 * under the prefab that Spawn recorded on it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so if several managers wake, the last one becomes the shared instance.
	/// </summary>
	private static ParticleManager instance;

	public static bool isActive => instance != null;

	public static ParticleManager Instance => instance;


	private Dictionary<Particle, Queue<Particle>> pool = new Dictionary<Particle, Queue<Particle>>();

	private void Awake()
	{
		instance = this;
	}

	public Particle Spawn(Particle prefab, Vector3 worldPosition)
	{
		Particle result;
		// A missing key and an empty queue both fall through to creating a new instance.
		if (pool.TryGetValue(prefab, out Queue<Particle> q) && q.Count > 0)
		{
			result = q.Dequeue();
			// A particle that ended was put away inactive
			result.gameObject.SetActive(true);
		}
		else
		{
			result = UnityEngine.Object.Instantiate(prefab);
			// Despawn looks the queue up by this value, so it must be set here.
			result.prefab = prefab;
		}
		// Only x and y come from the argument; the particle keeps its own z, so (3,4,9) with z 1
		// gives (3,4,1).
		result.transform.position = new Vector3(worldPosition.x, worldPosition.y, result.transform.position.z);
		return result;
	}

	public Particle Spawn(Particle prefab, Transform parent)
	{
		return Spawn(prefab, parent, Vector2.zero);
	}

	public Particle Spawn(Particle prefab, Transform parent, Vector2 offset)
	{
		Particle result;
		if (pool.TryGetValue(prefab, out Queue<Particle> q) && q.Count > 0)
		{
			result = q.Dequeue();
			result.gameObject.SetActive(true);
		}
		else
		{
			result = UnityEngine.Object.Instantiate(prefab);
			result.prefab = prefab;
		}
		result.transform.SetParent(parent);
		// Sets the local position after parenting, so the offset is relative to the parent.
		result.transform.localPosition = new Vector3(offset.x, offset.y, result.transform.localPosition.z);
		return result;
	}

	public void Despawn(Particle instance)
	{
		instance.transform.SetParent(base.transform);
		instance.transform.localPosition = new Vector3(0f, 0f, instance.transform.localPosition.z);
		// A prefab's queue is created on its first despawn.
		if (pool.TryGetValue(instance.prefab, out Queue<Particle> q))
		{
			q.Enqueue(instance);
		}
		else
		{
			q = new Queue<Particle>();
			q.Enqueue(instance);
			pool.Add(instance.prefab, q);
		}
	}
}
