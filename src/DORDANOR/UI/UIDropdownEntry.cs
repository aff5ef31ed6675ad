using DORDANOR.Utilities.ObjectPooling;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace DORDANOR.UI
{
    /// <summary>
    /// Pooled toggle that displays one UIDropdownItem. It turns user toggle changes into selection
    /// requests that the dropdown then verifies.
    /// </summary>
    [AddComponentMenu("DORDANOR/UI/UI Dropdown Entry")]
    [RequireComponent(typeof(Toggle))]
    [RequireComponent(typeof(RectTransform))]
    public class UIDropdownEntry : MonoBehaviour, IPointerEnterHandler, ICancelHandler, IObjectPoolObject
    {
        #region Variables

        [SerializeField] private Text text = null;
        [SerializeField] private Image image = null;

        [SerializeField] private UnityEvent onSelected = new UnityEvent();
        [SerializeField] private UnityEvent onUnselected = new UnityEvent();

        private RectTransform rectTransform = null;
        private Toggle toggle;
        private UnityAction<bool> toggleValueChangedListener = null;
        private UIDropdownItem dropdownItem = null;

        private ObjectPool objectPool = null;

        #endregion // Variables

        #region Getters / Setters

        public RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null) rectTransform = GetComponent<RectTransform>();
                return rectTransform;
            }
        }

        /// <summary>
        /// Returns or sets the text displayed by the UIDropdownEntry
        /// </summary>
        public string Text
        {
            get
            {
                if (text != null) return text.text;
                return string.Empty;
            }
            set
            {
                if (text != null) text.text = value;
            }
        }

        /// <summary>
        /// Returns the image displayed by the UIDropdownEntry
        /// </summary>
        public Image Image
        {
            get { return image; }
        }

        /// <summary>
        /// Returns or sets the sprite displayed by the UIDropdownEntry
        /// </summary>
        public Sprite Sprite
        {
            get
            {
                if (image != null) return image.sprite;
                return null;
            }
            set
            {
                if (image != null)
                {
                    image.sprite = value;
                    // The image object is hidden when the sprite is null.
                    image.gameObject.SetActive(value != null);
                }
            }
        }

        /// <summary>
        /// Returns or sets the dropdown item associated to this entry
        /// </summary>
        public UIDropdownItem DropdownItem
        {
            get { return dropdownItem; }
            set
            {
                dropdownItem = value;

                if (dropdownItem != null)
                {
                    // Registering lets the item push later text, sprite, interactable and
                    // selection changes into this entry.
                    dropdownItem.RegisterDropdownEntry(this);
                }
            }
        }

        /// <summary>
        /// Returns toggle associated to this entry
        /// </summary>
        public Toggle Toggle
        {
            get
            {
                if (toggle == null)
                    toggle = GetComponent<Toggle>();
                return toggle;
            }
        }

        /// <summary>
        /// Returns the object pool that manages this entry
        /// </summary>
        public ObjectPool ObjectPool
        {
            get { return objectPool; }
        }

        /// <summary>
        /// Event invoked when this entry has changed its state to selected
        /// </summary>
        public UnityEvent OnSelected
        {
            get { return onSelected; }
        }

        /// <summary>
        /// Event invoked when this entry has changed state to unselected
        /// </summary>
        public UnityEvent OnUnselected
        {
            get { return onUnselected; }
        }

        #endregion // Getters / Setters

        #region MonoBehaviour

        private void Awake()
        {
            // The toggle only requests a change. The dropdown decides the outcome and may set the
            // toggle back, for example when forced selection refuses to unselect.
            toggleValueChangedListener = (toggle) =>
            {
                if (dropdownItem != null)
                {
                    // If the dropdown item is selected and the toggle is not,
                    // then it means that the user intends to unselect this dropdown item
                    if (dropdownItem.IsSelected && !toggle)
                    {
                        dropdownItem.Unselect();
                    }
                    // If the dropdown item is not selected, but the toggle is selected,
                    // then it means that the user intends to select this dropdown item
                    else if (!dropdownItem.IsSelected)
                    {
                        // A toggle turning on while the item is already selected is ignored. This
                        // stops a loop when the item's own Select sets isOn.
                        if (toggle)
                            dropdownItem.Select();
                    }
                }
            };
            Toggle.onValueChanged.AddListener(toggleValueChangedListener);
        }

        private void OnDestroy()
        {
            if(dropdownItem != null) dropdownItem.UnRegisterDropdownEntry(this);
        }

        #endregion // MonoBehaviour

        #region Event Listeners

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (!Toggle.IsInteractable()) return;

            // Hovering moves the EventSystem selection to this entry, so pointer and keyboard
            // focus stay the same.
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            if (dropdownItem != null && dropdownItem.Dropdown != null)
                dropdownItem.Dropdown.Close();
        }

        #endregion // Event Listeners

        #region Methods

        public virtual void OnActivateFromPool()
        {
        }

        /// <summary>
        /// Resets the entry for reuse. Unregistering stops the old item from updating this entry,
        /// and clearing the navigation drops links to entries that may be reused elsewhere.
        /// </summary>
        public virtual void OnDeactivateFromPool()
        {
            if (dropdownItem != null) dropdownItem.UnRegisterDropdownEntry(this);
            dropdownItem = null;

            objectPool = null;

            toggle.onValueChanged.RemoveAllListeners();
            toggle.onValueChanged.AddListener(toggleValueChangedListener);

            Navigation navigation = Toggle.navigation;
            navigation.mode = Navigation.Mode.None;
            navigation.selectOnDown = null;
            navigation.selectOnUp = null;
            navigation.selectOnLeft = null;
            navigation.selectOnRight = null;
            Toggle.navigation = navigation;
        }

        #endregion // Methods
    }
}
