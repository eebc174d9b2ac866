/*
 * Emits a burst of splash particles for liquid that moved. The burst is sized by the liquid's mass
 * and aimed by the flow direction.
 */
using ParticlePlayground;
using UnityEngine;

public class WaterSpit : MonoBehaviour
{
    public PlaygroundParticlesC particles;
    public Color color = Color.white;
    public float particlesPerMass = 0.1f; // particles for each unit of liquid mass that moved
    public int maxParticles = 10;
    public float speed = 2f;
    public float spread = 0.5f;

    public void EmitSpit(int quantity, Vector3 position, Direction direction, bool inWater = false)
    {
        // With the defaults, quantity 25 gives ceil(2.5) = 3 particles. Any quantity, even 0,
        // gives at least 1 and at most maxParticles.
        int count = Mathf.Clamp(Mathf.CeilToInt(quantity * particlesPerMass), 1, maxParticles);

        Vector3 throwTo;
        switch (direction)
        {
            case Direction.Up:
                throwTo = new Vector3(0f, 1f);
                break;
            case Direction.Down:
                throwTo = new Vector3(0f, -1f);
                break;
            case Direction.Left:
                throwTo = new Vector3(-1f, 0.5f);
                break;
            case Direction.Right:
                throwTo = new Vector3(1f, 0.5f);
                break;
            default:
                throwTo = Vector3.zero;
                break;
        }

        // Under the surface the water holds the drops back
        float force = inWater ? speed * 0.5f : speed;
        Vector3 spreadVector = new Vector3(spread, spread);

        // The two vectors run from half to full force along the direction, each widened by spread.
        // For example, Right with speed 2 and spread 0.5 gives (0.5, 0) and (2.5, 1.5).
        particles.Emit(count, position, throwTo * force * 0.5f - spreadVector, throwTo * force + spreadVector, color);
    }
}
