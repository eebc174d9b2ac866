using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Message : MonoBehaviour {
    // Variables
    public Text messageText; // Text for the Message
    private Animator anim; // Show/Hide Animator
    [HideInInspector] public float time; // Time until the Text Lives (Starts after the text is displayed on the whole screen)

    public string Text {
        get {
            return messageText.text;
        }
        set {
            messageText.text = value;
        }
    }

    // Initializes the animator
    // This is a little bit more complicated, because this message is spawned through code
    public void Init() {
        anim = GetComponent<Animator>();
    }

    // Compares the messages
    public bool CompareMessage(string text) {
        if(messageText.text == text) {
            return true;
        } else {
            return false;
        }
    }

    // PLAYS THE IN ANIMATION
    public void PlayIn() {
        anim.Play("In", 0);
    }

    // PLAYS THE OUT ANIMATION AND REMOVES THE MESSAGE
    public void PlayOut() {
        anim.Play("Out", 0);
        StartCoroutine(Remove());
    }

    IEnumerator Remove() {
        yield return new WaitForSeconds(0.5f);
        MessageManager.Instance.MessagePool = this;
    }
}
