// Stand-in for UnityEngine.Animator: the UI state animations are not run; the bool parameters set are kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		[System.NonSerialized] Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

		public void Play(string stateName)
		{
		}

		public void Play(string stateName, int layer)
		{
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
		}

		public void SetBool(string name, bool value)
		{
			m_Bools[name] = value;
		}
	}
}
