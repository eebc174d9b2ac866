// Stand-in for ParticlePlayground.PlaygroundParticlesC (Particle Playground 3): stores its settings and events.
using System.Collections.Generic;
using UnityEngine;

namespace ParticlePlayground
{
	public class PlaygroundParticlesC : MonoBehaviour
	{
		public bool emit = true;
		public bool loop = true;
		public float lifetime = 1f;
		public float turbulenceStrength;
		public List<ManipulatorObjectC> manipulators = new List<ManipulatorObjectC>();
		public List<PlaygroundEventC> events = new List<PlaygroundEventC>();

		// Emits quantity particles at a world point; nothing is simulated, so only the count is kept.
		public int emitted;

		public void Emit(int quantity, Vector3 position, Vector3 randomVelocityMin, Vector3 randomVelocityMax, Color color)
		{
			emitted += quantity;
		}

		public void Emit(bool setEmission)
		{
			emit = setEmission;
		}
	}
}
