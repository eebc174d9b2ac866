/*
 * Turns a WorldItem's damage and death events into tree behaviour: chopping, falling and burning.
 * Damage raises Chop. Death, unless the tree is burning, raises TreeFalling, removes the item from
 * its chunk and lets physics topple the tree in DownTree. The fall ends when a collision is hard
 * enough or when the tree has settled, and either way DoDestroy spawns dust and pickups and
 * destroys the object. SetFire instead raises Burn and runs DoSetFire, which grows fires, swaps
 * the item, blends the materials and destroys the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TreeItem : MonoBehaviour, IFlammable {

	public WorldItem			worldItem;
	[SerializeField]
	private int					growthStage;						// Needs to be serialized to be saved when chunks are loaded
	public GameObject			dustPrefab;
	public GameObject			smallFirePrefab;
	public GameObject			bigFirePrefab;
	public SFX					fallingSound;
	public SFX					hitGroundSound;
	public SFX					fireSound;
	public bool					generatePickup			= true;
	[HideInInspector]
	public List<Vector3>		dustSpawnPositions		= new List<Vector3>();
	[HideInInspector]
	public List<Vector3>		dropSpawnPositions		= new List<Vector3>();
	[HideInInspector]
	public List<Vector3>		smallFireSpawnPositions = new List<Vector3>();
	[HideInInspector]
	public List<Vector3>		bigFireSpawnPositions	= new List<Vector3>();

	private SFX					fireInstance;
	private Rigidbody2D			rb;
	/// <summary>
	/// Replaced in Start by every Collider2D on the object.
	/// </summary>
	private Collider2D[]		col						= new Collider2D[2];
	/// <summary>
	/// Makes the ground hit handling run only once.
	/// </summary>
	private bool				collided;
	private bool				burning;

	public event EventHandler	Chop;
	public event EventHandler	TreeFalling;
	public event EventHandler	Burn;

	public int GrowthStage {
		get { return growthStage; }
	}

	public bool Burning {
		get { return burning; }
	}

	private void Start()
	{
		col = GetComponents<Collider2D>();
		rb = GetComponent<Rigidbody2D>();
		worldItem.ItemDamage += OnDamage;
		worldItem.ItemDeath += OnDeath;
	}

	public void ChopTree()
	{
		if (Chop != null)
			Chop(this, EventArgs.Empty);
	}

	public void OnBurn()
	{
		if (Burn != null)
			Burn(this, EventArgs.Empty);
	}

	public void OnTreeFalling()
	{
		if (TreeFalling != null)
			TreeFalling(this, EventArgs.Empty);
	}

	public void OnDamage(object sender, DamageEventArgs args)
	{
		ChopTree();
	}

	public void OnDeath(object sender, DeathEventArgs args)
	{
		// A burning tree ignores death, so it burns out instead of falling.
		if (!burning)
		{
			OnTreeFalling();
			worldItem.chunk.RemoveItem(worldItem, false, false, true);
			StartCoroutine(DownTree(args.DamageSide));
		}
	}

	public void SetFire()
	{
		burning = true;
		OnBurn();
		StartCoroutine(DoSetFire());
	}

	private IEnumerator DoSetFire()
	{
		List<Fire>		fires = new List<Fire>();
		
		if(fireSound)
		{
			fireInstance = AudioManager.Instance.Spawn(fireSound, transform, new Vector2(0f, 2f));
			fireInstance.Play();
		}

		// One fire spawns every 0.5 seconds; 3 small and 2 big positions take 2.5 seconds before
		// the 10 second burn.
		for(int i = 0; i < smallFireSpawnPositions.Count; i++)
		{
			GameObject	go = Instantiate(smallFirePrefab, transform.position + smallFireSpawnPositions[i], Quaternion.identity);
			go.transform.SetParent(transform);
			fires.Add(go.GetComponent<Fire>());
			yield return new WaitForSeconds(0.5f);
		}

		for(int i = 0; i < bigFireSpawnPositions.Count; i++)
		{
			GameObject	go = Instantiate(bigFirePrefab, transform.position + bigFireSpawnPositions[i], Quaternion.identity);
			go.transform.SetParent(transform);
			fires.Add(go.GetComponent<Fire>());
			yield return new WaitForSeconds(0.5f);
		}

		yield return new WaitForSeconds(10f);

		if (fireInstance)
			fireInstance.Stop();

		worldItem.ChangeItem(worldItem.misc.changeOnFire, false, false);

		Renderer	rend = GetComponent<Renderer>();
		float		blend = 0f;
		// Blend rises by 2 per second, so the fade from 0 to 1 takes about half a second.
		while(blend < 1f)
		{
			blend += Time.deltaTime * 2f;
			for(int i = 0; i < rend.materials.Length; i++) rend.materials[i].SetFloat("_Blend", blend);
			yield return null;
		}

		// Emission stops first and the 5 second wait gives the fires time to fade before the
		// object is destroyed.
		foreach(Fire fire in fires) fire.StopEmission();

		yield return new WaitForSeconds(5f);

		Destroy(worldItem.gameObject);
	}

	private IEnumerator DownTree(int side)
	{
		for (int i = 0; i < col.Length; i++)
			col[i].enabled = true;

		rb.isKinematic = false;
		// A 0.75 degree tilt, counterclockwise when side is negative and clockwise otherwise,
		// gives gravity a lean to start the fall.
		transform.eulerAngles = new Vector3(0f, 0f, side < 0 ? 0.75f : -0.75f);

		if(fallingSound)
			AudioManager.Instance.Spawn(fallingSound, transform, new Vector2(0f, 2f)).Play();

		// Fallback when no collision is hard enough: after 3 seconds, wait until the spin drops to
		// 0.3 or less, then one more frame.
		yield return new WaitForSeconds(3f);
		
		while(Mathf.Abs(rb.angularVelocity) > 0.3f) yield return null;
		yield return null;
		StartCoroutine(DoDestroy());
	}

	private void OnCollisionStay2D(Collision2D col)
	{
		if(!collided)
		{
			// The threshold grows with growth stage: 0.55 × (stage + 1) / 2, so stage 0 needs
			// 0.275 and stage 3 needs 1.1.
			if(col.relativeVelocity.magnitude > 0.55f * ((growthStage + 1) / 2f))
			{
				collided = true;

				if (hitGroundSound)
					AudioManager.Instance.Spawn(hitGroundSound, col.contacts[0].point).Play();

				// Stops the DownTree wait so DoDestroy is not started a second time.
				StopAllCoroutines();
				StartCoroutine(DoDestroy());
			}
		}
	}

	private IEnumerator DoDestroy()
	{
		yield return null;

		float		z = transform.eulerAngles.z;

		// eulerAngles.z lies in 0 to 360, so dust only spawns when the tree lies more than 70
		// degrees from upright.
		if (z > 70f && z < 290f)
		{
			for(int i = 0; i < dustSpawnPositions.Count; i++)
			{
				Instantiate(dustPrefab, transform.rotation * dustSpawnPositions[i] + transform.position, transform.rotation);
			}
		}

		if(generatePickup)
		{
			// One index cycles through the spawn positions across all drops; with 3 positions and
			// 5 pickups it gives 0, 1, 2, 0, 1.
			int			dropSpawnIndex = 0;
			for(int k = 0; k < worldItem.misc.drops.Count; k++)
			{
				ItemQuantity	itemQtd = worldItem.misc.drops[k].GenerateDrop();

				// One pickup spawns per unit of the generated quantity, each holding an item built
				// from the drop's item.
				for(int i = 0; i < itemQtd.quantity; i++)
				{
					GameObject				go = Instantiate(GameManager.Instance.pickupBlock, transform.rotation * dropSpawnPositions[dropSpawnIndex] + transform.position, Quaternion.identity);
					go.transform.eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(30, -30));
					Pickup					pickup = go.GetComponent<Pickup>();
					pickup.Item = ItemFactory.CreateFromItem(worldItem.misc.drops[k].item);

					dropSpawnIndex++;
					if(dropSpawnIndex >= dropSpawnPositions.Count) dropSpawnIndex = 0;
				}
			}
		}

		Destroy(worldItem.gameObject);
	}
}
