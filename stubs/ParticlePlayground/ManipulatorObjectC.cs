// Stand-in for ParticlePlayground.ManipulatorObjectC (Particle Playground 3): a force manipulator's settings.
namespace ParticlePlayground
{
	[System.Serializable]
	public class ManipulatorObjectC
	{
		public float strength;
	}
}
