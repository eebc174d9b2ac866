/*
 * Schedules child Ambient objects on one shared timeline. Play resets the timer and restarts
 * DoPlay, a per-frame coroutine that starts each due part, stops it once past its enabled
 * stopTime, then advances the timer. Stop and FadeOut cancel that loop, halt the parts and, with
 * destroyOnStop, destroy this object immediately or after five seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AmbientComposite : BaseAmbient
{
	public List<AmbientPart> parts;

	float timer;
	bool isPlaying;
	public bool destroyOnStop = true;

	public override bool IsPlaying
	{
		get
		{
			return isPlaying;
		}
	}

	public override void Play()
	{
		timer = 0;
		isPlaying = true;

		// Cancelling first keeps a repeated Play from running two loops that would advance the
		// timer twice per frame; it also cancels pending delayed plays and destroys.
		StopAllCoroutines();
		StartCoroutine(DoPlay());
	}

	public override void Play(float offset)
	{
        timer = offset;
        isPlaying = true;

        StopAllCoroutines();
        StartCoroutine(DoPlay());
    }

	IEnumerator DoPlay()
	{
		while (true)
		{
			for (int i = 0; i < parts.Count; i++)
			{
				AmbientPart part = parts[i];
				// An idle part is started again on any later frame until its enabled stopTime.
				// Example: startTime 2, stopTime 5 starts at timer 2 and is stopped from 5 on.
				if (timer >= part.startTime && (!part.ambientInstance || !part.ambientInstance.IsPlaying) && (!part.stop || part.stopTime > timer))
				{
					Instantiate(part);

					if (part.fadeIn)
						part.ambientInstance.FadeIn(part.fadeInSpeed);
					else
						part.ambientInstance.Play();
				}

				if (part.stop && timer >= part.stopTime && part.ambientInstance && part.ambientInstance.IsPlaying)
				{
					if (part.fadeOut)
						part.ambientInstance.FadeOut(part.fadeOutSpeed);
					else
						part.ambientInstance.Stop();
				}
			}

			// The timer advances after the checks, so startTime 0 parts begin on the first frame.
			timer += Time.deltaTime;
			yield return null;
		}
	}

	public override void PlayDelayed(float delay)
	{
		StartCoroutine(DoPlayDelayed(delay));
	}

	IEnumerator DoPlayDelayed(float delay)
	{
		// Stop or FadeOut during this wait cancels it, so Play never runs.
		yield return new WaitForSeconds(delay);

		Play();
    }

	public override void Stop()
	{
		StopAllCoroutines();
		isPlaying = false;

		for (int i = 0; i < parts.Count; i++)
		{
			if (parts[i].ambientInstance && parts[i].ambientInstance.IsPlaying)
			{
				parts[i].ambientInstance.Stop();
			}
		}
		
		if(destroyOnStop)
		{
			Destroy(gameObject);
		}
	}

	public override void FadeIn()
	{
		Play();
	}

	public override void FadeOut()
	{
		StopAllCoroutines();

		for (int i = 0; i < parts.Count; i++)
		{
			if (parts[i].ambientInstance && parts[i].ambientInstance.IsPlaying)
			{
				parts[i].ambientInstance.FadeOut();
			}
		}
		isPlaying = false;

		if (destroyOnStop)
			StartCoroutine(DoDestroy());
	}

	public override void FadeOut(float speed)
	{
		StopAllCoroutines();

		for (int i = 0; i < parts.Count; i++)
		{
			if (parts[i].ambientInstance)
			{
				parts[i].ambientInstance.FadeOut(speed);
			}
		}
		isPlaying = false;

		if (destroyOnStop)
			StartCoroutine(DoDestroy());
	}

	IEnumerator DoDestroy()
	{
		// The delay lets faded parts finish before this object and its child instances are
		// destroyed.
		yield return new WaitForSeconds(5f);
		Destroy(gameObject);
	}

	protected virtual void Instantiate(AmbientPart part)
	{
		// Each part's instance is created once, then reused on every restart.
		if (part.ambientInstance == null)
		{
			part.ambientInstance = Instantiate(part.ambientPrefab);
			part.ambientInstance.transform.SetParent(transform);
		}
	}
}

[System.Serializable]
public class AmbientPart
{
	public Ambient ambientPrefab;
	public Ambient ambientInstance;
	public float startTime;
	public bool fadeIn;
	public bool stop;
	public float stopTime;
	public bool fadeOut;
	public float fadeInSpeed = 0.5f;
	public float fadeOutSpeed = 0.5f;
}
