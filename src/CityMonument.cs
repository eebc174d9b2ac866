/*
 * Ties a placed world item to a City and opens the city window when interacted with. Init must
 * supply the world item before Start runs. If loading restored no city, Start creates one at the
 * item's planet coordinates and opens the create-city window for this monument, and CityCreated
 * marks the chunk to be saved. The city is stored as its name and nation name.
 */
using System.IO;
using UnityEngine;

public class CityMonument : MonoBehaviour, ICustomData, IInteractable
{
    private City cityRef;

    private WorldItem worldItem;

    public City City
    {
        get
        {
            return cityRef;
        }
    }

    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
    }

    public void InteractAction()
    {
        if (!MenuManager.Instance.GetWindow("city").isOpen)
        {
            MenuManager.Instance.GetWindow("city").Open();
        }
    }

    public void OnGeneratePickup()
    {
        //won't drop anything
    }

    void Start()
    {
        if (cityRef == null)
        {
            cityRef = new City();
            cityRef.regionPosition = Planet.Instance.GetPlanetCoordinates(worldItem.chunk, worldItem.x, worldItem.y);
            (MenuManager.Instance.GetWindow("createCity") as CreateCityWindow).Open(this);
        }
    }

    public void CityCreated()
    {
        worldItem.chunk.MarkToSave();
    }

    public void SaveToStream(BinaryWriter writer)
    {
        // Two strings are always written, empty when there is no named city, so LoadFromStream can
        // always read two.
        if (cityRef != null && cityRef.cityName != null)
        {
            writer.Write(cityRef.cityName);
            writer.Write(cityRef.nationName);
        }
        else
        {
            writer.Write(string.Empty);
            writer.Write(string.Empty);
        }
    }

    public void LoadFromStream(BinaryReader reader)
    {
        string name = reader.ReadString();
        string nation = reader.ReadString();

        // An empty nation leaves cityRef null, so Start treats the monument as new.
        if (!string.IsNullOrEmpty(nation))
        {
            cityRef = GameManager.Instance.GetNation(nation).GetCity(name);
        }
    }
}
