// Stand-in for Spine.TrackEntry (spine-csharp 2.x): one animation playing or queued on a track; its values are stored.
namespace Spine
{
	public class TrackEntry
	{
		internal TrackEntry next;

		public TrackEntry()
		{
			TimeScale = 1f;
			Mix = 1f;
		}

		public Animation Animation { get; internal set; }
		public bool Loop { get; set; }
		// Seconds into the previous entry at which this one starts (queued entries).
		public float Delay { get; set; }
		// Seconds played, in the entry's own scaled time.
		public float Time { get; set; }
		public float EndTime { get; set; }
		public float TimeScale { get; set; }
		public float Mix { get; set; }
	}
}
