namespace DORDANOR.UI
{
    using DORDANOR.Utilities.ObjectPooling;
    using DORDANOR.Utilities.Singletons;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// UIDropdown Selector. This MonoBehaviour script should be assigned to a dropdown entry container.
    /// </summary>
    [RequireComponent(typeof(Canvas)), RequireComponent(typeof(RectTransform)), AddComponentMenu("DORDANOR/UI/UI Dropdown Selector")]
    public class UIDropdownSelector : UIComponent
    {
        /// <summary>
        /// Should the canvas sorting order be overriden?
        /// </summary>
        [SerializeField]
        private bool overrideCanvasSortingOrder = true;

        /// <summary>
        /// Canvas Sorting Order Override.
        /// </summary>
        [SerializeField]
        private int canvasSortingOrder = 1001;

        /// <summary>
        /// The preferred height of dropdown entries.
        /// </summary>
        [SerializeField]
        private float preferredHeight = 200f;

        /// <summary>
        /// Should the dropdown be inverted if offscreen?
        /// </summary>
        [SerializeField]
        private bool invertIfOffscreen = true;

        /// <summary>
        /// See: RectTransform.
        /// </summary>
        [SerializeField]
        private RectTransform dropdownEntryContainer;

        /// <summary>
        /// Should the dropdown use a blocker?
        /// </summary>
        [SerializeField, Header("BLOCKER")]
        private bool useBlocker = true;

        /// <summary>
        /// Blocker that gets automatically sized to the parent canvas.
        /// </summary>
        [SerializeField]
        private UIBlocker blocker = new UIBlocker();

        /// <summary>
        /// Is the dropdown inverted?
        /// </summary>
        private bool isInverted = false;

        /// <summary>
        /// Does this use layouts?
        /// </summary>
        private bool usesLayouts;

        /// <summary>
        /// The opened dropdown.
        /// </summary>
        private UIDropdown openDropdown = null;

        /// <summary>
        /// List of registered dropdowns using this dropdown selector.
        /// </summary>
        private List<UIDropdown> dropdowns = new List<UIDropdown>();

        /// <summary>
        /// List of dropdown entries.
        /// </summary>
        private List<UIDropdownEntry> dropdownEntries = new List<UIDropdownEntry>();

        /// <summary>
        /// Canvas.
        /// </summary>
        private Canvas canvas = null;

        /// <summary>
        /// Root Canvas RectTansform.
        /// </summary>
        private RectTransform rootCanvasRectTransform = null;

        /// <summary>
        /// RectTransform.
        /// </summary>
        private RectTransform rectTransform = null;

        /// <summary>
        /// Layout Coroutine.
        /// </summary>
        private IEnumerator layoutCoroutine = null;

        /// <summary>
        /// Dropdown Entry Prefab.
        /// </summary>
        [SerializeField, Header("ENTRIES")]
        private ObjectPoolPreset dropdownEntryPoolPreset = null;

        /// <summary>
        /// Dropdown Template.
        /// </summary>
        [SerializeField]
        private UIDropdownEntry dropdownEntryTemplate = null;

        /// <summary>
        /// Dropdown Entry Pool.
        /// </summary>
        private ObjectPool dropdownEntryPool = null;

        /// <summary>
        /// Gets whether this is shared.
        /// </summary>
        public bool IsShared
            => this.dropdowns != null && this.dropdowns.Count > 1;

        /// <summary>
        /// Gets the dropdown entry container.
        /// </summary>
        public RectTransform DropdownEntryContainer
            => this.dropdownEntryContainer;

        /// <summary>
        /// Gets the dropdown entries.
        /// </summary>
        public List<UIDropdownEntry> DropdownEntries
            => this.dropdownEntries;

        /// <summary>
        /// Gets the canvas.
        /// </summary>
        public new Canvas Canvas
        {
            // Lazily resolves the Canvas and adds one if missing, so callers never get null even
            // before initialization has run.
            get
            {
                if (this.canvas == null)
                {
                    this.canvas = GetComponent<Canvas>();
                    if (this.canvas == null)
                        this.canvas = this.gameObject.AddComponent<Canvas>();
                }

                return this.canvas;
            }
        }

