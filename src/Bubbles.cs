/*
 * Emits coloured bubble particles at a point that rise and drift forward, backward or not at all.
 */
using ParticlePlayground;
using UnityEngine;

public class Bubbles : MonoBehaviour
{
    public PlaygroundParticlesC particles;
    public Color color = Color.white;
    public float riseSpeed = 1f;
    public float driftSpeed = 0.3f;

    public void EmitBubbles(int quantity, Vector3 position, Direction direction)
    {
        float drift = direction == Direction.Fwd ? driftSpeed : direction == Direction.Bwd ? -driftSpeed : 0f;

        // Velocities are picked between half and the full drift and rise speeds.
        particles.Emit(quantity, position, new Vector3(drift * 0.5f, riseSpeed * 0.5f), new Vector3(drift, riseSpeed), color);
    }
}
