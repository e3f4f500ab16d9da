// Stand-in for the game engine's UnityEngine.UI controls (Selectable, Button, Toggle, Dropdown, InputField, Slider, Scrollbar).
// Plain: values are stored and events fire as in the engine; the pointer handlers behave as the engine's so
// that the console's taps (pointer down, up and click sent through ExecuteEvents) work. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Controls keep their values and fire their events only when a value really changes; pointer
	/// down selects the control through the current EventSystem, which sends deselect and select,
	/// and a click then presses a button, flips a toggle or activates an input field, each only
	/// while the control is active and interactable.
	/// </summary>
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
		ISelectHandler, IDeselectHandler
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
			}
		}
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

		// As the engine: a CanvasGroup above with interactable off blocks it.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			// Every ancestor's CanvasGroup counts here, while Unity stops climbing at a group with
			// ignoreParentGroups set.
			for (Transform t = transform; t != null; t = t.parent)
				foreach (var g in t.GetComponents<CanvasGroup>())
					if (g.enabled && !g.interactable) return false;
			return true;
		}

		public virtual void Select()
		{
			if (EventSystem.current == null) return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}

		/// <summary>
		/// No pointer or selection event changes the target graphic here, while Unity's Selectable
		/// runs its colour or sprite transition on them.
		/// </summary>
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				m_OnValueChanged.Invoke(m_IsOn);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;
			public OptionData() { }
			public OptionData(string text) { m_Text = text; }
			public string text { get { return m_Text; } set { m_Text = value; } }
		}

		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public int value
		{
			get { return m_Value; }
			set
			{
				if (m_Options.Count == 0 || m_Value == value) return;
				m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
				m_OnValueChanged.Invoke(m_Value);
			}
		}
	}

	public class InputField : Selectable, IPointerClickHandler
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = string.Empty;
		[SerializeField] int m_CharacterLimit;
		[SerializeField] ContentType m_ContentType = ContentType.Standard;
		[SerializeField] bool m_ReadOnly;
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		int m_CaretPosition;
		int m_CaretSelectPosition;
		bool m_AllowInput;

		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
		public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }

		public int characterLimit
		{
			get { return m_CharacterLimit; }
			set
			{
				m_CharacterLimit = Math.Max(0, value);
				if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit);
			}
		}

		// As the engine: the text is filtered by the content type and cut to the character limit; a change
		// fires onValueChanged.
		public string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text == value) return;
				if (value == null) value = string.Empty;
				value = value.Replace("\0", string.Empty);
				var sb = new System.Text.StringBuilder();
				foreach (char c in value)
				{
					if (m_CharacterLimit > 0 && sb.Length >= m_CharacterLimit) break;
					char v = Validate(sb.ToString(), sb.Length, c);
					if (v != 0) sb.Append(v);
				}
				m_Text = sb.ToString();
				ClampPos(ref m_CaretPosition);
				ClampPos(ref m_CaretSelectPosition);
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		char Validate(string current, int pos, char ch)
		{
			switch (m_ContentType)
			{
				case ContentType.IntegerNumber:
					if (ch >= '0' && ch <= '9') return ch;
					if (ch == '-' && pos == 0 && current.IndexOf('-') == -1) return ch;
					return (char)0;
				case ContentType.DecimalNumber:
					if (ch >= '0' && ch <= '9') return ch;
					if (ch == '-' && pos == 0 && current.IndexOf('-') == -1) return ch;
					if ((ch == '.' || ch == ',') && current.IndexOf('.') == -1 && current.IndexOf(',') == -1) return ch;
					return (char)0;
				case ContentType.Pin:
					if (ch >= '0' && ch <= '9') return ch;
					return (char)0;
				// Alphanumeric, Name and EmailAddress let every character through here, unlike
				// Unity, which filters them by their own rules.
				default:
					return ch;
			}
		}

		void ClampPos(ref int pos)
		{
			if (pos < 0) pos = 0;
			else if (pos > m_Text.Length) pos = m_Text.Length;
		}

		public int caretPosition
		{
			get { return m_CaretSelectPosition; }
			set { selectionAnchorPosition = value; selectionFocusPosition = value; }
		}

		public int selectionAnchorPosition
		{
			get { return m_CaretPosition; }
			set { m_CaretPosition = value; ClampPos(ref m_CaretPosition); }
		}

		public int selectionFocusPosition
		{
			get { return m_CaretSelectPosition; }
			set { m_CaretSelectPosition = value; ClampPos(ref m_CaretSelectPosition); }
		}

		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable()) return;
			// Input starts at once, with the caret after the last character and nothing selected,
			// while Unity's field starts on its next update and by default selects the whole text.
			if (!m_AllowInput)
			{
				m_AllowInput = true;
				m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
			}
		}

		// As the engine: leaving the field ends the edit and fires onEndEdit.
		public void DeactivateInputField()
		{
			if (!m_AllowInput) return;
			m_AllowInput = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			ActivateInputField();
		}

		protected virtual void OnDisable() { DeactivateInputField(); }
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		[SerializeField] RectTransform m_FillRect;
		[SerializeField] RectTransform m_HandleRect;
		[SerializeField] float m_MinValue = 0;
		[SerializeField] float m_MaxValue = 1;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		/// <summary>
		/// Both rectangles are only stored, while Unity's Slider moves their anchors on every value
		/// change.
		/// </summary>
		public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; } }
		public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public float minValue { get { return m_MinValue; } set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value); } } }
		public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value); } } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers != value) { m_WholeNumbers = value; Set(m_Value); } } }

		public virtual float value
		{
			get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { Set(value); }
		}

		float ClampValue(float input)
		{
			float newValue = Mathf.Clamp(input, minValue, maxValue);
			if (m_WholeNumbers) newValue = Mathf.Round(newValue);
			return newValue;
		}

		protected virtual void Set(float input, bool sendCallback = true)
		{
			float newValue = ClampValue(input);
			if (m_Value == newValue) return;
			m_Value = newValue;
			if (sendCallback) m_OnValueChanged.Invoke(newValue);
		}
	}

	public class Scrollbar : Selectable
	{
		[SerializeField] float m_Size = 0.2f;

		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
	}
}
