/*
 * Periodically spawns entities from a list near a world item, at spots outside the camera view.
 * Start schedules Spawn every spawnInterval seconds after a 2-second delay, except in the map
 * editor. Each Spawn checks the global density and this spawner's own population cap. It then
 * makes up to 16 attempts to pick an offset, ground it for non-flyers, and resolve a free spot
 * through EntityManager.EntityGlobalSpawner.FindNearSpawnPoint. The prefab is instantiated only
 * where IsVisible reports the spot is off screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EntityAttractorSpawner : Attractor
{
    public WorldItem worldItem;
    public float spawnInterval;
    public int maxEntities;
    public bool ignoreGlobalDensity;
    public List<EntityManager.EntityData> entitiesToSpawn;
    /// <summary>
    /// Extent used with IsVisible to test whether the spawner itself is on screen. Both components
    /// are truncated to int.
    /// </summary>
    public Vector2 size;

    protected override void Start()
    {
        base.Start();
        if (!SceneDefinitions.Instance.inMapEditor)
        {
            InvokeRepeating("Spawn", 2f, spawnInterval);
        }
    }

    public void Spawn()
    {
        if (!ignoreGlobalDensity && GameManager.Instance.EntitiesDensity > EntityManager.EntityGlobalSpawner.maxDensity) { return; }
        int entityCount = 0;
        for (int i = 0; i < GameManager.Instance.Entities.Count; i++)
        {
            // Counts live entities whose data matches any list entry. A data listed twice makes
            // each matching entity count twice.
            for (int j = 0; j < entitiesToSpawn.Count; j++) { if (entitiesToSpawn[j] == GameManager.Instance.Entities[i].entityData) { entityCount++; } }
        }
        if (entityCount >= maxEntities) { return; }
        int tries = 16;
        while (tries > 0)
        {
            tries--;
            int spawnX;
            int spawnY;
            // When the spawner is on screen, offsets range up to the global spawner's limits so
            // the entity can appear off screen. Random.Range with ints excludes the max, hence the
            // +1. Otherwise offsets stay within -2..2 horizontally and 0..2 up.
            if (IsVisible(transform.position.x, transform.position.y, (int)size.x, (int)size.y))
            {
                spawnX = UnityEngine.Random.Range(0, EntityManager.EntityGlobalSpawner.xMaxSpawn + 1);
                if (UnityEngine.Random.value < 0.5f) { spawnX *= -1; }
                spawnY = UnityEngine.Random.Range(0, EntityManager.EntityGlobalSpawner.yMaxSpawn + 1);
            }
            else
            {
                spawnX = UnityEngine.Random.Range(0, 3);
                if (UnityEngine.Random.value < 0.5f) { spawnX *= -1; }
                spawnY = UnityEngine.Random.Range(0, 3);
            }
            Vector2 planetCoordinate = Planet.Instance.GetPlanetCoordinates(worldItem.chunk, worldItem.x, worldItem.y);
            spawnX = (int)planetCoordinate.x + spawnX;
            spawnY = (int)planetCoordinate.y + spawnY;
            EntityManager.EntityData entityData = entitiesToSpawn[UnityEngine.Random.Range(0, entitiesToSpawn.Count)];
            // A missing list entry ends the whole call, not just this attempt.
            if (!entityData) { return; }
            if (!entityData.flyer)
            {
                BlockID blockID = default(BlockID);
                // Walks down until GetBlock returns a non-default value. BlockID.None abandons the
                // attempt; otherwise the entity stands on the cell above the hit.
                while (blockID == default(BlockID))
                {
                    spawnY--;
                    blockID = Planet.Instance.GetBlock(spawnX, spawnY, false);
                }
                if (blockID == BlockID.None) { continue; }
                spawnY++;
            }
            Vector2 spawnPoint = EntityManager.EntityGlobalSpawner.FindNearSpawnPoint(spawnX, spawnY, entityData.width, entityData.height);
            // Vector2.zero is the not-found result, which falls through to the next attempt.
            if (spawnPoint != Vector2.zero)
            {
                ChunkBlock chunkBlock = Planet.Instance.GetChunkBlock((int)spawnPoint.x, (int)spawnPoint.y);
                // Converts block coordinates to world space at 0.5 units per block from the chunk
                // origin.
                spawnPoint = new Vector2(chunkBlock.chunk.transform.position.x + chunkBlock.x * 0.5f, chunkBlock.chunk.transform.position.y + chunkBlock.y * 0.5f);
                // A point the player could see uses up this attempt.
                if (IsVisible(spawnPoint.x, spawnPoint.y, entityData.width, entityData.height)) { continue; }
                Instantiate(entityData.prefab, spawnPoint, Quaternion.identity);
                return;
            }
        }
    }

    private bool IsVisible(float x, float y, int width, int height)
    {
        // View bounds are padded by 5% of the viewport on each side.
        Vector2 viewMin = Camera.main.ViewportToWorldPoint(new Vector2(-0.05f, -0.05f));
        Vector2 viewMax = Camera.main.ViewportToWorldPoint(new Vector2(1.05f, 1.05f));
        // x is treated as the centre and y as the bottom. A width of 4 spans x±1, and a height of
        // 4 spans y to y+2.
        return x + width * 0.5f / 2f > viewMin.x && x - width * 0.5f / 2f < viewMax.x && y + height * 0.5f > viewMin.y && y < viewMax.y;
    }
}
