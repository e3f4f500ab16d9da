// Stand-in for the game engine's UI layout rebuild and graphic raycasting (CanvasScaler, GraphicRaycaster and
// internal helpers of the UI part).
// Plain: layout groups place their active children (grid cells, or one line top to bottom) the way the
// engine's groups do, without sizing the groups themselves; RaycastAll hit-tests the rectangles of the
// active raycast-target graphics, topmost first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	internal static class LayoutPass
	{
		internal static IEnumerable<GameObject> SceneRoots()
		{
			return StandIn.RootObjects();
		}

		internal static void RunAll()
		{
			foreach (var root in SceneRoots())
				if (root != null) Run(root.transform);
		}

		// Parents first, so a nested group sees the sizes its parent gave it.
		internal static void Run(Transform root)
		{
			if (root == null || !root.gameObject.activeInHierarchy) return;
			foreach (var group in root.GetComponents<LayoutGroup>())
				if (group.isActiveAndEnabled) group.Arrange();
			for (int i = 0; i < root.childCount; i++)
				Run(root.GetChild(i));
		}

		static List<RectTransform> Children(LayoutGroup group)
		{
			var list = new List<RectTransform>();
			Transform t = group.transform;
			for (int i = 0; i < t.childCount; i++)
			{
				var child = t.GetChild(i) as RectTransform;
				if (child == null || !child.gameObject.activeInHierarchy) continue;
				bool ignore = false;
				foreach (var le in child.GetComponents<LayoutElement>())
					if (le.isActiveAndEnabled && le.ignoreLayout) ignore = true;
				if (!ignore) list.Add(child);
			}
			return list;
		}

		// 0, 0.5 or 1 along the axis (0 horizontal: left..right; 1 vertical: upper..lower).
		static float Alignment(TextAnchor anchor, int axis)
		{
			int a = (int)anchor;
			return axis == 0 ? (a % 3) * 0.5f : (a / 3) * 0.5f;
		}

		// As the engine's SetChildAlongAxis: top-left anchors, position measured from the top-left corner.
		static void Place(RectTransform child, float x, float y, float w, float h)
		{
			child.anchorMin = new Vector2(0, 1);
			child.anchorMax = new Vector2(0, 1);
			child.sizeDelta = new Vector2(w, h);
			Vector2 pivot = child.pivot;
			child.anchoredPosition = new Vector2(x + w * pivot.x, -y - h * (1 - pivot.y));
		}

		internal static void ArrangeLine(HorizontalOrVerticalLayoutGroup group, int axis)
		{
			var rt = group.transform as RectTransform;
			if (rt == null) return;
			var children = Children(group);
			Rect r = rt.rect;
			RectOffset p = group.padding;
			var sizes = new List<Vector2>();
			float total = 0;
			foreach (var c in children)
			{
				Vector2 s = c.rect.size;
				foreach (var le in c.GetComponents<LayoutElement>())
				{
					if (!le.isActiveAndEnabled) continue;
					if (le.preferredWidth >= 0) s.x = le.preferredWidth;
					if (le.preferredHeight >= 0) s.y = le.preferredHeight;
				}
				sizes.Add(s);
				total += axis == 0 ? s.x : s.y;
			}
			if (children.Count > 1) total += group.spacing * (children.Count - 1);
			float inner = axis == 0 ? r.width - p.left - p.right : r.height - p.top - p.bottom;
			float pos = (axis == 0 ? p.left : p.top) + (inner - total) * Alignment(group.childAlignment, axis);
			for (int i = 0; i < children.Count; i++)
			{
				Vector2 s = sizes[i];
				if (axis == 0)
				{
					float y = p.top + (r.height - p.top - p.bottom - s.y) * Alignment(group.childAlignment, 1);
					Place(children[i], pos, y, s.x, s.y);
					pos += s.x + group.spacing;
				}
				else
				{
					float x = p.left + (r.width - p.left - p.right - s.x) * Alignment(group.childAlignment, 0);
					Place(children[i], x, pos, s.x, s.y);
					pos += s.y + group.spacing;
				}
			}
		}

		internal static void ArrangeGrid(GridLayoutGroup group)
		{
			var rt = group.transform as RectTransform;
			if (rt == null) return;
			var children = Children(group);
			int n = children.Count;
			if (n == 0) return;
			Rect r = rt.rect;
			RectOffset p = group.padding;
			Vector2 cell = group.cellSize, sp = group.spacing;

			int cellCountX, cellCountY;
			if (group.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
			{
				cellCountX = group.constraintCount;
				cellCountY = Mathf.CeilToInt(n / (float)cellCountX);
			}
			else if (group.constraint == GridLayoutGroup.Constraint.FixedRowCount)
			{
				cellCountY = group.constraintCount;
				cellCountX = Mathf.CeilToInt(n / (float)cellCountY);
			}
			else
			{
				cellCountX = cell.x + sp.x <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((r.width - p.left - p.right + sp.x + 0.001f) / (cell.x + sp.x)));
				cellCountY = cell.y + sp.y <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((r.height - p.top - p.bottom + sp.y + 0.001f) / (cell.y + sp.y)));
			}

			int cellsPerMainAxis, actualX, actualY;
			if (group.startAxis == GridLayoutGroup.Axis.Horizontal)
			{
				cellsPerMainAxis = cellCountX;
				actualX = Mathf.Clamp(cellCountX, 1, n);
				actualY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(n / (float)cellsPerMainAxis));
			}
			else
			{
				cellsPerMainAxis = cellCountY;
				actualY = Mathf.Clamp(cellCountY, 1, n);
				actualX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(n / (float)cellsPerMainAxis));
			}

			float requiredX = actualX * cell.x + (actualX - 1) * sp.x;
			float requiredY = actualY * cell.y + (actualY - 1) * sp.y;
			float startX = p.left + (r.width - p.left - p.right - requiredX) * Alignment(group.childAlignment, 0);
			float startY = p.top + (r.height - p.top - p.bottom - requiredY) * Alignment(group.childAlignment, 1);

			for (int i = 0; i < n; i++)
			{
				int x, y;
				if (group.startAxis == GridLayoutGroup.Axis.Horizontal) { x = i % cellsPerMainAxis; y = i / cellsPerMainAxis; }
				else { x = i / cellsPerMainAxis; y = i % cellsPerMainAxis; }
				Place(children[i], startX + (cell.x + sp.x) * x, startY + (cell.y + sp.y) * y, cell.x, cell.y);
			}
		}
	}

	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
	}

	// As the engine: only the graphics whose nearest canvas carries an enabled GraphicRaycaster can be hit.
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
	}

	internal static class GraphicRaycast
	{
		struct Hit
		{
			public Graphic graphic;
			public int order;
			public int depth;
		}

		internal static void RaycastAll(Vector2 position, List<RaycastResult> results)
		{
			LayoutPass.RunAll();
			var hits = new List<Hit>();
			int depth = 0;
			foreach (var root in LayoutPass.SceneRoots())
				if (root != null) Collect(root.transform, position, 0, false, ref depth, hits);
			hits.Sort((a, b) => a.order != b.order ? b.order.CompareTo(a.order) : b.depth.CompareTo(a.depth));
			foreach (var hit in hits)
				results.Add(new RaycastResult { gameObject = hit.graphic.gameObject });
		}

		// Walks the hierarchy in drawing order. A subtree is skipped where a RectMask2D clips the point away;
		// a Canvas starts a part whose graphics are hit only when it
		// has a GraphicRaycaster, and sets the sorting order below it when it is a root or overrides sorting.
		static void Collect(Transform t, Vector2 position, int order, bool raycaster, ref int depth, List<Hit> hits)
		{
			if (!t.gameObject.activeInHierarchy) return;
			var rt = t as RectTransform;
			foreach (var canvas in t.GetComponents<Canvas>())
			{
				if (!canvas.enabled) continue;
				raycaster = false;
				foreach (var r in t.GetComponents<GraphicRaycaster>())
					if (r.enabled) raycaster = true;
				if (canvas.overrideSorting || t.parent == null || t.parent.GetComponentInParent<Canvas>() == null)
					order = canvas.sortingOrder;
			}
			foreach (var mask in t.GetComponents<RectMask2D>())
				if (mask.enabled && rt != null && !RectTransformUtility.RectangleContainsScreenPoint(rt, position)) return;
			foreach (var graphic in t.GetComponents<Graphic>())
			{
				depth++;
				if (raycaster && graphic.isActiveAndEnabled && graphic.raycastTarget && rt != null && RectTransformUtility.RectangleContainsScreenPoint(rt, position))
					hits.Add(new Hit { graphic = graphic, order = order, depth = depth });
			}
			for (int i = 0; i < t.childCount; i++)
				Collect(t.GetChild(i), position, order, raycaster, ref depth, hits);
		}
	}
}
