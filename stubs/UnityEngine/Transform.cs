// Stand-in for the Unity engine (UnityEngine): Transform, RectTransform and their rectangle maths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> _children = new();
        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        /// <summary>
        /// World position here is the parent's position plus localPosition, so rotation and
        /// localScale are ignored, unlike Unity.
        /// </summary>
        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent is null ? value : value - _parent.position;
        }
        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root { get { var t = this; while (t._parent is not null) t = t._parent; return t; } }
        public int childCount => _children.Count;

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (Attach(p, worldPositionStays)) Life.SyncTree(_go);
        }
        internal bool Attach(Transform p, bool stays)
        {
            if (p is not null && !p) p = null;
            if (ReferenceEquals(p, _parent)) return false;
            for (var a = p; a is not null; a = a._parent) if (ReferenceEquals(a, this)) return false;
            var w = position;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (stays) position = w;
            return true;
        }

        public Transform GetChild(int index) => _children[index];
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in (n ?? "").Split('/'))
            {
                if (part.Length == 0) continue;
                t = t._children.FirstOrDefault(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }
        /// <summary>
        /// A root gives 0 here, where Unity gives its index among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() => _parent?._children.IndexOf(this) ?? 0;
        public void SetSiblingIndex(int index)
        {
            // Roots are never reordered in this stub, unlike Unity.
            if (_parent is null) return;
            var l = _parent._children;
            l.Remove(this);
            l.Insert(Math.Clamp(index, 0, l.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }
        internal RectTransform() { }

        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new(100f, 100f);

        public Vector2 offsetMin { get => anchoredPosition - Vector2.Scale(sizeDelta, pivot); set => SetOffsets(value, offsetMax); }
        public Vector2 offsetMax { get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); set => SetOffsets(offsetMin, value); }
        void SetOffsets(Vector2 min, Vector2 max) { sizeDelta = max - min; anchoredPosition = min + Vector2.Scale(sizeDelta, pivot); }

        static Vector2 ScreenSize => new(Screen.width, Screen.height);
        Vector2 ParentSize => _parent is RectTransform p ? p.rect.size : ScreenSize;

        public Rect rect
        {
            get
            {
                var s = _parent is RectTransform p ? Vector2.Scale(p.rect.size, anchorMax - anchorMin) + sizeDelta : ScreenSize;
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        /// <summary>
        /// Corners come from anchors, pivot and sizeDelta alone, with the root filling the screen;
        /// scale, rotation and position are ignored, unlike Unity.
        /// </summary>
        internal Rect WorldRect()
        {
            if (_parent is not RectTransform p) return new Rect(0f, 0f, Screen.width, Screen.height);
            var P = p.WorldRect();
            var a0 = P.min + Vector2.Scale(P.size, anchorMin);
            var a1 = P.min + Vector2.Scale(P.size, anchorMax);
            var s = Vector2.Scale(P.size, anchorMax - anchorMin) + sizeDelta;
            var pv = a0 + Vector2.Scale(a1 - a0, pivot) + anchoredPosition;
            return new Rect(pv - Vector2.Scale(s, pivot), s);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = WorldRect();
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var s = sizeDelta;
            s[i] = size - ParentSize[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = s;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge is Edge.Top or Edge.Bottom ? 1 : 0;
            bool end = edge is Edge.Right or Edge.Top;
            Vector2 a0 = anchorMin, a1 = anchorMax, s = sizeDelta, p = anchoredPosition;
            a0[i] = a1[i] = end ? 1f : 0f;
            s[i] = size;
            p[i] = end ? -inset - size * (1f - pivot[i]) : inset + size * pivot[i];
            anchorMin = a0; anchorMax = a1; sizeDelta = s; anchoredPosition = p;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera argument is ignored in this stub, unlike Unity, which uses it for canvases
        /// that are not screen-space overlay.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!rect) return false;
            var r = rect.WorldRect();
            return screenPoint.x >= r.xMin && screenPoint.x <= r.xMax && screenPoint.y >= r.yMin && screenPoint.y <= r.yMax;
        }
    }
}
