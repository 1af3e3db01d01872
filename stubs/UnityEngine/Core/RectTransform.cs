// Stand-in of the Unity engine API (UnityEngine.RectTransform): not the real engine.
namespace UnityEngine
{
    // Anchors are collapsed at the parent's centre and the pivot is the rect's centre, so
    // anchoredPosition is the local x/y and the rect is sizeDelta around the pivot.
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
            set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y);
            }
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta = m_SizeDelta - offset;
                Vector2 a = anchoredPosition;
                anchoredPosition = new Vector2(a.x + offset.x * (1f - m_Pivot.x), a.y + offset.y * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y));
            }
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta = m_SizeDelta + offset;
                Vector2 a = anchoredPosition;
                anchoredPosition = new Vector2(a.x + offset.x * m_Pivot.x, a.y + offset.y * m_Pivot.y);
            }
        }

        public Rect rect
        {
            get { return new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) m_SizeDelta = new Vector2(size, m_SizeDelta.y);
            else m_SizeDelta = new Vector2(m_SizeDelta.x, size);
        }
    }
}
