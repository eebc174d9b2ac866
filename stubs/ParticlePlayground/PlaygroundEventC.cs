// Stand-in for ParticlePlayground.PlaygroundEventC (Particle Playground 3): an event of a particle system. Nothing
// simulates particles, so the host or a test raises particleEvent itself.
namespace ParticlePlayground
{
	public delegate void OnPlaygroundParticle(PlaygroundEventParticle particle);

	public class PlaygroundEventC
	{
		[System.NonSerialized] public OnPlaygroundParticle particleEvent;
	}
}
