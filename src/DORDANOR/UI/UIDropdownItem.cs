using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace DORDANOR.UI
{
    /// <summary>
    /// Serializable data for one dropdown option. It mirrors its text, sprite, interactable state
    /// and selection state into every registered entry.
    /// </summary>
    [System.Serializable]
    public class UIDropdownItem
    {
        #region Variables

        [SerializeField] private string text = null;

        [SerializeField] private Sprite sprite = null;
        [SerializeField] private UnityEvent onSelected = new UnityEvent();
        [SerializeField] private UnityEvent onUnselected = new UnityEvent();

        /// <summary>
        /// Set in the inspector or a constructor. It is only read when the item is added to a
        /// dropdown or the dropdown initializes.
        /// </summary>
        [SerializeField] private bool isSelected = false;
        [SerializeField] private string uuid = null;
        
        private bool isInteractable = true;

        /// <summary>
        /// Entries currently displaying this item. One item can be shown by several entries, so
        /// every setter updates all of them.
        /// </summary>
        private List<UIDropdownEntry> dropdownEntries = new List<UIDropdownEntry>();

        private UIDropdown dropdown = null;

        #endregion // Variables

        #region Getters / Setters

        /// <summary>
        /// Returns or sets the text of this dropdown item
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;

                // if this item dropdown is selected, we need to update the current dropdown displayed value
                if (dropdown != null && dropdown.SelectedItems.Contains(this)) dropdown.UpdateSelectedDisplay();

                for (int i = 0; i < dropdownEntries.Count; i++)
                {
                    UIDropdownEntry entry = dropdownEntries[i];
                    if (entry != null) entry.Text = value;
                }
            }
        }

        /// <summary>
        /// Returns or sets the sprite of this dropdown item
        /// </summary>
        public Sprite Sprite
        {
            get { return sprite; }
            set
            {
                sprite = value;

                for (int i = 0; i < dropdownEntries.Count; i++)
                {
                    UIDropdownEntry entry = dropdownEntries[i];
                    if (entry != null) entry.Sprite = value;
                }
            }
        }

        /// <summary>
        /// Returns if this dropdown item is selected or not
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
        }

        /// <summary>
        /// Returns or sets whether a dropdown entry associated with this item can be selected.
        /// </summary>
        public bool IsInteractable
        {
            get { return isInteractable; }
            set
            {
                isInteractable = value;

                for (int i = 0; i < dropdownEntries.Count; i++)
                {
                    UIDropdownEntry entry = dropdownEntries[i];
                    if (entry != null) entry.Toggle.interactable = value;
                }
            }
        }

        /// <summary>
        /// Returns or sets the UUID of this dropdown item
        /// </summary>
        public string UUID
        {
            get { return uuid; }
            set { uuid = value; }
        }

        /// <summary>
        /// Event invoked when this item is selected
        /// </summary>
        public UnityEvent OnSelected
        {
            get { return onSelected; }
        }

        /// <summary>
        /// Event invoked when this item is unselected
        /// </summary>
        public UnityEvent OnUnselected
        {
            get { return onUnselected; }
        }

        public UIDropdown Dropdown
        {
            get { return dropdown; }
            set { dropdown = value; }
        }

        public List<UIDropdownEntry> DropdownEntries
        {
            get { return dropdownEntries; }
        }

        #endregion // Getters / Setters

        #region Constructors

        public UIDropdownItem() { }

        /// <summary>
        /// Constructs a new UIDropdownItem with a text
        /// </summary>
        public UIDropdownItem(string text, bool isSelected = false)
        {
            // Inside constructors no dropdown or entries exist yet, so the setter only stores the
            // field.
            Text = text;
            this.isSelected = isSelected;
        }

        /// <summary>
        /// Constructs a new UIDropdownItem with a sprite
        /// </summary>
        public UIDropdownItem(Sprite sprite, bool isSelected = false)
        {
            Sprite = sprite;
            this.isSelected = isSelected;
        }

        /// <summary>
        /// Constructs a new UIDropdownItem with a text and UUID
        /// </summary>
        public UIDropdownItem(string text, string uuid, bool isSelected = false)
        {
            Text = text;
            UUID = uuid;
            this.isSelected = isSelected;
        }

        /// <summary>
        /// Constructs a new UIDropdownItem with text and sprite
        /// </summary>
        public UIDropdownItem(string text, Sprite sprite, bool isSelected = false)
        {
            Text = text;
            Sprite = sprite;
            this.isSelected = isSelected;
        }

        /// <summary>
        /// Constructs a new UIDropdownItem with text, sprite and UUID
        /// </summary>
        public UIDropdownItem(string text, Sprite sprite, string uuid, bool isSelected = false)
        {
            Text = text;
            Sprite = sprite;
            UUID = uuid;
            this.isSelected = isSelected;
        }

        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// Registers a dropdown entry in the item
        /// </summary>
        public void RegisterDropdownEntry(UIDropdownEntry dropdownEntry)
        {
            // Duplicate registrations are ignored, so an entry is updated only once per change.
            if (dropdownEntry == null || dropdownEntries.Contains(dropdownEntry)) return;
            dropdownEntries.Add(dropdownEntry);
        }

        /// <summary>
        /// Unregisters a dropdown entry from the item
        /// </summary>
        public void UnRegisterDropdownEntry(UIDropdownEntry dropdownEntry)
        {
            if (dropdownEntry == null || !dropdownEntries.Contains(dropdownEntry)) return;
            dropdownEntries.Remove(dropdownEntry);
        }

        /// <summary>
        /// Selects this dropdown item
        /// </summary>
        /// <param name="callEvents"></param>
        public void Select(bool callEvents = true, bool verifiedByDropdown = false)
        {
            // A detached item cannot change selection at all, in either mode.
            if (dropdown == null) return;

            // With verifiedByDropdown true the state is applied directly. With false the request
            // goes to the dropdown, which enforces its rules and calls back with true.
            if (verifiedByDropdown)
            {
                // Set before the toggles change, so the entry's onValueChanged listener sees the
                // final state and does not request the change again.
                isSelected = true;
                // This is flagged as a verified change by the UIDropdown, so we update all dropdown entries and events
                for (int i = 0; i < dropdownEntries.Count; i++)
                {
                    UIDropdownEntry dropdownEntry = dropdownEntries[i];
                    if (dropdownEntry == null) continue;

                    dropdownEntry.Toggle.isOn = true;
                    if (callEvents) dropdownEntry.OnSelected.Invoke();
                }

                if (callEvents) onSelected.Invoke();
            }
            else
            {
                // An unverified request goes to the dropdown together with the callEvents passed here.
                dropdown.SelectItem(this, callEvents);
            }
        }

        /// <summary>
        /// Unselects this dropdown item
        /// </summary>
        /// <param name="callEvents"></param>
        public void Unselect(bool callEvents = true, bool verifiedByDropdown = false)
        {
            if (dropdown == null) return;

            if (verifiedByDropdown)
            {
                isSelected = false;
                // This is flagged as a verified change by the UIDropdown, so we update all dropdown entries and events
                for (int i = 0; i < dropdownEntries.Count; i++)
                {
                    UIDropdownEntry dropdownEntry = dropdownEntries[i];
                    if (dropdownEntry == null) continue;

                    dropdownEntry.Toggle.isOn = false;
                    if (callEvents) dropdownEntry.OnUnselected.Invoke();
                }

                if (callEvents) onUnselected.Invoke();
            }
            else
            {
                dropdown.UnselectItem(this, callEvents);
            }
        }

        #endregion // Public Methods
    }
}
