/*
 * Fades its sprite in while waiting delay seconds, then detaches, enables physics and the hit box,
 * and launches along a ballistic arc toward a point one unit above the target. FixedUpdate applies
 * half the planet's gravity to it. Once it has moved slower than 10 for over half a second, it
 * switches layer, waits 3 seconds, fades out and destroys itself.
 */
using System.Collections;
using UnityEngine;

public class ThrowProjectile : MonoBehaviour 
{
	public float delay;
	public float velocity;

	[HideInInspector]public EntityManager.Entity target;
	[HideInInspector]public DamageInfo damageInfo;
	
	private EntityManager.HitBox hitBox;
	private SpriteRenderer sprite;
	private Rigidbody2D rb;
	private float timer;
	private bool fired;
	private bool destroying;

	float timerVelocity;

	void Start()
	{
		sprite = GetComponent<SpriteRenderer> ();
		rb = GetComponent<Rigidbody2D> ();
		hitBox = GetComponent<EntityManager.HitBox>();
		Color newColor = sprite.color;
		newColor.a = 0f;
		sprite.color = newColor;

		timer = Time.time + delay;
	}

	void Update()
	{
		if (!fired) 
		{
			if (sprite.color.a < 1f) 
			{
				Color newColor = sprite.color;
				newColor.a += Time.deltaTime * 3f;
				sprite.color = newColor;
			}
		}

		if (!fired) 
		{
			if (Time.time > timer) 
			{
				fired = true;
				transform.SetParent (null);
				rb.isKinematic = false;
				hitBox.Activate(damageInfo);

				// Halved to match the force FixedUpdate adds, so the arc is solved for the gravity
				// actually applied.
				float g = Mathf.Abs (Planet.Instance.gravity / 2);
				Vector2 d = target.transform.position + new Vector3(0, 1) - transform.position;
				// Discriminant of the launch-angle formula; at or below zero the point is out of
				// reach, so one retry uses 1.5 times the speed, and if that also fails the
				// velocity is left unchanged.
				float alpha = Mathf.Pow (velocity, 4) - 2 * velocity * velocity * g * d.y - g * g * d.x * d.x;
				float speed = velocity;

				if (alpha <= 0)
				{
					speed = velocity * 1.5f;
					alpha = Mathf.Pow (speed, 4) - 2 * speed * speed * g * d.y - g * g * d.x * d.x;
				}

				if (alpha > 0) 
				{
					float raiz = Mathf.Sqrt (alpha);
					float theta = speed * speed - raiz;
					float angle = Mathf.Atan (theta / (g * d.x));
					// The minus root gives the flatter of the two arcs, and the sign factor undoes
					// Atan's flip when d.x is negative.
					rb.velocity = new Vector2 ((d.x > 0 ? 1 : -1) * speed * Mathf.Cos (angle), (d.x > 0 ? 1 : -1) * speed * Mathf.Sin (angle));
				}

			}
		}

		if (fired) {
			if (rb.velocity.magnitude < 10f) {
				timerVelocity += Time.deltaTime;
			} else {
				timerVelocity = 0f;
			}

			if (timerVelocity > 0.5f) {
				if (!destroying) {
					gameObject.layer = LayerMask.NameToLayer ("Environment");
					DestroyProjectile ();
				}
			}
		}
	}

	void FixedUpdate()
	{
		if (fired) {
			rb.AddForce (new Vector3 (0, Planet.Instance.gravity / 2), ForceMode2D.Force);
		}
	}

	public virtual void DestroyProjectile()
	{
		destroying = true;
		StartCoroutine (DoDestroyProjectile ());
	}

	protected virtual IEnumerator DoDestroyProjectile()
	{
		yield return new WaitForSeconds (3);
		if (sprite) {
			while (sprite.color.a > 0) {
				Color color = sprite.color;
				color.a -= Time.deltaTime;
				if (color.a < 0f) {
					color.a = 0f;
				}
				sprite.color = color;
				yield return null;
			}
		}
		Destroy (gameObject);
	}
}
