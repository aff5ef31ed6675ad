/*
 * Shows pointer-triggered tooltips from a pool of prefab copies on a single overlay canvas, and
 * keeps the entries it has handed out so they can be hidden or closed together. Awake builds and
 * registers the pool and sets up the canvas; only when both succeed does ShowTooltip accept
 * requests. ShowTooltip filters by pointer kind and text, activates a pooled object, and hands the
 * text, event data and requesting tooltip to its UITooltipEntry. The settings accessors expose the
 * inspector values for mouse and touch placement, delay, text width and timing.
 */
using System.Collections.Generic;
using UnityEngine;
using DORDANOR.Utilities.ObjectPooling;
using DORDANOR.Utilities.Singletons;
using UnityEngine.EventSystems;

namespace DORDANOR.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Canvas))]
    [AddComponentMenu("DORDANOR/UI/UI Tooltip Manager")]
    public class UITooltipManager : MonoBehaviourSingleton<UITooltipManager>
    {
        #region Nested Types
        public enum TooltipLocation
        {
            UpperLeft,
            MiddleLeft,
            LowerLeft,

            UpperRight,
            MiddleRight,
            LowerRight,

            UpperMiddle,
            LowerMiddle
        }

        /// <summary>
        /// Placement and timing for one input kind; the manager keeps one copy for mouse and one
        /// for touch.
        /// </summary>
        [System.Serializable]
        public struct TooltipSettings
        {
            public TooltipSettings(TooltipLocation placement, Vector2 pointerOffset, float activationDelay, bool followPointer)
            {
                Placement = placement;
                PointerOffset = pointerOffset;
                ActivationDelay = activationDelay;
                FollowPointer = followPointer;
            }

            public TooltipLocation Placement;
            public Vector2 PointerOffset;
            public float ActivationDelay;
            public bool FollowPointer;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Protected so instances come from the singleton base and the component system rather than
        /// direct construction.
        /// </summary>
        protected UITooltipManager()
        {
        }
        #endregion

        #region Accessors
        public RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null)
                {
                    rectTransform = GetComponent<RectTransform>();
                }
                return rectTransform;
            }
        }
        public Canvas Canvas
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
        /// <summary>
        /// The returned list is the live one, so callers that change it change what Hide and Close
        /// reach.
        /// </summary>
        public List<UITooltipEntry> ActiveTooltips
        {
            get
            {
                return activeTooltips;
            }
        }
        public ObjectPool TooltipObjectPool
        {
            get
            {
                return tooltipObjectPool;
            }
        }
        public bool AllowMouseEvents
        {
            get
            {
                return allowMouseEvents;
            }
        }
        public TooltipSettings MouseEventSettings
        {
            get
            {
                return mouseEventSettings;
            }
        }
        public bool AllowTouchEvents
        {
            get
            {
                return allowTouchEvents;
            }
        }
        public bool DisableClickOnTouchActivation
        {
            get
            {
                return disableClickOnTouchActivation;
            }
        }
        public TooltipSettings TouchEventSettings
        {
            get
            {
                return touchEventSettings;
            }
        }
        public bool ForceUppercase
        {
            get
            {
                return forceUppercase;
            }
        }
        public int MaximumTextWidth
        {
            get
            {
                return maximumTextWidth;
            }
        }
        public float FadeDuration
        {
            get
            {
                return fadeDuration;
            }
        }
        public float ActiveDuration
        {
            get
            {
                return activeDuration;
            }
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Any early return leaves isInitialized false, so every later ShowTooltip call returns
        /// null.
        /// </summary>
        protected override void Awake()
        {
            // Base
            base.Awake();

            // Make sure the prefab was specified
            if (tooltipPrefab == null)
            {
                return;
            }

            // Register the object pool
            tooltipObjectPool = new ObjectPool(tooltipPrefab.gameObject, objectPoolSettings);
            // The pool is created first but only used if the pool manager accepts it under this
            // transform.
            if (ObjectPoolManager.Instance.RegisterObjectPool(tooltipObjectPool, transform) == false)
            {
                return;
            }

            // Canvas
            RectTransform.anchorMin = Vector2.zero;
            RectTransform.anchorMax = Vector2.one;
            RectTransform.sizeDelta = Vector2.zero;
            Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            Canvas.overrideSorting = true;
            Canvas.sortingOrder = 32000;
            Canvas.pixelPerfect = true;
            isInitialized = true;
        }
        #endregion

        #region Public Methods
        public UITooltipEntry ShowTooltip(string text, PointerEventData pointerEventData, UITooltip tooltip)
        {
            // Errors
            if (isInitialized == false || pointerEventData == null || tooltip == null ||
                (pointerEventData.pointerId < 0 && allowMouseEvents == false) || (pointerEventData.pointerId >= 0 && allowTouchEvents == false) || 
                string.IsNullOrEmpty(text))
            {
                return null;
            }

            // Try to get a tooltip
            GameObject tooltipGameObject = tooltipObjectPool.Activate();
            if (tooltipGameObject == null)
            {
                return null;
            }

            // Get the tooltip entry
            UITooltipEntry tooltipEntry = tooltipGameObject.GetComponent<UITooltipEntry>();
            // The pooled object has already been activated at this point even though null is
            // returned.
            if (tooltipEntry == null)
            {
                return null;
            }

            // Show the tooltip
            tooltipEntry.Show(text, pointerEventData, tooltip);

            // Add this tooltip to the active tooltips
            if (activeTooltips.Contains(tooltipEntry) == false)
            {
                activeTooltips.Add(tooltipEntry);
            }

            // Done
            return tooltipEntry;
        }
        /// <summary>
        /// Null entries, such as destroyed objects, are skipped; entries stay in the list
        /// afterward.
        /// </summary>
        public void HideActiveTooltips()
        {
            for (int i = 0; i < activeTooltips.Count; ++i)
            {
                UITooltipEntry tooltipEntry = activeTooltips[i];
                if (tooltipEntry != null)
                {
                    tooltipEntry.Hide();
                }
            }
        }
        /// <summary>
        /// Same walk as HideActiveTooltips but calls Close on each entry; the list is not cleared.
        /// </summary>
        public void CloseActiveTooltips()
        {
            for (int i = 0; i < activeTooltips.Count; ++i)
            {
                UITooltipEntry tooltipEntry = activeTooltips[i];
                if (tooltipEntry != null)
                {
                    tooltipEntry.Close();
                }
            }
        }
        #endregion

        #region Private Data
        [SerializeField]
        private ObjectPool.Settings objectPoolSettings = new ObjectPool.Settings();

        [Space(15)]
        [SerializeField]
        private UITooltipEntry tooltipPrefab;

        [Header("MOUSE EVENTS")]
        [SerializeField]
        private bool allowMouseEvents = true;

        /// <summary>
        /// Mouse default: lower middle, offset (0, 20), activation delay 1, following the pointer.
        /// </summary>
        [SerializeField]
        private TooltipSettings mouseEventSettings = new TooltipSettings(TooltipLocation.LowerMiddle, new Vector2(0, 20), 1, true);

        [Header("TOUCH EVENTS")]
        [SerializeField]
        private bool allowTouchEvents = true;

        [SerializeField]
        private bool disableClickOnTouchActivation = true;

        /// <summary>
        /// Touch default: upper middle, offset (0, 50), activation delay 2.5, fixed in place.
        /// </summary>
        [SerializeField]
        private TooltipSettings touchEventSettings = new TooltipSettings(TooltipLocation.UpperMiddle, new Vector2(0, 50), 2.5f, false);

        [Header("TEXT")]
        [SerializeField]
        private bool forceUppercase;

        [SerializeField]
        private int maximumTextWidth = 200;

        [Header("TIMING")]
        [SerializeField]
        private float fadeDuration = 0.25f;

        [SerializeField]
        private float activeDuration = 1.5f;

        private RectTransform rectTransform;

        private Canvas canvas;

        private ObjectPool tooltipObjectPool;

        private List<UITooltipEntry> activeTooltips = new List<UITooltipEntry>();

        private bool isInitialized;
        #endregion
    }
}
