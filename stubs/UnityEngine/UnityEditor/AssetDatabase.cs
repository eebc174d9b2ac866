// Stand-in for UnityEditor.AssetDatabase and UnityEditor.MenuItem: editor-only (used under #if UNITY_EDITOR), inert.
namespace UnityEditor
{
	public sealed class AssetDatabase
	{
		// There is no editor asset store: nothing is found.
		public static UnityEngine.Object LoadAssetAtPath(string assetPath, System.Type type)
		{
			return null;
		}

		public static void CreateAsset(UnityEngine.Object asset, string path)
		{
		}

		public static void SaveAssets()
		{
		}

		public static void Refresh()
		{
		}
	}

	[System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = true)]
	public sealed class MenuItem : System.Attribute
	{
		public MenuItem(string itemName)
		{
		}
	}
}
