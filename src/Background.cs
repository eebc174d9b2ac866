/*
 * Builds and scrolls a tiled parallax backdrop of ground, cloud and rain-cloud layers that follows
 * a background camera and reacts to biome and weather changes. Init clones each authored layer
 * sprite into a left-to-right linked list of tiles. Refresh, which scales its motion by
 * Time.deltaTime, moves any end tile that falls too close to the camera over to the other end,
 * drifts the clouds and starts a staggered fade when the reference biome changes. GameManager
 * weather events either restart the rain clouds around the camera or fade them out through
 * coroutines, and the raining, stoppingRain and biomeInTransition flags shared by Refresh and
 * those coroutines decide which fades may start. Init must run before Refresh or the color
 * setters, because they read the lists it builds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using MapEditor;

public class Background : MonoBehaviour
{
	/// <summary>
	/// The attribute applies to biomeTransitionSpeed, the alpha change per second used by
	/// LayerTransition; it must be positive or its fade loops never finish, and with 2 a layer
	/// fades out in about half a second.
	/// </summary>
	[Tooltip("Check this if this are loaded in the mapEditor scene")]

	public float biomeTransitionSpeed;
	/// <summary>
	/// One authored tile per ground layer; a layer's index also selects its entry in each biome's
	/// layers data and its tint in BackgroundColor.
	/// </summary>
	public SpriteRenderer[] fieldLayers;
	public SpriteRenderer[] cloudLayers;
	public SpriteRenderer[] rainyCloudLayers;
	/// <summary>
	/// Indexed like rainyCloudLayers; start goes on the first tile of each layer when rain begins
	/// and is swapped for cloud when Refresh moves such a tile to the left end.
	/// </summary>
	public CloudSprite[] rainyCloudSprites;
	/// <summary>
	/// World units per second for each wind force, applied to every cloud layer alike.
	/// </summary>
	public float cloudWeakSpeed;
	public float cloudNormalSpeed;
	public float cloudStrongSpeed;
	/// <summary>
	/// Per-layer speed, indexed like rainyCloudLayers, applied only while raining is set.
	/// </summary>
	public float[] rainyCloudSpeed;
	public Transform backgroundCamera;

	/// <summary>
	/// Spacing between neighbouring tiles of each ground layer: sprite width times the tile's x
	/// scale.
	/// </summary>
	float[] fieldWidth;
	/// <summary>
	/// How close the camera may get to either end tile before Refresh moves the tile at the
	/// opposite end over.
	/// </summary>
	float[] fieldDistance;
	/// <summary>
	/// Tiles of each ground layer kept in left-to-right order, so First and Last are always the
	/// outermost tiles Refresh compares with the camera.
	/// </summary>
	LinkedList<SpriteRenderer>[] fieldPlanes;
	float[] cloudWidth;
	float[] cloudDistance;
	LinkedList<SpriteRenderer>[] cloudPlanes;
	/// <summary>
	/// Rain-cloud widths normally subtract 0.05 before scaling so neighbours overlap slightly;
	/// StopRain and HideRainyCloud drop that overlap while fading.
	/// </summary>
	float[] rainyCloudWidth;
	float[] rainyCloudDistance;
	LinkedList<SpriteRenderer>[] rainyCloudPlanes;
	/// <summary>
	/// Set from the start of rain until StopRain finishes; Refresh moves and reveals rain clouds
	/// only while it is set.
	/// </summary>
	bool raining = false;
	/// <summary>
	/// Set during StopRain's fade; keeps Refresh from making recycled rain clouds opaque again and
	/// keeps BiomeTransition from starting a rain-cloud fade.
	/// </summary>
	bool stoppingRain = false;
	/// <summary>
	/// Set by BiomeTransition and cleared only by the last layer's LayerTransition, so Refresh
	/// starts no new transition while one runs.
	/// </summary>
	bool biomeInTransition = false;

	/// <summary>
	/// Biome whose sprites the ground layers show, or are fading towards.
	/// </summary>
	BiomeID currentBiome;

	Color backgroundColor;
	public Color BackgroundColor
	{
		get { return backgroundColor; }
		set 
		{ 
			backgroundColor = value;
			
			// Stops before the last layer, which LastBackgroundColor colors on its own.
			for (int i = 0; i < fieldPlanes.Length - 1; i++)
			{
				foreach(var field in fieldPlanes[i])
				{
					// The blend weight comes from Utils.Normalize of Length - i over 0..Length, so
					// each layer index gets its own tint; Color.Lerp also blends alpha, so this
					// overwrites any alpha the tiles had.
					field.color = Color.Lerp(backgroundColor, Color.white, Utils.Normalize(fieldPlanes.Length - i, 0, fieldPlanes.Length));
				}
			}
		} 
	}
	Color lastBackgroundColor;
	public Color LastBackgroundColor
	{
		get { return lastBackgroundColor; }
		set 
		{ 
			lastBackgroundColor = value;
			
			// The last layer takes the color as given, with no blend toward white.
			foreach (var field in fieldPlanes [fieldPlanes.Length - 1]) 
			{
				field.color = lastBackgroundColor;
			}

		} 
	}
	
	public void Init()
	{
		// In the map editor no weather subscription is made; below, default(Weather) and later
		// WindForce.Normal are read instead of GameManager values.
		if (!SceneDefinitions.Instance.inMapEditor) 
		{
			GameManager.Instance.WeatherChange += WeatherChanged;
		}

		fieldPlanes = new LinkedList<SpriteRenderer>[fieldLayers.Length];
		
		for (int i = 0; i < fieldPlanes.Length; i++) 
		{
			fieldPlanes[i] = new LinkedList<SpriteRenderer>();
		}
		
		cloudPlanes = new LinkedList<SpriteRenderer>[cloudLayers.Length];
		for (int i = 0; i < cloudPlanes.Length; i++) 
		{
			cloudPlanes[i] = new LinkedList<SpriteRenderer>();
		}
		
		rainyCloudPlanes = new LinkedList<SpriteRenderer>[rainyCloudLayers.Length];
		for (int i = 0; i < rainyCloudPlanes.Length; i++) 
		{
			rainyCloudPlanes[i] = new LinkedList<SpriteRenderer>();
		}
		
		fieldDistance = new float[fieldLayers.Length];
		fieldWidth = new float[fieldLayers.Length];

		// The authored tile stays in the middle and copies go one width apart on each side: three
		// per side for layers 0 and 1 (seven tiles), two for the rest (five). With width 10 and
		// the authored tile at x 0, layer 0 ends up at -30 through 30.
		for (int i = 0; i < fieldLayers.Length; i++) 
		{
			Sprite sp = fieldLayers[i].GetComponent<SpriteRenderer>().sprite;
			fieldWidth[i] = (sp.bounds.max.x - sp.bounds.min.x) * fieldLayers[i].transform.localScale.x;
		
			fieldPlanes[i].AddFirst(fieldLayers[i]);
			// Each copy is cloned at the current end tile and then shifted one width outward, so
			// every new clone chains off the previous one.
			GameObject plane = Instantiate(fieldLayers[i].gameObject, fieldPlanes[i].First.Value.transform.position, Quaternion.identity);
			plane.transform.SetParent(transform);
			plane.transform.position = new Vector3(fieldPlanes[i].First.Value.transform.position.x - fieldWidth[i], 
			                                       plane.transform.position.y, plane.transform.position.z);
			fieldPlanes[i].AddFirst(plane.GetComponent<SpriteRenderer>());

			plane = Instantiate(fieldLayers[i].gameObject, fieldPlanes[i].First.Value.transform.position, Quaternion.identity);
			plane.transform.SetParent(transform);
			plane.transform.position = new Vector3(fieldPlanes[i].First.Value.transform.position.x - fieldWidth[i], 
			                                       plane.transform.position.y, plane.transform.position.z);
			fieldPlanes[i].AddFirst(plane.GetComponent<SpriteRenderer>());

			if (i <= 1)
			{
				plane = Instantiate(fieldLayers[i].gameObject, fieldPlanes[i].First.Value.transform.position, Quaternion.identity);
				plane.transform.SetParent(transform);
				plane.transform.position = new Vector3(fieldPlanes[i].First.Value.transform.position.x - fieldWidth[i], 
				                                       plane.transform.position.y, plane.transform.position.z);
				fieldPlanes[i].AddFirst(plane.GetComponent<SpriteRenderer>());
			}
		
			plane = Instantiate(fieldLayers[i].gameObject, fieldPlanes[i].Last.Value.transform.position, Quaternion.identity);
			plane.transform.SetParent(transform);
			plane.transform.position = new Vector3(fieldPlanes[i].Last.Value.transform.position.x + fieldWidth[i], 
			                                       plane.transform.position.y, plane.transform.position.z);
			fieldPlanes[i].AddLast(plane.GetComponent<SpriteRenderer>());
			
			plane = Instantiate(fieldLayers[i].gameObject, fieldPlanes[i].Last.Value.transform.position, Quaternion.identity);
			plane.transform.SetParent(transform);
			plane.transform.position = new Vector3(fieldPlanes[i].Last.Value.transform.position.x + fieldWidth[i], 
			                                       plane.transform.position.y, plane.transform.position.z);
			fieldPlanes[i].AddLast(plane.GetComponent<SpriteRenderer>());

			if (i <= 1)
			{
				plane = Instantiate(fieldLayers[i].gameObject, fieldPlanes[i].Last.Value.transform.position, Quaternion.identity);
				plane.transform.SetParent(transform);
				plane.transform.position = new Vector3(fieldPlanes[i].Last.Value.transform.position.x + fieldWidth[i], 
				                                       plane.transform.position.y, plane.transform.position.z);
				fieldPlanes[i].AddLast(plane.GetComponent<SpriteRenderer>());
			}


			// Layers 0 and 1 recycle when the camera is within 2.5 widths of an end; with tiles at
			// -30..30 spaced 10, the camera can pass x 5 before the tile at -30 moves to 40.
			if (i <= 1)
			{
				fieldDistance[i] = fieldWidth[i] * 2.5f;
			}
			else
			{
				fieldDistance[i] = fieldWidth[i];
			}
		}


		cloudDistance = new float[cloudLayers.Length];
		cloudWidth = new float[cloudLayers.Length];

		// Cloud rows always get five tiles, two on each side of the authored one, and recycle at
		// one width.
		for (int i = 0; i < cloudLayers.Length; i++) 
		{
			Sprite sp = cloudLayers[i].GetComponent<SpriteRenderer>().sprite;
			cloudWidth[i] = (sp.bounds.max.x - sp.bounds.min.x - 0.05f) * cloudLayers[i].transform.localScale.x;
			
			cloudPlanes[i].AddFirst(cloudLayers[i]);
			GameObject plane = Instantiate(cloudLayers[i].gameObject, cloudPlanes[i].First.Value.transform.position, Quaternion.identity);
			plane.transform.SetParent(transform);
			plane.transform.position = new Vector3(cloudPlanes[i].First.Value.transform.position.x - cloudWidth[i], 
			                                       plane.transform.position.y, plane.transform.position.z);
			cloudPlanes[i].AddFirst(plane.GetComponent<SpriteRenderer>());
			
			plane = Instantiate(cloudLayers[i].gameObject, cloudPlanes[i].First.Value.transform.position, Quaternion.identity);
			plane.transform.SetParent(transform);
			plane.transform.position = new Vector3(cloudPlanes[i].First.Value.transform.position.x - cloudWidth[i], 
			                                       plane.transform.position.y, plane.transform.position.z);
			cloudPlanes[i].AddFirst(plane.GetComponent<SpriteRenderer>());
			
			plane = Instantiate(cloudLayers[i].gameObject, cloudPlanes[i].Last.Value.transform.position, Quaternion.identity);
			plane.transform.SetParent(transform);
			plane.transform.position = new Vector3(cloudPlanes[i].Last.Value.transform.position.x + cloudWidth[i], 
			                                       plane.transform.position.y, plane.transform.position.z);
			cloudPlanes[i].AddLast(plane.GetComponent<SpriteRenderer>());

			plane = Instantiate(cloudLayers[i].gameObject, cloudPlanes[i].Last.Value.transform.position, Quaternion.identity);
			plane.transform.SetParent(transform);
			plane.transform.position = new Vector3(cloudPlanes[i].Last.Value.transform.position.x + cloudWidth[i], 
			                                       plane.transform.position.y, plane.transform.position.z);
			cloudPlanes[i].AddLast(plane.GetComponent<SpriteRenderer>());

			cloudDistance[i] = cloudWidth[i];
		}


		rainyCloudDistance = new float[rainyCloudLayers.Length];
		rainyCloudWidth = new float[rainyCloudLayers.Length];
		
		for (int i = 0; i < rainyCloudLayers.Length; i++) 
		{
			Sprite sp = rainyCloudLayers[i].GetComponent<SpriteRenderer>().sprite;
			rainyCloudWidth[i] = (sp.bounds.max.x - sp.bounds.min.x - 0.05f) * rainyCloudLayers[i].transform.localScale.x;
			
			rainyCloudPlanes[i].AddFirst(rainyCloudLayers[i]);
			GameObject plane = Instantiate(rainyCloudLayers[i].gameObject, rainyCloudPlanes[i].First.Value.transform.position, Quaternion.identity);
			plane.transform.SetParent(transform);
			plane.transform.position = new Vector3(rainyCloudPlanes[i].First.Value.transform.position.x - rainyCloudWidth[i], 
			                                       plane.transform.position.y, plane.transform.position.z);
			rainyCloudPlanes[i].AddFirst(plane.GetComponent<SpriteRenderer>());
			
			plane = Instantiate(rainyCloudLayers[i].gameObject, rainyCloudPlanes[i].First.Value.transform.position, Quaternion.identity);
			plane.transform.SetParent(transform);
			plane.transform.position = new Vector3(rainyCloudPlanes[i].First.Value.transform.position.x - rainyCloudWidth[i], 
			                                       plane.transform.position.y, plane.transform.position.z);
			rainyCloudPlanes[i].AddFirst(plane.GetComponent<SpriteRenderer>());
			
			plane = Instantiate(rainyCloudLayers[i].gameObject, rainyCloudPlanes[i].Last.Value.transform.position, Quaternion.identity);
			plane.transform.SetParent(transform);
			plane.transform.position = new Vector3(rainyCloudPlanes[i].Last.Value.transform.position.x + rainyCloudWidth[i], 
			                                       plane.transform.position.y, plane.transform.position.z);
			rainyCloudPlanes[i].AddLast(plane.GetComponent<SpriteRenderer>());
			
			plane = Instantiate(rainyCloudLayers[i].gameObject, rainyCloudPlanes[i].Last.Value.transform.position, Quaternion.identity);
			plane.transform.SetParent(transform);
			plane.transform.position = new Vector3(rainyCloudPlanes[i].Last.Value.transform.position.x + rainyCloudWidth[i], 
			                                       plane.transform.position.y, plane.transform.position.z);
			rainyCloudPlanes[i].AddLast(plane.GetComponent<SpriteRenderer>());
			
			rainyCloudDistance[i] = rainyCloudWidth[i];
		}
		
		// Outside rain every rain-cloud tile becomes fully transparent white, so later fades and
		// reveals start from alpha 0.
		if( (SceneDefinitions.Instance.inMapEditor ? default(Weather) : GameManager.Instance.Weather) != Weather.Rainy )
		{
			raining = false;
			for( int i = 0 ; i < rainyCloudLayers.Length ; i++ )
			{
				foreach(var cloud in rainyCloudPlanes[i])
				{		
					cloud.color = new Color(1f, 1f, 1f, 0f);
				}
			}
		}
		else
		{
			raining = true;
		}


		// The layers as authored are treated as Grasslands; only a defined, different reference
		// biome swaps sprites, instantly and without a fade.
		currentBiome = BiomeID.Grasslands;
		BiomeID newBiome = SceneDefinitions.Instance.inMapEditor ? MapEditorManager.Instance.referenceBiome : Planet.Instance.ReferenceBiome;
		if (newBiome != BiomeID.Undefined && newBiome != currentBiome) 
		{
			InstantSetBiome(newBiome);
		}
	}
	
	public void Refresh()
	{
		for (int i = 0; i < fieldLayers.Length; i++) 
		{
			bool readjust;
			
			// Repeats until both ends are at least the distance from the camera, so a big camera
			// jump is covered by several moves in one call. With width and distance 10, tiles at
			// 0..40 and the camera at 31: 40 - 31 = 9 < 10, so the tile at 0 moves to 50, giving
			// gaps of 19 and 21, and the loop stops.
			do 
			{
				readjust = false;
				if (fieldPlanes[i].Last.Value.transform.position.x - backgroundCamera.position.x < fieldDistance[i]) 
				{
					SpriteRenderer first = fieldPlanes[i].First.Value;
					first.transform.position = new Vector3(fieldPlanes[i].Last.Value.transform.position.x + fieldWidth[i], 
					                                       first.transform.position.y, first.transform.position.z);
					fieldPlanes[i].RemoveFirst();
					fieldPlanes[i].AddLast(first);
					readjust = true;
					
				}
				else if (backgroundCamera.position.x - fieldPlanes[i].First.Value.transform.position.x < fieldDistance[i]) 
				{
					SpriteRenderer last = fieldPlanes[i].Last.Value;
					last.transform.position = new Vector3(fieldPlanes[i].First.Value.transform.position.x - fieldWidth[i], 
					                                      last.transform.position.y, last.transform.position.z);
					fieldPlanes[i].RemoveLast();
					fieldPlanes[i].AddFirst(last);
					readjust = true;
				}
			} while (readjust);
		}

		for (int i = 0; i < cloudLayers.Length; i++) 
		{
			bool readjust;
			
			do {
				readjust = false;
				if (cloudPlanes[i].Last.Value.transform.position.x - backgroundCamera.position.x < cloudDistance[i]) 
				{
					SpriteRenderer first = cloudPlanes[i].First.Value;
					first.transform.position = new Vector3(cloudPlanes[i].Last.Value.transform.position.x + cloudWidth[i], 
					                                       first.transform.position.y, first.transform.position.z);
					cloudPlanes[i].RemoveFirst();
					cloudPlanes[i].AddLast(first);
					readjust = true;
				}
				else if (backgroundCamera.position.x - cloudPlanes[i].First.Value.transform.position.x < cloudDistance[i]) 
				{
					SpriteRenderer last = cloudPlanes[i].Last.Value;
					last.transform.position = new Vector3(cloudPlanes[i].First.Value.transform.position.x - cloudWidth[i], 
					                                      last.transform.position.y, last.transform.position.z);
					cloudPlanes[i].RemoveLast();
					cloudPlanes[i].AddFirst(last);
					readjust = true;
				}
			} while (readjust);
		}
		
		for (int i = 0; i < rainyCloudLayers.Length; i++) 
		{
			bool readjust;
			
			do {
				readjust = false;
				if (rainyCloudPlanes[i].Last.Value.transform.position.x - backgroundCamera.position.x < rainyCloudDistance[i]) 
				{
					SpriteRenderer first = rainyCloudPlanes[i].First.Value;
					first.transform.position = new Vector3(rainyCloudPlanes[i].Last.Value.transform.position.x + rainyCloudWidth[i], 
					                                       first.transform.position.y, first.transform.position.z);
					rainyCloudPlanes[i].RemoveFirst();
					rainyCloudPlanes[i].AddLast(first);
					readjust = true;
				}
				else if (backgroundCamera.position.x - rainyCloudPlanes[i].First.Value.transform.position.x < rainyCloudDistance[i]) 
				{
					SpriteRenderer last = rainyCloudPlanes[i].Last.Value;
					last.transform.position = new Vector3(rainyCloudPlanes[i].First.Value.transform.position.x - rainyCloudWidth[i], 
					                                      last.transform.position.y, last.transform.position.z);
					rainyCloudPlanes[i].RemoveLast();
					rainyCloudPlanes[i].AddFirst(last);
					readjust = true;

					// A tile re-entering at the left end during rain in a biome with rainy clouds
					// turns opaque unless rain is stopping, and loses the start sprite, so
					// transparent tiles become visible one by one as they wrap round.
					if (raining && BiomeDatabase.Instance.biomes[currentBiome].haveRainyClouds) 
					{
						if(last.color.a < 1)
						{
							if(!stoppingRain)
								last.color = new Color(1f, 1f, 1f, 1f);
						}
						if (last.sprite == rainyCloudSprites[i].start)
							last.sprite = rainyCloudSprites [i].cloud;
					}
				}
			} while (readjust);
		}

		// Rain clouds keep moving during StopRain's fade and after HideRainyCloud, since raining
		// stays set through both.
		if (raining)
		{
			for (int i = 0; i < rainyCloudLayers.Length; i++) {
				foreach (var cloud in rainyCloudPlanes[i])
				{
					cloud.transform.Translate(rainyCloudSpeed[i] * Time.deltaTime, 0, 0);
				}
			}
		}

		for (int i = 0; i < cloudLayers.Length; i++) 
		{
			// Every cloud layer drifts at the current wind speed; a wind value outside these three
			// cases leaves the clouds still.
			switch ((SceneDefinitions.Instance.inMapEditor ? WindForce.Normal : GameManager.Instance.Wind)) 
			{
				case WindForce.Weak:
					foreach (var cloud in cloudPlanes[i])
					{
						cloud.transform.Translate(cloudWeakSpeed * Time.deltaTime, 0, 0);
					}
					break;
				
				case WindForce.Normal:
					foreach (var cloud in cloudPlanes[i])
					{
						cloud.transform.Translate(cloudNormalSpeed * Time.deltaTime, 0, 0);
					}
					break;
				
				case WindForce.Strong:
					foreach (var cloud in cloudPlanes[i])
					{
						cloud.transform.Translate(cloudStrongSpeed * Time.deltaTime, 0, 0);
					}
					break;
			}
		}

		// A biome change seen during a transition is not lost: once biomeInTransition clears, a
		// later Refresh picks it up.
		BiomeID newBiome = SceneDefinitions.Instance.inMapEditor ? MapEditorManager.Instance.referenceBiome : Planet.Instance.ReferenceBiome;

		if (newBiome != BiomeID.Undefined && newBiome != currentBiome && !biomeInTransition) 
		{ 		
			BiomeTransition(newBiome);
		}
	}

	/// <summary>
	/// Switches rain-cloud visibility when the old and new biome differ in having rainy clouds,
	/// then fades each ground layer out and back in with the new biome's sprite.
	/// </summary>
	void BiomeTransition(BiomeID toBiome)
	{
		biomeInTransition = true;

		// Skipped while StopRain runs, so its fade is not cut short by StopAllCoroutines.
		if (raining && !stoppingRain) 
		{
			bool oldHasRainyClouds = BiomeDatabase.Instance.biomes [currentBiome].haveRainyClouds;
			if (oldHasRainyClouds && !BiomeDatabase.Instance.biomes [toBiome].haveRainyClouds) 
			{
				// StopAllCoroutines halts every coroutine on this component, such as an earlier
				// rain-cloud fade, before the opposite fade begins.
				StopAllCoroutines();
				StartCoroutine(HideRainyCloud());
			} 
			else if (!oldHasRainyClouds && BiomeDatabase.Instance.biomes [toBiome].haveRainyClouds) 
			{
				StopAllCoroutines();
				StartCoroutine(ShowRainyCloud());
			}
		}

		// Set before the fades finish, so Refresh's rainy-cloud checks already use the new biome.
		currentBiome = toBiome;
		
		// Layer i starts after i * 0.04 s, giving 0, 0.04 … 0.16 for five layers; only the last
		// layer, started last, passes endTransition and clears biomeInTransition.
		for (int i = 0; i < fieldPlanes.Length - 1; i++) 
		{
			StartCoroutine(LayerTransition(toBiome, i, i * 0.04f));
		}
		
		StartCoroutine(LayerTransition(toBiome, fieldPlanes.Length - 1, (fieldPlanes.Length - 1) * 0.04f, true));
	}

	void InstantSetBiome(BiomeID biome)
	{
		currentBiome = biome;
		for (int i = 0; i < fieldPlanes.Length; i++) 
		{
			SetLayer(biome, i);
		}
	}

	/// <summary>
	/// Puts the biome's sprite and height on every tile of one layer and re-spaces the tiles around
	/// the middle one by the new sprite width; a null sprite disables the layer's tiles and leaves
	/// its width and distance unchanged.
	/// </summary>
	void SetLayer(BiomeID toBiome, int index)
	{
		BiomeData newBiomeData = BiomeDatabase.Instance.biomes [toBiome];
		Sprite sp = newBiomeData.layers[index].sprite;

		if (sp == null) 
		{ 
			LinkedListNode<SpriteRenderer> nextPlane = fieldPlanes [index].First;
			while (nextPlane != null) 
			{
				nextPlane.Value.enabled = false;
				nextPlane = nextPlane.Next;
			}
			return;
		}

		fieldWidth[index] = (sp.bounds.max.x - sp.bounds.min.x) * fieldPlanes[index].First.Value.transform.localScale.x;

		// Count / 2 picks tile 2 of 5 or 3 of 7; it keeps its x and the others sit whole widths
		// away, e.g. middle at 0 and width 12 give -24, -12, 0, 12, 24.
		int middleIndex = fieldPlanes [index].Count / 2;
		float middleXPos = fieldPlanes [index].ElementAt (middleIndex).transform.position.x;

		LinkedListNode<SpriteRenderer> plane = fieldPlanes [index].First;
		int planeIndex = 0;
		while (plane != null) 
		{
			if (!plane.Value.enabled)
			{
				plane.Value.enabled = true;
			}

			plane.Value.sprite = sp;

			Vector3 pos = plane.Value.transform.localPosition;
			// Height comes from the biome data and, like x, is written to the local position.
			pos.y = newBiomeData.layers[index].yPosition;

			if (planeIndex < middleIndex) 
			{
				pos.x = middleXPos - fieldWidth [index] * (middleIndex - planeIndex);
			} 
			else if (planeIndex > middleIndex) 
			{
				pos.x = middleXPos + fieldWidth [index] * (planeIndex - middleIndex);
			}

			plane.Value.transform.localPosition = pos;
			plane = plane.Next;
			planeIndex++;
		}

		// From here the recycle distance is one width for every layer, including layers 0 and 1,
		// which Init gave 2.5 widths.
		fieldDistance[index] = fieldWidth[index];
	}

	/// <summary>
	/// Waits for delay, fades the whole layer to alpha 0, applies the new sprite with the same
	/// layout as SetLayer, then fades back to 1; each frame copies the first tile's color to all
	/// tiles, so their RGB follows that tile.
	/// </summary>
	IEnumerator LayerTransition(BiomeID toBiome, int index, float delay, bool endTransition = false)
	{
		yield return new WaitForSeconds (delay);

		SpriteRenderer spriteRenderer = fieldPlanes[index].First.Value;
		Color color = spriteRenderer.color;
		
		// A layer hidden earlier is already at alpha 0, so this loop is skipped and the new sprite
		// fades straight in.
		while(color.a > 0)
		{					
			color.a = Mathf.Clamp01 (color.a - Time.deltaTime * biomeTransitionSpeed);
			
			LinkedListNode<SpriteRenderer> nextPlane = fieldPlanes[index].First;
			while (nextPlane != null) 
			{
				nextPlane.Value.color = color;
				nextPlane = nextPlane.Next;
			}
			
			yield return null;
		}
	
		BiomeData newBiomeData = BiomeDatabase.Instance.biomes[toBiome];
		Sprite sp = newBiomeData.layers[index].sprite;
		
		// The layer stays disabled at alpha 0; the last layer still clears the flag here, so later
		// transitions are not blocked.
		if (sp == null) 
		{ 
			LinkedListNode<SpriteRenderer> nextPlane = fieldPlanes[index].First;
			while (nextPlane != null) 
			{
				nextPlane.Value.enabled = false;
				nextPlane = nextPlane.Next;
			}
			if(endTransition)
			{
				biomeInTransition = false;
			}

			yield break;
		}

		fieldWidth[index] = (sp.bounds.max.x - sp.bounds.min.x) * fieldPlanes[index].First.Value.transform.localScale.x;

		int middleIndex = fieldPlanes[index].Count / 2;
		float middleXPos = fieldPlanes [index].ElementAt (middleIndex).transform.position.x;
	
		LinkedListNode<SpriteRenderer> plane = fieldPlanes[index].First;
		int planeIndex = 0;
		while (plane != null) 
		{
			if(!plane.Value.enabled)
			{
				plane.Value.enabled = true;
			}

			plane.Value.sprite = sp;

			Vector3 pos = plane.Value.transform.localPosition;
			pos.y = newBiomeData.layers[index].yPosition;
			
			if(planeIndex < middleIndex)
			{
				pos.x = middleXPos - fieldWidth[index] * (middleIndex - planeIndex);
			}
			else if(planeIndex > middleIndex)
			{
				pos.x = middleXPos + fieldWidth[index] * (planeIndex - middleIndex);
			}
				
			plane.Value.transform.localPosition = pos;
			plane = plane.Next;
			planeIndex++;
		}

		fieldDistance [index] = fieldWidth [index];

		while(color.a < 1)
		{
			color.a = Mathf.Clamp01 (color.a + Time.deltaTime * biomeTransitionSpeed);
				
			LinkedListNode<SpriteRenderer> nextPlane = fieldPlanes[index].First;
			while (nextPlane != null) 
			{
				nextPlane.Value.color = color;
				nextPlane = nextPlane.Next;
			}
			
			yield return null;
		}

		if (endTransition) 
		{
			biomeInTransition = false;
		}
	}

	/// <summary>
	/// Subscribed in Init outside the map editor; rain restarts the rain clouds around the camera
	/// and any other weather starts StopRain.
	/// </summary>
	void WeatherChanged (object sender, WeatherEventArgs args)
	{
		if (args.CurrentWeather == Weather.Rainy) 
		{
			raining = true;
			ReinitializeRainyClouds();
			
			if (BiomeDatabase.Instance.biomes[currentBiome].haveRainyClouds)
			{
					for (int i = 0; i < rainyCloudPlanes.Length; i++) 
					{
						// Only the first tile of each layer is made opaque here, with the start
						// sprite; Refresh reveals the rest as tiles wrap to the left end.
						rainyCloudPlanes[i].First.Value.sprite = rainyCloudSprites[i].start;
						rainyCloudPlanes[i].First.Value.color = new Color(1f, 1f, 1f, 1f);
					}
			} 
		} 
		else 
		{ 
			// Also runs when no rain was falling; then it ends at its first check if layer 0's
			// first tile is already transparent.
			StartCoroutine (StopRain ());
		}
	}
	
	/// <summary>
	/// Restores the overlapping width and lays out the first five tiles of each layer around the
	/// world point at the viewport centre, 95 units from the camera; width 10 and a centre at 100
	/// give 80, 90, 100, 110, 120. It needs a Camera on backgroundCamera and at least five tiles
	/// per layer, as Init builds.
	/// </summary>
	void ReinitializeRainyClouds()
	{
		for (int i = 0; i < rainyCloudLayers.Length; i++) 
		{
			Sprite sp = rainyCloudLayers[i].GetComponent<SpriteRenderer>().sprite;
			rainyCloudWidth[i] = (sp.bounds.max.x - sp.bounds.min.x - 0.05f) * rainyCloudLayers[i].transform.localScale.x;
		}
		
		float start = backgroundCamera.GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 95f)).x;
		
		for (int i = 0; i < rainyCloudPlanes.Length; i++) 
		{
			int index = 0;
			int middleIndex = 2;
			LinkedListNode<SpriteRenderer> nextPlane = rainyCloudPlanes[i].First;
			while (index < 5) 
			{
				Vector3 pos = nextPlane.Value.transform.position;
				nextPlane.Value.transform.position = new Vector3(start - rainyCloudWidth[i] * (middleIndex - index), pos.y, pos.z);
				index++;
				nextPlane = nextPlane.Next;
			}
		}
	}

	/// <summary>
	/// Keeps each layer's first tile where it is and places every following tile one current width
	/// to the right of the previous, so a changed width takes effect without gaps.
	/// </summary>
	void ReadjustRainyCloudsPosition()
	{
		for (int i = 0; i < rainyCloudLayers.Length; i++) 
		{
			IEnumerator<SpriteRenderer> enumerator = rainyCloudPlanes[i].GetEnumerator();
			float lastPosition = 0;
			
			if(enumerator.MoveNext())
			{
				lastPosition = enumerator.Current.transform.position.x;
			}
			
			while (enumerator.MoveNext()) 
			{
				SpriteRenderer plane = enumerator.Current;
				plane.transform.position = new Vector3(lastPosition + rainyCloudWidth[i], 
				                                       plane.transform.position.y, plane.transform.position.z);
				lastPosition = plane.transform.position.x;
			}
		}
	}

	/// <summary>
	/// Fades rain clouds out at 0.3 + 0.15 * i alpha per second per layer, so layer 0 needs about
	/// 3.3 s from opaque and layer 2 about 1.7 s, then clears both rain flags.
	/// </summary>
	IEnumerator StopRain()
	{
		stoppingRain = true;
		
		for (int i = 0; i < rainyCloudLayers.Length; i++) 
		{
			Sprite sp = rainyCloudLayers[i].GetComponent<SpriteRenderer>().sprite;
			rainyCloudWidth[i] = (sp.bounds.max.x - sp.bounds.min.x) * rainyCloudLayers[i].transform.localScale.x;
		}
		
		ReadjustRainyCloudsPosition();
		
		// Watches only layer 0's first tile, the one with the lowest fade rate.
		while(rainyCloudPlanes[0].First.Value.color.a > 0)
		{
			for(int i = 0 ; i < rainyCloudPlanes.Length ; i++ )
			{
				float newAlpha = Mathf.Clamp01(rainyCloudPlanes[i].First.Value.color.a - Time.deltaTime * (i*0.15f + 0.3f));
				
				foreach(var cloud in rainyCloudPlanes[i])
				{
					// Mathf.Min keeps tiles already fainter than the first tile from brightening.
					cloud.color = new Color(1f, 1f, 1f, Mathf.Min(newAlpha, cloud.color.a));
				}
			}
			
			yield return null;
		}
		
		stoppingRain = false;
		raining = false;
	}

	/// <summary>
	/// Same fade as StopRain, but raining stays set, so the clouds keep moving unseen and
	/// ShowRainyCloud can bring them back on a later biome change.
	/// </summary>
	IEnumerator HideRainyCloud()
	{
		for (int i = 0; i < rainyCloudLayers.Length; i++) 
		{
			Sprite sp = rainyCloudLayers[i].GetComponent<SpriteRenderer>().sprite;
			rainyCloudWidth[i] = (sp.bounds.max.x - sp.bounds.min.x) * rainyCloudLayers[i].transform.localScale.x;
		}
		
		ReadjustRainyCloudsPosition();
		
		while(rainyCloudPlanes[0].First.Value.color.a > 0)
		{
			for(int i = 0 ; i < rainyCloudPlanes.Length ; i++ )
			{
				float newAlpha = Mathf.Clamp01(rainyCloudPlanes[i].First.Value.color.a - Time.deltaTime * (i*0.15f + 0.3f));
				
				foreach(var cloud in rainyCloudPlanes[i])
				{
					cloud.color = new Color(1f, 1f, 1f, Mathf.Min(newAlpha, cloud.color.a));
				}
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Sets every tile of a layer to the first tile's alpha plus the per-layer rate, so all tiles
	/// brighten together; once layer 0's first tile is opaque it restores the 0.05 overlap and lays
	/// the tiles out again.
	/// </summary>
	IEnumerator ShowRainyCloud()
	{		
		while(rainyCloudPlanes[0].First.Value.color.a < 1)
		{
			for(int i = 0 ; i < rainyCloudPlanes.Length ; i++ )
			{
				float newAlpha = Mathf.Clamp01(rainyCloudPlanes[i].First.Value.color.a + Time.deltaTime * (i*0.15f + 0.3f));
				
				foreach(var cloud in rainyCloudPlanes[i])
				{
					cloud.color = new Color(1f, 1f, 1f, newAlpha);
				}
			}
			
			yield return null;
		}

		for (int i = 0; i < rainyCloudLayers.Length; i++) 
		{
			Sprite sp = rainyCloudLayers[i].GetComponent<SpriteRenderer>().sprite;
			rainyCloudWidth[i] = (sp.bounds.max.x - sp.bounds.min.x - 0.05f) * rainyCloudLayers[i].transform.localScale.x;
		}
		
		ReadjustRainyCloudsPosition();
	}
}
