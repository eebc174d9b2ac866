/*
 * Toggles a particle emitter together with its light: turning emission on raises the
 * IndependentLight, turning it off lowers it, and Start turns emission on when emitOnStart is set.
 */
using UnityEngine;

public class Fire : MonoBehaviour 
{
    public IndependentLight fireLight;
    public bool emitOnStart = true;

    private ParticlePlayground.PlaygroundParticlesC particles;

    void Start()
    {
        this.particles = GetComponent<ParticlePlayground.PlaygroundParticlesC>();

        if (this.emitOnStart) this.EnableEmission();
    }

    /// <summary>
    /// Relies on Start having fetched the particles component first.
    /// </summary>
    public void EnableEmission()
    {
        this.particles.emit = true;
        this.fireLight.IncreaseLight(40f, 0.2f);
    }

    public void StopEmission()
    {
        this.particles.emit = false;
        this.fireLight.DecreaseLight(40f);
    }
}
