/*
 * After StartMirror, copies another UI text into this one every frame, and deactivates itself once
 * the source object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmmoQuantity : MonoBehaviour
{
    public Text text;

    private Text source;

    public void StartMirror(Text source)
    {
        this.source = source;
        text.text = source.text;
    }

    void Update()
    {
        if (!source)
        {
            // The stack is gone
            gameObject.SetActive(false);
            return;
        }
        text.text = source.text;
    }
}
