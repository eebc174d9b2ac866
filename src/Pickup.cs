/*
 * A dropped item that pops out with a random impulse. Once Seek is called, it waits half a second,
 * turns into a kinematic trigger and homes in on the target, speeding up until a catcher destroys
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pickup : MonoBehaviour
{
	public float acceleration;
	public float rotationSpeed;
	public Collider2D col;
	public Rigidbody2D rb;
	public SpriteRenderer spriteRenderer;

	Item item;
	int quantity;
	private bool rotateSprite;
	private float currentAcceleration;
	private bool seeking;
	Transform target;

	public Item Item
	{
		get
		{
			return item;
		}
		set
		{
			// Setting Item resets Quantity to 1, so Quantity must be assigned after Item.
			item = value;
			quantity = 1;
			spriteRenderer.sprite = item.dropIcon;
			spriteRenderer.transform.localPosition = Vector3.zero;
			rotateSprite = item.rotatePickup;
		}
	}

	public int Quantity
	{
		get
		{
			return quantity;
		}

		set
		{
			quantity = value;
		}
	}

	void LateUpdate()
	{
		if (!rotateSprite)
		{
			// For non-rotating items, the sprite stays upright while the body turns toward the
			// target.
			spriteRenderer.transform.eulerAngles = Vector3.zero;
		}
	}

	void Start()
	{
		rb.velocity = new Vector3(Random.Range(-1f, 1f), 2.5f, 0);
		rb.AddForceAtPosition(new Vector3(10, 10, 0), new Vector3(transform.position.x + Random.Range(-0.3f, 0.3f), transform.position.y - Random.Range(-0.3f, 0.3f), transform.position.z));
	}

	public void Seek(Transform target)
	{
		// Only the first Seek takes effect, and later targets are ignored.
		if (!seeking)
		{
			this.target = target;
			StartCoroutine(DoSeek());
		}
	}

	IEnumerator DoSeek()
	{
		seeking = true;

		yield return new WaitForSeconds(0.5f);
		col.isTrigger = true;
		rb.isKinematic = true;
		currentAcceleration = 1;
		transform.rotation = Rotation2D.LookAt(transform, target.position);

		while (true)
		{
			// Speed grows by acceleration every frame rather than per second, and the turn rate
			// grows with it so the pickup can close in.
			currentAcceleration += acceleration;
			transform.Translate(Vector3.right * Time.deltaTime * currentAcceleration);
			transform.rotation = Rotation2D.SmoothLookAt(transform, target.position, rotationSpeed + currentAcceleration * 2);
			yield return null;
		}
	}
}
