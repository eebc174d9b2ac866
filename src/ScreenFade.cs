using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScreenFade : MonoBehaviour
{
    public Image image; // Full screen overlay
    public float fadeTime = 1f; // Seconds of a fade

    // Covers the screen
    public void FadeIn()
    {
        StopAllCoroutines();
        StartCoroutine(Fade(1f));
    }

    // Uncovers the screen
    public void FadeOut()
    {
        StopAllCoroutines();
        StartCoroutine(Fade(0f));
    }

    IEnumerator Fade(float alpha)
    {
        image.enabled = true;
        Color color = image.color;

        while (color.a != alpha)
        {
            color.a = Mathf.MoveTowards(color.a, alpha, Time.deltaTime / fadeTime);
            image.color = color;
            yield return null;
        }

        // A transparent overlay does not block the screen
        image.enabled = alpha > 0f;
    }
}
