/*
 * Shows an NPC's dialogue in a speech bubble that tracks a world transform on screen. Init starts
 * a Follow coroutine, replacing any running one, which fills the title, text and option buttons
 * from the dialogue and plays the show animation. It then repositions the bubble every frame until
 * Close is called, and plays the hide animation while tracking for another 0.3 s. Each option
 * button runs the action stored for that option: move the NPC to another dialogue, make it
 * aggressive, or close through DialogueManager.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DialogueBubble : MonoBehaviour {

    [SerializeField]
    private Text title, text;

    [SerializeField]
    private Text option1, option2, option3, optionClose;

    [SerializeField]
    private SelectCity selectCity;

    private Dialogue currentDialogue;
    private EntityManager.NPC currentNPC;

    private Animator animator;

    public Canvas canvas;

    /// <summary>
    /// True while hidden, so only an Init on a closed bubble plays the open sound; Follow clears it
    /// and Close sets it.
    /// </summary>
    private bool close = true;

    public void Init(Transform toFollow, Vector3 shift, Dialogue dialogue, EntityManager.NPC npc) {
        if (close) { 
            AudioManager.Instance.DialogOpen(); 
        }

        if (animator == null) { animator = GetComponent<Animator>(); }

        // Stopping the earlier Follow, even mid-hide, leaves one coroutine positioning the bubble.
        StopAllCoroutines();
        StartCoroutine(Follow(toFollow, shift, dialogue, npc));
    }

    private void ApplyDialogueData(Dialogue dialogue, EntityManager.NPC npc) {
        currentDialogue = dialogue;
        currentNPC = npc;

        if (dialogue.selectCity) {
            // Removing before adding keeps OnSelectCity subscribed once, however often the bubble
            // is reused.
            selectCity.Select -= OnSelectCity;
            selectCity.Select += OnSelectCity;
            selectCity.gameObject.SetActive(true);
            selectCity.Refresh();
        } else {
            selectCity.Select -= OnSelectCity;
            selectCity.gameObject.SetActive(false);
        }

        title.text = npc.npcName;

        // Text
        text.text = LanguageManager.Instance.GetLanguageString(dialogue.id + " text");
        // Keys are the dialogue id plus a suffix, e.g. id "greet" reads "greet text" for the body,
        // then "greet op1" to "greet op3" and "greet close" for the options; "@npcName" in the
        // body becomes the NPC's name.
        text.text = text.text.Replace("@npcName", npc.npcName);

        // Option 1
        if (dialogue.option1.action == DialogueAction.None) {
            // An option whose action is None hides its whole button, the text's parent object.
            option1.transform.parent.gameObject.SetActive(false);
        }
        else {
            option1.transform.parent.gameObject.SetActive(true);
            option1.text = LanguageManager.Instance.GetLanguageString(dialogue.id + " op1");
        }

        // Option 2
        if (dialogue.option2.action == DialogueAction.None) {
            option2.transform.parent.gameObject.SetActive(false);
        }
        else {
            option2.transform.parent.gameObject.SetActive(true);
            option2.text = LanguageManager.Instance.GetLanguageString(dialogue.id + " op2");
        }

        // Option 3
        if (dialogue.option3.action == DialogueAction.None) {
            option3.transform.parent.gameObject.SetActive(false);
        }
        else {
            option3.transform.parent.gameObject.SetActive(true);
            option3.text = LanguageManager.Instance.GetLanguageString(dialogue.id + " op3");
        }

        // Option Close
        if (dialogue.optionClose.action == DialogueAction.None) {
            optionClose.transform.parent.gameObject.SetActive(false);
        }
        else {
            optionClose.transform.parent.gameObject.SetActive(true);
            optionClose.text = LanguageManager.Instance.GetLanguageString(dialogue.id + " close");
        }
    }

    /// <summary>
    /// Picking a city only shows a warning and closes the dialogue; the chosen city in args is not
    /// read.
    /// </summary>
    private void OnSelectCity(object sender, CityEventArgs args) {
        MessageManager.Instance.AddLangMessage("City Warning");
        DialogueManager.Instance.Close();
    }

    public void Option1Click() {
        // Actions not handled here, such as None, do nothing; the two switches below work the same
        // way.
        switch (currentDialogue.option1.action) {
            case DialogueAction.ChangeDialogue:
                currentNPC.OpenDialogue(currentDialogue.option1.nextDialogue);
                break;

            case DialogueAction.BecomeAgressive:
                BecomeAgressive();
                break;

            case DialogueAction.Close:
                DialogueManager.Instance.Close();
                break;
        }
    }

    public void Option2Click() {
        switch (currentDialogue.option2.action) {
            case DialogueAction.ChangeDialogue:
                currentNPC.OpenDialogue(currentDialogue.option2.nextDialogue);
                break;

            case DialogueAction.BecomeAgressive:
                BecomeAgressive();
                break;

            case DialogueAction.Close:
                DialogueManager.Instance.Close();
                break;
        }
    }

    public void Option3Click() {
        switch (currentDialogue.option3.action) {
            case DialogueAction.ChangeDialogue:
                currentNPC.OpenDialogue(currentDialogue.option3.nextDialogue);
                break;

            case DialogueAction.BecomeAgressive:
                BecomeAgressive();
                break;

            case DialogueAction.Close:
                DialogueManager.Instance.Close();
                break;
        }
    }

    public void OptionCloseClick() {
        // Only Close and BecomeAgressive act for this option.
        switch (currentDialogue.optionClose.action) {
            case DialogueAction.Close:
                DialogueManager.Instance.Close();
                break;

            case DialogueAction.BecomeAgressive:
                BecomeAgressive();
                break;
        }
    }

    private void BecomeAgressive() {
        currentNPC.BecomeAgressive();
        DialogueManager.Instance.Close();
    }

    private IEnumerator Follow(Transform toFollow, Vector3 shift, Dialogue dialogue, EntityManager.NPC npc) {
        ApplyDialogueData(dialogue, npc);

        close = false;

        // Jumping to the default state for a frame before playing show restarts the show animation
        // from its start, even if the bubble was already visible or hiding.
        animator.Play("SpeechBubbleDefault");
        
        yield return null;
        animator.Play("SpeechBubbleShow");

        while (!close) {
            SetPosition(toFollow.position + shift);
            yield return null;
        }

        animator.Play("SpeechBubbleHide");
        // The hide plays while the bubble keeps following for 0.3 s, about 18 frames at 60 fps,
        // then the coroutine ends.
        float timer = 0.3f;

        while (timer > 0) {
            timer -= Time.deltaTime;
            SetPosition(toFollow.position + shift);
            yield return null;
        }
    }

    public void Close() {
        close = true;
    }

    private void SetPosition(Vector3 position) {

        // Viewport coordinates from 0 to 1 are scaled by the canvas size, e.g. (0.5, 0.25) on a
        // 1920x1080 canvas gives (960, 270); the z distance is dropped when assigned to the
        // Vector2 anchoredPosition.
        Vector3 ViewPortPoint= Camera.main.WorldToViewportPoint(position);
        ViewPortPoint.x *= canvas.transform.GetComponent<RectTransform>().sizeDelta.x;
        ViewPortPoint.y *= canvas.transform.GetComponent<RectTransform>().sizeDelta.y;
        GetComponent<RectTransform>().anchoredPosition = ViewPortPoint;
    }

}
