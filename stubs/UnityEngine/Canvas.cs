// Stand-in for UnityEngine.Canvas: the root of a UI tree; nothing is drawn, only enabled (from Behaviour) is used.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
	}
}
