/*
 * Writes an entity's type id and planet position to a binary stream, and reads only the position
 * back.
 */
using UnityEngine;
using System.IO;

namespace EntityManager{
	public class EntitySerializer : MonoBehaviour{

		private Entity entity;
		public Entity Entity{
			get{
				if(entity == null){
					entity = GetComponent<Entity>();
				}
				return entity;
			}
		}

		[HideInInspector] public Vector2i planetPosition;

		public virtual void SaveToStream(BinaryWriter writer){
			writer.Write((ushort)Entity.entityData.id);
			// planet position
			writer.Write(planetPosition.x);
			writer.Write(planetPosition.y);
		}

		/// <summary>
		/// Reads just the two Int32 coordinates, so the stream must already be past the ushort id
		/// that SaveToStream writes first.
		/// </summary>
		public virtual void LoadFromStream(BinaryReader reader){
			planetPosition.x = reader.ReadInt32();
			planetPosition.y = reader.ReadInt32();
		}
	}
}
