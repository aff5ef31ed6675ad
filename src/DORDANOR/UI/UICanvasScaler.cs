/*
 * Sets the scale factor and reference pixels per unit of the root Canvas on the same object,
 * choosing between a fixed global scale, a scale blended from screen size and DPI, and a scale
 * that keeps sizes in a chosen physical unit. Update watches the screen size and calls Refresh,
 * which picks the mode and ends in UpdateCanvas, the one place that writes to the canvas and fires
 * OnScaleChanged. Refresh stores its flags in fields before the mode methods run, because those
 * methods take no parameters. Disabling the component puts the canvas back to scale 1 and 100
 * pixels per unit.
 */
using UnityEngine;
using UnityEngine.Events;

namespace DORDANOR.UI
{
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    [AddComponentMenu("DORDANOR/UI/UI Canvas Scaler")]
    [RequireComponent(typeof(Canvas))]
    public class UICanvasScaler : MonoBehaviour
    {
        #region Nested Types
        /// <summary>
        /// Event payload is the new scale factor passed to UpdateCanvas.
        /// </summary>
        [System.Serializable]
        public class UICanvasScalerUnityEvent : UnityEvent<float>
        {
        }
        #endregion

        #region Enums
        private enum Mode
        {
            GlobalScale,
            ScaleWithScreen,
            ConstantPhysicalSize
        }
        private enum ScaleWithScreenMode
        {
            MatchWidthOrHeight,
            Expand,
            Shrink
        }
        private enum Unit
        {
            Centimeters,
            Millimeters,
            Inches,
            Points,
            Picas
        }
        #endregion

        #region Accessors
        public bool IsInitialized
        {
            get
            {
                return isInitialized;
            }
        }
        public Vector2 TargetScreenResolution
        {
            get
            {
                return targetScreenSize;
            }
            set
            {
                // Error check
                if (value == targetScreenSize)
                {
                    return;
                }

                // Update the scale
                targetScreenSize = value;
                Refresh();
            }
        }
        /// <summary>
        /// A value of -1 means no scale has been applied yet, so the first read triggers a Refresh;
        /// if the canvas is missing or not a root canvas, Refresh does nothing and -1 is returned.
        /// </summary>
        public float Scale
        {
            get
            {
                if (scale == -1)
                {
                    Refresh();
                }
                return scale;
            }
        }
        public float TargetDPI
        {
            get
            {
                return targetScreenDPI;
            }
            set
            {
                targetScreenDPI = value;
                Refresh();
            }
        }
        /// <summary>
        /// dpiScale is assigned only by ScaleWithScreen, so in the other modes it keeps its -1
        /// start value and every read calls Refresh again.
        /// </summary>
        public float DpiScale
        {
            get
            {
                if (dpiScale == -1)
                {
                    Refresh();
                }
                return dpiScale;
            }
        }
        public UICanvasScalerUnityEvent OnScaleChanged
        {
            get
            {
                return onScaleChanged;
            }
        }
        private Canvas Canvas
        {
            get
            {
                if (canvas == null)
                {
                    canvas = GetComponent<Canvas>();
                }
                return canvas;
            }
        }
        #endregion

