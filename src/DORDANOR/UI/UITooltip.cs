using DORDANOR.EventHandlers;
using DORDANOR.Utilities.Singletons;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace DORDANOR.UI
{
    /// <summary>
    /// Displays a tooltip message near the object when hovering mouse over it or during certain touch interactions.
    /// </summary>
    [AddComponentMenu("DORDANOR/UI/UI Tooltip")]
    [DisallowMultipleComponent]
    public class UITooltip : MonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// The text to display in the tooltip.
        /// </summary>
        [TextArea(3, 5), SerializeField] private string text = string.Empty;

        /// <summary>
        /// Optional pointer event handler component to use instead of the one on this object.
        /// </summary>
        [SerializeField, Space(15)] private PointerEventHandler pointerEventHandlerOverride;

        /// <summary>
        /// UnityEvent that is invoked when the tooltip is shown.
        /// </summary>
        [SerializeField, Header("EVENTS")] UnityEvent onTooltipShown = new UnityEvent();

        /// <summary>
        /// UnityEvent that is invoked when the tooltip is hidden.
        /// </summary>
        [SerializeField] UnityEvent onTooltipHidden = new UnityEvent();

        #endregion

        #region Private and Protected Fields

        /// <summary>
        /// Cached PointerEventHandler component on this object.
        /// </summary>
        private PointerEventHandler pointerEventHandler;

        /// <summary>
        /// Dictionary to store all active tooltips.
        /// </summary>
        /// <remarks>
        /// This is used to keep track of all active tooltips so that they can be closed when the tooltip is disabled.
        /// </remarks>
        private readonly Dictionary<PointerEventData, UITooltipEntry> activeTooltips = new Dictionary<PointerEventData, UITooltipEntry>();

        /// <summary>
        /// Whether the active tooltips are currently being cleared.
        /// </summary>
        /// <remarks>
        /// This is used to prevent multiple calls to HideActiveTooltips and CloseActiveTooltips.
        /// </remarks>
        private bool clearingTooltips = false;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the text displayed by the tooltip.
        /// </summary>
        /// <remarks>
        /// Setting this value will also update the text of all active tooltips.
        /// </remarks>
        public string Text
        {
            // This getter returns the stored text. Setting the value also updates every tooltip
            // that is currently visible.
            get => text;
            set
            {
                text = value;

                // Update activeTooltips text
                foreach (UITooltipEntry tooltipEntry in activeTooltips.Values)
                {
                    if (tooltipEntry != null)
                    {
                        tooltipEntry.Text = value;
                    }
                }
            }
        }

        /// <summary>
        /// Dictionary containing all currently active tooltips.
        /// </summary>
        /// <remarks>
        /// This is used to keep track of all active tooltips so that they can be closed when the tooltip is disabled.
        /// </remarks>
        public Dictionary<PointerEventData, UITooltipEntry> ActiveTooltips => activeTooltips;

        /// <summary>
        /// The pointer event handler component to use for tooltip events.
        /// </summary>
        private PointerEventHandler PointerEventHandler
        {
            get
            {
                if (pointerEventHandler == null)
                {
                    // Use the assigned pointer event handler override
                    if (pointerEventHandlerOverride != null)
                    {
                        // The handler is resolved once: the override first, then one on this
                        // object, and otherwise a new one is added. The result is cached even if
                        // the override is removed later.
                        pointerEventHandler = pointerEventHandlerOverride;
                    }
                    else
                    {
                        // Else get the pointer event handler component on the object
                        pointerEventHandler = GetComponent<PointerEventHandler>();

                        // Else add a pointer event handler component to the object
                        if (pointerEventHandler == null)
                        {
                            pointerEventHandler = gameObject.AddComponent<PointerEventHandler>();
                        }
                    }
                }

                return pointerEventHandler;
            }
        }

        #endregion

        #region MonoBehaviour Methods

        private void Awake()
        {
            // Mouse input shows on hover and hides on press. Touch input shows on press and hides
            // on exit or release. Losing focus or selection hides either kind.
            PointerEventHandler.Enter.OnMouseEnter.AddListener(ShowTooltip);
            PointerEventHandler.Down.OnMouseDown.AddListener(HideTooltip);

            PointerEventHandler.Down.OnTouchDown.AddListener(ShowTooltip);
            PointerEventHandler.Exit.OnTouchExit.AddListener(HideTooltip);

            PointerEventHandler.Up.OnTouchUp.AddListener(HideTooltip);

            PointerEventHandler.Focus.OnUnfocus.AddListener(HideTooltip);
            PointerEventHandler.Select.OnUnselect.AddListener(HideTooltip);
        }

        private void OnDisable()
        {
            // Tooltips are hidden when this component is disabled, so none is left behind for an
            // object that is no longer active.
            HideActiveTooltips();
        }

        #endregion

        #region Public Methods

        public void SetText(string text)
        {
            Text = text;
        }

        public void HideActiveTooltips()
        {
            // This guard stops re-entry. If a Hide or Close call comes back into these methods,
            // the dictionary would change during the foreach and throw.
            if (clearingTooltips)
            {
                return;
            }

            clearingTooltips = true;

            foreach (KeyValuePair<PointerEventData, UITooltipEntry> keyValue in activeTooltips)
            {
                UITooltipEntry tooltipEntry = keyValue.Value;

                if (tooltipEntry != null)
                {
                    tooltipEntry.Hide();
                }
            }

            // The dictionary is cleared once after the loop rather than per entry, because
            // removing entries during enumeration throws.
            activeTooltips.Clear();

            clearingTooltips = false;
        }

        public void CloseActiveTooltips()
        {
            if (clearingTooltips)
            {
                return;
            }

            clearingTooltips = true;

            foreach (KeyValuePair<PointerEventData, UITooltipEntry> keyValue in activeTooltips)
            {
                UITooltipEntry tooltipEntry = keyValue.Value;

                if (tooltipEntry != null)
                {
                    tooltipEntry.Close();
                }
            }

            activeTooltips.Clear();

            clearingTooltips = false;
        }

        #endregion

        #region Private and Protected Methods

        private void ShowTooltip(PointerEventData pointerEventData)
        {
            // Each pointer gets at most one tooltip. Mouse pointers have negative ids and touches
            // have non-negative ids, and each kind is gated by the manager's settings.
            if (!enabled || !gameObject.activeInHierarchy || pointerEventData == null || activeTooltips.ContainsKey(pointerEventData) ||
                (pointerEventData.pointerId < 0 && !UITooltipManager.Instance.AllowMouseEvents) ||
                (pointerEventData.pointerId >= 0 && !UITooltipManager.Instance.AllowTouchEvents))
            {
                return;
            }

            UITooltipEntry tooltipEntry = UITooltipManager.Instance.ShowTooltip(text, pointerEventData, this);

            // A null result from the manager means nothing was shown, so nothing is tracked for
            // that pointer.
            if (tooltipEntry == null)
            {
                return;
            }

            activeTooltips.Add(pointerEventData, tooltipEntry);
        }

        private void HideTooltip(PointerEventData pointerEventData)
        {
            if (pointerEventData == null || !activeTooltips.ContainsKey(pointerEventData))
            {
                return;
            }

            if (activeTooltips.TryGetValue(pointerEventData, out UITooltipEntry tooltipEntry))
            {
                // The entry is removed before Hide is called, so a call back into this component
                // sees the pointer as already gone.
                activeTooltips.Remove(pointerEventData);

                tooltipEntry.Hide();
            }
        }

        #endregion
    }
}
