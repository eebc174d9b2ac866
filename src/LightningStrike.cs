/*
 * Moves to a hit point and fires a bolt at it. The bolt ends just right of the hit and starts
 * height units above it, shifted randomly left or right by startDistance. The hit particle effects
 * play at the same time.
 */
using UnityEngine;

public class LightningStrike : MonoBehaviour
{
	public LightningBezier lightning;
	public ParticleSystem hitGlow;
	public ParticleSystem particles;

	public float height;
	//min, max
	[MinMaxSlider(0, 10)]
	public Vector2 startDistance;

	// Use this for initialization
	void Start ()
	{
		lightning.Init();
	}

	public void SpawnLightning(Vector3 position)
	{
		transform.position = position;
		// The end is set before the start because SetStart reads point 5 when it places the inner
		// points. The z coordinate becomes 0.
		lightning.SetEnd(new Vector3(position.x + 0.18f, position.y));
		float rand = UnityEngine.Random.Range(0, 2);
		if(rand == 0)
		{
			rand = -1;
		}
		lightning.SetStart(new Vector3(position.x + UnityEngine.Random.Range(startDistance.x, startDistance.y) * rand, position.y + height));
		lightning.Calculate();

		hitGlow.Play();
		particles.Play();
	}
}