        /// <summary>
        /// Gets the root canvas RectTransform.
        /// </summary>
        private RectTransform RootCanvasRectTransform
        {
            // Cached until the parent changes; OnTransformParentChanged refreshes it so the
            // offscreen test uses the current root.
            get
            {
                if (this.rootCanvasRectTransform == null)
                    this.rootCanvasRectTransform = GetRootCanvasRectTransform(this.transform);

                return this.rootCanvasRectTransform;
            }
        }

        /// <summary>
        /// Gets the dropdown entry pool.
        /// </summary>
        private ObjectPool DropdownEntryPool
        {
            // Stays null when no pool preset is assigned, which makes AddEntry fall back to the
            // template.
            get
            {
                if (this.dropdownEntryPool == null && this.dropdownEntryPoolPreset != null)
                    this.dropdownEntryPool = ObjectPoolManager.Instance.GetObjectPoolFromPreset(this.dropdownEntryPoolPreset);

                return this.dropdownEntryPool;
            }
        }

        /// <summary>
        /// Gets the RectTransform.
        /// </summary>
        private RectTransform RectTransform
        {
            get
            {
                if (this.rectTransform == null)
                    this.rectTransform = GetComponent<RectTransform>();

                return this.rectTransform;
            }
        }

        /// <summary>
        /// Called when the Transform parent of the GameObject is changed.
        /// </summary>
        private void OnTransformParentChanged()
            => this.rootCanvasRectTransform = GetRootCanvasRectTransform(this.transform);

        /// <summary>
        /// Called when the component initializes.
        /// </summary>
        protected override void OnInitialized()
        {
            // Without a container there is nowhere to build entries, so initialization is marked
            // as failed and later Register calls simply return.
            if (this.dropdownEntryContainer == null)
            {
                this.isInitialized = false;
                return;
            }

            // Clear any data in the list by default.
            for (int i = 0; i < this.dropdownEntryContainer.childCount; i++)
                Destroy(this.dropdownEntryContainer.GetChild(i).gameObject);

            // Setup the canvas.
            this.Canvas.overridePixelPerfect = false;
            // Sorting is set here and again before every open so the dropdown draws above other UI
            // regardless of where it sits in the hierarchy.
            this.Canvas.overrideSorting = this.overrideCanvasSortingOrder;
            this.Canvas.sortingOrder = this.canvasSortingOrder;

            // Setup the graphic raycaster.
            if (this.GetComponent<GraphicRaycaster>() == null)
                this.gameObject.AddComponent<GraphicRaycaster>();

            // Automatically assign a flag that this dropdown selector uses layouts
            // to improve rebuilding performance.
            LayoutGroup layoutGroup = this.DropdownEntryContainer.GetComponent<LayoutGroup>();
            // Only containers with a LayoutGroup get a forced rebuild in ProcessLayout; others
            // skip that cost.
            this.usesLayouts = layoutGroup != null;

            // Initialize the blocker.
            if (this.useBlocker)
            {
                // The blocker sits one order below the dropdown canvas (for example 1000 under
                // 1001), so clicks outside the list land on it and close the open dropdown.
                this.blocker.Initialize(this.transform, () =>
                {
                    if (this.openDropdown != null)
                        this.openDropdown.Close();
                }, this.canvasSortingOrder - 1);
            }

            // Close by default.
            this.Close(false);
        }

