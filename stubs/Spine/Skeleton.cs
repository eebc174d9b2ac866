// Stand-in for Spine.Skeleton (spine-csharp 2.x): the data's bones, their world values computed; other bones and slots made on first use by name.
using System.Collections.Generic;

namespace Spine
{
	public class Skeleton
	{
		readonly Dictionary<string, Bone> bones = new Dictionary<string, Bone>();
		// parents before their children
		readonly List<Bone> ordered = new List<Bone>();
		readonly Dictionary<string, Slot> slots = new Dictionary<string, Slot>();

		public Skeleton(SkeletonData data)
		{
			Data = data;
			foreach (BoneData boneData in data.bones)
				Add(new Bone(boneData, boneData.Parent == null ? null : bones[boneData.Parent.Name]));
			UpdateWorldTransform();
		}

		public SkeletonData Data { get; private set; }
		public Skin Skin { get; private set; }
		public bool FlipX { get; set; }

		public Bone FindBone(string boneName)
		{
			boneName = boneName ?? "";
			Bone bone;
			if (!bones.TryGetValue(boneName, out bone))
				bone = Add(new Bone(new BoneData(boneName, null, 0f, 0f, 0f), null));
			return bone;
		}

		Bone Add(Bone bone)
		{
			bones[bone.Name] = bone;
			ordered.Add(bone);
			return bone;
		}

		// The world values of every bone from its rotation and its parent's (SkeletonAnimation calls it each frame).
		internal void UpdateWorldTransform()
		{
			foreach (Bone bone in ordered)
				bone.UpdateWorldTransform(FlipX);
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