        #region Unity Methods
        private void OnDisable()
        {
            // Restores Unity's neutral values, scale 1 and 100 reference pixels per unit, with
            // events raised by default.
            UpdateCanvas(1, 100);
        }
        private void OnEnable()
        {
            Refresh();
        }
        /// <summary>
        /// Both previous sizes start at 0, so the first Update after startup normally sees a change
        /// and refreshes.
        /// </summary>
        private void Update()
        {
            // Handle changes
            if (Screen.width != previousScreenWidth || Screen.height != previousScreenHeight)
            {
                // Update the previous size
                previousScreenWidth = Screen.width;
                previousScreenHeight = Screen.height;

                // Refresh since the size changed
                Refresh();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Nested canvases are skipped because Unity takes their scale from the root canvas.
        /// </summary>
        public void Refresh(bool callEvents = true, bool forceCanvasUpdate = false)
        {
            // Error check
            if (Canvas == null || Canvas.isRootCanvas == false)
            {
                return;
            }

            // World canvases use the dynamic pixels per unit
            if (canvas.renderMode == RenderMode.WorldSpace)
            {
                // In world space the configured dynamic pixels per unit is written as the scale
                // factor, and the mode setting is ignored.
                UpdateCanvas(worldCanvasDynamicPixelsPerUnit, referencePixelsPerUnit, callEvents, forceCanvasUpdate);
                return;
            }

            // Process according to the mode
            refreshCallEvents = callEvents;
            refreshForceCanvasUpdate = forceCanvasUpdate;
            switch (scaleMode)
            {
                case Mode.GlobalScale:
                    UpdateCanvas(globalscale, referencePixelsPerUnit, callEvents, forceCanvasUpdate);
                    break;
                case Mode.ScaleWithScreen:
                    ScaleWithScreen();
                    break;
                case Mode.ConstantPhysicalSize:
                    PhysicalSizeScale();
                    break;
            }
        }
        #endregion

        #region Private Methods
        private void PhysicalSizeScale()
        {
            // Base the target DPI on the current screen DPI
            float screenDPI = Screen.dpi;
            // Screen.dpi is 0 when Unity cannot detect it, so the configured target DPI is used
            // instead.
            float targetDPI = screenDPI == 0 ? targetScreenDPI : screenDPI;

            // Determine the scale from the target unit, assume it was in pixels first
            float targetUnitsPerInch = 1;
            switch (physicalUnit)
            {
                case Unit.Centimeters:
                    targetUnitsPerInch = 2.54f;
                    break;
                case Unit.Millimeters:
                    targetUnitsPerInch = 25.4f;
                    break;
                case Unit.Inches:
                    targetUnitsPerInch = 1.0f;
                    break;
                case Unit.Points:
                    targetUnitsPerInch = 72f;
                    break;
                case Unit.Picas:
                    targetUnitsPerInch = 6f;
                    break;
            }

            // Perform the update
            UpdateCanvas(targetDPI / targetUnitsPerInch, referencePixelsPerUnit * targetUnitsPerInch / defaultSpriteDPI, refreshCallEvents, refreshForceCanvasUpdate);
        }
        private void ScaleWithScreen()
        {
            // Use the actual screen size
            Vector2 actualScreenSize = new Vector2(Screen.width, Screen.height);

            // Override the screen size if a player display is being used
            int displayIndex = Canvas.targetDisplay;
            // Display 0 and out-of-range indices fall back to the Screen size; other displays use
            // their own rendering size.
            if (displayIndex > 0 && displayIndex < Display.displays.Length)
            {
                Display display = Display.displays[displayIndex];
                actualScreenSize = new Vector2(display.renderingWidth, display.renderingHeight);
            }

            // Calculate the scale factor due to the width and due to the height
            float widthLogScaleFactor = Mathf.Log(actualScreenSize.x / targetScreenSize.x, kLogBase);
            float heightLogScaleFactor = Mathf.Log(actualScreenSize.y / targetScreenSize.y, kLogBase);

            // Now we can calculate the target and actual ratio values
            float targetRatio = targetScreenSize.x / targetScreenSize.y;
            float inverseTargetRatio = targetScreenSize.y / targetScreenSize.x;
            float actualRatio = actualScreenSize.x / actualScreenSize.y;
            float inverseActualRatio = actualScreenSize.y / actualScreenSize.x;

            // Calculate the difference between the actual and target ratios
            float normalizedRatioDifference = actualRatio / targetRatio;
            float inverseNormalizedRatioDifference = inverseActualRatio / inverseTargetRatio;

            // Calculate logarithmic difference between actual and target ratios
            float ratioDifference = Mathf.Clamp(normalizedRatioDifference - inverseNormalizedRatioDifference, -8, 8) / 16 + 0.5f;

            // Calculate the overall log scale factor for this aspect ratio
            float logScaleFactor = Mathf.Lerp(heightLogScaleFactor, widthLogScaleFactor, ratioDifference);

            // Calculate the screen size scale factor
            float screenSizeScale = Mathf.Pow(Mathf.Pow(kLogBase, logScaleFactor), screenSizeInfluence);

            // Use the screen DPI to calculate the scale factor
            float screenDPI = Screen.dpi;
            float targetDPI = screenDPI == 0 ? targetScreenDPI : screenDPI;
            // With no detected DPI the ratio is 1, so dpiScale is 1 whatever the influence.
            dpiScale = Mathf.Pow(targetDPI / targetScreenDPI, screenDPIInfluence);

            // Perform the update
            UpdateCanvas(screenSizeScale * dpiScale, referencePixelsPerUnit, refreshCallEvents, refreshForceCanvasUpdate);
        }
        /// <summary>
        /// Both change checks compare against the stored scale before it is overwritten, so the
        /// pixels-per-unit block has to run before the scale update.
        /// </summary>
        private void UpdateCanvas(float scale, float referencePixelsPerUnit, bool callEvents = true, bool forceCanvasUpdate = false)
        {
            // Apply clamp variance
            if (Mathf.Abs(1 - scale) <= scaleClampVariance)
            {
                scale = 1;
            }

            // Set the world reference pixels per unit
            if (forceCanvasUpdate || referencePixelsPerUnit != previousReferencePixelsPerUnit || scaleInfluence != 0 && scale != this.scale)
            {
                // Scale 2 with influence 1 halves 100 to 50; influence 0 leaves the reference
                // unchanged.
                Canvas.referencePixelsPerUnit = referencePixelsPerUnit * Mathf.Pow(1 / scale, scaleInfluence);
                previousReferencePixelsPerUnit = referencePixelsPerUnit;
            }

            // Update the scale and canvas
            if (forceCanvasUpdate || scale != this.scale)
            {
                this.scale = scale;
                Canvas.scaleFactor = this.scale;

                if (callEvents)
                {
                    onScaleChanged.Invoke(this.scale);
                }
            }

            // Done
            isInitialized = true;
        }
        #endregion

        #region Private Data
        [SerializeField]
        private Mode scaleMode = Mode.ScaleWithScreen;

        /// <summary>
        /// Controls how far the applied scale shrinks or grows the canvas reference pixels per
        /// unit.
        /// </summary>
        [SerializeField]
        [Range(0, 1)]
        private float scaleInfluence;

        [Header("REFERENCE PIXELS PER UNIT")]
        [SerializeField]
        private float referencePixelsPerUnit = 100;

        [SerializeField]
        private float worldCanvasDynamicPixelsPerUnit = 1;

        [Header("GLOBAL SCALE")]
        [SerializeField]
        private float globalscale = 1;

        [SerializeField]
        private float scaleClampVariance = 0.05f;

        [Header("SCALE WITH SCREEN")]
        [SerializeField] 
        private Vector2 targetScreenSize = new Vector2(1600, 900);

        [SerializeField]
        [Range(0, 1)]
        private float screenSizeInfluence = 0.5f;

        [SerializeField]
        private float targetScreenDPI = 96;

        [SerializeField]
        [Range(0, 1)]
        private float screenDPIInfluence = 0.5f;

        [Header("CONSTANT PHYSICAL SIZE")]
        [SerializeField]
        private Unit physicalUnit = Unit.Points;

        [SerializeField]
        private float defaultSpriteDPI = 96;

        [Header("EVENTS")]
        [SerializeField]
        private UICanvasScalerUnityEvent onScaleChanged = new UICanvasScalerUnityEvent();

        private Canvas canvas;

        private int previousScreenWidth;
        private int previousScreenHeight;

        private const float kLogBase = 2;

        /// <summary>
        /// -1 marks "not yet computed" for the Scale and DpiScale getters.
        /// </summary>
        private float scale = -1;
        private float dpiScale = -1;

        private bool refreshCallEvents = true;
        private bool refreshForceCanvasUpdate;

        /// <summary>
        /// Starts at Unity's default of 100, so a first update with the same reference and no scale
        /// influence leaves the canvas value as it is.
        /// </summary>
        private float previousReferencePixelsPerUnit = 100;

        private bool isInitialized;
        #endregion
    }
}
