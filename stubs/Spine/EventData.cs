// Stand-in for Spine.EventData (spine-csharp 2.x): the name of an event a skeleton's animations key.
namespace Spine
{
	public class EventData
	{
		public EventData(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
