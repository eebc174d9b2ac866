/*
 * Shows a floating damage number: Init positions it, caches its Text and Animator, shows the value
 * and restarts Animate, which plays the animator state named after the hit type, rises for about
 * one second, then parks at the origin and returns itself through
 * GameManager.Instance.DamagePopupPool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DamagePopup : MonoBehaviour
{
    private Text text;
    private Animator animator;

    public void Init(Vector3 position, int damage, HitNumberType type)
    {
        // Stopping first keeps a reused popup from running two rise loops at once.
        StopAllCoroutines();
        transform.position = position;
        if (text == null)
        {
            text = GetComponentInChildren<Text>();
        }
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        text.text = damage.ToString();
        StartCoroutine(Animate(type));
    }

    private IEnumerator Animate(HitNumberType type)
    {
        animator.Play(type.ToString(), -1, 0f);
        float timer = 1f;
        while (timer > 0f)
        {
            timer -= Time.deltaTime;
            transform.Translate(new Vector3(0f, Time.deltaTime * 1.2f));
            yield return null;
        }
        transform.position = Vector3.zero;
        GameManager.Instance.DamagePopupPool = this;
    }
}
