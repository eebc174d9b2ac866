/*
 * Sound object that destroys its own GameObject once its AudioSource stops playing, while a
 * looping source keeps it alive until Stop is called. PlayDelayed waits out the delay before
 * checking, because the source is not playing until then.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SFX : MonoBehaviour
{
    public AudioSource source;

    public void Play()
    {
        source.Play();
        StartCoroutine(DestroyWhenDone(0f));
    }

    public void PlayDelayed(float delay)
    {
        source.PlayDelayed(delay);
        StartCoroutine(DestroyWhenDone(delay));
    }

    public void Stop()
    {
        source.Stop();
        Destroy(gameObject);
    }

    IEnumerator DestroyWhenDone(float delay)
    {
        yield return new WaitForSeconds(delay);
        while (source.isPlaying || source.loop)
        {
            yield return null;
        }
        Destroy(gameObject);
    }
}
