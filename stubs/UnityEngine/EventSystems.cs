// Stand-in for Unity's event system: on each press it raycasts the pointer against the game's UI
// elements (RectTransforms) and clicks the first Button it hits.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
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
        public static EventSystem current { get; private set; }

        /// <summary>
        /// Stand-in only: what the last press hit.
        /// </summary>
        public List<RaycastResult> LastHits { get; private set; } = new List<RaycastResult>();

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (RectTransform element in Resources.FindObjectsOfTypeAll<RectTransform>())
            {
                if (element.gameObject.activeSelf && element.rect.Contains(eventData.position))
                {
                    raycastResults.Add(new RaycastResult { gameObject = element.gameObject });
                }
            }
        }

        void Awake()
        {
            current = this;
        }

        void OnDestroy()
        {
            if (current == this)
            {
                current = null;
            }
        }

        void Update()
        {
            if (!Input.GetMouseButtonDown(0))
            {
                return;
            }

            PointerEventData pointer = new PointerEventData(this) { position = Input.mousePosition };
            List<RaycastResult> hits = new List<RaycastResult>();
            RaycastAll(pointer, hits);
            LastHits = hits;
            hits.Select(hit => hit.gameObject.GetComponent<Button>()).FirstOrDefault(button => button != null)
                ?.OnPointerClick(pointer);
        }
    }
}
