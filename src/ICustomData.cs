using System.IO;

// A world item component with its own data in the chunk and map saves
public interface ICustomData
{
    void SaveToStream(BinaryWriter writer);
    void LoadFromStream(BinaryReader reader);
}
