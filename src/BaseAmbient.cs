/*
 * Contract for an ambient sound player: play now, from an offset or after a delay, stop, and fade
 * in or out, optionally at a given speed.
 */
using UnityEngine;

public abstract class BaseAmbient : MonoBehaviour
{
    public abstract bool IsPlaying { get; }

    public abstract void Play();

    public abstract void Play(float offset);

    public abstract void PlayDelayed(float delay);

    public abstract void Stop();

    public abstract void FadeIn();

    public abstract void FadeOut();

    public abstract void FadeOut(float speed);
}
