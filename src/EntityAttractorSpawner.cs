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
        int num = 0;
        for (int i = 0; i < GameManager.Instance.Entities.Count; i++)
        {
            for (int j = 0; j < entitiesToSpawn.Count; j++) { if (entitiesToSpawn[j] == GameManager.Instance.Entities[i].entityData) { num++; } }
        }
        if (num >= maxEntities) { return; }
        int num2 = 16;
        while (num2 > 0)
        {
            num2--;
            int num3;
            int num4;
            if (IsVisible(transform.position.x, transform.position.y, (int)size.x, (int)size.y))
            {
                num3 = UnityEngine.Random.Range(0, EntityManager.EntityGlobalSpawner.xMaxSpawn + 1);
                if (UnityEngine.Random.value < 0.5f) { num3 *= -1; }
                num4 = UnityEngine.Random.Range(0, EntityManager.EntityGlobalSpawner.yMaxSpawn + 1);
            }
            else
            {
                num3 = UnityEngine.Random.Range(0, 3);
                if (UnityEngine.Random.value < 0.5f) { num3 *= -1; }
                num4 = UnityEngine.Random.Range(0, 3);
            }
            Vector2 planetCoordinate = Planet.Instance.GetPlanetCoordinates(worldItem.chunk, worldItem.x, worldItem.y);
            num3 = (int)planetCoordinate.x + num3;
            num4 = (int)planetCoordinate.y + num4;
            EntityManager.EntityData entityData = entitiesToSpawn[UnityEngine.Random.Range(0, entitiesToSpawn.Count)];
            if (!entityData) { return; }
            if (!entityData.flyer)
            {
                BlockID blockID = default(BlockID);
                while (blockID == default(BlockID))
                {
                    num4--;
                    blockID = Planet.Instance.GetBlock(num3, num4, false);
                }
                if (blockID == BlockID.None) { continue; }
                num4++;
            }
            Vector2 vector = EntityManager.EntityGlobalSpawner.FindNearSpawnPoint(num3, num4, entityData.width, entityData.height);
            if (vector != Vector2.zero)
            {
                ChunkBlock chunkBlock = Planet.Instance.GetChunkBlock((int)vector.x, (int)vector.y);
                vector = new Vector2(chunkBlock.chunk.transform.position.x + chunkBlock.x * 0.5f, chunkBlock.chunk.transform.position.y + chunkBlock.y * 0.5f);
                if (IsVisible(vector.x, vector.y, entityData.width, entityData.height)) { continue; }
                Instantiate(entityData.prefab, vector, Quaternion.identity);
                return;
            }
        }
    }

    private bool IsVisible(float x, float y, int width, int height)
    {
        Vector2 vector = Camera.main.ViewportToWorldPoint(new Vector2(-0.05f, -0.05f));
        Vector2 vector2 = Camera.main.ViewportToWorldPoint(new Vector2(1.05f, 1.05f));
        return x + width * 0.5f / 2f > vector.x && x - width * 0.5f / 2f < vector2.x && y + height * 0.5f > vector.y && y < vector2.y;
    }
}
