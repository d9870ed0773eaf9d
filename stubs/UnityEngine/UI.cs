// Stand-in for Unity's UI controls: each input method the plug-in blocks, with the small effect
// its name says. Methods that Harmony patches are kept from being inlined into their callers.
using System;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public Action onClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Invokes even when the button is disabled or not interactable, unlike Unity's Button,
            // which checks both first.
            onClick?.Invoke();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSubmit(BaseEventData eventData)
        {
            onClick?.Invoke();
        }
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSubmit(BaseEventData eventData)
        {
            isOn = !isOn;
        }
    }

    public class Slider : MonoBehaviour
    {
        public float value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMove(AxisEventData eventData)
        {
            value = Mathf.Clamp01(value + (eventData.moveVector.x * 0.1f));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            RectTransform area = gameObject.GetComponent<RectTransform>();
            // The camera is ignored and the rect is read as screen space; Unity maps the pointer
            // through the camera into the track's local space.
            value = Mathf.Clamp01((eventData.position.x - area.rect.x) / area.rect.width);
        }
    }

    public class Scrollbar : MonoBehaviour
    {
        public float value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMove(AxisEventData eventData)
        {
            value = Mathf.Clamp01(value + (eventData.moveVector.y * 0.1f));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void UpdateDrag(PointerEventData eventData)
        {
            UpdateDrag(gameObject.GetComponent<RectTransform>(), eventData.position, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateDrag(RectTransform containerRect, Vector2 position, Camera camera)
        {
            value = Mathf.Clamp01((position.y - containerRect.rect.y) / containerRect.rect.height);
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public Vector2 contentPosition;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDrag(PointerEventData eventData)
        {
            contentPosition += eventData.delta;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScroll(PointerEventData eventData)
        {
            contentPosition -= eventData.scrollDelta;
        }
    }

    public class Text : MonoBehaviour
    {
        public string text { get; set; }
    }
}
