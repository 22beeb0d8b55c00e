// Stand-in for Unity's UI ScrollRect: content moved by drag, inertia and normalized position.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content, m_Viewport;
		[SerializeField] Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		Vector2 m_Normalized = new Vector2(0f, 1f);
		Vector2 m_PointerStartLocal, m_ContentStartPosition, m_PrevPosition;
		bool m_Dragging;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public float elasticity { get; set; } = 0.1f;
		public bool inertia { get; set; } = true;
		public float decelerationRate { get; set; } = 0.135f;
		public float scrollSensitivity { get; set; } = 1f;
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { Link(ref m_HorizontalScrollbar, value, SetHorizontalNormalizedPosition); } }
		public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { Link(ref m_VerticalScrollbar, value, SetVerticalNormalizedPosition); } }

		void Link(ref Scrollbar field, Scrollbar value, UnityAction<float> call)
		{
			if (field != null) field.onValueChanged.RemoveListener(call);
			field = value;
			if (field != null) field.onValueChanged.AddListener(call);
		}

		protected override void OnEnable() { base.OnEnable(); horizontalScrollbar = m_HorizontalScrollbar; verticalScrollbar = m_VerticalScrollbar; }

		void SetHorizontalNormalizedPosition(float v) { SetNormalizedPosition(v, 0); }
		void SetVerticalNormalizedPosition(float v) { SetNormalizedPosition(v, 1); }

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}
		public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

		float Hidden(int axis, out float contentMin, out float viewMin)
		{
			contentMin = viewMin = 0f;
			if (m_Content == null) return 0f;
			var view = viewRect.rect;
			Vector2 local = viewRect.InverseTransformPoint(m_Content.TransformPoint(m_Content.rect.min));
			contentMin = local[axis];
			viewMin = view.min[axis];
			return m_Content.rect.size[axis] - view.size[axis];
		}

		float GetNormalizedPosition(int axis)
		{
			float contentMin, viewMin;
			float hidden = Hidden(axis, out contentMin, out viewMin);
			// When the content is no larger than the view this returns the last value set; Unity
			// returns 1 when the view's minimum edge lies past the content's, else 0.
			return hidden > 0.0001f ? (viewMin - contentMin) / hidden : m_Normalized[axis];
		}

		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			m_Normalized[axis] = value;
			float contentMin, viewMin;
			float hidden = Hidden(axis, out contentMin, out viewMin);
			if (hidden > 0.0001f)
			{
				var p = m_Content.anchoredPosition;
				p[axis] += viewMin - value * hidden - contentMin;
				m_Content.anchoredPosition = p;
			}
			ValueChanged();
		}

		protected virtual void SetContentAnchoredPosition(Vector2 position)
		{
			if (!horizontal) position.x = m_Content.anchoredPosition.x;
			if (!vertical) position.y = m_Content.anchoredPosition.y;
			if (position == m_Content.anchoredPosition) return;
			m_Content.anchoredPosition = position;
			for (int axis = 0; axis < 2; axis++)
			{
				float contentMin, viewMin;
				float hidden = Hidden(axis, out contentMin, out viewMin);
				if (hidden > 0.0001f) m_Normalized[axis] = (viewMin - contentMin) / hidden;
			}
			ValueChanged();
		}

		void ValueChanged()
		{
			if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.SetValueWithoutNotify(horizontalNormalizedPosition);
			if (m_VerticalScrollbar != null) m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
			m_OnValueChanged.Invoke(normalizedPosition);
		}

		Vector2 Clamped(Vector2 position)
		{
			if (m_Content == null) return position;
			var old = m_Content.anchoredPosition;
			for (int axis = 0; axis < 2; axis++)
			{
				float contentMin, viewMin;
				float hidden = Hidden(axis, out contentMin, out viewMin);
				float min = contentMin + position[axis] - old[axis];
				float lo = viewMin - Mathf.Max(hidden, 0f);
				if (min > viewMin) position[axis] -= min - viewMin;
				else if (min < lo) position[axis] += lo - min;
			}
			return position;
		}

		public virtual void StopMovement() { velocity = Vector2.zero; }

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) velocity = Vector2.zero; }

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocal);
			m_ContentStartPosition = m_Content.anchoredPosition;
			m_Dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			Vector2 local;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out local)) return;
			var position = m_ContentStartPosition + (local - m_PointerStartLocal);
			// Only Clamped limits a drag here; Unity also damps Elastic drags past the edges with
			// a rubber-band falloff, which in this stub waits for release and LateUpdate.
			if (movementType == MovementType.Clamped) position = Clamped(position);
			SetContentAnchoredPosition(position);
		}

		public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false; }

		public virtual void OnScroll(PointerEventData data)
		{
			if (!IsActive() || m_Content == null) return;
			var delta = data.scrollDelta;
			delta.y *= -1;
			if (vertical && !horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
			if (horizontal && !vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
			var position = m_Content.anchoredPosition + delta * scrollSensitivity;
			// Elastic is clamped here too; Unity clamps a scroll only for Clamped and lets Elastic
			// spring back later.
			if (movementType != MovementType.Unrestricted) position = Clamped(position);
			SetContentAnchoredPosition(position);
		}

		protected virtual void LateUpdate()
		{
			if (m_Content == null) return;
			float dt = Time.unscaledDeltaTime;
			var position = m_Content.anchoredPosition;
			if (m_Dragging)
			{
				if (inertia && dt > 0f) velocity = Vector2.Lerp(velocity, (position - m_PrevPosition) / dt, dt * 10f);
			}
			else
			{
				if (velocity != Vector2.zero)
				{
					if (inertia && dt > 0f)
					{
						var v = velocity * Mathf.Pow(decelerationRate, dt);
						// Stops when the whole velocity's length drops below 1; Unity zeroes each
						// axis on its own when its absolute speed is below 1.
						if (v.magnitude < 1f) v = Vector2.zero;
						velocity = v;
						position += v * dt;
					}
					else velocity = Vector2.zero;
				}
				if (movementType != MovementType.Unrestricted)
				{
					var clamped = Clamped(position);
					if (clamped != position) velocity = Vector2.zero;
					// Eases back by a lerp of dt / elasticity each frame; Unity uses
					// Mathf.SmoothDamp with elasticity as the smooth time.
					position = movementType == MovementType.Elastic && dt > 0f ? Vector2.Lerp(position, clamped, Mathf.Clamp01(dt / Mathf.Max(elasticity, 0.0001f))) : clamped;
				}
				if (position != m_Content.anchoredPosition) SetContentAnchoredPosition(position);
			}
			m_PrevPosition = m_Content.anchoredPosition;
		}
	}
}
