namespace DORDANOR.UI
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    /// <summary>
    /// UI Toggle Menu. Toggle this component to toggles a submenu.
    /// </summary>
    [RequireComponent(typeof(Toggle)), AddComponentMenu("DORDANOR/UI/UI Toggle Menu")]
    public class UIToggleMenu : MonoBehaviour
    {
        /// <summary>
        /// Should the canvas' sorting order be overriden?
        /// </summary>
        [SerializeField]
        private bool overrideCanvasSortingOrder = true;

        /// <summary>
        /// Canvas Sorting Order Override.
        /// </summary>
        [SerializeField]
        private int canvasSortingOrder = 1000;

        /// <summary>
        /// Submenu.
        /// </summary>
        [SerializeField]
        private UIComponent menu = null;

        /// <summary>
        /// Submenu ScrollRect. Set copy if submenu uses a scroll rect.
        /// </summary>
        [SerializeField]
        private ScrollRect menuScrollRect = null;

        /// <summary>
        /// Toggle to show this menu.
        /// </summary>
        private Toggle toggle = null;

        /// <summary>
        /// Should block checks?
        /// </summary>
        [SerializeField]
        private UIBlocker blocker = new UIBlocker();

        /// <summary>
        /// Is the menu open?
        /// </summary>
        private bool isOpen = false;

        /// <summary>
        /// Whether or not this toggle menu was initialized.
        /// </summary>
        private bool isMenuInitialized;

        /// <summary>
        /// Root Game Canvas
        /// </summary>
        private Canvas rootCanvas = null;

        /// <summary>
        /// This canvas.
        /// </summary>
        private Canvas menuCanvas = null;

        /// <summary>
        /// Gets the Toggle this component is assigned to.
        /// </summary>
        private Toggle Toggle
        {
            get
            {
                if (this.toggle == null)
                    this.toggle = this.GetComponent<Toggle>();

                return this.toggle;
            }
        }

        /// <summary>
        /// Gets the root canvas.
        /// </summary>
        private Canvas RootCanvas
        {
            get
            {
                if (this.rootCanvas == null)
                    this.rootCanvas = GetRootCanvas(this.transform);

                return this.rootCanvas;
            }
        }

        /// <summary>
        /// Called when the script instance is being loaded.
        /// </summary>
        private void Awake()
        {
            this.InitializeMenu();

            // The blocker sits one sorting order under the menu, so clicks outside the menu close
            // it.
            this.blocker.Initialize(this.transform, () =>
            {
                this.Close();
            }, this.canvasSortingOrder - 1);

            // Setup actions.
            this.Toggle.onValueChanged.AddListener(delegate (bool toggle)
            {
                // The toggle state drives the menu, and Open and Close set the toggle back, which
                // is why both check isOpen first to avoid looping.
                if (toggle)
                    this.Open();
                else
                    this.Close();
            });

            // Close if OFF.
            if (this.Toggle.isOn)
                this.Open(false);
            else
                this.Close(false);
        }

        /// <summary>
        /// Open the associated menu.
        /// </summary>
        public void Open()
        {
            this.Open(true);
        }

        /// <summary>
        /// Open the associated menu.
        /// </summary>
        /// <param name="animate">Should the menu animate when opening?</param>
        public void Open(bool animate)
        {
            // Guard against the re-entry from setting Toggle.isOn below.
            if (this.isOpen)
                return;

            if (!this.isMenuInitialized)
                this.InitializeMenu();

            if (!this.isMenuInitialized)
                return;

            // If not interactable, don't open the menu.
            if (!this.Toggle.IsInteractable())
            {
                return;
            }

            // Set the toggle "On" if not already.
            this.Toggle.isOn = true;

            // Open.
            this.blocker.Open();
            // Sorting and scroll position are applied in the callback passed to menu.Open.
            this.menu.Open(animate, null, null, () =>
            {
                // Set the sorting order on the menu canvas overriden.
                if (this.overrideCanvasSortingOrder)
                {
                    this.menuCanvas.overrideSorting = this.overrideCanvasSortingOrder;
                    this.menuCanvas.sortingOrder = this.canvasSortingOrder;
                }

                if (this.menuScrollRect != null)
                {
                    this.menuScrollRect.horizontalNormalizedPosition = 0f;
                    this.menuScrollRect.verticalNormalizedPosition = 1f;
                }
            }, null, null, null);
            this.isOpen = true;
        }

        /// <summary>
        /// Hide the associated menu.
        /// </summary>
        public void Close()
        {
            this.Close(true);
        }

        /// <summary>
        /// Hide the associated menu.
        /// </summary>
        /// <param name="animate">Should the menu animate when closing?</param>
        public void Close(bool animate)
        {
            if (!this.isOpen)
                return;

            // Cleared before the toggle changes, so the onValueChanged listener sees the menu
            // already closed and does not close it again.
            this.isOpen = false;

            if (!this.isMenuInitialized)
                this.InitializeMenu();

            if (!this.isMenuInitialized)
                return;

            // Cancel.
            this.Toggle.isOn = false;
            // Clears the selected and highlighted visual state, otherwise the toggle could still
            // look selected after closing.
            this.Toggle.OnDeselect(null);
            this.Toggle.OnPointerExit(null);

            // Close.
            this.blocker.Close();
            this.menu.Close(animate);
        }

        /// <summary>
        /// Called when this component's submenu should be initialized.
        /// </summary>
        private void InitializeMenu()
        {
            // A second call, or a missing menu, sets the flag to false, so Open and Close calling
            // this later give up.
            if (this.isMenuInitialized || this.menu == null)
            {
                this.isMenuInitialized = false;
                return;
            }

            // Setup canvas.
            this.menuCanvas = this.menu.GetComponent<Canvas>();
            if (this.menuCanvas == null)
                this.menuCanvas = this.menu.gameObject.AddComponent<Canvas>();

            this.menuCanvas.overridePixelPerfect = false;
            this.menuCanvas.overrideSorting = this.overrideCanvasSortingOrder;
            this.menuCanvas.sortingOrder = this.canvasSortingOrder;

            // Setup graphic raycaster.
            if (this.menu.GetComponent<GraphicRaycaster>() == null)
                this.menu.gameObject.AddComponent<GraphicRaycaster>();

            // Initialize.
            this.isMenuInitialized = true;

            // Close by default.
            this.menu.Close(false);
        }

        /// <summary>
        /// Gets the root game canvas.
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>
        private static Canvas GetRootCanvas(Transform transform)
        {
            // The last element is the outermost canvas, since GetComponentsInParent starts from
            // the nearest.
            Canvas[] canvases = transform.GetComponentsInParent<Canvas>();
            if (canvases == null || canvases.Length == 0)
                return null;

            return canvases[canvases.Length - 1];
        }
    }
}
