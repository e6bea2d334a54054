// Stand-in for Unity's UnityEngine.UI components (Graphic, Text, Image, Button, Toggle, ScrollRect): state only, nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        public Color color = new Color(1, 1, 1, 1);
        public bool raycastTarget = true;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
        public TextAnchor alignment = TextAnchor.UpperLeft;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        protected bool IsActiveAndInteractable() { return IsActive() && interactable; }
    }

    /// <summary>Runs onClick on a pointer click when active, enabled and interactable.</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActiveAndInteractable()) onClick.Invoke();
        }
    }

    /// <summary>A click flips isOn; a change of isOn runs onValueChanged.</summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] private bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActiveAndInteractable()) isOn = !isOn;
        }
    }

    /// <summary>
    /// The content is taken to hang from the view's top left corner (content pivot and anchors top
    /// left): content y 0 is the top (vertical 1) and grows as the list scrolls down; content x 0 is
    /// the left (horizontal 0) and falls as it scrolls right. Content shorter than the view stays
    /// at the top. A drag moves the content by the pointer's screen movement, kept inside the
    /// bounds; there is no inertia. As in Unity, onValueChanged runs in the frame after the content
    /// or its size changed.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        private Vector2 pointerStart, contentStart;
        private bool dragging;
        private Vector2 prevPosition, prevContentSize, prevViewSize;

        private Vector2 ViewSize { get { return (transform as RectTransform).rect.size; } }

        /// <summary>How far the content can move on each axis (0 when it fits).</summary>
        private Vector2 Hidden
        {
            get
            {
                Vector2 c = content.rect.size, v = ViewSize;
                return new Vector2(Math.Max(0, c.x - v.x), Math.Max(0, c.y - v.y));
            }
        }

        public Vector2 normalizedPosition { get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); } }

        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = Hidden.y, y = content.anchoredPosition.y;
                if (hidden < 0.001f) return y < 0 ? 1 : 0;
                return 1 - y / hidden;
            }
            set
            {
                Vector2 p = content.anchoredPosition;
                p.y = (1 - value) * Hidden.y;
                content.anchoredPosition = p;
            }
        }

        public float horizontalNormalizedPosition
        {
            get
            {
                float hidden = Hidden.x, x = content.anchoredPosition.x;
                if (hidden < 0.001f) return x < 0 ? 1 : 0;
                return -x / hidden;
            }
            set
            {
                Vector2 p = content.anchoredPosition;
                p.x = -value * Hidden.x;
                content.anchoredPosition = p;
            }
        }

        /// <summary>Stops the scroll's inertia (there is none here).</summary>
        public void StopMovement() { }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive()) return;
            dragging = true;
            pointerStart = eventData.position;
            contentStart = content.anchoredPosition;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || !IsActive()) return;
            Vector2 p = contentStart + (eventData.position - pointerStart), hidden = Hidden;
            Vector2 cur = content.anchoredPosition;
            cur.x = horizontal ? Math.Min(0, Math.Max(-hidden.x, p.x)) : cur.x;
            cur.y = vertical ? Math.Min(hidden.y, Math.Max(0, p.y)) : cur.y;
            content.anchoredPosition = cur;
        }

        public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }

        private void Update()
        {
            if (content == null) return;
            Vector2 pos = content.anchoredPosition, size = content.rect.size, view = ViewSize;
            if (pos == prevPosition && size == prevContentSize && view == prevViewSize) return;
            prevPosition = pos; prevContentSize = size; prevViewSize = view;
            onValueChanged.Invoke(normalizedPosition);
        }
    }
}
