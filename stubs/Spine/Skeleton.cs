// Stand-in for Spine.Skeleton (spine-csharp 2.x): bones and slots made on first use by name; nothing is drawn.
using System.Collections.Generic;

namespace Spine
{
	public class Skeleton
	{
		readonly Dictionary<string, Bone> bones = new Dictionary<string, Bone>();
		readonly Dictionary<string, Slot> slots = new Dictionary<string, Slot>();

		public Skeleton(SkeletonData data)
		{
			Data = data;
		}

		public SkeletonData Data { get; private set; }
		public Skin Skin { get; private set; }
		public bool FlipX { get; set; }

		public Bone FindBone(string boneName)
		{
			boneName = boneName ?? "";
			Bone bone;
			if (!bones.TryGetValue(boneName, out bone))
			{
				bone = new Bone(boneName);
				bones[boneName] = bone;
			}
			return bone;
		}

		public Slot FindSlot(string slotName)
		{
			slotName = slotName ?? "";
			Slot slot;
			if (!slots.TryGetValue(slotName, out slot))
			{
				slot = new Slot(slotName);
				slots[slotName] = slot;
			}
			return slot;
		}

		// A null attachment name empties the slot.
		public void SetAttachment(string slotName, string attachmentName)
		{
			FindSlot(slotName).Attachment = attachmentName == null ? null : new Attachment(attachmentName);
		}

		public void SetSkin(Skin newSkin)
		{
			Skin = newSkin;
		}

		public void SetBonesToSetupPose()
		{
			foreach (Bone bone in bones.Values)
				bone.SetToSetupPose();
		}
	}
}
