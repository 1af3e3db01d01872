// Stand-in of the Unity UI API (UnityEngine.UI): not the real package. Components keep their fields and draw nothing; Button, Toggle and ScrollRect call their listeners.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = new Color(1f, 1f, 1f, 1f);
        bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        public bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        public RectTransform rectTransform
        {
            get
            {
                RectTransform rt = transform as RectTransform;
                return rt != null ? rt : gameObject.AddComponent<RectTransform>();
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        Sprite m_Sprite;
        Sprite m_OverrideSprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        // Like the engine: reads give the override when there is one, else the sprite.
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set { m_OverrideSprite = value; }
        }

        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public struct SpriteState
    {
        Sprite m_PressedSprite;

        public Sprite pressedSprite { get { return m_PressedSprite; } set { m_PressedSprite = value; } }
    }

    public class Selectable : UIBehaviour
    {
        public SpriteState spriteState { get; set; }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        bool m_IsOn;

        // Like the engine: a change of value calls the onValueChanged listeners.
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
    }

    public class Scrollbar : Selectable
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        float m_HorizontalNormalizedPosition;

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

        public bool inertia { get; set; } = true;

        public float scrollSensitivity { get; set; } = 1f;

        public Scrollbar horizontalScrollbar { get; set; }

        public Scrollbar verticalScrollbar { get; set; }

        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        // Setting it moves the content (a child of the view) along x: 0 shows its left edge, 1 its
        // right edge; a change of value calls onValueChanged.
        public float horizontalNormalizedPosition
        {
            // The last value set is returned, not one read from where the content actually sits;
            // the engine computes it from the content and view bounds.
            get { return m_HorizontalNormalizedPosition; }
            set
            {
                RectTransform view = viewport != null ? viewport : transform as RectTransform;
                if (content != null && view != null)
                {
                    Rect viewRect = view.rect;
                    Rect contentRect = content.rect;
                    float hidden = contentRect.width - viewRect.width;
                    Vector2 pos = content.anchoredPosition;
                    content.anchoredPosition = new Vector2(viewRect.x - value * hidden - contentRect.x, pos.y);
                }
                if (m_HorizontalNormalizedPosition == value) return;
                m_HorizontalNormalizedPosition = value;
                // Listeners are called here at once, with y always 0; the engine calls
                // onValueChanged later, in LateUpdate, with the full normalized position.
                m_OnValueChanged.Invoke(new Vector2(value, 0f));
            }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }

    public class LayoutRebuilder
    {
        /// <summary>
        /// Empty here; the engine queues the layout under rect for rebuild.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
