// Stands in for UnityEngine.UI Selectable, Navigation, Button, Toggle and ToggleGroup: they hold their state and raise their events as Unity's do.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct Navigation
	{
		public enum Mode
		{
			None = 0,
			Horizontal = 1,
			Vertical = 2,
			Automatic = 3,
			Explicit = 4
		}

		public Mode mode { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
	}

	/// <summary>The pointer and selection messages change only the drawn transition state, so they do nothing here.</summary>
	public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private Transition m_Transition = Transition.ColorTint;
		private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
		public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }

		public virtual bool IsInteractable()
		{
			return m_Interactable;
		}

		public virtual void Select()
		{
			if (EventSystem.current == null)
				return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable
	{
		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } }
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] private bool m_IsOn;
		[SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();
		private ToggleGroup m_Group;

		public ToggleEvent onValueChanged { get { return m_OnValueChanged; } }

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		/// <summary>Joining a group while on turns the group's other toggles off.</summary>
		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null)
					m_Group.UnregisterToggle(this);
				m_Group = value;
				if (m_Group != null)
				{
					m_Group.RegisterToggle(this);
					if (m_IsOn && IsActive())
						m_Group.NotifyToggleOn(this);
				}
			}
		}

		/// <summary>
		/// Raises onValueChanged when the value changes, also when set from code. In an active
		/// group that allows no switch-off, the last toggle on stays on.
		/// </summary>
		private void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value)
				return;

			m_IsOn = value;
			if (m_Group != null && m_Group.IsActive() && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this);
				}
			}

			if (sendCallback)
				m_OnValueChanged.Invoke(m_IsOn);
		}

		protected override void OnDestroy()
		{
			if (m_Group != null)
				m_Group.UnregisterToggle(this);
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] private bool m_AllowSwitchOff;
		private readonly List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

		internal void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle))
				m_Toggles.Add(toggle);
		}

		internal void UnregisterToggle(Toggle toggle)
		{
			m_Toggles.Remove(toggle);
		}

		internal bool AnyTogglesOn()
		{
			return m_Toggles.Exists(t => t.isOn);
		}

		internal void NotifyToggleOn(Toggle toggle)
		{
			for (int i = 0; i < m_Toggles.Count; i++)
			{
				if (m_Toggles[i] != toggle)
					m_Toggles[i].isOn = false;
			}
		}

		public void SetAllTogglesOff()
		{
			bool oldAllowSwitchOff = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			for (int i = 0; i < m_Toggles.Count; i++)
				m_Toggles[i].isOn = false;
			m_AllowSwitchOff = oldAllowSwitchOff;
		}
	}
}
