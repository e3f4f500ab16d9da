// Stand-in for the game engine's UnityEngine.UI.ScrollRect. Plain: the scroll position is a stored normalized
// value (0..1 per axis, 1 = top on the vertical axis); as the engine, a drag moves it by the pointer's travel
// since the drag began over the part of the content that does not fit the view. As the engine, onValueChanged fires in LateUpdate when the position
// or the content/view size changed since the last frame (and on the first frame). Nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		Vector2 m_NormalizedPosition = new Vector2(0, 1);
		Vector2 m_Velocity;
		bool m_Dragging;
		bool m_HasPrevData;
		Vector2 m_PrevPosition, m_PrevContentSize, m_PrevViewSize;
		Vector2 m_PointerStart, m_DragStartPosition;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
		}

		public float horizontalNormalizedPosition
		{
			get { return m_NormalizedPosition.x; }
			set { m_NormalizedPosition = new Vector2(Mathf.Clamp01(value), m_NormalizedPosition.y); }
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set { m_NormalizedPosition = new Vector2(m_NormalizedPosition.x, Mathf.Clamp01(value)); }
		}

		RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

		protected virtual void LateUpdate()
		{
			Vector2 contentSize = m_Content != null ? m_Content.rect.size : Vector2.zero;
			Vector2 viewSize = viewRect != null ? viewRect.rect.size : Vector2.zero;
			if (m_HasPrevData && m_PrevPosition == m_NormalizedPosition && m_PrevContentSize == contentSize && m_PrevViewSize == viewSize) return;
			m_HasPrevData = true;
			m_PrevPosition = m_NormalizedPosition;
			m_PrevContentSize = contentSize;
			m_PrevViewSize = viewSize;
			m_OnValueChanged.Invoke(m_NormalizedPosition);
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			m_Velocity = Vector2.zero;
			m_Dragging = true;
			m_PointerStart = eventData.position;
			m_DragStartPosition = m_NormalizedPosition;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			RectTransform view = viewRect;
			if (m_Content == null || view == null) return;
			float rangeX = m_Content.rect.width - view.rect.width;
			float rangeY = m_Content.rect.height - view.rect.height;
			Vector2 moved = eventData.position - m_PointerStart;
			if (m_Horizontal && rangeX > 0) horizontalNormalizedPosition = m_DragStartPosition.x - moved.x / rangeX;
			if (m_Vertical && rangeY > 0) verticalNormalizedPosition = m_DragStartPosition.y - moved.y / rangeY;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			m_Dragging = false;
		}
	}
}
