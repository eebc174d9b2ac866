/*
 * Contract for writing extra data to a binary stream and reading it back.
 */
using System.IO;

public interface ICustomData
{
    void SaveToStream(BinaryWriter writer);
    void LoadFromStream(BinaryReader reader);
}
