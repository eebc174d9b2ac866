// Stand-in for Spine.Event (spine-csharp 2.x): a keyed event of an animation, at Time seconds into it.
namespace Spine
{
	public class Event
	{
		public Event(EventData data, float time)
		{
			Data = data;
			Time = time;
		}

		public EventData Data { get; private set; }
		public float Time { get; private set; }
	}
}
