using System.Collections;
using System.IO;
using UnityEngine;
using EntityManager;

public class PlayerCharacter : MonoBehaviour
{
    [HideInInspector] public SpineCharacter spineChar;

    [HideInInspector] public string regionName = string.Empty;
    [HideInInspector] public string charName = string.Empty;
    [HideInInspector] public string nationName = string.Empty;

    // True for a new character, that has no position in the world yet
    [HideInInspector] public bool firstTime;

    // Seconds the dead character lies before it comes back at the spawn point
    public float respawnDelay = 3f;

    private Entity entity;
    private bool visible = true;

    public Entity Entity
    {
        get { return entity; }
    }

    // Called by the GameManager right after the instantiation, before the entity is initialised
    public void Init()
    {
        entity = GetComponent<Entity>();
        entity.Death += OnDeath;
        spineChar = GetComponentInChildren<SpineCharacter>();

        // The character of the inventory window
        if (GameManager.Instance.charAnimation)
        {
            spineChar.invSkeleton = GameManager.Instance.charAnimation;
        }
        // Runs again at the end of LoadPlayerData once the saved appearance is set.
        spineChar.Init();

        // Until a saved position says otherwise
        firstTime = true;
    }

    // Places a new character at the spawn point of the region, once the region is loaded
    public void EvaluatePosition()
    {
        if (firstTime)
        {
            ToSpawnPoint();
        }
    }

    private void ToSpawnPoint()
    {
        Vector2i spawn = SpawnPoint();
        // A block is half a unit wide, and +0.25 centres the character on it. For example, block
        // (10, 4) gives (5.25, 2.0); z is kept.
        transform.position = new Vector3(spawn.x * 0.5f + 0.25f, spawn.y * 0.5f, transform.position.z);
    }

    private void OnDeath(object sender, DamageInfoEventArgs args)
    {
        StartCoroutine(Respawn());
    }

    // Back at the spawn point with full bars (Entity.Reset), a while after dying
    private IEnumerator Respawn()
    {
        yield return new WaitForSeconds(respawnDelay);
        ToSpawnPoint();
        // Clears the velocity from the death so it does not carry over after the move.
        entity.Velocity = Vector2.zero;
        entity.Reset();
    }

    // The spawner block of the map placed at the initial position, or that position itself
    private Vector2i SpawnPoint()
    {
        Planet region = Planet.Instance;
        for (int i = 0; i < region.maps.Count; i++)
        {
            MapLocation location = region.maps[i];
            // Only the map lying at the initial position is searched.
            if (location.location.x != region.iniPos.x || location.location.y != region.iniPos.y)
            {
                continue;
            }

            MapInfo info = GameManager.Instance.maps[location.name];
            MapBlockData data;
            // Bounds are offsets from the map location, inclusive at both ends. With x outer and y
            // inner, the spawner with the lowest x wins, then the lowest y.
            for (int x = location.location.x + info.minBounds.x; x <= location.location.x + info.maxBounds.x; x++)
            {
                for (int y = location.location.y + info.minBounds.y; y <= location.location.y + info.maxBounds.y; y++)
                {
                    if (location.TryGetMapBlockData(new Vector2i(x, y), out data) && data.block == (ushort)BlockID.Spawner)
                    {
                        return new Vector2i(x, y);
                    }
                }
            }
        }
        // Also reached when no map lies at the initial position.
        return region.iniPos;
    }

    // Region, position and visibility, rewritten in place
    public void SavePlayerPosition(BinaryWriter writer)
    {
        // LoadPlayerPosition reads these back in this order: string, two floats, bool.
        writer.Write(regionName);
        writer.Write(transform.position.x);
        writer.Write(transform.position.y);
        writer.Write(visible);
    }

    public void LoadPlayerPosition(BinaryReader reader)
    {
        regionName = reader.ReadString();
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        visible = reader.ReadBoolean();

        transform.position = new Vector3(x, y, transform.position.z);
        // where its collisions put it back before its first move (else the origin of the world)
        entity.lastFramePosition = transform.position;

        // 0, 0 is the position a new character is saved with
        firstTime = x == 0f && y == 0f;
    }

    // Name, nation and appearance, in the order the character creation writes them
    public void SavePlayerData(BinaryWriter writer)
    {
        writer.Write(charName);
        writer.Write(nationName);

        // LoadPlayerData reads these back as byte, Int32, Int32, byte, so the fields must keep
        // those widths and this order.
        writer.Write((byte)spineChar.selectedSkinColor);
        writer.Write(spineChar.selectedFace);
        writer.Write(spineChar.selectedHair);
        writer.Write((byte)spineChar.selectedHairColor);

        // Save and load branch on the current gender, so it must be set before LoadPlayerData or
        // the reads that follow shift.
        if (spineChar.gender == Gender.Male)
        {
            writer.Write(spineChar.selectedFacialHair);
            writer.Write((byte)spineChar.selectedFacialHairColor);
        }
    }

    public void LoadPlayerData(BinaryReader reader)
    {
        charName = reader.ReadString();
        nationName = reader.ReadString();

        spineChar.selectedSkinColor = (SpineCharacter.SkinColor)reader.ReadByte();
        spineChar.selectedFace = reader.ReadInt32();
        spineChar.selectedHair = reader.ReadInt32();
        spineChar.selectedHairColor = (SpineCharacter.HairColor)reader.ReadByte();

        if (spineChar.gender == Gender.Male)
        {
            spineChar.selectedFacialHair = reader.ReadInt32();
            spineChar.selectedFacialHairColor = (SpineCharacter.HairColor)reader.ReadByte();
        }

        // Apply the appearance
        spineChar.Init();
    }
}
