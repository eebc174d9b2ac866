// Stand-in for UnityEngine.Material and UnityEngine.Texture: a material keeps the colour, floats and textures set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
	}

	public class Material : Object
	{
		Color m_Color = Color.white;
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

		// The renderer this copy was made for by Renderer.material(s); null for a shared asset.
		internal Renderer owner;

		// A blank placeholder material.
		public Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			m_Color = source.m_Color;
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
		}

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public void SetFloat(string name, float value)
		{
			m_Floats[name] = value;
		}

		// 0 for a property never set.
		public float GetFloat(string name)
		{
			float value;
			m_Floats.TryGetValue(name, out value);
			return value;
		}

		public void SetTexture(string name, Texture value)
		{
			m_Textures[name] = value;
		}
	}
}
