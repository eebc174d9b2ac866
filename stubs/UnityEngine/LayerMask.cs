// Stand-in for UnityEngine.LayerMask: a bit mask of layers; NameToLayer over a fixed layer table.
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's LayerMask, this has no implicit conversion to or from int, so read and write
	/// value.
	/// </summary>
	public struct LayerMask
	{
		// Unity's built-in layers, then the project's user layers (8 on).
		static readonly string[] layerNames =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Pickup", "Hurt", "ProjectileDefense", "Down Passthrough", "Dialogue", "Environment"
		};

		int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < layerNames.Length; i++)
			{
				if (layerNames[i].Length > 0 && layerNames[i] == layerName)
					return i;
			}
			return -1;
		}
	}
}
