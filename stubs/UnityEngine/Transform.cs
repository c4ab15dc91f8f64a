// Stands in for the Unity engine: Transform and RectTransform (pivot and anchors always centred).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Find here matches only a direct child's whole name, whereas Unity's Transform.Find also
    /// follows a path with slashes through several levels; the rest of the world position, rotation
    /// and scale is worked out on each read by walking up the parent chain.
    /// </summary>
    public class Transform : Component
    {
        [NonSerialized] internal Transform p;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 position
        {
            get { return p == null ? lp : p.TransformPoint(lp); }
            set { lp = p == null ? value : p.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return p == null ? lr : p.rotation * lr; }
            set { lr = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
        }
        public Vector3 lossyScale { get { return p == null ? ls : Vector3.Scale(p.lossyScale, ls); } }

        public Vector3 TransformPoint(Vector3 v)
        {
            for (var t = this; t != null; t = t.p) v = t.lp + t.lr * Vector3.Scale(t.ls, v);
            return v;
        }
        public Vector3 InverseTransformPoint(Vector3 v)
        {
            if (p != null) v = p.InverseTransformPoint(v);
            v = Quaternion.Inverse(lr) * (v - lp);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }
        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        public Transform parent { get { return p; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        // A direct child by name, inactive ones too.
        public Transform Find(string n) { return children.Find(c => c.go.nm == n); }

        public void SetParent(Transform parent) { SetParent(parent, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Place(parent, worldPositionStays);
            Host.Activation(this);
        }

        internal void Place(Transform parent, bool worldPositionStays)
        {
            Vector3 wp = position, s = lossyScale;
            Quaternion wr = rotation;
            if (p != null) p.children.Remove(this);
            p = parent;
            if (p != null) p.children.Add(this);
            if (!worldPositionStays) return;
            position = wp;
            rotation = wr;
            var ps = p == null ? Vector3.one : p.lossyScale;
            ls = new Vector3(ps.x == 0 ? ls.x : s.x / ps.x, ps.y == 0 ? ls.y : s.y / ps.y, ps.z == 0 ? ls.z : s.z / ps.z);
        }

        public void SetAsLastSibling()
        {
            if (p == null) return;
            p.children.Remove(this);
            p.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        internal Vector2 size;

        public Vector2 sizeDelta { get { return size; } set { size = value; } }
        public Vector2 anchoredPosition
        {
            get { return new Vector2(lp.x, lp.y); }
            set { lp = new Vector3(value.x, value.y, lp.z); }
        }
        public Rect rect { get { return new Rect(-size.x / 2, -size.y / 2, size.x, size.y); } }
    }
}
