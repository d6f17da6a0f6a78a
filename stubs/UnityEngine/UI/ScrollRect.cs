// Stand-in for the Unity engine (UnityEngine.UI.ScrollRect): scroll settings and normalized positions kept as state (0..1), with the value event; no content movement.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
	{
		public enum MovementType
		{
			Unrestricted,
			Elastic,
			Clamped
		}

		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private bool m_Horizontal = true;
		[SerializeField] private bool m_Vertical = true;
		[SerializeField] private MovementType m_MovementType = MovementType.Elastic;
		[SerializeField] private RectTransform m_Viewport;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		// A list starts at its top-left end.
		private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
		private Vector2 m_Velocity;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

		public float horizontalNormalizedPosition
		{
			get { return m_NormalizedPosition.x; }
			set { SetNormalizedPosition(value, 0); }
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set { SetNormalizedPosition(value, 1); }
		}

		// Stored clamped to 0..1; a change stops the motion on that axis and raises onValueChanged with both positions.
		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			float v = Mathf.Clamp01(value);
			if (m_NormalizedPosition[axis] == v)
				return;
			m_NormalizedPosition[axis] = v;
			m_Velocity[axis] = 0;
			m_OnValueChanged.Invoke(m_NormalizedPosition);
		}

		public override bool IsActive()
		{
			return base.IsActive() && m_Content != null;
		}

		protected override void OnDisable()
		{
			m_Velocity = Vector2.zero;
			base.OnDisable();
		}

		public virtual void StopMovement()
		{
			m_Velocity = Vector2.zero;
		}

		// Drags carry no pointer movement into the content in the stand-in.
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
