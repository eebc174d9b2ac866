// What an EventTrigger of a scene does when the pointer enters or leaves its object: calls the methods wired to it.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class HoverTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public UnityEvent onEnter = new UnityEvent();
	public UnityEvent onExit = new UnityEvent();

	public void OnPointerEnter(PointerEventData eventData)
	{
		onEnter.Invoke();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		onExit.Invoke();
	}
}
