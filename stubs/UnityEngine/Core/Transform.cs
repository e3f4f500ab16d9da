// Stand-in for the game engine's Transform (hierarchy, sibling order, local/world position, rotation, scale)
// and RectTransform (anchors, pivot, anchoredPosition, sizeDelta, rect computed from the parent's rect).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		public virtual Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 r = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + localPosition;
			return m_Parent == null ? r : m_Parent.TransformPoint(r);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			return DivScale(Quaternion.Inverse(m_LocalRotation) * (p - localPosition), m_LocalScale);
		}

		static Vector3 DivScale(Vector3 v, Vector3 s)
		{
			return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
		}

		// --- hierarchy ---
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount { get { return m_Children.Count; } }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) { Engine.SetParent(this, p, worldPositionStays); }

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
			return m_Children[index];
		}

		public Transform Find(string n)
		{
			if (n == null) return null;
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform found = null;
				foreach (Transform c in t.m_Children) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t.m_Parent) if (t == p) return true;
			return false;
		}

		public int GetSiblingIndex() { return Engine.SiblingList(this).IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			List<Transform> l = Engine.SiblingList(this);
			l.Remove(this);
			if (index < 0) index = 0;
			if (index > l.Count) index = l.Count;
			l.Insert(index, this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		internal virtual void CopyTo(Transform dst)
		{
			dst.m_LocalPosition = m_LocalPosition;
			dst.m_LocalRotation = m_LocalRotation;
			dst.m_LocalScale = m_LocalScale;
		}
	}

	public sealed class RectTransform : Transform
	{
		public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
		public enum Axis { Horizontal = 0, Vertical = 1 }

		internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		internal Vector2 m_AnchoredPosition = Vector2.zero;
		internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
		internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
		public Vector3 anchoredPosition3D
		{
			get { return new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z); }
			set { m_AnchoredPosition = new Vector2(value.x, value.y); m_LocalPosition.z = value.z; }
		}

		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

		public Vector2 offsetMin
		{
			get { return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				m_SizeDelta -= offset;
				m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				m_SizeDelta += offset;
				m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
			}
		}

		bool IsCanvasRoot()
		{
			if (m_Parent is RectTransform) return false;
			if (m_GameObject == null) return false;
			foreach (Component c in m_GameObject.m_Components) if (c != null && c.GetType().Name == "Canvas") return true;
			return false;
		}

		// Without a parent RectTransform (and no Canvas) the engine sizes the rect by sizeDelta alone.
		Rect ParentRect()
		{
			RectTransform p = m_Parent as RectTransform;
			return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
		}

		public Rect rect
		{
			get
			{
				Vector2 size;
				// A root canvas always takes the full screen size here, whatever its render mode
				// or scale factor; in Unity a Screen Space canvas's rect is the screen size
				// divided by its scaleFactor, and a World Space canvas keeps its own sizeDelta.
				if (IsCanvasRoot()) size = new Vector2(Screen.width, Screen.height);
				else
				{
					Rect pr = ParentRect();
					size = Vector2.Scale(pr.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
				}
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		Vector2 AnchorReference()
		{
			// a root canvas is driven by the screen: its centre sits at the screen centre, so world = screen pixels
			if (IsCanvasRoot()) return new Vector2(Screen.width / 2f, Screen.height / 2f);
			Rect pr = ParentRect();
			Vector2 a = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
			return pr.min + Vector2.Scale(pr.size, a);
		}

		public override Vector3 localPosition
		{
			get { Vector2 p = AnchorReference() + m_AnchoredPosition; return new Vector3(p.x, p.y, m_LocalPosition.z); }
			set { m_AnchoredPosition = new Vector2(value.x, value.y) - AnchorReference(); m_LocalPosition.z = value.z; }
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			// This stub does not check the array, so a null or short array throws here; Unity
			// instead logs an error and returns without writing any corners.
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 parentSize = ParentRect().size;
			Vector2 sd = m_SizeDelta;
			sd[i] = size - parentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
			m_SizeDelta = sd;
		}

		internal override void CopyTo(Transform dst)
		{
			base.CopyTo(dst);
			RectTransform r = dst as RectTransform;
			if (r == null) return;
			r.m_AnchorMin = m_AnchorMin;
			r.m_AnchorMax = m_AnchorMax;
			r.m_AnchoredPosition = m_AnchoredPosition;
			r.m_SizeDelta = m_SizeDelta;
			r.m_Pivot = m_Pivot;
		}
	}
}
