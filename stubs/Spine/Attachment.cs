// Stand-in for Spine.Attachment (spine-csharp 2.x): a named image of a slot; nothing is drawn.
namespace Spine
{
	public class Attachment
	{
		public Attachment(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
