// Stand-in for ParticlePlayground.PlaygroundEventC (Particle Playground 3): an event the host or a test raises.
namespace ParticlePlayground
{
	public delegate void OnPlaygroundParticle(PlaygroundEventParticle particle);

	public class PlaygroundEventC
	{
		[System.NonSerialized] public OnPlaygroundParticle particleEvent;
	}
}
