// Stand-in for ParticlePlayground.PlaygroundEventParticle (Particle Playground 3): the particle an event reports.
using UnityEngine;

namespace ParticlePlayground
{
	public class PlaygroundEventParticle
	{
		public Vector3 position;
		public Vector3 previousParticlePosition;
	}
}
