// Stand-in for Unity's UI controls: Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar, Dropdown, InputField.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public class AnimationTriggers
	{
		public string normalTrigger = "Normal", highlightedTrigger = "Highlighted", pressedTrigger = "Pressed", selectedTrigger = "Selected", disabledTrigger = "Disabled";
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }
		/// <summary>
		/// Fixed tints indexed by SelectionState, matching Unity's default ColorBlock; Unity lets
		/// each be set through colors and scales them by colorMultiplier.
		/// </summary>
		static readonly Color[] s_Tints = { Color.white, new Color(0.96f, 0.96f, 0.96f, 1f), new Color(0.78f, 0.78f, 0.78f, 1f), new Color(0.96f, 0.96f, 0.96f, 1f), new Color(0.78f, 0.78f, 0.78f, 0.5f) };

		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;
		[SerializeField] Transition m_Transition = Transition.ColorTint;
		[SerializeField] AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
		bool m_PointerInside, m_PointerDown, m_HasSelection;

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				var es = EventSystem.existing;
				if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
				DoStateTransition(currentSelectionState, false);
			}
		}
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
		public Transition transition { get { return m_Transition; } set { m_Transition = value; DoStateTransition(currentSelectionState, false); } }
		public AnimationTriggers animationTriggers { get { return m_AnimationTriggers; } set { m_AnimationTriggers = value; } }
		public Animator animator { get { return GetComponent<Animator>(); } }

		protected override void Awake() { base.Awake(); if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
		protected override void OnEnable() { base.OnEnable(); DoStateTransition(currentSelectionState, false); }
		protected override void OnDisable() { m_PointerDown = m_PointerInside = false; base.OnDisable(); }

		public virtual bool IsInteractable() { return m_Interactable && CanvasGroup.Allows(gameObject, false); }

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable()) return SelectionState.Disabled;
				if (m_PointerDown) return SelectionState.Pressed;
				if (m_HasSelection) return SelectionState.Selected;
				return m_PointerInside ? SelectionState.Highlighted : SelectionState.Normal;
			}
		}

		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			if (!IsActive()) return;
			// SpriteSwap does nothing in this stub, where Unity swaps the target Image's sprite
			// for the state.
			if (m_Transition == Transition.ColorTint && m_TargetGraphic != null)
				m_TargetGraphic.CrossFadeColor(s_Tints[(int)state], 0.1f, true, true);
			else if (m_Transition == Transition.Animation && animator != null && animator.isActiveAndEnabled && m_AnimationTriggers != null)
			{
				var t = m_AnimationTriggers;
				animator.SetTrigger(new[] { t.normalTrigger, t.highlightedTrigger, t.pressedTrigger, t.selectedTrigger, t.disabledTrigger }[(int)state]);
			}
		}

		public virtual void Select()
		{
			// No guard here; Unity returns early when EventSystem.current is null or already
			// selecting.
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			// Unity also skips this when the navigation mode is None or there is no current
			// EventSystem.
			if (IsInteractable()) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			m_PointerDown = true;
			DoStateTransition(currentSelectionState, false);
		}
		public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button != PointerEventData.InputButton.Left) return; m_PointerDown = false; DoStateTransition(currentSelectionState, false); }
		public virtual void OnPointerEnter(PointerEventData eventData) { m_PointerInside = true; DoStateTransition(currentSelectionState, false); }
		public virtual void OnPointerExit(PointerEventData eventData) { m_PointerInside = false; DoStateTransition(currentSelectionState, false); }
		public virtual void OnSelect(BaseEventData eventData) { m_HasSelection = true; DoStateTransition(currentSelectionState, false); }
		public virtual void OnDeselect(BaseEventData eventData) { m_HasSelection = false; DoStateTransition(currentSelectionState, false); }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
		public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		public Graphic graphic;
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] ToggleGroup m_Group;
		[SerializeField] bool m_IsOn;

		public ToggleGroup group { get { return m_Group; } set { SetToggleGroup(value, true); PlayEffect(); } }
		public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

		protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); PlayEffect(); }
		protected override void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); base.OnDisable(); }

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			if (m_Group != null) m_Group.UnregisterToggle(this);
			if (setMemberValue) m_Group = newGroup;
			if (newGroup != null && IsActive())
			{
				newGroup.RegisterToggle(this);
				if (m_IsOn) newGroup.NotifyToggleOn(this);
			}
		}

		internal void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
			{
				m_IsOn = true;
				m_Group.NotifyToggleOn(this, sendCallback);
			}
			PlayEffect();
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		/// <summary>
		/// Sets the checkmark alpha at once; Unity cross-fades it over 0.1 s unless the transition
		/// is None or instant.
		/// </summary>
		void PlayEffect() { if (graphic != null) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f); }

		void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
		public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
		public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
	}

	public class ToggleGroup : UIBehaviour
	{
		readonly List<Toggle> m_Toggles = new List<Toggle>();
		public bool allowSwitchOff { get; set; }

		public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
		internal void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

		internal void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			// No membership check here; Unity's NotifyToggleOn throws ArgumentException for a
			// toggle not in the group.
			foreach (var t in m_Toggles.ToArray())
				if (t != toggle) t.Set(false, sendCallback);
		}

		internal bool AnyTogglesOn() { return m_Toggles.Any(t => t.isOn); }
		public IEnumerable<Toggle> ActiveToggles() { return m_Toggles.Where(t => t.isOn); }

		public void SetAllTogglesOff()
		{
			bool old = allowSwitchOff;
			allowSwitchOff = true;
			foreach (var t in m_Toggles.ToArray()) t.isOn = false;
			allowSwitchOff = old;
		}
	}

	public class Slider : Selectable
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		[SerializeField] RectTransform m_HandleRect;
		[SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
		public Direction direction { get; set; }
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); UpdateVisuals(); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); UpdateVisuals(); } }
		public virtual float value { get { return m_Value; } set { Set(value); } }
		public float normalizedValue
		{
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		void Set(float input)
		{
			// No wholeNumbers rounding here; Unity rounds the clamped value when wholeNumbers is
			// set.
			float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (m_Value == v) return;
			m_Value = v;
			UpdateVisuals();
			m_OnValueChanged.Invoke(v);
		}

		void UpdateVisuals()
		{
			if (m_HandleRect == null) return;
			int axis = direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1;
			float n = direction == Direction.RightToLeft || direction == Direction.TopToBottom ? 1f - normalizedValue : normalizedValue;
			Vector2 min = Vector2.zero, max = Vector2.one;
			min[axis] = max[axis] = n;
			m_HandleRect.anchorMin = min;
			m_HandleRect.anchorMax = max;
		}
	}

	public class Scrollbar : Selectable
	{
		[Serializable] public class ScrollEvent : UnityEvent<float> { }
		[SerializeField] float m_Value;
		[SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

		public float value { get { return m_Value; } set { value = Mathf.Clamp01(value); if (m_Value != value) { m_Value = value; m_OnValueChanged.Invoke(value); } } }
		public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		internal void SetValueWithoutNotify(float input) { m_Value = Mathf.Clamp01(input); }
	}

	public class Dropdown : Selectable
	{
		[Serializable] public class OptionData
		{
			public string text;
			public OptionData(string text) { this.text = text; }
		}
		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;
		public Text captionText;
		public DropdownEvent onValueChanged = new DropdownEvent();

		public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
		public int value
		{
			get { return m_Value; }
			set
			{
				// With no options Clamp(v, 0, -1) gives -1, so setting 0 stores -1 and raises
				// onValueChanged; Unity ignores the set while playing when options is empty.
				value = Mathf.Clamp(value, 0, m_Options.Count - 1);
				if (m_Value == value) return;
				m_Value = value;
				RefreshShownValue();
				onValueChanged.Invoke(m_Value);
			}
		}

		public void RefreshShownValue()
		{
			if (captionText != null) captionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
		}

		public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
		public void AddOptions(List<string> options) { AddOptions(options.Select(s => new OptionData(s)).ToList()); }
		public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
	}

	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] Text m_TextComponent;
		[SerializeField] Graphic m_Placeholder;
		[SerializeField] string m_Text = "";
		bool m_Focused;

		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
		public int characterLimit { get; set; }
		public bool isFocused { get { return m_Focused; } }
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? "";
				if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
				if (m_Text == value) return;
				m_Text = value;
				UpdateLabel();
				onValueChanged.Invoke(m_Text);
			}
		}

		void UpdateLabel()
		{
			if (m_TextComponent != null) m_TextComponent.text = m_Text;
			if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
		}

		protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
		protected override void OnDisable() { EndEdit(); base.OnDisable(); }
		void EndEdit() { if (!m_Focused) return; m_Focused = false; onEndEdit.Invoke(m_Text); }
		public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); m_Focused = IsInteractable(); }
		public override void OnDeselect(BaseEventData eventData) { EndEdit(); base.OnDeselect(eventData); }
	}
}
