// Stand-in for Spine.Skin (spine-csharp 2.x): attachments by slot index and name.
using System.Collections.Generic;

namespace Spine
{
	public class Skin
	{
		readonly Dictionary<KeyValuePair<int, string>, Attachment> attachments = new Dictionary<KeyValuePair<int, string>, Attachment>();

		/// <summary>
		/// A null name is simply stored here, while spine-csharp's Skin throws
		/// ArgumentNullException.
		/// </summary>
		public Skin(string name)
		{
			Name = name;
		}

		public Skin(string name, Skin source)
		{
			Name = name;
			if (source != null)
				foreach (KeyValuePair<KeyValuePair<int, string>, Attachment> pair in source.attachments)
					attachments[pair.Key] = pair.Value;
		}

		public string Name { get; private set; }

		public void AddAttachment(int slotIndex, string name, Attachment attachment)
		{
			attachments[new KeyValuePair<int, string>(slotIndex, name)] = attachment;
		}

		public void FindAttachmentsForSlot(int slotIndex, List<Attachment> attachments)
		{
			foreach (KeyValuePair<KeyValuePair<int, string>, Attachment> pair in this.attachments)
				if (pair.Key.Key == slotIndex)
					attachments.Add(pair.Value);
		}
	}
}
