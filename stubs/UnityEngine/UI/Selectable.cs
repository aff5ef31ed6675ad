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
		private ToggleGroup toggleGroup;

		public ToggleEvent onValueChanged { get { return m_OnValueChanged; } }

		/// <summary>
		/// A new value raises onValueChanged, also when set from code. While the toggle and its group
		/// are active, turning it on turns the group's others off, and the group's last toggle on
		/// stays on unless the group lets it go off (onValueChanged then reports it on).
		/// </summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				bool grouped = toggleGroup != null && toggleGroup.IsActive() && IsActive();
				m_IsOn = value || (grouped && !toggleGroup.LetsGoOff(this));
				if (grouped && m_IsOn)
					toggleGroup.TurnOffAllBut(this);
				m_OnValueChanged.Invoke(m_IsOn);
			}
		}

		/// <summary>A toggle that joins a group while on turns the group's others off.</summary>
		public ToggleGroup group
		{
			get { return toggleGroup; }
			set
			{
				if (toggleGroup != null)
					toggleGroup.toggles.Remove(this);
				toggleGroup = value;
				if (toggleGroup == null)
					return;
				if (!toggleGroup.toggles.Contains(this))
					toggleGroup.toggles.Add(this);
				if (m_IsOn && IsActive())
					toggleGroup.TurnOffAllBut(this);
			}
		}

		protected override void OnDestroy()
		{
			if (toggleGroup != null)
				toggleGroup.toggles.Remove(this);
		}
	}

	/// <summary>The toggles whose group it is: at most one of them on.</summary>
	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] private bool m_AllowSwitchOff;
		internal readonly List<Toggle> toggles = new List<Toggle>();
		private bool turningAllOff;

		public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

		internal bool LetsGoOff(Toggle toggle)
		{
			return m_AllowSwitchOff || turningAllOff || toggles.Exists(other => other != toggle && other.isOn);
		}

		internal void TurnOffAllBut(Toggle toggle)
		{
			foreach (Toggle other in toggles.ToArray())
				if (other != toggle)
					other.isOn = false;
		}

		/// <summary>Turns every toggle of the group off, the last one on too.</summary>
		public void SetAllTogglesOff()
		{
			turningAllOff = true;
			foreach (Toggle toggle in toggles.ToArray())
				toggle.isOn = false;
			turningAllOff = false;
		}
	}
}