        /// <summary>
        /// Called before opening UI.
        /// </summary>
        protected override void OnBeforeOpening()
        {
            // Override the opening sorting order from the dropdown.
            this.Canvas.overrideSorting = this.overrideCanvasSortingOrder;
            this.Canvas.sortingOrder = this.canvasSortingOrder;

            // Fix layout.
            if (this.isInverted)
            {
                // Flipping both axes again undoes the flip applied by ProcessLayout, so every open
                // starts from the unflipped layout before being measured.
                RectTransformUtility.FlipLayoutOnAxis(this.RectTransform, 0, false, false);
                RectTransformUtility.FlipLayoutOnAxis(this.RectTransform, 1, false, false);
                this.isInverted = false;
            }

            // Must follow the un-flip, otherwise the offscreen test would measure an already
            // inverted rect and could flip it twice.
            this.ProcessLayout();
        }

        /// <summary>
        /// Open the dropdown selector.
        /// </summary>
        /// <param name="dropdown"></param>
        /// <param name="animate"></param>
        public void Open(UIDropdown dropdown, bool animate = true)
        {
            // Opening closes the previous dropdown first, so only one dropdown owns the shared
            // entry list at a time.
            if (dropdown == null)
                return;

            // Close any opened dropdowns.
            if (this.openDropdown != null)
                this.openDropdown.Close();

            // Make sure to build the entries.
            if (this.IsShared || dropdown.IsDirty)
            {
                // A shared selector holds entries of whichever dropdown opened last, so it always
                // rebuilds; an unshared one rebuilds only when its dropdown reports changes.
                this.ClearEntries();
                this.BuildEntries(dropdown, dropdown.CallEventsOnEntryBuild);
            }

            this.openDropdown = dropdown;

            // Open blocker.
            if (this.useBlocker)
            {
                // Initializes the blocker late if OnInitialized did not, here with the same
                // sorting order as the dropdown canvas.
                if (!this.blocker.IsInitialized)
                {
                    this.blocker.Initialize(this.transform, () =>
                    {
                        if (this.openDropdown != null)
                            this.openDropdown.Close();
                    }, this.canvasSortingOrder);
                }

                this.blocker.Open();
            }

            base.Open(animate);
        }

        /// <summary>
        /// Closes the dropdown selector, hiding and stopping changes.
        /// </summary>
        /// <param name="animate"></param>
        public void Close(UIDropdown dropdown, bool animate = true)
        {
            // Does nothing when no dropdown is open, so repeated Close calls are harmless.
            if (dropdown == null || this.openDropdown == null)
                return;

            this.openDropdown = null;
            this.blocker.Close();

            // Close.
            base.Close(animate);
        }

        /// <summary>
        /// Registers a dropdown to this selector.
        /// </summary>
        /// <param name="dropdown"></param>
        public void RegisterDropdown(UIDropdown dropdown)
        {
            // Registration can happen before this component initializes itself, so it forces
            // initialization and gives up if that fails.
            if (!this.isInitialized)
                this.Initialize();

            if (!this.isInitialized)
                return;

            if (dropdown == null)
                return;

            // Duplicate registrations are ignored so IsShared counts each dropdown once.
            if (this.dropdowns.Contains(dropdown))
                return;

            // The first dropdown builds its entries now; once a second registers, the list is
            // cleared and Open rebuilds it per dropdown.
            this.dropdowns.Add(dropdown);

            // Build the shared entries.
            if (!this.IsShared)
                this.BuildEntries(dropdown, dropdown.CallEventsOnEntryBuild);
            else
                this.ClearEntries();
        }

        /// <summary>
        /// Unregisters a dropdown from the Dropdown Selector.
        /// </summary>
        /// <param name="dropdown"></param>
        public void UnregisterDropdown(UIDropdown dropdown)
        {
            if (!this.isInitialized)
                this.Initialize();

            if (!this.isInitialized)
                return;

            if (dropdown == null)
                return;

            if (!this.dropdowns.Contains(dropdown))
                return;

            // Entries are cleared when the removed dropdown is the one currently open, and rebuilt
            // for the last remaining dropdown once the selector is no longer shared.
            this.dropdowns.Remove(dropdown);

            // Clear the entries.
            if (this.openDropdown != null)
                if (dropdown == this.openDropdown)
                    this.ClearEntries();

            if (this.dropdowns.Count == 1 && this.dropdowns[0] != this.openDropdown)
            {
                this.ClearEntries();
                this.BuildEntries(this.dropdowns[0], this.dropdowns[0].CallEventsOnEntryBuild);
            }
        }

