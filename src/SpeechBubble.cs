/*
 * Shows a line of text in a UI bubble that tracks a world transform, then gives itself back to a
 * pool kept by GameManager. Init sets the text and restarts Follow. Follow plays the show
 * animation, tracks the target until the time runs out or the target is destroyed, plays the hide
 * animation for 0.3 s and calls Release.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SpeechBubble : MonoBehaviour
{
    public Canvas canvas;

    [Tooltip("Least time a line stays on screen, in seconds.")]
    public float minShowTime = 3f;
    [Tooltip("Time added for each character of the line, in seconds.")]
    public float timePerCharacter = 0.06f;

    // Raised when the bubble is gone
    public event EventHandler Hide;

    private Text text;
    private Animator animator;
    private bool showing;

    public void Init(Transform toFollow, Vector3 shift, string text)
    {
        if (this.text == null)
        {
            this.text = GetComponentInChildren<Text>();
        }
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        // Stopping the old coroutine without Release keeps earlier Hide listeners subscribed, so
        // they fire when the new line ends.
        StopAllCoroutines();
        showing = true;
        this.text.text = text;
        // With the defaults, a 20-character line stays 3 + 20 × 0.06 = 4.2 s before hiding.
        StartCoroutine(Follow(toFollow, shift, minShowTime + text.Length * timePerCharacter));
    }

    // If this line is already being shown
    public bool CompareText(string text)
    {
        return showing && this.text.text == text;
    }

    public void ForceHide()
    {
        if (showing)
        {
            StopAllCoroutines();
            Release();
        }
    }

    private IEnumerator Follow(Transform toFollow, Vector3 shift, float time)
    {
        animator.Play("SpeechBubbleDefault");
        SetPosition(toFollow.position + shift);

        yield return null;
        animator.Play("SpeechBubbleShow");

        while (time > 0f && toFollow)
        {
            time -= Time.deltaTime;
            SetPosition(toFollow.position + shift);
            yield return null;
        }

        animator.Play("SpeechBubbleHide");
        float timer = 0.3f;
        while (timer > 0f && toFollow)
        {
            timer -= Time.deltaTime;
            SetPosition(toFollow.position + shift);
            yield return null;
        }

        Release();
    }

    // Clears the bubble, tells who waits for it and gives it back to the pool
    private void Release()
    {
        showing = false;
        text.text = string.Empty;
        // Hide is cleared before it is raised, so listeners run once, and a handler that
        // subscribes again for the next use is not wiped.
        EventHandler hide = Hide;
        Hide = null;
        if (hide != null)
        {
            hide(this, EventArgs.Empty);
        }
        GameManager.Instance.SpeechBubblePool = this;
    }

    private void SetPosition(Vector3 position)
    {
        Vector3 viewPortPoint = Camera.main.WorldToViewportPoint(position);
        // Scaling viewport 0..1 by the canvas size assumes the bubble is anchored at the canvas's
        // lower-left corner.
        viewPortPoint.x *= canvas.transform.GetComponent<RectTransform>().sizeDelta.x;
        viewPortPoint.y *= canvas.transform.GetComponent<RectTransform>().sizeDelta.y;
        GetComponent<RectTransform>().anchoredPosition = viewPortPoint;
    }
}
