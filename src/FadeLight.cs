/*
 * Fades a Light's intensity up from zero to its starting value and, when startsOnEnable is set or
 * after a hit, back down again. Start records the light's intensity, zeroes it and runs FadeIn.
 * FadeIn chains into FadeOut only under startsOnEnable or a hit. Hit switches the target to
 * OnHitIntensity and restarts the fade from the current intensity.
 */
using UnityEngine;
using System;
using System.Collections;

public class FadeLight : MonoBehaviour
{
    public bool startsOnEnable;
    public float fadeInDelay;
    public float fadeInSpeed;
    public float fadeOutDelay;
    public float fadeOutSpeed;
    public float hitSpeed;
    [Range(0f, 8f)]public float OnHitIntensity;

    private Light goLight;
    private float startIntensity;
    private float currentIntensity;
    private bool hit;

	void Start () 
	{
        goLight = GetComponent<Light>();
        this.startIntensity = goLight.intensity;
        goLight.intensity = 0;

        StartCoroutine(FadeIn());
	}

    /// <summary>
    /// The rate is proportional to the target, so fadeInSpeed 2 reaches any target in about half a
    /// second; the last step is clamped to the target.
    /// </summary>
    IEnumerator FadeIn()
    {
        if (startsOnEnable || hit)
            yield return new WaitForSeconds(fadeInDelay);

        while (currentIntensity < (hit ? OnHitIntensity : startIntensity))
        {
            currentIntensity += Time.deltaTime * (hit ? OnHitIntensity * hitSpeed : startIntensity * fadeInSpeed);
            if (currentIntensity > (hit ? OnHitIntensity : startIntensity))
                currentIntensity = hit ? OnHitIntensity : startIntensity;
            goLight.intensity = currentIntensity;
            yield return null;
        }

        if (startsOnEnable || hit)
            StartCoroutine(FadeOut());
    }

    /// <summary>
    /// Fades by fadeOutSpeed times the same target per second and clamps at zero.
    /// </summary>
    IEnumerator FadeOut()
    {
        if (fadeOutDelay > 0)
            yield return new WaitForSeconds(fadeOutDelay);

        while (currentIntensity > 0)
        {
            currentIntensity -= Time.deltaTime * fadeOutSpeed * (hit ? OnHitIntensity : startIntensity);
            if (currentIntensity < 0)
                currentIntensity = 0;
            goLight.intensity = currentIntensity;
            yield return null;
        }
    }

    /// <summary>
    /// Stopping all coroutines first keeps an earlier fade from fighting the new one;
    /// currentIntensity is kept, so the fade resumes from the light's present level.
    /// </summary>
    public void Hit()
    {
        this.hit = true;

        StopAllCoroutines();
        StartCoroutine(FadeIn());
    }
}
