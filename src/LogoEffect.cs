/*
 * Plays an intro. After waitToEmit seconds it starts particle emission with a stronger first
 * manipulator and added turbulence. After a further waitLogoFade seconds it loads sceneToLoad
 * asynchronously.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using ParticlePlayground;

public class LogoEffect : MonoBehaviour
{
	public float waitToEmit;
	public float waitLogoFade;
	public string sceneToLoad;

	PlaygroundParticlesC particles;
	bool ready;

	/// <summary>
	/// Unity runs a Start that returns IEnumerator as a coroutine.
	/// </summary>
	IEnumerator Start ()
	{
		particles = GetComponent<PlaygroundParticlesC>();

		yield return new WaitForSeconds(waitToEmit);
		particles.emit = true;
		particles.manipulators[0].strength = 7;
		particles.turbulenceStrength = 30;

		yield return new WaitForSeconds(waitLogoFade);

		yield return SceneManager.LoadSceneAsync(sceneToLoad);
	}
}
