// Stand-in for UnityEngine.ParticleSystem: keeps whether it loops and whether it emits; no particle is made.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[SerializeField] bool m_Loop = true;
		[SerializeField] bool m_EmissionEnabled = true;

		// A view of its particle system's emission settings, as in Unity: setting through a copy sets the system.
		public struct EmissionModule
		{
			ParticleSystem m_ParticleSystem;

			internal EmissionModule(ParticleSystem particleSystem)
			{
				m_ParticleSystem = particleSystem;
			}

			public bool enabled
			{
				get { return m_ParticleSystem.m_EmissionEnabled; }
				set { m_ParticleSystem.m_EmissionEnabled = value; }
			}
		}

		public bool loop
		{
			get { return m_Loop; }
			set { m_Loop = value; }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		// Nothing is emitted headless.
		public void Play()
		{
		}
	}
}
