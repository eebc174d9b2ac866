// Stand-in for UnityEngine.Animator: the UI state animations are not run; the state last played and the bool parameters set are kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		[System.NonSerialized] Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

		// Host side: the state last played and the game time it began
		public string state { get; private set; }
		public float stateTime { get; private set; }

		public void Play(string stateName)
		{
			state = stateName;
			stateTime = Time.time;
		}

		public void Play(string stateName, int layer)
		{
			Play(stateName);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			Play(stateName);
		}

		public void SetBool(string name, bool value)
		{
			m_Bools[name] = value;
		}
	}
}
