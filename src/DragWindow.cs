/*
 * Moves a Window with the pointer, flags MenuManager as dragging during the gesture and saves the
 * final position to PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragWindow : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {
    public Window window;

    public void OnDrag(PointerEventData eventData) {
        window.transform.position += new Vector3(eventData.delta.x, eventData.delta.y);
    }

    public void OnBeginDrag(PointerEventData eventData) {
        MenuManager.Instance.Dragging = true;
    }

    public void OnEndDrag(PointerEventData eventData) {
        MenuManager.Instance.Dragging = false;
        // Keys are the window's name plus an axis suffix, so each window keeps its own saved
        // position.
        PlayerPrefs.SetFloat(window.windowName + "PositionX", window.transform.position.x);
        PlayerPrefs.SetFloat(window.windowName + "PositionY", window.transform.position.y);
    }
}
