/*
 * Flashes this object's Light while it rains: each change to rainy weather restarts the flash
 * loop, which waits 25 seconds, then for each flash moves the light to a random spot across the
 * background camera's view, drives its range through four timed ramps, sets it to zero and pauses
 * 0.1 to 1 second, until the weather is no longer rainy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Lightning : MonoBehaviour
{
		public List<Vector3> lightningPositions;
		public Camera backgroundCamera;
		public float range;
		private Light lightningLight;

		// Use this for initialization
		void Start()
		{
				lightningLight = GetComponent<Light>();
				GameManager.Instance.WeatherChange += OnWeatherChange;
		}

		private void OnWeatherChange(object sender, WeatherEventArgs args)
		{
				if (args.CurrentWeather == Weather.Rainy)
				{
						StopAllCoroutines();
						StartCoroutine(DoLightning());
				}
		}

		IEnumerator DoLightning()
		{
				yield return new WaitForSeconds(25f);
				while (GameManager.Instance.Weather == Weather.Rainy)
				{
						// Integer Range excludes the top, so speed is 10 to 15; a factor-1 ramp
						// takes about 1/speed seconds, 0.1 s at 10. lightningPositions must not be
						// empty.
						float speed = UnityEngine.Random.Range(10, 16);
						int posIndex = UnityEngine.Random.Range(0, lightningPositions.Count);

						transform.localPosition =
								new Vector3(backgroundCamera.ViewportToWorldPoint(
										new Vector3(UnityEngine.Random.Range(0f, 1f), 0.5f, lightningPositions[posIndex].z)).x,
										lightningPositions[posIndex].y,
										lightningPositions[posIndex].z);
						float blend = 0;
						while (blend <= 1)
						{
								lightningLight.range = Mathf.Lerp(0, range, blend);
								blend += (Time.deltaTime*speed);
								yield return null;
						}
						blend = 0;
						while (blend <= 1)
						{
								// Stages jump from 0.25 to 0.2 and from 0.5 to 0.75 of range.
								lightningLight.range = Mathf.Lerp(range, range*0.25f, blend);
								blend += (Time.deltaTime*speed*1.6f);
								yield return null;
						}
						blend = 0;
						while (blend <= 1)
						{
								lightningLight.range = Mathf.Lerp(range*0.2f, range*0.5f, blend);
								blend += (Time.deltaTime*speed*1.4f);
								yield return null;
						}
						blend = 0;
						while (blend <= 1)
						{
								lightningLight.range = Mathf.Lerp(range*0.75f, 0, blend);
								blend += (Time.deltaTime*speed);
								yield return null;
						}
						lightningLight.range = 0;
						yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 1f));
				}
		}
}
