/*
 * Holds an NPC's saved state: dialogue, six equipment slots, appearance, happiness, bed and work
 * positions, and jobs. It round-trips through a binary stream. LoadFromStream must read fields in
 * exactly the order that SaveToStream writes them, because the format has no tags or lengths apart
 * from the two list counts.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EntityManager
{
	[System.Serializable]
	public class NPCData
	{
		[HideInInspector]
		public NPC npc;

		public Dialogue dialogue;

		// Equips
		[Header("Equipment")]
		public Armor headEquip;
		public Armor backEquip;
		public Armor chestEquip;
		public Armor pantsEquip;
		public Weapon meleeWeapon;
		public Weapon rangeWeapon;

		//	Appearance
		[Header("Appearance")]
		public int face;
		public int hair;
		public int facialHair;
		public SpineCharacter.HairColor hairColor;
		public SpineCharacter.HairColor facialHairColor;
		public SpineCharacter.SkinColor skinColor;

		//	Others
		public byte happiness;
		public ItemPosition bedPosition;

		public List<ItemPosition> workPositions;
		public List<JobLevel> jobs;
		/// <summary>
		/// -1 means no current job. GetCurrentJob indexes jobs directly, so it needs a valid index
		/// first.
		/// </summary>
		public int currentJobIndex = -1;

		public JobLevel GetCurrentJob()
		{
			return jobs[currentJobIndex];
		}

		public NPCData()
		{
		}

		/// <summary>
		/// Builds an instance straight from a stream, as LoadFromStream does.
		/// </summary>
		public NPCData(BinaryReader reader)
		{
			LoadFromStream(reader);
		}

		public void SaveToStream(BinaryWriter writer)
		{
			// Only the dialogue's id string is stored, and loading resolves it against
			// DialogueDatabase.
			writer.Write(dialogue.id);
			// Equipment objects save their own state. Loading calls LoadFromStream on these same
			// fields, so they must already exist when loading.
			headEquip.SaveToStream(writer);
			backEquip.SaveToStream(writer);
			chestEquip.SaveToStream(writer);
			pantsEquip.SaveToStream(writer);
			meleeWeapon.SaveToStream(writer);
			rangeWeapon.SaveToStream(writer);
			// Appearance values are cut to single bytes, so each one round-trips only in the range
			// 0–255.
			writer.Write((byte)face);
			writer.Write((byte)hair);
			writer.Write((byte)facialHair);
			writer.Write((byte)hairColor);
			writer.Write((byte)facialHairColor);
			writer.Write((byte)skinColor);
			writer.Write(happiness);
			bedPosition.SaveToStream(writer);
			// Each list is written as an Int32 count followed by its items. Loading uses the count
			// to know how many items to read.
			writer.Write(workPositions.Count);
			for (int i = 0; i < workPositions.Count; i++)
			{
				workPositions[i].SaveToStream(writer);
			}
			writer.Write(jobs.Count);
			for (int i = 0; i < jobs.Count; i++)
			{
				jobs[i].SaveToStream(writer);
			}

			writer.Write(currentJobIndex);
		}

		public void LoadFromStream(BinaryReader reader)
		{
			// The id is looked up in the DialogueDatabase dialogues table, keyed by the id string
			// written first.
			dialogue = DialogueDatabase.Instance.dialogues[reader.ReadString()];
			headEquip.LoadFromStream(reader);
			backEquip.LoadFromStream(reader);
			chestEquip.LoadFromStream(reader);
			pantsEquip.LoadFromStream(reader);
			meleeWeapon.LoadFromStream(reader);
			rangeWeapon.LoadFromStream(reader);
			face = reader.ReadByte();
			hair = reader.ReadByte();
			facialHair = reader.ReadByte();
			hairColor = (SpineCharacter.HairColor)reader.ReadByte();
			facialHairColor = (SpineCharacter.HairColor)reader.ReadByte();
			skinColor = (SpineCharacter.SkinColor)reader.ReadByte();
			happiness = reader.ReadByte();
			bedPosition = ItemPosition.LoadFromStream(reader);

			int count = reader.ReadInt32();
			// New lists replace any existing ones, so entries are not appended to stale data.
			workPositions = new List<ItemPosition>();
			for (int i = 0; i < count; i++)
			{
				workPositions.Add(ItemPosition.LoadFromStream(reader));
			}

			count = reader.ReadInt32();
			jobs = new List<JobLevel>();
			for (int i = 0; i < count; i++)
			{
				jobs.Add(JobLevel.LoadFromStream(reader));
			}

			currentJobIndex = reader.ReadInt32();
		}
	}
}
