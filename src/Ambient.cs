/*
 * Wraps an AudioSource behind the BaseAmbient interface and adds coroutine volume fades. Awake
 * records the inspector volume as the fade target. Fade-ins ramp up to that volume, and fade-outs
 * drop to zero, stop the source, then restore it.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class Ambient : BaseAmbient
{
	public AudioSource source;
	public bool destroyOnStop;

	float volume;

	void Awake()
	{
		// Awake reads source, so the field must be assigned before the component wakes.
		volume = source.volume;
	}

	public override void Play()
	{
		source.Play();
	}

	public override void Play(float offset)
	{
        source.Play();
    }

	public override void PlayDelayed(float delay)
	{
		source.PlayDelayed(delay);
	}

	public override void Stop()
	{
		source.Stop();

		if(destroyOnStop)
		{
			Destroy(gameObject);
		}
	}

	public virtual bool Loop
	{
		get { return source.loop; }
		set { source.loop = value; }
	}

	public override bool IsPlaying
	{
		get { return source.isPlaying; }
	}

	public override void FadeIn()
	{
		// Cancels any running fade so that two coroutines never fight over the volume.
		StopAllCoroutines();
		StartCoroutine(DoFadeIn(0.5f));
	}

	public virtual void FadeIn(float speed)
	{
		StopAllCoroutines();
		StartCoroutine(DoFadeIn(speed));
	}

	System.Collections.IEnumerator DoFadeIn(float speed)
	{
		source.volume = 0;
		Play();

		float timer = 0;
		while (source.volume < volume)
		{
			// With the default speed 0.5, timer reaches 1, and the volume reaches its target,
			// after 2 seconds.
			timer += Time.deltaTime * speed;
			source.volume = Mathf.Lerp(0, volume, timer);
			yield return null;
		}
	}

	public override void FadeOut()
	{
		StopAllCoroutines();
		// A silent source is not faded, but the StopAllCoroutines call above still cancels a
		// fade-in in progress.
		if (IsPlaying)
		{
			StartCoroutine(DoFadeOut(0.5f));
		}
	}

	public override void FadeOut(float speed)
	{
		StopAllCoroutines();
		if (IsPlaying)
		{
			StartCoroutine(DoFadeOut(speed));
		}
	}

	System.Collections.IEnumerator DoFadeOut(float speed)
	{

		while (source.volume > 0)
		{
			source.volume = Mathf.Clamp01(source.volume - Time.deltaTime * speed);
			yield return null;
		}

		// Destroy is deferred to the end of the frame, so with destroyOnStop set the volume reset
		// below still runs.
		Stop();
		// Back to its volume for the next Play
		source.volume = volume;
	}
}
