using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Hands the pointer click and drag events of its object on to listeners; several may sit on one
/// object.
/// </summary>
public class EventTriggerListener : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public UnityEvent<PointerEventData> onPointerClick = new UnityEvent<PointerEventData>();
    public UnityEvent<PointerEventData> onBeginDrag = new UnityEvent<PointerEventData>();
    public UnityEvent<PointerEventData> onDrag = new UnityEvent<PointerEventData>();
    public UnityEvent<PointerEventData> onEndDrag = new UnityEvent<PointerEventData>();

    public void OnPointerClick(PointerEventData eventData) { onPointerClick.Invoke(eventData); }

    public void OnBeginDrag(PointerEventData eventData) { onBeginDrag.Invoke(eventData); }

    public void OnDrag(PointerEventData eventData) { onDrag.Invoke(eventData); }

    public void OnEndDrag(PointerEventData eventData) { onEndDrag.Invoke(eventData); }
}
