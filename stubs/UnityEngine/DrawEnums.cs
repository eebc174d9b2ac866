// Stand-in for the UnityEngine enums SystemLanguage, DepthTextureMode and TransparencySortMode (the members used).
namespace UnityEngine
{
	public enum SystemLanguage
	{
		English = 10,
		Portuguese = 28,
		Unknown = 42
	}

	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1
	}

	public enum TransparencySortMode
	{
		Default = 0,
		Orthographic = 2
	}
}
