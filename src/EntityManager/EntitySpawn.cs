/*
 * Pairs an entity type with day and night spawn chances in the range 0 to 1.
 */
using UnityEngine;

namespace EntityManager{
	[System.Serializable]
	public class EntitySpawn{
		public EntityData entity;
		[Range(0f, 1f)] public float daySpawnChance;
		[Range(0f, 1f)] public float nightSpawnChance;
	}
}
