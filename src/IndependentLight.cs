/*
 * A light whose reach, MaxDistance, is animated by coroutines and which is listed in the planet's
 * independentLightRegistry while lit. Each public animation stops any running one first, so only
 * one coroutine changes MaxDistance at a time. IncreaseLight and BigBang register the light.
 * DecreaseLight, and the shrink at the end of BigBang, unregister it once the reach hits zero.
 */
using System.Collections;
using UnityEngine;

public class IndependentLight : MonoBehaviour
{
    public LightType Type = LightType.Radial;
    public Color Color = Color.white;
    public float MaxDistance;
    public float MinFlicker;

    /// <summary>
    /// Cached copy of transform.position, refreshed by UpdatePosition and on every registration.
    /// </summary>
    [HideInInspector]
    public Vector3 position;

    public void UpdatePosition()
    {
        position = transform.position;
    }

    public void Register()
    {
        // Nothing happens without an active planet and a registry, and the Contains check keeps
        // the light from being listed twice.
        if (!Planet.isActive || Planet.Instance.independentLightRegistry == null || Planet.Instance.independentLightRegistry.Contains(this))
        {
            return;
        }
        UpdatePosition();
        Planet.Instance.independentLightRegistry.Add(this);
    }

    public void Unregister()
    {
        if (Planet.isActive && Planet.Instance.independentLightRegistry != null)
        {
            Planet.Instance.independentLightRegistry.Remove(this);
        }
    }

    // Lights up and grows to maxDistance in the given seconds
    public void IncreaseLight(float maxDistance, float time)
    {
        StopAllCoroutines();
        Register();
        StartCoroutine(DoIncreaseLight(maxDistance, time));
    }

    // Shrinks by speed units a second, then goes out
    public void DecreaseLight(float speed)
    {
        StopAllCoroutines();
        StartCoroutine(DoDecreaseLight(speed));
    }

    // A flash: at once to maxDistance, held for the given seconds, then shrinks by speed units a second
    public void BigBang(float maxDistance, float speed, float time)
    {
        StopAllCoroutines();
        MaxDistance = maxDistance;
        Register();
        StartCoroutine(DoBigBang(speed, time));
    }

    IEnumerator DoIncreaseLight(float maxDistance, float time)
    {
        // Lerps from the current reach, so a partly lit light grows on from where it is; e.g. from
        // 2 to 10 over 2 s, at timer 1 the reach is 6.
        float from = MaxDistance;
        float timer = 0f;
        while (timer < time)
        {
            timer += Time.deltaTime;
            MaxDistance = Mathf.Lerp(from, maxDistance, timer / time);
            yield return null;
        }
        // Also sets the target when time is zero or less and the loop never runs.
        MaxDistance = maxDistance;
    }

    IEnumerator DoDecreaseLight(float speed)
    {
        while (MaxDistance > 0f)
        {
            // Max stops the reach at zero; e.g. 3 at speed 2 with 0.5 s frames goes 2, 1, 0 over
            // three frames.
            MaxDistance = Mathf.Max(0f, MaxDistance - speed * Time.deltaTime);
            yield return null;
        }
        Unregister();
    }

    IEnumerator DoBigBang(float speed, float time)
    {
        yield return new WaitForSeconds(time);
        // The shrink runs as a nested coroutine on this object, so StopAllCoroutines stops it as
        // well.
        yield return StartCoroutine(DoDecreaseLight(speed));
    }

    void OnDestroy()
    {
        Unregister();
    }
}
