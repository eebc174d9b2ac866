using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuOption : MonoBehaviour {
    // Variables
    public List<Animator> menus; // Animator for the menu
    public float delayIn, delayOut; // Animation timings
    public bool introOnStart; // Play Introduction on Start?
    public float startDelay; // Delay for the Intro on Start

    // Plays the Introduction if it is enabled
    IEnumerator Start() {
        if (introOnStart) {
            yield return new WaitForSeconds(startDelay);
            Intro();
        }
    }

    // Plays the introduction animation
    public void Intro() {
        StopAllCoroutines();
        StartCoroutine(DoIntro());
    }

    // Plays the exit animation
    public void Out() {
        StopAllCoroutines();
        StartCoroutine(DoOut());
    }

    // Plays the Intro Animation
    IEnumerator DoIntro() {
        for(int i = 0; i < menus.Count; i++) {
            // play intro for menu and wait a certain time until next menu
            menus[i].Play("MenuIntro");
            yield return new WaitForSeconds(delayIn);
        }
    }

    IEnumerator DoOut() {
        for (int i = 0; i < menus.Count; i++) {
            // play out for menu and wait a certain time until next menu
            menus[i].Play("MenuOut");
            yield return new WaitForSeconds(delayOut);
        }
    }
}
