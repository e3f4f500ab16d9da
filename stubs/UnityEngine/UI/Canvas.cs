// Stand-in for the game engine's UI module types in namespace UnityEngine (Canvas, CanvasGroup, RenderMode,
// RectTransformUtility, Font, TextAnchor). Plain: values are stored; screen points map to canvas space one to
// one (a screen-space canvas's world positions are its pixels). Nothing is drawn.
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

	public sealed class Font : Object
	{
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		[SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
		[SerializeField] Camera m_Camera;
		[SerializeField] float m_ScaleFactor = 1f;
		[SerializeField] bool m_PixelPerfect;
		[SerializeField] bool m_OverrideSorting;
		[SerializeField] int m_SortingOrder;

		public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
		public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
		public bool pixelPerfect { get { return m_PixelPerfect; } set { m_PixelPerfect = value; } }
		public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

		// As the engine brings all canvases up to date: the plain layout pass over the scene.
		public static void ForceUpdateCanvases() { UnityEngine.UI.LayoutPass.RunAll(); }
	}

	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;

		public float alpha { get { return m_Alpha; } set { m_Alpha = value; } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
	}

	public sealed class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			if (rect == null) return false;
			Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			localPoint = new Vector2(local.x, local.y);
			return true;
		}

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return new Vector2(worldPoint.x, worldPoint.y);
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			return RectangleContainsScreenPoint(rect, screenPoint, null);
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local)) return false;
			return rect.rect.Contains(local);
		}
	}
}
