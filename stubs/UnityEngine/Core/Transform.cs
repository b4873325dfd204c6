// Stand-in for Unity's Transform, RectTransform and RectTransformUtility (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Space also has World, which is missing here, so the non-Self branches of Translate
    /// and Rotate are reached only through a cast value. Self is 0 here, while in Unity World is 0
    /// and Self is 1, so default(Space) differs.
    /// </summary>
    public enum Space
    {
        Self,
    }

    public class Transform : Component, IEnumerable
    {
        private static long _stamps;
        private Vector3 _lp;
        private Quaternion _lr = Quaternion.identity;
        private Vector3 _ls = Vector3.one;
        private Transform _parent;
        private long _stamp;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition
        {
            get => _lp;
            set
            {
                _lp = value;
                _stamp = ++_stamps;
            }
        }

        internal Quaternion localRot
        {
            get => _lr;
            set
            {
                _lr = value;
                _stamp = ++_stamps;
            }
        }

        public Vector3 localScale
        {
            get => _ls;
            set
            {
                _ls = value;
                _stamp = ++_stamps;
            }
        }

        internal Transform parentTr
        {
            get => _parent;
            set
            {
                _parent = value;
                _stamp = ++_stamps;
            }
        }

        internal long WorldStamp()
        {
            long m = 0;
            for (var t = this; t != null; t = t._parent)
            {
                m = Math.Max(m, t._stamp);
            }
            return m;
        }

        internal Transform()
        {
        }

        public Quaternion localRotation
        {
            get => localRot;
            set => localRot = Quaternion.Normalize(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRot.eulerAngles;
            set => localRot = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => parentTr is null ? localPosition : parentTr.TransformPoint(localPosition);
            set => localPosition = parentTr is null ? value : parentTr.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTr is null ? localRot : parentTr.rotation * localRot;
            set => localRot = Quaternion.Normalize(parentTr is null ? value : Quaternion.Inverse(parentTr.rotation) * value);
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => parentTr is null ? localScale : Vector3.Scale(parentTr.lossyScale, localScale);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Transform parent
        {
            get => parentTr;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.parentTr != null)
                {
                    t = t.parentTr;
                }
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return children[index];
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t?.children.FirstOrDefault(c => c.name == part && !c.destroyed);
            }
            return t;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentTr)
            {
                if (t == p)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTr))
            {
                return;
            }
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot make a transform a child of itself or its children.");
                return;
            }
            var wasActive = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            var wr = rotation;
            if (parentTr != null)
            {
                parentTr.children.Remove(this);
            }
            else
            {
                Engine.RemoveRoot(go);
            }
            parentTr = p;
            if (p != null)
            {
                p.children.Add(this);
            }
            else if (go.inScene)
            {
                Engine.AddRoot(go);
            }
            if (worldPositionStays)
            {
                rotation = wr;
                position = wp;
                if (p != null)
                {
                    var ps = p.lossyScale;
                    localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                }
                else
                {
                    localScale = ws;
                }
            }
            Engine.ParentChanged(go, wasActive);
        }

        private static float Div(float a, float b) => b == 0 ? a : a / b;

        public void SetSiblingIndex(int index)
        {
            var list = parentTr != null ? parentTr.children : Engine.RootList(go);
            if (list == null || !list.Remove(this))
            {
                return;
            }
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRot * Vector3.Scale(localScale, p);
            return parentTr is null ? v : parentTr.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = parentTr is null ? p : parentTr.InverseTransformPoint(p);
            v = Quaternion.Inverse(localRot) * (v - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Translate(Vector3 t) => Translate(t, Space.Self);
        public void Translate(Vector3 t, Space relativeTo) => position += relativeTo == Space.Self ? TransformDirection(t) : t;

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = localRot * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        internal static RectTransform SwapToRect(GameObject g)
        {
            var old = g.tr;
            var rt = new RectTransform { localPosition = old.localPosition, localRot = old.localRot, localScale = old.localScale, parentTr = old.parentTr };
            rt.go = g;
            rt.children.AddRange(old.children);
            foreach (var c in rt.children)
            {
                c.parentTr = rt;
            }
            if (old.parentTr != null)
            {
                var i = old.parentTr.children.IndexOf(old);
                old.parentTr.children[i] = rt;
            }
            g.components[g.components.IndexOf(old)] = rt;
            g.tr = rt;
            Engine.ReplaceRootTransform(old, rt);
            old.destroyed = true;
            return rt;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        private Vector2 ParentSize => parentTr is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);

        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                var size = sizeDelta + Vector2.Scale(ps, anchorMax - anchorMin);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 AnchorReference
        {
            get
            {
                if (!(parentTr is RectTransform p))
                {
                    return Vector2.zero;
                }
                var pr = p.rect;
                var a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return pr.position + Vector2.Scale(pr.size, a);
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set
            {
                var v = value + AnchorReference;
                localPosition = new Vector3(v.x, v.y, localPosition.z);
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// This stub ignores cam and always returns true, taking the screen point straight into the
        /// rectangle's local space. Unity casts a ray from the camera (or straight ahead for a null
        /// camera) onto the rectangle's plane and returns false when the ray misses that plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        /// <summary>
        /// The cam argument is ignored here as well, so the test always runs as if no camera were
        /// given.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return rect != null && rect.rect.Contains((Vector2)rect.InverseTransformPoint(screenPoint));
        }
    }
}
