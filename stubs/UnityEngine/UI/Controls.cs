// Stands in for UnityEngine.UI InputField, Slider, Dropdown, ScrollRect and Scrollbar: they hold their values and raise their events as Unity's do.
// InputField.Type is this stand-in's own: the tests type keys through it, as the keyboard would.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Holds its text; a new text raises onValueChanged, and text set from code is taken as it is.
	/// Selecting or submitting the field begins an edit with the whole text selected; keys typed
	/// then go through onValidateInput; losing the selection ends the edit with onEndEdit.
	/// </summary>
	public class InputField : Selectable
	{
		public enum CharacterValidation
		{
			None,
			Integer,
			Decimal,
			Alphanumeric,
			Name,
			EmailAddress
		}

		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] private string m_Text = string.Empty;
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		/// <summary>A Text, as on the input field Unity creates, so that the scene wiring gives it one.</summary>
		[SerializeField] private Text m_Placeholder;
		private bool editing;
		// The selection runs from anchor to focus, the caret being at focus; they are equal when
		// nothing is selected.
		private int anchor;
		private int focus;

		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } }
		/// <summary>Given the text, where a typed key goes and the key: what to insert, or '\0' to refuse it.</summary>
		public OnValidateInput onValidateInput { get; set; }
		/// <summary>Held only: the validators set it together with onValidateInput, which does the checking.</summary>
		public CharacterValidation characterValidation { get; set; }
		public Graphic placeholder { get { return m_Placeholder; } }
		public int caretPosition { get { return focus; } }
		public int selectionAnchorPosition { get { return anchor; } }
		public int selectionFocusPosition { get { return focus; } }

		/// <summary>Setting it puts the caret at the end.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_Text == value)
					return;
				m_Text = value;
				anchor = focus = value.Length;
				m_OnValueChanged.Invoke(value);
			}
		}

		/// <summary>
		/// Types keys into the field being edited, as the keyboard does (the tests' way of typing):
		/// a character that onValidateInput lets through replaces the selection; '\b' deletes the
		/// selection, or else the character before the caret.
		/// </summary>
		public void Type(string keys)
		{
			if (!editing)
				return;
			foreach (char key in keys)
			{
				int start = System.Math.Min(anchor, focus);
				int length = System.Math.Abs(anchor - focus);
				string typed = string.Empty;
				if (key == '\b')
				{
					if (length == 0 && start == 0)
						continue;
					if (length == 0)
					{
						start--;
						length = 1;
					}
				}
				else
				{
					char added = onValidateInput != null ? onValidateInput(m_Text, start, key) : key;
					if (added == '\0')
						continue;
					typed = added.ToString();
				}
				m_Text = m_Text.Remove(start, length).Insert(start, typed);
				anchor = focus = start + typed.Length;
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		public override void OnSelect(BaseEventData eventData)
		{
			if (editing || !IsActive() || !IsInteractable())
				return;
			editing = true;
			anchor = m_Text.Length;
			focus = 0;
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			Select();
			OnSelect(eventData);
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			if (!editing)
				return;
			editing = false;
			m_OnEndEdit.Invoke(m_Text);
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] private float m_MinValue;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private float m_Value;
		[SerializeField] private RectTransform m_HandleRect;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } }
		public RectTransform handleRect { get { return m_HandleRect; } }

		/// <summary>Clamped to the range; onValueChanged is raised when it changes.</summary>
		public float value
		{
			get { return m_Value; }
			set
			{
				float newValue = Mathf.Clamp(value, m_MinValue, m_MaxValue);
				if (m_Value == newValue)
					return;
				m_Value = newValue;
				m_OnValueChanged.Invoke(newValue);
			}
		}

		public float normalizedValue
		{
			get { return m_MinValue == m_MaxValue ? 0f : Mathf.Clamp01((m_Value - m_MinValue) / (m_MaxValue - m_MinValue)); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}
	}

	public class Dropdown : Selectable
	{
		public class DropdownEvent : UnityEvent<int> { }

		[System.Serializable]
		public class OptionData
		{
			[SerializeField] private string m_Text;

			public OptionData(string text)
			{
				m_Text = text;
			}

			public string text { get { return m_Text; } set { m_Text = value; } }
		}

		[SerializeField] private int m_Value;
		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } }
		public List<OptionData> options { get { return m_Options; } }

		/// <summary>Clamped to the options (without options it stays); onValueChanged is raised when it changes.</summary>
		public int value
		{
			get { return m_Value; }
			set
			{
				if (m_Value == value || m_Options.Count == 0)
					return;
				int newValue = Mathf.Clamp(value, 0, m_Options.Count - 1);
				m_Value = newValue;
				m_OnValueChanged.Invoke(m_Value);
			}
		}
	}

	public class Scrollbar : Selectable
	{
		[SerializeField] private float m_Size = 0.2f;

		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
	}

	/// <summary>
	/// Holds its normalized position (nothing is laid out); a change is reported through
	/// onValueChanged in the next LateUpdate, as Unity reports a moved content.
	/// </summary>
	public class ScrollRect : UIBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		private Scrollbar m_HorizontalScrollbar;
		private Scrollbar m_VerticalScrollbar;
		private Vector2 m_PrevPosition = new Vector2(0f, 1f);

		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } }
		public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { m_HorizontalScrollbar = value; } }
		public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }

		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set { m_NormalizedPosition = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)); }
		}

		public float horizontalNormalizedPosition
		{
			get { return m_NormalizedPosition.x; }
			set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
		}

		/// <summary>Nothing moves by inertia here, so there is no movement to stop.</summary>
		public void StopMovement()
		{
		}

		protected virtual void LateUpdate()
		{
			if (m_NormalizedPosition == m_PrevPosition)
				return;
			m_PrevPosition = m_NormalizedPosition;
			m_OnValueChanged.Invoke(m_NormalizedPosition);
		}
	}
}
