// Stand-in for Unity's Transform and RectTransform: a local pose under a parent, the world pose computed through the parents.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 lp;
		internal Quaternion lr = Quaternion.identity;
		internal Vector3 ls = Vector3.one;
		internal Transform parentRaw;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform() { }

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Transform parent { get { return parentRaw; } set { SetParent(value, true); } }

		public Vector3 position {
			get { return parentRaw == null ? lp : parentRaw.TransformPoint(lp); }
			set { lp = parentRaw == null ? value : parentRaw.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parentRaw == null ? lr : parentRaw.rotation * lr; }
			set { lr = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Multiplies the parents' scales component by component and ignores their rotations. Unity
		/// derives lossyScale from the whole world matrix, so results differ under a rotated,
		/// non-uniformly scaled parent.
		/// </summary>
		public Vector3 lossyScale { get { return parentRaw == null ? ls : Vector3.Scale(parentRaw.lossyScale, ls); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 w = lp + lr * Vector3.Scale(ls, p);
			return parentRaw == null ? w : parentRaw.TransformPoint(w);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentRaw != null) p = parentRaw.InverseTransformPoint(p);
			return Divide(Quaternion.Inverse(lr) * (p - lp), ls);
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);
		}

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parentRaw)) return;
			for (Transform t = p; t != null; t = t.parentRaw) if (ReferenceEquals(t, this)) return;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			if (parentRaw != null) parentRaw.children.Remove(this);
			parentRaw = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				ls = p == null ? ws : Divide(ws, p.lossyScale);
			}
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/')) {
				t = t.children.Find(c => !c.destroyed && c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) { lr = lr * Quaternion.Euler(xAngle, yAngle, zAngle); }

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target)
		{
			Vector3 d = target.position - position;
			if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d);
		}
	}

	// Anchors are taken as one point at the parent's pivot: anchoredPosition is the local x and y.
	public sealed class RectTransform : Transform
	{
		public enum Edge { Left, Right, Top, Bottom }

		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition {
			get { return new Vector2(lp.x, lp.y); }
			set { lp = new Vector3(value.x, value.y, lp.z); }
		}

		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			var p = parentRaw as RectTransform;
			Rect pr = p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
			Vector2 s = sizeDelta, a = anchoredPosition;
			if (edge == Edge.Left || edge == Edge.Right) {
				s.x = size;
				a.x = edge == Edge.Left ? pr.xMin + inset + size * pivot.x : pr.xMax - inset - size * (1f - pivot.x);
			} else {
				s.y = size;
				a.y = edge == Edge.Bottom ? pr.yMin + inset + size * pivot.y : pr.yMax - inset - size * (1f - pivot.y);
			}
			sizeDelta = s;
			anchoredPosition = a;
		}
	}
}
