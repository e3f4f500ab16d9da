// Stand-in for the game engine's UnityEngine.UI layout and effect components (LayoutGroup and its kinds,
// LayoutElement, AspectRatioFitter, LayoutRebuilder, RectMask2D, Shadow, Outline). Plain: values are stored;
// a layout pass places the children of layout groups (see LayoutPass.cs), an AspectRatioFitter fitting in its
// parent sizes its object when set; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Layout groups store padding, alignment, spacing and grid settings and hand placement to
	/// LayoutPass through Arrange; AspectRatioFitter resizes its object whenever its mode or ratio
	/// is set.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
		public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }

		internal abstract void Arrange();
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing = 0;
		public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		internal override void Arrange() { LayoutPass.ArrangeLine(this, 1); }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

		[SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;
		[SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
		[SerializeField] protected int m_ConstraintCount = 2;

		public Axis startAxis { get { return m_StartAxis; } set { m_StartAxis = value; } }
		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }

		internal override void Arrange() { LayoutPass.ArrangeGrid(this); }
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] bool m_IgnoreLayout = false;
		[SerializeField] float m_PreferredWidth = -1;
		[SerializeField] float m_PreferredHeight = -1;

		public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
		public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
	}

	[RequireComponent(typeof(RectTransform))]
	public class AspectRatioFitter : UIBehaviour
	{
		public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

		[SerializeField] AspectMode m_AspectMode = AspectMode.None;
		[SerializeField] float m_AspectRatio = 1;
		public AspectMode aspectMode { get { return m_AspectMode; } set { m_AspectMode = value; Fit(); } }
		public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; Fit(); } }

		// FitInParent (the mode the scene uses) at once: the largest size of the ratio inside the parent, centred.
		void Fit()
		{
			var rt = transform as RectTransform;
			var parent = rt == null ? null : rt.parent as RectTransform;
			// Other modes, enabling and later changes of the parent's size leave the size as it is
			// here, while Unity's fitter refits on each of them.
			if (m_AspectMode != AspectMode.FitInParent || parent == null || m_AspectRatio <= 0 || parent.rect.height <= 0) return;
			Vector2 p = parent.rect.size;
			rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
			rt.anchoredPosition = Vector2.zero;
			rt.sizeDelta = p.x / p.y > m_AspectRatio ? new Vector2(p.y * m_AspectRatio, p.y) : new Vector2(p.x, p.x / m_AspectRatio);
		}
	}

	public class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			LayoutPass.Run(layoutRoot);
		}
	}

	/// <summary>
	/// Children are not clipped here, unlike with Unity's RectMask2D.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class RectMask2D : UIBehaviour
	{
	}

	public class Shadow : UIBehaviour
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		[SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);

		public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
		public Vector2 effectDistance { get { return m_EffectDistance; } set { m_EffectDistance = value; } }
	}

	public class Outline : Shadow
	{
	}
}
