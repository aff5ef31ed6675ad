// Stands in for UnityEngine.UI InputField, Slider, Dropdown, ScrollRect and Scrollbar: they hold their values and raise their events as Unity's do.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Setting text runs each character through onValidateInput and raises onValueChanged;
	/// OnSubmit focuses the field and losing the selection ends the edit with onEndEdit.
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
		[SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		/// <summary>A Text, as on the input field Unity creates, so that the scene wiring gives it one.</summary>
		[SerializeField] private Text m_Placeholder;
		private OnValidateInput m_OnValidateInput;
		private int m_CaretPosition;
		private int m_CaretSelectPosition;
		private bool m_AllowInput;

		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } }
		public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }
		public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; } }
		public Graphic placeholder { get { return m_Placeholder; } }
		public int caretPosition { get { return m_CaretSelectPosition; } }
		public int selectionAnchorPosition { get { return m_CaretPosition; } }
		public int selectionFocusPosition { get { return m_CaretSelectPosition; } }

		public string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text == value)
					return;
				if (value == null)
					value = string.Empty;
				value = value.Replace("\0", string.Empty);

				if (m_OnValidateInput != null)
				{
					m_Text = string.Empty;
					m_CaretPosition = m_CaretSelectPosition = value.Length;
					for (int i = 0; i < value.Length; ++i)
					{
						char c = m_OnValidateInput(m_Text, m_Text.Length, value[i]);
						if (c != 0)
							m_Text += c;
					}
				}
				else
				{
					m_Text = value;
				}

				if (m_CaretPosition > m_Text.Length)
					m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
				else if (m_CaretSelectPosition > m_Text.Length)
					m_CaretSelectPosition = m_Text.Length;

				m_OnValueChanged.Invoke(m_Text);
			}
		}

		/// <summary>Focuses the field with its whole text selected.</summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable() || m_AllowInput)
				return;

			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
				EventSystem.current.SetSelectedGameObject(gameObject);
			m_AllowInput = true;
			m_CaretPosition = m_Text.Length;
			m_CaretSelectPosition = 0;
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			if (!m_AllowInput)
				return;

			m_AllowInput = false;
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