        /// <summary>
        /// Builds all dropdown entries.
        /// </summary>
        /// <param name="dropdown"></param>
        /// <param name="callEvents"></param>
        public void BuildEntries(UIDropdown dropdown, bool callEvents = false)
        {
            // Null or empty item lists leave existing entries untouched instead of clearing them.
            if (dropdown == null || dropdown.Items == null || dropdown.Items.Count == 0)
                return;

            this.ClearEntries();
            // The index passed equals the position in dropdownEntries only while no AddEntry call
            // returns early; navigation relies on that match.
            for (int i = 0; i < dropdown.Items.Count; i++)
                this.AddEntry(dropdown, dropdown.Items[i], i);
        }

        /// <summary>
        /// Adds an entry to the UI.
        /// </summary>
        /// <param name="dropdownItem">DropdownItem to add</param>
        /// <param name="index">Index location</param>
        private void AddEntry(UIDropdown dropdown, UIDropdownItem dropdownItem,
            int index, bool callSelectionEvent = false)
        {
            // The pool is tried first; the template is cloned only when no pool exists or it
            // yields no UIDropdownEntry.
            if (dropdown == null || dropdownItem == null)
                return;

            // Create dropdown entry.
            UIDropdownEntry entry = null;
            if (this.DropdownEntryPool != null)
            {
                GameObject dropdownEntryObj = this.DropdownEntryPool.Activate(true, parent: this.dropdownEntryContainer);
                if (dropdownEntryObj != null)
                    entry = dropdownEntryObj.GetComponent<UIDropdownEntry>();
            }

            if (entry == null && this.dropdownEntryTemplate != null)
            {
                // The template is activated just for cloning so the copy starts active, then
                // hidden again so the template itself never shows in the list.
                this.dropdownEntryTemplate.gameObject.SetActive(true);
                entry = Instantiate(this.dropdownEntryTemplate, this.dropdownEntryContainer);
                this.dropdownEntryTemplate.gameObject.SetActive(false);
            }

            if (entry == null)
                return;

            // Added before navigation setup so the previous entry is found at index - 1.
            this.dropdownEntries.Add(entry);

            entry.Text = dropdownItem.Text;
            entry.Sprite = dropdownItem.Sprite;
            entry.Toggle.isOn = dropdownItem.IsSelected;
            entry.Toggle.interactable = dropdownItem.IsInteractable;
            entry.DropdownItem = dropdownItem;

            // Setup navigation.
            Toggle lastToggle = null;
            Toggle nextToggle = null;

            Navigation entryNavigation = entry.Toggle.navigation;
            entryNavigation.mode = Navigation.Mode.Explicit;

            // Setup transitions.
            if (index > 0)
            {
                // Links this entry with the one before it both ways: down/right from the previous,
                // up/left back to it.
                UIDropdownEntry lastEntry = this.dropdownEntries[index - 1];
                if (lastEntry != null)
                    lastToggle = lastEntry.Toggle;
            }

            if (lastToggle != null)
            {
                Navigation lastNav = lastToggle.navigation;
                lastNav.mode = Navigation.Mode.Explicit;
                lastNav.selectOnDown = entry.Toggle;
                lastNav.selectOnRight = entry.Toggle;

                // Navigation is a struct, so the modified copy must be assigned back for it to
                // take effect.
                lastToggle.navigation = lastNav;

                entryNavigation.selectOnLeft = lastToggle;
                entryNavigation.selectOnUp = lastToggle;
            }

            // Setup forward transition.
            if (index < (dropdown.Items.Count - 1) && (index < this.dropdownEntries.Count - 1))
            {
                // Entries are built in order, so this branch only runs if a later entry already
                // exists in the list.
                UIDropdownEntry nextEntry = this.dropdownEntries[index + 1];
                if (nextEntry != null)
                    nextToggle = nextEntry.Toggle;
            }

            if (nextToggle != null)
            {
                Navigation nextNav = nextToggle.navigation;
                nextNav.mode = Navigation.Mode.Explicit;

                nextNav.selectOnUp = entry.Toggle;
                nextNav.selectOnLeft = entry.Toggle;

                nextToggle.navigation = nextNav;

                entryNavigation.selectOnRight = nextToggle;
                entryNavigation.selectOnDown = nextToggle;
            }

            entry.Toggle.navigation = entryNavigation;
            entry.gameObject.SetActive(true);
        }

