// Stand-in of the Unity engine API (UnityEngine.EventSystems): not the real engine. EventSystem.current is the last enabled EventSystem; RaycastAll finds the UI graphics under a screen point. Nothing dispatches drags: callers invoke the handlers.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        public int index;

        public Vector2 screenPosition;
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Enabled = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                for (int i = s_Enabled.Count - 1; i >= 0; i--)
                {
                    if (s_Enabled[i] != null) return s_Enabled[i];
                    s_Enabled.RemoveAt(i);
                }
                return null;
            }
            set
            {
                if (value == null) return;
                s_Enabled.Remove(value);
                s_Enabled.Add(value);
            }
        }

        void OnEnable()
        {
            current = this;
        }

        void OnDisable()
        {
            s_Enabled.Remove(this);
        }

        /// <summary>
        /// The engine gathers hits through its raycasters, converts through the canvas camera and
        /// sorts the results by depth and sort order; this stub tests the point against each
        /// graphic's axis-aligned world corners directly and returns hits in FindObjectsOfType
        /// order, unsorted.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Vector2 p = eventData.position;
            Vector3[] corners = new Vector3[4];
            foreach (Graphic g in FindObjectsOfType<Graphic>())
            {
                if (!g.enabled || !g.raycastTarget) continue;
                RectTransform rt = g.transform as RectTransform;
                if (rt == null) continue;
                rt.GetWorldCorners(corners);
                float minX = corners[0].x, maxX = corners[0].x, minY = corners[0].y, maxY = corners[0].y;
                for (int i = 1; i < 4; i++)
                {
                    minX = Mathf.Min(minX, corners[i].x);
                    maxX = Mathf.Max(maxX, corners[i].x);
                    minY = Mathf.Min(minY, corners[i].y);
                    maxY = Mathf.Max(maxY, corners[i].y);
                }
                if (p.x < minX || p.x > maxX || p.y < minY || p.y > maxY) continue;
                RaycastResult r = new RaycastResult();
                r.gameObject = g.gameObject;
                r.index = raycastResults.Count;
                r.screenPosition = p;
                raycastResults.Add(r);
            }
        }
    }
}
