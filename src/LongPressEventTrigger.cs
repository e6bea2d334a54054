/*
 * Turns pointer events on a UI object into a click, a long press and a long-press end. A press
 * records its start time, Update fires onLongPress once the pointer has stayed down longer than
 * durationThreshold, and lifting or leaving after that fires onLongPressCancel once. onClick fires
 * only for presses that never became long.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using UnityEngine.UI;                                   // Required when Using UI elements.

public class LongPressEventTrigger : MonoBehaviour,
                                        IPointerDownHandler, IPointerUpHandler,
                                        IPointerExitHandler, IPointerClickHandler
{
    [Tooltip("How long must pointer be down on this object to trigger a long press")]
    public float durationThreshold = 0.5f;
    public UnityEvent onClick = new UnityEvent();
    public UnityEvent onLongPress = new UnityEvent();
    public UnityEvent onLongPressCancel = new UnityEvent();

    private bool isPointerDown = false;
    private bool longPressTriggered = false;
    private bool longPressCancelled = false;
    private float timePressStarted;

    void Update()
    {
        // Fires at most once per press, because longPressTriggered stays set until the next
        // pointer down.
        if (isPointerDown && !longPressTriggered)
        {
            if ((Time.time - timePressStarted) > durationThreshold)
            {
                longPressTriggered = true;
                onLongPress.Invoke();
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Every flag is reset, so each press is judged on its own.
        timePressStarted = Time.time;
        isPointerDown = true;
        longPressTriggered = false;
        longPressCancelled = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPointerDown = false;

        if (longPressTriggered && !longPressCancelled)
        {
            longPressCancelled = true;
            onLongPressCancel.Invoke();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving the object before the threshold clears isPointerDown, so that press never fires
        // a long press.
        isPointerDown = false;

        if (longPressTriggered && !longPressCancelled)
        {
            longPressCancelled = true;
            onLongPressCancel.Invoke();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // longPressTriggered is still set from this press when the click arrives, which suppresses
        // the click after a long press.
        if (!longPressTriggered)
        {
            onClick.Invoke();
        }
    }
}
