// Stand-in for the UnityEngine.EventSystems handler interfaces the game implements; the host calls them.
namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Unity derives each of these from IEventSystemHandler; here they have no base interface.
	/// </summary>
	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerEnterHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IBeginDragHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public interface IScrollHandler
	{
		void OnScroll(PointerEventData eventData);
	}
}