        private void ClearEntries()
        {
            for (int i = 0; i < this.dropdownEntries.Count; i++)
            {
                UIDropdownEntry entry = this.dropdownEntries[i];
                if (entry != null)
                {
                    if (entry.ObjectPool != null)
                        entry.ObjectPool.Deactivate(entry.gameObject);
                    else
                        Destroy(entry.gameObject);
                }
            }

            this.dropdownEntries.Clear();
        }

        /// <summary>
        /// Processes the layout.
        /// </summary>
        private void ProcessLayout()
        {
            // Force rebuild.
            if (this.usesLayouts)
                LayoutRebuilder.ForceRebuildLayoutImmediate(this.dropdownEntryContainer);

            // Process preferred height.
            float totalHeight = 0;
            // Adds entry heights until the next one would pass preferredHeight, so the list shows
            // only whole entries; with 60-high entries and 200 preferred, three fit for a height
            // of 180.
            for (int i = 0; i < this.dropdownEntries.Count; i++)
            {
                UIDropdownEntry entry = this.dropdownEntries[i];
                if (entry == null)
                    continue;

                RectTransform rect = entry.RectTransform;
                if ((totalHeight + rect.rect.height) > this.preferredHeight)
                    break;

                totalHeight += rect.rect.height;
            }

            // Only the height is changed; the width set in the editor is kept.
            this.RectTransform.sizeDelta = new Vector2(this.RectTransform.sizeDelta.x, totalHeight);

            // We need to invert the dropdown if necessary.
            if (this.invertIfOffscreen)
            {
                if (this.RootCanvasRectTransform != null)
                {
                    // Get bounds.
                    Vector3[] corners = new Vector3[4];
                    // The container's corners are tested against the root canvas rect; any corner
                    // outside it triggers the flip.
                    this.dropdownEntryContainer.GetWorldCorners(corners);

                    bool invert = false;
                    for (int i = 0; i < corners.Length; i++)
                    {
                        Vector3 v = this.RootCanvasRectTransform.InverseTransformPoint(corners[i]);
                        if (!this.RootCanvasRectTransform.rect.Contains(v))
                        {
                            invert = true;
                            break;
                        }
                    }

                    // Invert.
                    if (invert)
                    {
                        // Flipping on both axes mirrors the pivot and anchors so the list opens on
                        // the other side, such as above the dropdown instead of below.
                        RectTransformUtility.FlipLayoutOnAxis(this.RectTransform, 0, false, false);
                        RectTransformUtility.FlipLayoutOnAxis(this.RectTransform, 1, false, false);
                        this.isInverted = true;
                    }
                }
            }

            // Finish.
            this.rectTransformChanged = false;
        }

        /// <summary>
        /// Gets the root canvas RectTransform.
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>
        private static RectTransform GetRootCanvasRectTransform(Transform transform)
        {
            // GetComponentsInParent lists nearest first, so the last element is the outermost
            // canvas.
            Canvas[] canvases = transform.GetComponentsInParent<Canvas>();
            if (canvases == null || canvases.Length == 0)
                return null;

            Transform canvasTransform = canvases[canvases.Length - 1].transform;
            // Returns null when this object is itself the root, because testing the rect against
            // itself would tell nothing.
            if (canvasTransform != transform)
                return canvasTransform as RectTransform;

            return null;
        }
    }
}
