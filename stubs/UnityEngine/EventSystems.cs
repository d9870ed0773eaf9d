// Stand-in for Unity's event system: it raycasts the pointer against the game's UI elements
// (RectTransforms) and sends the pointer and the keys to the UI controls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <summary>
        /// The event system is dropped here; Unity's event data keeps it for its currentInputModule
        /// and selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        /// <summary>
        /// In screen coordinates, with y up from the bottom edge.
        /// </summary>
        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public Vector2 scrollDelta { get; set; }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        public Vector2 moveVector { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : MonoBehaviour
    {
        GameObject _pressed;
        Vector2 _lastPosition;

        public static EventSystem current { get; private set; }

        /// <summary>
        /// A press selects the first control it hits, or none.
        /// </summary>
        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Stand-in only: what the last press hit.
        /// </summary>
        public List<RaycastResult> LastHits { get; private set; } = new List<RaycastResult>();

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (RectTransform element in Resources.FindObjectsOfTypeAll<RectTransform>())
            {
                // Any RectTransform whose own object is active (its parents are not checked) and
                // whose rect holds the point counts as a hit, unsorted; Unity asks each raycaster
                // and sorts the hits front to back.
                if (element.gameObject.activeSelf && element.rect.Contains(eventData.position))
                {
                    raycastResults.Add(new RaycastResult { gameObject = element.gameObject });
                }
            }
        }

        void Awake()
        {
            // Set in Awake here; Unity sets current when an event system is enabled.
            current = this;
        }

        void OnDestroy()
        {
            if (current == this)
            {
                current = null;
            }
        }

        /// <summary>
        /// As Unity's standard input module: the press, the drag of the control pressed, the wheel
        /// to a ScrollRect under the pointer, and Space (submit) and the arrow keys (move) to the
        /// selected control.
        /// </summary>
        void Update()
        {
            PointerEventData pointer = new PointerEventData(this)
            {
                position = Input.mousePosition,
                delta = Input.mousePosition - _lastPosition,
                scrollDelta = Input.mouseScrollDelta
            };
            _lastPosition = Input.mousePosition;

            if (Input.GetMouseButtonDown(0))
            {
                LastHits = Raycast(pointer);
                currentSelectedGameObject = LastHits.Select(hit => hit.gameObject).FirstOrDefault(target =>
                    target.GetComponent<Button>() != null || target.GetComponent<Toggle>() != null ||
                    target.GetComponent<Slider>() != null || target.GetComponent<Scrollbar>() != null);
                _pressed = LastHits.Select(hit => hit.gameObject).FirstOrDefault(target =>
                    target.GetComponent<ScrollRect>() != null || target.GetComponent<Slider>() != null ||
                    target.GetComponent<Scrollbar>() != null);
                First<Button>(LastHits)?.OnPointerClick(pointer);
            }
            else if (!Input.GetMouseButton(0))
            {
                _pressed = null;
            }
            else if (_pressed != null && !pointer.delta.Equals(Vector2.zero))
            {
                _pressed.GetComponent<ScrollRect>()?.OnDrag(pointer);
                _pressed.GetComponent<Slider>()?.UpdateDrag(pointer, null);
                _pressed.GetComponent<Scrollbar>()?.UpdateDrag(pointer);
            }

            if (pointer.scrollDelta.y != 0f)
            {
                First<ScrollRect>(Raycast(pointer))?.OnScroll(pointer);
            }

            GameObject selected = currentSelectedGameObject;
            if (selected == null || !selected.activeSelf)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.Space))
            {
                selected.GetComponent<Button>()?.OnSubmit(new BaseEventData(this));
                selected.GetComponent<Toggle>()?.OnSubmit(new BaseEventData(this));
            }

            Vector2 move = new Vector2(
                (Input.GetKeyDown(KeyCode.RightArrow) ? 1f : 0f) - (Input.GetKeyDown(KeyCode.LeftArrow) ? 1f : 0f),
                (Input.GetKeyDown(KeyCode.UpArrow) ? 1f : 0f) - (Input.GetKeyDown(KeyCode.DownArrow) ? 1f : 0f));
            if (!move.Equals(Vector2.zero))
            {
                selected.GetComponent<Slider>()?.OnMove(new AxisEventData(this) { moveVector = move });
                selected.GetComponent<Scrollbar>()?.OnMove(new AxisEventData(this) { moveVector = move });
            }
        }

        List<RaycastResult> Raycast(PointerEventData pointer)
        {
            List<RaycastResult> hits = new List<RaycastResult>();
            RaycastAll(pointer, hits);
            return hits;
        }

        static T First<T>(List<RaycastResult> hits) where T : Component
        {
            return hits.Select(hit => hit.gameObject.GetComponent<T>()).FirstOrDefault(control => control != null);
        }
    }
}
