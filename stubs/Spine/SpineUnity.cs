// Stand-in for the namespace Spine.Unity (spine-unity 3.x), imported by the game's files: a marker type only.
namespace Spine.Unity
{
	public static class SpineUnityNamespace
	{
	}
}
