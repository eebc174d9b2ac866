/*
 * Records one biome span on the surface between startPos and endPos, along with the biome before
 * it, and writes or reads that span as binary.
 */
using System.IO;

[System.Serializable]
public struct SurfaceBiome {
    public BiomeID biomeId, previousBiomeId;
    public int startPos, endPos;

    public SurfaceBiome(BiomeID biomeId, BiomeID previousBiomeId,
        int startPos, int endPos) {
        this.biomeId = biomeId;
        this.previousBiomeId = previousBiomeId;
        this.startPos = startPos;
        this.endPos = endPos;
    }

    public void SaveToStream(BinaryWriter writer) {
        writer.Write((byte) biomeId);
        writer.Write((byte) previousBiomeId);
        writer.Write(startPos);
        writer.Write(endPos);
    }

    public void LoadFromStream(BinaryReader reader) {
        // Fields are read in the same order and widths that SaveToStream writes: two bytes, then
        // two 32-bit ints, ten bytes in all.
        biomeId = (BiomeID) reader.ReadByte();
        previousBiomeId = (BiomeID) reader.ReadByte();
        startPos = reader.ReadInt32();
        endPos = reader.ReadInt32();
    }
}
