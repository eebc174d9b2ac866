// Stand-in for Spine.Animation (spine-csharp 2.x): a named animation with a duration and timed events; nothing is posed.
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		internal readonly List<Event> events = new List<Event>();

		public Animation(string name, float duration)
		{
			Name = name;
			Duration = duration;
		}

		public string Name { get; private set; }

		// Seconds; the host may change it (SkeletonData makes new animations 1 s long).
		public float Duration { get; set; }
	}
}
