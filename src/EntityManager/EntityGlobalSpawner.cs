/*
 * Once per second, despawns every non-permanent entity that has drifted too far from the player,
 * then, with a chance that depends on entity density, places one entity that suits the biome 60 to
 * 100 blocks to one side of the player. Spawn rolls a position, drops ground walkers onto the
 * terrain and searches upward for a gap that fits the entity. It then converts that block to a
 * world position and instantiates the prefab. lastPosition keeps the player's block position
 * between calls, so the side chosen for the next spawn follows the player's movement.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EntityManager{
	public class EntityGlobalSpawner : MonoBehaviour{
		public static int xMinSpawn = 60;
		public static int xMaxSpawn = 100;
		public static int yMinSpawn = 40;
		public static int yMaxSpawn = 60;
		public static int maxDensity = 6;
		private Vector2i lastPosition;
		List<Entity> toDespawn = new List<Entity>();
		
		void Start () {
			// SpawnUpdate runs first after 2 seconds, then every second.
			InvokeRepeating("SpawnUpdate", 2.0f, 1.0f);
		}
		
		private void SpawnUpdate(){
			if(toDespawn.Count > 0){
				toDespawn.Clear();
			}
			for(int i = 0; i < GameManager.Instance.Entities.Count; i++){
				// a permanent NPC stays with its chunk
				NPC npc = GameManager.Instance.Entities[i].GetComponent<NPC>();
				if(npc && npc.isPermanent){
					continue;
				}
				// The limits are 65 units horizontally and 45 vertically from the player. Entities
				// are gathered first and despawned in a separate loop.
				if(Mathf.Abs(GameManager.Instance.Entities[i].transform.position.x - GameManager.Instance.player.transform.position.x) > 65
							|| Mathf.Abs(GameManager.Instance.Entities[i].transform.position.y - GameManager.Instance.player.transform.position.y) > 45){
					toDespawn.Add(GameManager.Instance.Entities[i]);
				}
			}
			for(int i = 0; i < toDespawn.Count; i++){
				toDespawn[i].Despawn();
			}
			// With n as the normalized density, the chance is 0.1 + (1 - n) * 0.2, so n = 0.5
			// gives 0.2. Nothing spawns once density reaches maxDensity.
			if(GameManager.Instance.EntitiesDensity < maxDensity && Random.value < 0.1f + (1-Utils.Normalize(GameManager.Instance.EntitiesDensity,0,maxDensity))*0.2f){
				Spawn();
			}else{
				// lastPosition is refreshed only when no spawn is attempted, or after every
				// attempt fails. A successful spawn leaves it unchanged.
				lastPosition = GameManager.Instance.PlayerPlanetPosition();
			}
		}
				
		private void Spawn(){
			// attempts
			int attempts = 16;
			while(attempts > 0){
				attempts--;
				// get position
				Vector2i playerPos = GameManager.Instance.PlayerPlanetPosition();
				int xPos = Random.Range(xMinSpawn, xMaxSpawn+1);
				// If the player's x is lower than at lastPosition, the spawn goes on the left. If
				// x is unchanged, the side is a coin flip. Otherwise it goes on the right.
				if(playerPos.x < lastPosition.x || playerPos.x == lastPosition.x && Random.value < 0.5f){
					xPos *= -1;
				}
				// yPos is an offset of 0 to 60 above the player. yMinSpawn is not used here.
				int yPos = Random.Range(0, yMaxSpawn+1);
				
				xPos = playerPos.x + xPos;
				yPos = playerPos.y + yPos;
				// check if valid
				BiomeID biome = Planet.Instance.GetBiome(xPos, yPos);
				EntityData entityData = EntityToSpawn(biome);
				// When the biome roll picks nothing, the whole call ends without further attempts
				// and without updating lastPosition.
				if(entityData == null) return;
				// put on the surface if not flyer
				if(!entityData.flyer){
					BlockID block = BlockID.Air;
					// Walks down from the rolled height to the first non-air block. A None block
					// drops this attempt, and yPos++ then stands the entity on top of the block
					// found.
					while(block == BlockID.Air){
						yPos--;
						block = Planet.Instance.GetBlock(xPos,yPos);
					}
					if(block == BlockID.None) continue;
					yPos++;
					if(yPos - BiomeGeneration.SurfaceLayer(biome, xPos) > 6){
						continue;
					}
				}
				Vector2 point = FindNearSpawnPoint(xPos, yPos, entityData.width, entityData.height);
				if(point != Vector2.zero){
					// check if its still on the chunk area
					ChunkBlock cb = Planet.Instance.GetChunkBlock((int)point.x, (int)point.y);
					// Block indices are scaled by 0.5 to give world units. Dividing by 0.5 below
					// converts back to blocks for the 12-block limit above the surface.
					point = new Vector2(cb.chunk.transform.position.x + 0.5f*cb.x, cb.chunk.transform.position.y + 0.5f*cb.y);
					if(point.y / 0.5f - BiomeGeneration.SurfaceLayer(biome, xPos) > 12){
						continue;
					}
					Entity entity = Instantiate(entityData.prefab, point, Quaternion.identity);
					entity.entityData = entityData;
					return;
				}
			}
			lastPosition = GameManager.Instance.PlayerPlanetPosition();
		}
		
		public static Vector2 FindNearSpawnPoint(int x, int y, int width, int height){
			// Tries up to 10 rows upward from y. Vector2.zero means that no free row was found.
			for(int i = 0; i < 10; i++){
				if(CheckFree(x, y+i, width, height)){
					return new Vector2(x, y+i);
				}
			}
			return Vector2.zero;
		}
		
		public static bool CheckFree(int x, int y, int width, int height){
			for(int iy = y; iy <= y+height; iy++){
				// Width is halved with integer division, so width 3 checks columns x-1 to x+1.
				// Rows y to y+height are checked inclusively, and any block that is not zero fails
				// the check.
				for(int ix = x - width/2; ix <= x + width/2; ix++){
					if(Planet.Instance.GetBlock(ix, iy) != 0){
						return false;
					}
				}
			}
			return true;
		}
		
		public static EntityData EntityToSpawn(BiomeID biome){
			for(int i = 0; i < BiomeDatabase.Instance.biomes[biome].spawns.Count; i++){
				EntitySpawn spawn = BiomeDatabase.Instance.biomes[biome].spawns[i];
				// Each entry rolls on its own and the first success wins, so earlier entries are
				// favored. Two entries at 0.5 give 0.5, 0.25, and 0.25 for nothing.
				if(Random.value < spawn.daySpawnChance){
					return spawn.entity;
				}
			}
			return null;
		}
	}
}
