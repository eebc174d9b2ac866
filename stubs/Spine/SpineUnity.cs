// Stand-in for the namespace Spine.Unity (spine-unity 3.x): the game's files import it, but this old runtime keeps its
// components in the global namespace, so only this marker type lives here.
namespace Spine.Unity
{
	public static class SpineUnityNamespace
	{
	}
}
