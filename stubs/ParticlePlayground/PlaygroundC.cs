// Stand-in for ParticlePlayground.PlaygroundC (Particle Playground 3): the manager's static access to a system's events.
using UnityEngine;

namespace ParticlePlayground
{
	public class PlaygroundC : MonoBehaviour
	{
		// The system's event number eventNumber, made (with those before it) when missing.
		public static PlaygroundEventC GetEvent(int eventNumber, PlaygroundParticlesC playgroundParticles)
		{
			while (playgroundParticles.events.Count <= eventNumber)
				playgroundParticles.events.Add(new PlaygroundEventC());
			return playgroundParticles.events[eventNumber];
		}
	}
}
