// Part of the stand-in of the Unity engine (stubs/Unity): Transform and RectTransform, the object hierarchy
// with plain positions (no matrices, no layout).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Transforms keep plain offsets from their parents, and no layout ever moves a RectTransform.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_Rotation = Quaternion.identity;

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }

        public Vector3 position
        {
            // Adds only the parent's position, unlike Unity, which also applies the parent's
            // rotation and scale.
            get { return parentTransform != null ? parentTransform.position + m_LocalPosition : m_LocalPosition; }
            set { m_LocalPosition = parentTransform != null ? value - parentTransform.position : value; }
        }

        public Quaternion rotation { get { return m_Rotation; } set { m_Rotation = value; } }

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentTransform) return;
            for (Transform t = parent; t != null; t = t.parentTransform)
                if (t == this) return;
            Vector3 world = position;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = parent;
            if (parent != null) parent.children.Add(this);
            if (worldPositionStays) position = world;
            Engine.RefreshActive(gameObject);
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
                throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current.children.Find(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            List<Transform> siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(System.Math.Clamp(index, 0, siblings.Count), this);
        }

        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        [SerializeField] Vector2 m_SizeDelta;
        [SerializeField] Vector2 m_AnchoredPosition;
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

        /// <summary>
        /// Stored apart from localPosition, unlike Unity, where changing the anchored position
        /// moves the transform.
        /// </summary>
        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }

        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }

        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }

        // Plain: the size goes to sizeDelta, as when both anchors of that axis are at one point.
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) m_SizeDelta.x = size;
            else m_SizeDelta.y = size;
        }
    }
}
