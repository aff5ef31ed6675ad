namespace DORDANOR.UI
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    /// <summary>
    /// A simple utility script that overcomes performance drawbacks of ScrollRects.
    /// </summary>
    [RequireComponent(typeof(ScrollRect)), RequireComponent(typeof(RectTransform)), AddComponentMenu("DORDANOR/UI/ScrollRect Utility")]
    public class UIScrollRectUtility : MonoBehaviour
    {
        /// <summary>
        /// Whether or not to disable pixel perfect on children canvases that have a Canvas component attached.
        /// </summary>
        [SerializeField]
        private bool disableChildCanvasPixelPerfect = true;

        /// <summary>
        /// The amount of time to wait once the ScrollRect stops scrolling to be really sure it stopped
        /// before we process scrolling.
        /// </summary>
        [SerializeField]
        private float scrollingStopDelay = 0.3f;

        /// <summary>
        /// Should the scroll on open?
        /// </summary>
        [SerializeField]
        private bool resetPositionOnOpen = true;

        /// <summary>
        /// Called when scrolling starts.
        /// </summary>
        [SerializeField, Header("EVENTS")]
        private UnityEvent onScrollStart = new UnityEvent();

        /// <summary>
        /// Called when scrolling stops.
        /// </summary>
        [SerializeField]
        private UnityEvent onScrollStop = new UnityEvent();

        /// <summary>
        /// ScrollRect.
        /// </summary>
        private ScrollRect scrollRect;

        /// <summary>
        /// RectTransform.
        /// </summary>
        private RectTransform rectTransform;

        /// <summary>
        /// Whether or not the ScrollRect was scrolling last.
        /// </summary>
        private bool wasScrolling;

        /// <summary>
        /// Whether or not the ScrollRect is scrolling.
        /// </summary>
        private bool isScrolling;

        /// <summary>
        /// Whether or not the ScrollRect is stopping.
        /// </summary>
        private bool isStopping;

        /// <summary>
        /// Should ignore scroll events (if scroll stuck).
        /// </summary>
        private bool ignoreScroll;

        /// <summary>
        /// The timer.
        /// </summary>
        private float stopScrollingTimer;

        /// <summary>
        /// Whether or not the canvases were initialized yet.
        /// </summary>
        private bool canvasesInitialized = false;

        /// <summary>
        /// Whether or not pixel perfect was disabled on canvases.
        /// </summary>
        private bool disabledPixelPerfectOnCanvases;

        /// <summary>
        /// The child canvases (cached).
        /// </summary>
        private Canvas[] canvases;

        /// <summary>
        /// The previous canvas settings.
        /// 0 - Default,
        /// 1 - Off
        /// 2 - On
        /// </summary>
        private int[] canvasSettings;

        /// <summary>
        /// Gets the scrollRect.
        /// </summary>
        private ScrollRect ScrollRect
        {
            get
            {
                if (this.scrollRect == null)
                    this.scrollRect = this.GetComponent<ScrollRect>();

                return this.scrollRect;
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
                    this.rectTransform = this.GetComponent<RectTransform>();

                return this.rectTransform;
            }
        }

        /// <summary>
        /// Called when the script instance is being loaded.
        /// </summary>
        private void Awake()
        {
            // The listener is added once here and only swapped off and on again briefly inside
            // StopScrolling.
            this.ScrollRect.onValueChanged.AddListener(this.OnScroll);
            this.InitializeCanvases();
        }

        /// <summary>
        /// Called when the component is enabled.
        /// </summary>
        private void OnEnable()
        {
            // Resets to the left and top each time the object is enabled, but only on axes that
            // have a scrollbar.
            if (this.resetPositionOnOpen)
            {
                if (this.ScrollRect.horizontalScrollbar != null)
                    this.ScrollRect.horizontalNormalizedPosition = 0f;

                if (this.ScrollRect.verticalScrollbar != null)
                    this.ScrollRect.verticalNormalizedPosition = 1f;
            }
        }

        /// <summary>
        /// Called when the component is disabled.
        /// </summary>
        private void OnDisable()
        {
            this.StopScrolling();
        }

        /// <summary>
        /// Called when the RectTransform dimensions change.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            bool isActiveAndEnabled = base.isActiveAndEnabled;
        }

        /// <summary>
        /// Called every frame.
        /// </summary>
        private void Update()
        {
            // isScrolling is set by OnScroll and cleared at the end of every Update, so it means a
            // scroll event came in since the last frame.
            if (this.isScrolling && !this.wasScrolling && !this.isStopping)
            {
                if (this.disableChildCanvasPixelPerfect)
                    this.DisablePixelPerfectOnCanvases();

                this.onScrollStart.Invoke();
            }
            else if (!this.isScrolling && this.wasScrolling && !this.isStopping)
            {
                // Wait an amount of time to make sure that OnScroll isn't being called.
                this.stopScrollingTimer = 0f;
                // Stopping is delayed by scrollingStopDelay seconds so a brief frame without
                // scroll events does not end the scroll.
                this.isStopping = true;
            }
            else if (this.isScrolling && this.isStopping)
            {
                // We started scrolling again. Cancel any stopping.
                this.stopScrollingTimer = 0f;
                this.isStopping = false;
            }

            if (this.isStopping)
            {
                // With the default 0.3 the stop fires after about 0.3 seconds with no scroll
                // events.
                this.stopScrollingTimer += Time.deltaTime;
                if (this.stopScrollingTimer >= this.scrollingStopDelay)
                    this.StopScrolling();
            }

            // Cache bool.
            this.wasScrolling = this.isScrolling;

            // Reset bool.
            this.isScrolling = false;
        }

        /// <summary>
        /// Called when ScrollRect scrolls.
        /// </summary>
        /// <param name="position"></param>
        private void OnScroll(Vector2 position)
        {
            // Restoring pixel perfect sets this flag so the next scroll event, which the restore
            // may cause, is ignored once rather than starting a new scroll.
            if (this.ignoreScroll)
            {
                // We're stuck. Deed stop scrolling.
                this.isScrolling = false;

                this.ignoreScroll = false;
                return;
            }

            // Don't process when scrolling on the edge of the scroll rect.
            if ((this.ScrollRect.verticalScrollbar != null && (this.ScrollRect.verticalScrollbar.size == 1f || this.ScrollRect.verticalNormalizedPosition == 0f || this.ScrollRect.verticalNormalizedPosition == 1f))
                || (this.ScrollRect.horizontalScrollbar != null && (this.ScrollRect.horizontalScrollbar.size == 1f || this.ScrollRect.horizontalNormalizedPosition == 0f || this.ScrollRect.horizontalNormalizedPosition == 1f)))
            {
                this.isScrolling = false;
                return;
            }

            this.isScrolling = true;
        }

        /// <summary>
        /// Called when all child canvases should be initialized.
        /// </summary>
        private void InitializeCanvases()
        {
            // Check if the canvases were already initialized.
            if (this.canvasesInitialized)
                return;

            // Get all canvases.
            this.canvases = this.GetComponentsInChildren<Canvas>();

            // Setup default data.
            this.canvasSettings = new int[this.canvases.Length];

            // Cache canvas settings.
            for (int i = 0; i < this.canvases.Length; i++)
            {
                Canvas canvas = this.canvases[i];
                if (canvas == null)
                    continue;

                int canvasSetting = 0;
                // Encoded as 0 for no override, 1 for override off, 2 for override on, so the
                // restore can rebuild both flags.
                if (canvas.overridePixelPerfect && !canvas.pixelPerfect)
                    canvasSetting = 1;
                else if (canvas.overridePixelPerfect && canvas.pixelPerfect)
                    canvasSetting = 2;

                this.canvasSettings[i] = canvasSetting;
            }

            // Update canvas (previous cached) state.
            this.canvasesInitialized = true;
        }

        /// <summary>
        /// Disables pixel perfect on all child canvases of this ScrollRect.
        /// </summary>
        private void DisablePixelPerfectOnCanvases()
        {
            // Make sure that we initialized all canvases.
            if (!this.canvasesInitialized)
                this.InitializeCanvases();

            // Disable pixel perfect.
            for (int i = 0; i < this.canvases.Length; i++)
            {
                Canvas canvas = this.canvases[i];
                if (canvas == null)
                    continue;

                // Pixel perfect is turned off for the length of a scroll since it adds work on
                // every moved canvas.
                canvas.overridePixelPerfect = true;
                canvas.pixelPerfect = false;
            }

            // Update bool.
            this.disabledPixelPerfectOnCanvases = true;
        }

        /// <summary>
        /// Restores pixel perfect on all child canvases.
        /// </summary>
        private void RestorePixelPerfectOnCanvases()
        {
            for (int i = 0; i < this.canvases.Length; i++)
            {
                Canvas canvas = this.canvases[i];
                if (canvas == null)
                    continue;

                int setting = this.canvasSettings[i];
                // Reverses the encoding: 0 clears the override, 1 sets it with pixel perfect off,
                // 2 with it on.
                canvas.overridePixelPerfect = setting > 0;
                canvas.pixelPerfect = setting != 1;
            }

            // Update bools.
            this.disabledPixelPerfectOnCanvases = false;
            this.ignoreScroll = true;
        }

        /// <summary>
        /// Called when scrolling stops.
        /// </summary>
        private void StopScrolling()
        {
            // Remove the listener to prevent any stupid smooth scrolling after we set the velocity to zero.
            // This makes smooth scrolling very smooth.
            this.ScrollRect.onValueChanged.RemoveListener(this.OnScroll);

            // Activate pixel perfect on child canvases.
            if (this.disabledPixelPerfectOnCanvases)
                this.RestorePixelPerfectOnCanvases();

            // Stop the ScrollRect's movement
            // This fixes a bug where it slowly drifts away.
            this.ScrollRect.StopMovement();

            // Re-add the listener
            this.ScrollRect.onValueChanged.AddListener(this.OnScroll);

            // Send the event.
            if (this.isStopping)
                this.onScrollStop.Invoke();

            // Reset values.
            this.isScrolling = false;
            // All state is reset so the next scroll event is treated as a fresh start.
            this.wasScrolling = false;
            this.isStopping = false;
            this.stopScrollingTimer = 0f;
        }
    }
}
