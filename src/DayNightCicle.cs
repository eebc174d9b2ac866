/*
 * Drives the sky and lighting through a day cycle. The hour comes from GameManager in play and
 * from the map editor's manager in the editor, and it is matched against
 * Planet.Instance.ambientTransitions, where each transition has a min..max hour window, a sky
 * texture and a set of colours. Start, and in the editor every Update, pick the pair of
 * transitions around the hour and copy the applied values into the current* fields. While the hour
 * is inside a window, Update lerps from that copy to the window's targets and drives the
 * material's _Blend, then rebases once _Blend reaches 1. A weather change that arrives between
 * transitions runs a coroutine that eases the rain-dependent colours and keeps the copied values
 * in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DayNightCicle : MonoBehaviour
{
    public Light backgroundLight;
    public Background background;
    /// <summary>
    /// Shared material taken from this object's Renderer, so texture and _Blend changes affect
    /// every renderer using it. Update also reads _Blend back to learn whether a transition has
    /// finished.
    /// </summary>
    private Material material;
    /// <summary>
    /// These current* fields hold the values in force when the current transition began, and Update
    /// lerps from them. They must be refreshed whenever a transition completes or the rain
    /// coroutine moves the colours, or the next lerp jumps back to stale values.
    /// </summary>
    private Color currentAmbientColor;
    private Color currentBackgroundLight;
    private Color currentBackgroundColor;
    private Color currentLastBackgroundColor;
    private Color currentAmbientLightColor;
    private float currentAmbientLightMaxDistance;
    /// <summary>
    /// Progress of the active transition. 0 means none is under way, which lets a weather change
    /// start the rain blend and lets a new transition cancel it.
    /// </summary>
    private float blend;

    private void Start()
    {
        blend = 0f;
        material = GetComponent<Renderer>().sharedMaterial;
        // The hour source differs by scene. The same selection is repeated in Update and
        // BlendRainColors.
        float hour = (!SceneDefinitions.Instance.inMapEditor) ? GameManager.Instance.Hour : MapEditor.MapEditorManager.Instance.HourDecimal;
        int i = 0;
        // Finds the first transition whose max exceeds the hour. With maxes 8 and 20, hour 12
        // stops at index 1, while hour 22 runs off the end and wraps to 0. The scan relies on
        // transitions being ordered by hour.
        while (i < Planet.Instance.ambientTransitions.Length && hour >= Planet.Instance.ambientTransitions[i].max)
        {
            i++;
        }
        if (i == Planet.Instance.ambientTransitions.Length)
        {
            i = 0;
        }
        // The base state comes from the transition before i, or from the last one when i is 0. So
        // hour 12 shows transition 0 fully applied, and hour 22 shows transition 1.
        if (i == 0)
        {
            int transitionCount = Planet.Instance.ambientTransitions.Length;
            material.SetTexture("_MainTex", Planet.Instance.ambientTransitions[transitionCount - 1].skyTexture);
            RenderSettings.ambientLight = AmbientLight(transitionCount - 1);
            backgroundLight.color = BackgroundLight(transitionCount - 1);
            background.BackgroundColor = BackgroundColor(transitionCount - 1);
            background.LastBackgroundColor = LastBackgroundColor(transitionCount - 1);
            LightingManager.Instance.ambientLightColor = ForegroundLight(transitionCount - 1);
            LightingManager.Instance.ambientLightMaxDistance = ForegroundLightDistance(transitionCount - 1);
        }
        else
        {
            material.SetTexture("_MainTex", Planet.Instance.ambientTransitions[i - 1].skyTexture);
            RenderSettings.ambientLight = AmbientLight(i - 1);
            backgroundLight.color = BackgroundLight(i - 1);
            background.BackgroundColor = BackgroundColor(i - 1);
            background.LastBackgroundColor = LastBackgroundColor(i - 1);
            LightingManager.Instance.ambientLightColor = ForegroundLight(i - 1);
            LightingManager.Instance.ambientLightMaxDistance = ForegroundLightDistance(i - 1);
        }
        // _Texture2 holds the sky of the upcoming transition i. _Blend starts at 0, so nothing is
        // blended in until that window opens.
        material.SetTexture("_Texture2", Planet.Instance.ambientTransitions[i].skyTexture);
        material.SetFloat("_Blend", 0f);
        // The applied values become the starting point for the first lerp.
        currentAmbientColor = RenderSettings.ambientLight;
        currentBackgroundLight = backgroundLight.color;
        currentBackgroundColor = background.BackgroundColor;
        currentLastBackgroundColor = background.LastBackgroundColor;
        currentAmbientLightColor = LightingManager.Instance.ambientLightColor;
        currentAmbientLightMaxDistance = LightingManager.Instance.ambientLightMaxDistance;
        // Weather is only tracked in play. In the editor the getters never choose rainy variants.
        if (!SceneDefinitions.Instance.inMapEditor)
        {
            GameManager.Instance.WeatherChange += OnWeatherChange;
        }
    }

    private void Update()
    {
        float hour = (!SceneDefinitions.Instance.inMapEditor) ? GameManager.Instance.Hour : MapEditor.MapEditorManager.Instance.HourDecimal;
        int i = 0;
        // In the editor the hour can jump freely, so the Start setup is redone every frame,
        // rebuilding the base state and the copied values before the window check below.
        if (SceneDefinitions.Instance.inMapEditor)
        {
            i = 0;
            while (i < Planet.Instance.ambientTransitions.Length && hour >= Planet.Instance.ambientTransitions[i].max)
            {
                i++;
            }
            if (i == Planet.Instance.ambientTransitions.Length)
            {
                i = 0;
            }
            if (i == 0)
            {
                int transitionCount = Planet.Instance.ambientTransitions.Length;
                material.SetTexture("_MainTex", Planet.Instance.ambientTransitions[transitionCount - 1].skyTexture);
                RenderSettings.ambientLight = AmbientLight(transitionCount - 1);
                backgroundLight.color = BackgroundLight(transitionCount - 1);
                background.BackgroundColor = BackgroundColor(transitionCount - 1);
                background.LastBackgroundColor = LastBackgroundColor(transitionCount - 1);
                LightingManager.Instance.ambientLightColor = ForegroundLight(transitionCount - 1);
                LightingManager.Instance.ambientLightMaxDistance = ForegroundLightDistance(transitionCount - 1);
            }
            else
            {
                material.SetTexture("_MainTex", Planet.Instance.ambientTransitions[i - 1].skyTexture);
                RenderSettings.ambientLight = AmbientLight(i - 1);
                backgroundLight.color = BackgroundLight(i - 1);
                background.BackgroundColor = BackgroundColor(i - 1);
                background.LastBackgroundColor = LastBackgroundColor(i - 1);
                LightingManager.Instance.ambientLightColor = ForegroundLight(i - 1);
                LightingManager.Instance.ambientLightMaxDistance = ForegroundLightDistance(i - 1);
            }
            material.SetTexture("_Texture2", Planet.Instance.ambientTransitions[i].skyTexture);
            material.SetFloat("_Blend", 0f);
            currentAmbientColor = RenderSettings.ambientLight;
            currentBackgroundLight = backgroundLight.color;
            currentBackgroundColor = background.BackgroundColor;
            currentLastBackgroundColor = background.LastBackgroundColor;
            currentAmbientLightColor = LightingManager.Instance.ambientLightColor;
            currentAmbientLightMaxDistance = LightingManager.Instance.ambientLightMaxDistance;
        }
        // Finds the transition whose window (min inclusive, max exclusive) contains the hour. i
        // ends equal to Length when no window does.
        for (i = 0; i < Planet.Instance.ambientTransitions.Length && (hour < Planet.Instance.ambientTransitions[i].min || hour >= Planet.Instance.ambientTransitions[i].max); i++)
        {
        }
        if (i < Planet.Instance.ambientTransitions.Length)
        {
            // blend is still 0 on the first frame of a window, so a running rain coroutine is
            // stopped here before it can overwrite the colours being lerped.
            if (blend == 0f)
            {
                StopAllCoroutines();
            }
            // Utils.Normalize places the hour within the window, and every target is then
            // interpolated from the copied values. Ambient light has no rainy variant.
            blend = Utils.Normalize(hour, Planet.Instance.ambientTransitions[i].min, Planet.Instance.ambientTransitions[i].max);
            material.SetFloat("_Blend", blend);
            RenderSettings.ambientLight = Color.Lerp(currentAmbientColor, AmbientLight(i), blend);
            backgroundLight.color = Color.Lerp(currentBackgroundLight, BackgroundLight(i), blend);
            background.BackgroundColor = Color.Lerp(currentBackgroundColor, BackgroundColor(i), blend);
            background.LastBackgroundColor = Color.Lerp(currentLastBackgroundColor, LastBackgroundColor(i), blend);
            LightingManager.Instance.ambientLightColor = Color.Lerp(currentAmbientLightColor, ForegroundLight(i), blend);
            LightingManager.Instance.ambientLightMaxDistance = Mathf.Lerp(currentAmbientLightMaxDistance, ForegroundLightDistance(i), blend);
        }
        else if (material.GetFloat("_Blend") > 0f)
        {
            // The hour has left every window after a partial blend, for example when a frame skips
            // past max, so _Blend is forced to 1 to trigger the rebase below.
            material.SetFloat("_Blend", 1f);
        }
        // _Blend at 1 marks the end of a transition. The reached values become the new starting
        // point, and the next pair of sky textures is loaded.
        if (material.GetFloat("_Blend") == 1f)
        {
            blend = 0f;
            currentAmbientColor = RenderSettings.ambientLight;
            currentBackgroundLight = backgroundLight.color;
            currentBackgroundColor = background.BackgroundColor;
            currentLastBackgroundColor = background.LastBackgroundColor;
            currentAmbientLightColor = LightingManager.Instance.ambientLightColor;
            currentAmbientLightMaxDistance = LightingManager.Instance.ambientLightMaxDistance;
            // Scans back for the last transition whose max is below the hour. With maxes 8 and 20,
            // hour 9 lands on 0 and loads sky 0 under sky 1. Hour 5 gives -1, and nothing is
            // reloaded.
            for (i = Planet.Instance.ambientTransitions.Length - 1; i >= 0 && hour <= Planet.Instance.ambientTransitions[i].max; i--)
            {
            }
            if (i >= 0)
            {
                material.SetTexture("_MainTex", Planet.Instance.ambientTransitions[i].skyTexture);
                // After the last transition, the next sky wraps to the first.
                if (i == Planet.Instance.ambientTransitions.Length - 1)
                {
                    material.SetTexture("_Texture2", Planet.Instance.ambientTransitions[0].skyTexture);
                }
                else
                {
                    material.SetTexture("_Texture2", Planet.Instance.ambientTransitions[i + 1].skyTexture);
                }
                material.SetFloat("_Blend", 0f);
                RenderSettings.ambientLight = AmbientLight(i);
                backgroundLight.color = BackgroundLight(i);
                background.BackgroundColor = BackgroundColor(i);
                background.LastBackgroundColor = LastBackgroundColor(i);
                LightingManager.Instance.ambientLightColor = ForegroundLight(i);
                LightingManager.Instance.ambientLightMaxDistance = ForegroundLightDistance(i);
            }
        }
    }

    /// <summary>
    /// Ambient light ignores weather, unlike the other getters.
    /// </summary>
    private Color AmbientLight(int index) { return Planet.Instance.ambientTransitions[index].ambientLight; }

    /// <summary>
    /// Rainy variants apply only in play while GameManager reports Weather.Rainy. The getters below
    /// use the same rule.
    /// </summary>
    private Color BackgroundLight(int index) { return (SceneDefinitions.Instance.inMapEditor || GameManager.Instance.Weather != Weather.Rainy) ? Planet.Instance.ambientTransitions[index].backgroundLight : Planet.Instance.ambientTransitions[index].rainyBackgroundLight; }

    private Color BackgroundColor(int index) { return (SceneDefinitions.Instance.inMapEditor || GameManager.Instance.Weather != Weather.Rainy) ? Planet.Instance.ambientTransitions[index].backgroundColor : Planet.Instance.ambientTransitions[index].rainyBackgroundColor; }

    private Color LastBackgroundColor(int index) { return (SceneDefinitions.Instance.inMapEditor || GameManager.Instance.Weather != Weather.Rainy) ? Planet.Instance.ambientTransitions[index].lastBackgroundColor : Planet.Instance.ambientTransitions[index].rainyLastBackgroundColor; }

    private Color ForegroundLight(int index) { return (SceneDefinitions.Instance.inMapEditor || GameManager.Instance.Weather != Weather.Rainy) ? Planet.Instance.ambientTransitions[index].foregroundLight : Planet.Instance.ambientTransitions[index].rainyForegroundLight; }

    private float ForegroundLightDistance(int index) { return (SceneDefinitions.Instance.inMapEditor || GameManager.Instance.Weather != Weather.Rainy) ? Planet.Instance.ambientTransitions[index].foregroundLightDistance : Planet.Instance.ambientTransitions[index].rainyForegroundLightDistance; }

    /// <summary>
    /// Ignored while a transition is blending, because that transition's lerps already read the
    /// weather through the getters. Otherwise any earlier rain coroutine is restarted from the
    /// current copied values.
    /// </summary>
    private void OnWeatherChange(object sender, WeatherEventArgs args)
    {
        if (blend == 0f)
        {
            StopAllCoroutines();
            StartCoroutine(BlendRainColors());
        }
    }

    /// <summary>
    /// Eases the rain-dependent colours from the copied values toward the weather-appropriate
    /// values of the transition in force. Ambient light is left alone.
    /// </summary>
    private IEnumerator BlendRainColors()
    {
        // These start values are fixed copies, while the current* fields are overwritten each
        // frame below.
        Color actualBackgroundLight = currentBackgroundLight;
        Color actualBackgroundColor = currentBackgroundColor;
        Color actualLastBackgroundColor = currentLastBackgroundColor;
        Color actualAmbientLightColor = currentAmbientLightColor;
        float actualAmbientLightMaxDistance = currentAmbientLightMaxDistance;
        float currentTime = 0f;
        float rainBlend = 0f;
        int transitionIndex = 0;
        float hour = (!SceneDefinitions.Instance.inMapEditor) ? GameManager.Instance.Hour : MapEditor.MapEditorManager.Instance.HourDecimal;
        // Finds the first transition, capped at the last index, whose max is not below the hour,
        // then steps back one, wrapping to the last. With maxes 8 and 20, hour 12 gives 1 and then
        // 0, and hour 5 gives 0 and then 1.
        while (transitionIndex < Planet.Instance.ambientTransitions.Length - 1 && hour > Planet.Instance.ambientTransitions[transitionIndex].max)
        {
            transitionIndex++;
        }
        if (transitionIndex == 0)
        {
            transitionIndex = Planet.Instance.ambientTransitions.Length - 1;
        }
        else
        {
            transitionIndex--;
        }
        // Progress is the time since the change, mapped over 0..50 by Utils.Normalize. The loop
        // ends only once that result exceeds 1.
        while (rainBlend <= 1f)
        {
            currentTime += Time.deltaTime;
            rainBlend = Utils.Normalize(currentTime, 0f, 50f);
            backgroundLight.color = Color.Lerp(actualBackgroundLight, BackgroundLight(transitionIndex), rainBlend);
            background.BackgroundColor = Color.Lerp(actualBackgroundColor, BackgroundColor(transitionIndex), rainBlend);
            background.LastBackgroundColor = Color.Lerp(actualLastBackgroundColor, LastBackgroundColor(transitionIndex), rainBlend);
            LightingManager.Instance.ambientLightColor = Color.Lerp(actualAmbientLightColor, ForegroundLight(transitionIndex), rainBlend);
            LightingManager.Instance.ambientLightMaxDistance = Mathf.Lerp(actualAmbientLightMaxDistance, ForegroundLightDistance(transitionIndex), rainBlend);
            // Writing the reached values back keeps the copied values current, so a transition
            // that starts mid-blend lerps from the colours actually on screen.
            currentBackgroundLight = backgroundLight.color;
            currentBackgroundColor = background.BackgroundColor;
            currentLastBackgroundColor = background.LastBackgroundColor;
            currentAmbientLightColor = LightingManager.Instance.ambientLightColor;
            currentAmbientLightMaxDistance = LightingManager.Instance.ambientLightMaxDistance;
            // Advances one step per frame.
            yield return null;
        }
    }
}
