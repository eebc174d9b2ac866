/*
 * Pairs a job byte with a level byte and writes or reads them job first, so each saved entry takes
 * exactly two bytes.
 */
using System.IO;

namespace EntityManager
{
	[System.Serializable]
	public struct JobLevel
	{
		public byte job;
		public byte level;

		public JobLevel(byte job, byte level)
		{
			this.job = job;
			this.level = level;
		}

		public void SaveToStream(BinaryWriter writer)
		{
			writer.Write(job);
			writer.Write(level);
		}

		public static JobLevel LoadFromStream(BinaryReader reader)
		{
			return new JobLevel(reader.ReadByte(), reader.ReadByte());
		}
	}
}
