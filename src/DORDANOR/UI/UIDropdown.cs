using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DORDANOR.UI
{
    /// <summary>
    /// Dropdown control built on Selectable. The selection lives in selectedItems and
    /// selectedIndexes, and all rule checks go through VerifySelectionChange. The option entries
    /// themselves are built and shown by the assigned UIDropdownSelector.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [AddComponentMenu("DORDANOR/UI/UI Dropdown")]
    public class UIDropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        #region Selection Settings

        [System.Serializable]
        public class IntListUnityEvent : UnityEvent<List<int>> { }

        [System.Serializable]
        public class UIDropdownItemListUnityEvent : UnityEvent<List<UIDropdownItem>> { }

        #endregion // Selection Settings

        #region Display

        [Header("SELECTION")]

        [SerializeField] private Text selectedText = null;
        [SerializeField] private Text promptText = null;
        [SerializeField] private Image selectedImage = null;
        [SerializeField] private Sprite multipleSelectedSprite = null;
        [SerializeField] private Sprite defaultSprite = null;
        [SerializeField] private bool keepDropdownSelectedOnClose = false;

        #endregion // Display

        #region Items

        [Header("SELECTOR")]

        [SerializeField] private UIDropdownSelector dropdownEntrySelector = null;
        [SerializeField] private bool callEventsOnEntryBuild = false;

        [Header("ITEMS")]

        [SerializeField] private List<UIDropdownItem> items = new List<UIDropdownItem>();
        /// <summary>
        /// Maximum number of items that can be selected at once. Values of 1 or less give single
        /// selection.
        /// </summary>
        [SerializeField] private int selectableItems = 1;
        /// <summary>
        /// When true, the last selected item cannot be unselected, and the first item is selected
        /// automatically whenever the list has items but none is selected.
        /// </summary>
        [SerializeField] private bool forceAtLeastOneSelection = true;
        [SerializeField] private string multipleSelectedText = "Multiple Selected";
        [SerializeField] private bool closeOnItemSelection = true;

        #endregion // Items

        #region Events

        [Header("EVENTS")]

        [SerializeField] private UnityEvent onOpen = new UnityEvent();
        [SerializeField] private UnityEvent onClose = new UnityEvent();
        [SerializeField] private IntListUnityEvent onSelectedIndexesChanged = new IntListUnityEvent();
        [SerializeField] private UIDropdownItemListUnityEvent onSelectedItemsChanged = new UIDropdownItemListUnityEvent();

        #endregion // Events

        #region Properties

        /// <summary>
        /// These two lists are kept in step: the same count, and position i in one matches position
        /// i in the other. They are ordered oldest selection first, which multiple selection relies
        /// on to evict the oldest item.
        /// </summary>
        private List<UIDropdownItem> selectedItems = new List<UIDropdownItem>();
        private List<int> selectedIndexes = new List<int>();


        private Canvas rootCanvas;

        private Canvas RootCanvas
        {
            get
            {
                if (rootCanvas == null)
                {
                    rootCanvas = GetRootCanvas(transform);
                }

                return rootCanvas;
            }
        }
        
        private bool isOpen = false;
        private bool isInitialized = false;
        /// <summary>
        /// Guards against re-entry. Initialize calls SelectItem, which calls VerifySelectionChange,
        /// which would otherwise call Initialize again. While this flag is set, the lazy getters do
        /// not start initialization.
        /// </summary>
        private bool isInitializing = false;
        /// <summary>
        /// Set by every add or remove and cleared only by Refresh, so callers can tell that the
        /// built entries no longer match the item list.
        /// </summary>
        private bool isDirty = false;

        #endregion // Properties

        #region Getters / Setters

        /// <summary>
        /// The list of the items registered to the dropdown.
        /// This list is read only. To add items to the dropdown use the AddItem method.
        /// </summary>
        public List<UIDropdownItem> Items
        {
            get
            {
                // Lazy initialization, so the lists are valid even when read before Awake has run.
                if (!isInitialized && !isInitializing) Initialize();
                return items;
            }
        }

        /// <summary>
        /// This event is fired when the selection changes. The value is the list of the currently selected indexes.
        /// </summary>
        public IntListUnityEvent OnSelectedIndexesChanged
        {
            get { return onSelectedIndexesChanged; }
        }

        /// <summary>
        /// This event is fired when the selection changes. The value is the list of the currently selected items.
        /// </summary>
        public UIDropdownItemListUnityEvent OnSelectedItemsChanged
        {
            get { return onSelectedItemsChanged; }
        }

        /// <summary>
        /// Returns the list of the selected items.
        /// </summary>
        public List<UIDropdownItem> SelectedItems
        {
            get
            {
                if (!isInitialized && !isInitializing) Initialize();
                return selectedItems;
            }
        }

        /// <summary>
        /// Returns the list of the selected indexes.
        /// </summary>
        public List<int> SelectedIndexes
        {
            get
            {
                if (!isInitialized && !isInitializing) Initialize();
                return selectedIndexes;
            }
        }

        /// <summary>
        /// Returns the dropdown entry selector that manages this dropdown.
        /// </summary>
        public UIDropdownSelector DropdownEntrySelector
        {
            get
            {
                // Initialize returns early without a selector, so it is only attempted once one is
                // assigned.
                if (dropdownEntrySelector != null && !isInitialized && !isInitializing) Initialize();
                return dropdownEntrySelector;
            }
            set
            {
                // Assigning the same selector again must not register this dropdown twice.
                if (value == dropdownEntrySelector) return;

                // If already initialized, apply new dropdown entry selector
                if (isInitialized)
                {
                    // Remove from previous dropdown entry selector and add to new
                    if (dropdownEntrySelector != null)
                    {
                        // Unregister from the old selector before replacing the reference,
                        // otherwise the old one keeps a registration to this dropdown.
                        dropdownEntrySelector.UnregisterDropdown(this);
                    }

                    dropdownEntrySelector = value;
                    dropdownEntrySelector.RegisterDropdown(this);

                    // Check if dropdown entry selector is initialized so that everything can initialize right away
                    if (!dropdownEntrySelector.IsInitialized)
                    {
                        // The new selector is not ready yet, so this dropdown stays uninitialized
                        // until the selector initializes.
                        isInitialized = false;
                        return;
                    }
                }
                // If not initialized yet, only apply new dropdown entry selector.
                // Everything will be applied later on Initialization by Awake.
                else
                {
                    dropdownEntrySelector = value;
                }
            }
        }

        public bool CallEventsOnEntryBuild
        {
            get { return callEventsOnEntryBuild; }
        }
        
        public bool IsDirty
        {
            get { return isDirty; }
        }

        #endregion // Getters / Setters

        #region MonoBehaviour

        protected override void Awake()
        {
            if (!isInitialized && !isInitializing) Initialize();
        }

        protected override void OnDestroy()
        {
            if (dropdownEntrySelector != null) dropdownEntrySelector.UnregisterDropdown(this);
        }

        #endregion // MonoBehaviour

        #region Event Listeners

        /// <summary>
        /// This action is called on pointer click
        /// </summary>
        /// <param name="eventData"></param>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Open();
        }

        /// <summary>
        /// Also triggers the dropdown selector that manages this dropdown.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            Close();
        }

        /// <summary>
        /// Also triggers the dropdown selector that manages this dropdown.
        /// </summary>
        public virtual void OnCancel(BaseEventData eventData)
        {
            Close();
        }

        #endregion // Event Listeners

        #region Public Methods

        /// <summary>
        /// This method is called to update this dropdown items by rebuilding the entries and setting the selected items.
        /// </summary>
        public void Refresh()
        {
            if (!isInitialized && !isInitializing) Initialize();
            if (!isInitialized) return;
            // An empty list returns before isDirty is cleared, so the dirty flag stays set.
            if (items == null || items.Count == 0) return;

            // We only need to build the entries if the dropdown selector is not shared with other dropdowns
            if (!dropdownEntrySelector.IsShared)
                dropdownEntrySelector.BuildEntries(this, callEventsOnEntryBuild);

            UpdateSelectedDisplay();
            isDirty = false;
        }

        /// <summary>
        /// Opens the dropdown
        /// </summary>
        public void Open()
        {
            // Inactive or non-interactable dropdowns, and dropdowns with no items, never open or
            // fire onOpen.
            if (!IsActive() || !IsInteractable()) return;
            if (!isInitialized && !isInitializing) Initialize();
            if (!isInitialized) return;
            if (items == null || items.Count == 0) return;

            if (dropdownEntrySelector != null) dropdownEntrySelector.Open(this, true);

            onOpen.Invoke();
            isOpen = true;
        }

        /// <summary>
        /// Closes the dropdown
        /// </summary>
        public void Close()
        {
            if (dropdownEntrySelector != null) dropdownEntrySelector.Close(this, false);

            // Gives focus back to the dropdown itself, so keyboard or gamepad navigation continues
            // from it after closing.
            if (keepDropdownSelectedOnClose) Select();

            onClose.Invoke();
            isOpen = false;
        }

        /// <summary>
        /// Adds the item to the end of the list.
        /// </summary>
        public void AddItem(UIDropdownItem dropdownItem, bool callEvents = true)
        {
            if (dropdownItem == null) return;

            AddItem(dropdownItem, items.Count, callEvents);
        }

        /// <summary>
        /// Adds a text item to the end of the list.
        /// </summary>
        public UIDropdownItem AddItem(string itemText, bool isSelected, bool callEvents = true)
        {
            if (string.IsNullOrEmpty(itemText)) return null;

            UIDropdownItem item = new UIDropdownItem(itemText, isSelected);
            AddItem(item, items.Count, callEvents);
            return item;
        }

        /// <summary>
        /// Adds a text item to the specified index in the list.
        /// </summary>
        public UIDropdownItem AddItem(string itemText, bool isSelected, int atIndex, bool callEvents = true)
        {
            if (string.IsNullOrEmpty(itemText)) return null;

            UIDropdownItem item = new UIDropdownItem(itemText, isSelected);
            AddItem(item, atIndex, callEvents);
            return item;
        }

        /// <summary>
        /// Adds a text item to the end of the list with a UUID
        /// </summary>
        public UIDropdownItem AddItem(string itemText, string itemUUID, bool isSelected, bool callEvents = true)
        {
            if (string.IsNullOrEmpty(itemText)) return null;

            UIDropdownItem item = new UIDropdownItem(itemText, itemUUID, isSelected);
            AddItem(item, items.Count, callEvents);
            return item;
        }

        /// <summary>
        /// Adds a text item to the specified index in the list with a specified UUID
        /// </summary>
        public UIDropdownItem AddItem(string itemText, string itemUUID, bool isSelected, int atIndex, bool callEvents = true)
        {
            if (string.IsNullOrEmpty(itemText)) return null;

            UIDropdownItem item = new UIDropdownItem(itemText, itemUUID, isSelected);
            AddItem(item, atIndex, callEvents);
            return item;
        }

        /// <summary>
        /// Adds the item to the specified index in the list.
        /// </summary>
        public void AddItem(UIDropdownItem dropdownItem, int atIndex, bool callEvents = true)
        {
            if (!isInitialized && !isInitializing) Initialize();
            if (!isInitialized || dropdownItem == null) return;

            // Out-of-range indexes are clamped rather than rejected. With 3 items, 10 becomes 3
            // (append) and -2 becomes 0.
            atIndex = Mathf.Clamp(atIndex, 0, items.Count);

            items.Insert(atIndex, dropdownItem);
            for (int i = 0; i < selectedIndexes.Count; i++)
            {
                if (selectedIndexes[i] >= atIndex) selectedIndexes[i]++;
            }
            // Must be set before SelectItem, because UIDropdownItem.Select does nothing while its
            // Dropdown is null.
            dropdownItem.Dropdown = this;

            // With forced selection, the first item added to an empty selection is selected even
            // if its IsSelected is false.
            if (dropdownItem.IsSelected || (forceAtLeastOneSelection && selectedItems.Count == 0))
            {
                SelectItem(dropdownItem, callEvents);
            }

            isDirty = true;
        }

        /// <summary>
        /// Removes the item from the list, if it was found by its text.
        /// </summary>
        public void RemoveItem(string itemText, bool callEvents = true)
        {
            for (int i = 0; i < items.Count; i++)
            {
                UIDropdownItem item = items[i];
                if (item == null) continue;

                if (itemText.Equals(item.Text))
                {
                    RemoveItem(item, callEvents);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="atIndex"></param>
        /// <param name="callEvents"></param>
        public void RemoveItem(int atIndex, bool callEvents = true)
        {
            if (atIndex < 0 || atIndex >= items.Count) return;

            UIDropdownItem item = items[atIndex];

            RemoveItem(item, callEvents);
        }

        /// <summary>
        /// Removes the item from the list, if it was found by its UUID.
        /// </summary>
        public void RemoveItemByUUID(string itemUUID, bool callEvents = true)
        {
            for (int i = 0; i < items.Count; i++)
            {
                UIDropdownItem item = items[i];
                if (item == null) continue;

                if (itemUUID.Equals(item.UUID))
                {
                    RemoveItem(item, callEvents);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the item from the list.
        /// If the item is in the list more than once, only the first index will be removed.
        /// </summary>
        public void RemoveItem(UIDropdownItem dropdownItem, bool callEvents = true)
        {
            if (!isInitialized && !isInitializing) Initialize();
            if (!isInitialized || dropdownItem == null || !items.Contains(dropdownItem)) return;

            // The position is read before removal, because selectedIndexes stores positions in the
            // item list.
            int itemIndex = items.IndexOf(dropdownItem);

            dropdownItem.Dropdown = null;
            items.Remove(dropdownItem);

            for (int i = 0; i < selectedIndexes.Count; i++)
            {
                if (selectedIndexes[i] > itemIndex) selectedIndexes[i]--;
            }

            if (dropdownItem.IsSelected)
            {
                int selectedPosition = selectedItems.IndexOf(dropdownItem);
                selectedItems.Remove(dropdownItem);
                if (selectedPosition >= 0) selectedIndexes.RemoveAt(selectedPosition);

                dropdownItem.Unselect(callEvents, true);

                // If forcing at least one selected item
                // Select the first item in the item list
                bool selectionWasForced = forceAtLeastOneSelection && selectedItems.Count == 0 && items.Count > 0;
                // When forcing a selection, the replacement is always the first remaining item,
                // whatever was selected before.
                if (selectionWasForced)
                {
                    SelectItem(items[0], callEvents);
                }
                else
                {
                    if (callEvents)
                    {
                        onSelectedIndexesChanged.Invoke(selectedIndexes);
                        onSelectedItemsChanged.Invoke(selectedItems);
                    }
                    UpdateSelectedDisplay();
                }
            }

            isDirty = true;
        }

        /// <summary>
        /// Removes all the items from the item list and clears the selection.
        /// </summary>
        public void RemoveAllItems(bool callEvents = true)
        {
            bool hadSelection = selectedItems.Count > 0;
            // Iterates backwards so each removal does not shift items that have not been visited
            // yet.
            for (int i = items.Count - 1; i >= 0; --i)
            {
                RemoveItem(items[i], false);
            }

            if (callEvents && hadSelection)
            {
                onSelectedIndexesChanged.Invoke(selectedIndexes);
                onSelectedItemsChanged.Invoke(selectedItems);
            }
        }

        /// <summary>
        /// Selects an item from the list, if it was found by its UUID.
        /// If the selectableItems is more than 1, it will add to the selection by default.
        /// </summary>
        public void SelectItemByUUID(string itemUUID, bool callEvents = true)
        {
            for (int i = 0; i < items.Count; i++)
            {
                UIDropdownItem item = items[i];
                if (item == null) continue;

                if (itemUUID.Equals(item.UUID))
                {
                    SelectItem(item, callEvents);
                    break;
                }
            }
        }

        /// <summary>
        /// Selects an item from the list, if it was found by its text.
        /// If the selectableItems is more than 1, it will add to the selection by default.
        /// Unselects all other selected items beside the one found if selectableItems is set to 1.
        /// </summary>
        /// <param name="itemText"></param>
        /// <param name="callEvents"></param>
        public void SelectItem(string itemText, bool callEvents = true)
        {
            for (int i = 0; i < items.Count; i++)
            {
                UIDropdownItem item = items[i];
                if (item == null) continue;

                if (itemText.Equals(item.Text))
                {
                    SelectItem(item, callEvents);
                    break;
                }
            }
        }

        /// <summary>
        /// Selects an item from the list at the specified index.
        /// If the selectableItems is more than 1, it will add to the selection by default.
        /// Unselects all other selected items beside the one found if selectableItems is set to 1.
        /// </summary>
        /// <param name="atIndex"></param>
        /// <param name="callEvents"></param>
        public void SelectItem(int atIndex, bool callEvents = true)
        {
            if (atIndex < 0 || atIndex >= items.Count) return;

            UIDropdownItem item = items[atIndex];

            SelectItem(item, callEvents);
        }

        /// <summary>
        /// Selects the item provided in the item list.
        /// If the selectableItems is more than 1, it will add to the selection by default.
        /// Unselects all other selected items beside the one found if selectableItems is set to 1.
        /// </summary>
        /// <param name="dropdownItem"></param>
        /// <param name="callEvents"></param>
        public void SelectItem(UIDropdownItem dropdownItem, bool callEvents = true)
        {
            if (dropdownItem == null || !items.Contains(dropdownItem)) return;

            VerifySelectionChange(dropdownItem, true, callEvents);
        }

        /// <summary>
        /// Unselects the item from the list, if it was found by its text already selected.
        /// </summary>
        /// <param name="itemText"></param>
        /// <param name="callEvents"></param>
        public void UnselectItem(string itemText, bool callEvents = true)
        {
            for (int i = 0; i < items.Count; i++)
            {
                UIDropdownItem item = items[i];
                if (item == null) continue;

                if (itemText.Equals(item.Text))
                {
                    UnselectItem(item, callEvents);
                    break;
                }
            }
        }

        /// <summary>
        /// Unselects an item from the list, if it was found by its UUID already selected.
        /// </summary>
        public void UnselectItemByUUID(string itemUUID, bool callEvents = true)
        {
            for (int i = 0; i < items.Count; i++)
            {
                UIDropdownItem item = items[i];
                if (item == null) continue;

                if (itemUUID.Equals(item.UUID))
                {
                    UnselectItem(item, callEvents);
                    break;
                }
            }
        }

        /// <summary>
        /// Unselects the item from the list at the specified index if it was already selected at that index.
        /// </summary>
        /// <param name="atIndex"></param>
        /// <param name="callEvents"></param>
        public void UnselectItem(int atIndex, bool callEvents = true)
        {
            if (atIndex < 0 || atIndex >= items.Count) return;

            UIDropdownItem item = items[atIndex];

            UnselectItem(item, callEvents);
        }

        /// <summary>
        /// Unselects the item provided in the item list.
        /// </summary>
        /// <param name="dropdownItem"></param>
        /// <param name="callEvents"></param>
        public void UnselectItem(UIDropdownItem dropdownItem, bool callEvents = true)
        {
            // Only items that are currently selected are passed on; unselected ones are ignored.
            if (dropdownItem == null || !items.Contains(dropdownItem) || !selectedItems.Contains(dropdownItem)) return;

            VerifySelectionChange(dropdownItem, false, callEvents);
        }

        /// <summary>
        /// Unselect all the items from the item list.
        /// </summary>
        public void UnselectAllItems(bool callEvents = true)
        {
            for (int i = 0; i < items.Count; i++)
            {
                UnselectItem(items[i], callEvents);
            }
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Updates the displayed text and image to reflect the currently selected items.
        /// </summary>
        public void UpdateSelectedDisplay()
        {
            // If there are no selected items set the sprite or text to the defaults
            // Although this may not happen in the normal Dropdown component by Unity,
            // this library will only allow values to be empty when the property "forceAtLeastOneSelection" is set to false.

            if (selectedItems.Count == 0)
            {
                // When a prompt exists it replaces the selected text entirely; without one the
                // selected text is just emptied.
                if (promptText != null)
                {
                    promptText.gameObject.SetActive(true);
                    if (selectedText != null) selectedText.gameObject.SetActive(false);
                }
                else if (selectedText != null)
                {
                    selectedText.text = string.Empty;
                }

                if (selectedImage != null)
                {
                    Sprite sprite = defaultSprite;

                    selectedImage.sprite = sprite;
                    // The image is hidden whenever there is no sprite to show, so an empty image
                    // is never displayed.
                    selectedImage.gameObject.SetActive(sprite != null);
                }
            }
            // If there is only one selection available
            // set the sprite/text to the selected item.
            else if (selectedItems.Count == 1)
            {
                if (promptText != null) promptText.gameObject.SetActive(false);

                if (selectedText != null)
                {
                    selectedText.text = selectedItems[0].Text;
                    selectedText.gameObject.SetActive(true);
                }

                if (selectedImage != null)
                {
                    Sprite selectedSprite = selectedItems[0].Sprite;

                    selectedImage.sprite = selectedSprite;
                    selectedImage.gameObject.SetActive(selectedSprite != null);
                }
            }
            // If there are multiple items selected,
            // set the text/sprite to the defaults.
            else
            {
                if (promptText != null) promptText.gameObject.SetActive(false);

                if (selectedText != null)
                {
                    selectedText.text = multipleSelectedText;
                    selectedText.gameObject.SetActive(true);
                }

                if (selectedImage != null)
                {
                    var sprite = multipleSelectedSprite;

                    selectedImage.sprite = sprite;
                    selectedImage.gameObject.SetActive(sprite != null);
                }
            }
        }

        private void Initialize(bool callEvents = false)
        {
            // Stays uninitialized when there is no selector, so every lazy accessor tries again
            // later.
            if (isInitialized || isInitializing) return;

            if (dropdownEntrySelector == null)
            {
                isInitialized = false;
                return;
            }

            isInitializing = true;

            // Initialize items
            for (int i = 0; i < items.Count; i++)
            {
                UIDropdownItem item = items[i];
                // Null entries are removed in place. i is stepped back so the item that shifted
                // into this slot is still checked.
                if (item == null)
                {
                    items.RemoveAt(i);
                    i--;
                    continue;
                }


                // Must precede SelectItem for the same reason as in AddItem.
                item.Dropdown = this;
                if (item.IsSelected) SelectItem(item, callEvents);
            }

            // Force at least one selection if enabled
            if (items.Count > 0 && forceAtLeastOneSelection && selectedItems.Count == 0)
                SelectItem(items[0], callEvents);

            // Dropdown Entry selector should be already initialized,
            // so we just register right away so it can calculate everything.
            dropdownEntrySelector.RegisterDropdown(this);

            // Dropdown Entry selector is not initialized
            // Break initialization, it will be triggered when it initializes
            if (!dropdownEntrySelector.IsInitialized)
            {
                isInitialized = false;
                isInitializing = false;
                return;
            }

            UpdateSelectedDisplay();
            isInitialized = true;
            isInitializing = false;
        }

        /// <summary>
        /// Central place where selection rules are enforced. wasSelected is the requested state:
        /// true to select, false to unselect. Every path ends by refreshing the display and
        /// possibly closing.
        /// </summary>
        private void VerifySelectionChange(UIDropdownItem dropdownItem, bool wasSelected, bool callEvents)
        {
            if (dropdownItem == null || !items.Contains(dropdownItem)) return;
            if (!isInitialized && !isInitializing) Initialize();

            int prevSelectedCount = selectedItems.Count;

            // Multiple selection available
            if (selectableItems > 1)
            {
                // Select item
                if (wasSelected)
                {
                    if (!selectedItems.Contains(dropdownItem))
                    {
                        // At the limit, the oldest selection is evicted. With a limit of 2 and [A,
                        // B] selected, selecting C gives [B, C].
                        if (prevSelectedCount == selectableItems)
                        {
                            UIDropdownItem oldestSelectedItem = selectedItems[0];
                            selectedItems.RemoveAt(0);
                            selectedIndexes.RemoveAt(0);

                            oldestSelectedItem.Unselect(callEvents, true);
                        }

                        selectedItems.Add(dropdownItem);
                        selectedIndexes.Add(items.IndexOf(dropdownItem));

                        dropdownItem.Select(callEvents, true);

                        if (callEvents)
                        {
                            onSelectedIndexesChanged.Invoke(selectedIndexes);
                            onSelectedItemsChanged.Invoke(selectedItems);
                        }
                    }
                }
                // Unselect item
                else
                {
                    // The last remaining item is kept when forcing a selection. Calling Select
                    // without events only turns its entry toggles back on after the user switched
                    // them off.
                    if (forceAtLeastOneSelection && prevSelectedCount == 1)
                    {
                        dropdownItem.Select(false, true);
                    }
                    else
                    {
                        selectedItems.Remove(dropdownItem);
                        selectedIndexes.Remove(items.IndexOf(dropdownItem));

                        dropdownItem.Unselect(callEvents, true);

                        if (callEvents)
                        {
                            onSelectedIndexesChanged.Invoke(selectedIndexes);
                            onSelectedItemsChanged.Invoke(selectedItems);
                        }
                    }
                }
            }
            // Single selection available
            else
            {
                // Select item
                if (wasSelected)
                {
                    // Single selection: selecting a new item replaces whatever was selected
                    // before.
                    if (!selectedItems.Contains(dropdownItem))
                    {
                        for (int i = selectedItems.Count - 1; i >= 0; --i)
                        {
                            UIDropdownItem currentSelectedItem = selectedItems[i];
                            selectedItems.RemoveAt(i);
                            currentSelectedItem.Unselect(callEvents, true);
                        }

                        selectedIndexes.Clear();
                        selectedItems.Clear();

                        selectedItems.Add(dropdownItem);
                        selectedIndexes.Add(items.IndexOf(dropdownItem));

                        dropdownItem.Select(callEvents, true);

                        if (callEvents)
                        {
                            onSelectedIndexesChanged.Invoke(selectedIndexes);
                            onSelectedItemsChanged.Invoke(selectedItems);
                        }
                    }
                    else if (forceAtLeastOneSelection && prevSelectedCount == 1)
                    {
                        dropdownItem.Select(false, true);
                    }
                    else
                    {
                        selectedItems.Remove(dropdownItem);
                        selectedIndexes.Remove(items.IndexOf(dropdownItem));

                        dropdownItem.Unselect(callEvents, true);

                        if (callEvents)
                        {
                            onSelectedIndexesChanged.Invoke(selectedIndexes);
                            onSelectedItemsChanged.Invoke(selectedItems);
                        }
                    }
                }
                // Unselect item
                else if (selectedItems.Contains(dropdownItem))
                {
                    // In single selection with forced selection, the only selected item can never
                    // be unselected, only re-synced.
                    if (forceAtLeastOneSelection)
                    {
                        dropdownItem.Select(false, true);
                    }
                    else
                    {
                        selectedIndexes.Clear();
                        selectedItems.Clear();

                        dropdownItem.Unselect(callEvents, true);

                        if (callEvents)
                        {
                            onSelectedIndexesChanged.Invoke(selectedIndexes);
                            onSelectedItemsChanged.Invoke(selectedItems);
                        }
                    }
                }
            }

            UpdateSelectedDisplay();
            // Closes after every verified change, including changes made from code, whenever
            // closeOnItemSelection is set.
            if (closeOnItemSelection) Close();
        }

        /// <summary>
        /// Helper function to find the root Canvas from a Transform.
        /// </summary>
        private static Canvas GetRootCanvas(Transform transform)
        {
            // GetComponentsInParent returns the nearest Canvas first and the outermost last.
            var canvases = transform.GetComponentsInParent<Canvas>();

            if (canvases == null || canvases.Length == 0) return null;

            // The last Canvas is the root Canvas
            return canvases[canvases.Length - 1];
        }

        #endregion // Private Methods
    }
}
