// Stand-in for Spine.SkeletonData (spine-csharp 2.x): the bones the host adds; slots, skins and animations made on first use.
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		internal readonly List<BoneData> bones = new List<BoneData>();
		readonly List<string> slotNames = new List<string>();
		readonly Dictionary<string, Skin> skins = new Dictionary<string, Skin>();
		readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();
		readonly Dictionary<string, EventData> events = new Dictionary<string, EventData>();

		public int FindSlotIndex(string slotName)
		{
			slotName = slotName ?? "";
			int index = slotNames.IndexOf(slotName);
			if (index < 0)
			{
				slotNames.Add(slotName);
				index = slotNames.Count - 1;
			}
			return index;
		}

		public Skin FindSkin(string skinName)
		{
			skinName = skinName ?? "";
			Skin skin;
			if (!skins.TryGetValue(skinName, out skin))
			{
				skin = new Skin(skinName);
				skins[skinName] = skin;
			}
			return skin;
		}

		public Animation FindAnimation(string animationName)
		{
			animationName = animationName ?? "";
			Animation animation;
			if (!animations.TryGetValue(animationName, out animation))
			{
				animation = new Animation(animationName, 1f);
				animations[animationName] = animation;
			}
			return animation;
		}

		public EventData FindEvent(string eventDataName)
		{
			eventDataName = eventDataName ?? "";
			EventData data;
			if (!events.TryGetValue(eventDataName, out data))
			{
				data = new EventData(eventDataName);
				events[eventDataName] = data;
			}
			return data;
		}

		// Host side: a bone at x, y (rotated by rotation degrees) in its parent's space; the parent (null: none) is
		// added before it. Skeletons made after it have the bone.
		public void AddBone(string name, string parentName, float x, float y, float rotation)
		{
			BoneData parent = parentName == null ? null : bones.Find(b => b.Name == parentName);
			bones.Add(new BoneData(name, parent, x, y, rotation));
		}

		// Host side: the animation fires the named event at time seconds into each play.
		public void AddEvent(string animationName, string eventName, float time)
		{
			FindAnimation(animationName).events.Add(new Event(FindEvent(eventName), time));
		}
	}
}
