// Stand-in for UnityEngine.Transform, RectTransform and RectTransformUtility: the scene hierarchy and its poses.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }

        public Vector3 position
        {
            get => parentT is null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT is null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT is null ? lr : parentT.rotation * lr;
            set => lr = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 lossyScale => parentT is null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(lp, lr, ls);
                return parentT is null ? m : parentT.localToWorldMatrix * m;
            }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            p = lp + lr * Vector3.Scale(ls, p);
            return parentT is null ? p : parentT.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT is not null) p = parentT.InverseTransformPoint(p);
            p = Quaternion.Inverse(lr) * (p - lp);
            return new Vector3(p.x / ls.x, p.y / ls.y, p.z / ls.z);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t is not null; t = t.parentT) if (t == (object)p) return true;
            return false;
        }

        /// <summary>The descendant at a path of child names such as "a/b", or null.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is not null && p.IsChildOf(this))
            {
                Debug.LogError("A transform cannot become a child of itself or of its descendants.");
                return;
            }
            bool was = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = p is null ? ws : Div(ws, p.lossyScale);
            }
            Host.ActiveChanged(go, was);
        }

        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is in this stub, unlike Unity, which reorders root
            // objects among the scene's roots.
            if (parentT is null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void Translate(Vector3 translation, Transform relativeTo) =>
            position += relativeTo is null ? translation : relativeTo.TransformDirection(translation);

        public void Rotate(Vector3 axis, float angle) => lr = lr * Quaternion.AngleAxis(angle, axis);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }

        /// <summary>Puts t in this transform's place (AddComponent of a RectTransform does this).</summary>
        internal void ReplaceWith(Transform t)
        {
            t.go = go;
            t.lp = lp;
            t.lr = lr;
            t.ls = ls;
            t.parentT = parentT;
            if (parentT is not null) parentT.children[parentT.children.IndexOf(this)] = t;
            t.children.AddRange(children);
            foreach (var c in children) c.parentT = t;
            go.components[0] = t;
            go.transform = t;
            destroyed = true;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>The rectangle in local space, the pivot at the origin.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parentT is RectTransform p) size += Vector2.Scale(p.rect.size, anchorMax - anchorMin);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The pivot's position relative to the anchors' reference point.</summary>
        public Vector2 anchoredPosition
        {
            get => (Vector2)lp - AnchorReference();
            set
            {
                Vector2 r = AnchorReference();
                lp = new Vector3(value.x + r.x, value.y + r.y, lp.z);
            }
        }

        Vector2 AnchorReference()
        {
            if (parentT is not RectTransform p) return Vector2.zero;
            Rect pr = p.rect;
            return pr.min + Vector2.Scale(pr.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot));
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Maps a screen point onto the rectangle's plane in its local space. With no camera (a screen-space overlay
        /// canvas) world space is screen pixels, so the result is the point relative to the pivot.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam is null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100000f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float enter)) return false;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(enter));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 p) && rect.rect.Contains(p);
    }
}
