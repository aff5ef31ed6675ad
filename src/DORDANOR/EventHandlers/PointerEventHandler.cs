using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;


namespace DORDANOR.EventHandlers
{
    /// <summary>
    /// Extended event handler that handles a wider variety of events
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("DORDANOR/Event Handlers/Pointer Event Handler")]
    public class PointerEventHandler :
        MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerDownHandler,
        IPointerUpHandler,
        IBeginDragHandler,
        IDragHandler
    {
        #region vars
        /// <summary>
        /// Ignore elements that are not interactable (buttons that are disabled and the like)
        /// </summary>
        [SerializeField] private bool ignoreDisableSelectables = true;

        /// <summary>
        /// Ignore pointer events that don't occur on the top most layer
        /// </summary>
        [SerializeField] private bool ignoreChildEvents;

        /// <summary>
        /// Event containing all responses to pointer focus events
        /// </summary>
        [SerializeField, Header("EVENTS")] private PointerFocusEvent focus = new PointerFocusEvent();
        public PointerFocusEvent Focus
        {
            get { return focus; }
        }

        /// <summary>
        /// Event containing all responses to pointer selection events
        /// </summary>
        [SerializeField] private PointerSelectEvent select = new PointerSelectEvent();
        public PointerSelectEvent Select
        {
            get { return select; }
        }

        /// <summary>
        /// Event containing all responses to pointer entering events
        /// </summary>
        [SerializeField, Space(15)] private PointerEnterEvent enter = new PointerEnterEvent();
        public PointerEnterEvent Enter
        {
            get { return enter; }
        }

        /// <summary>
        /// Event containing all responses to pointer intersect events
        /// </summary>
        [SerializeField] private PointerHoverEvent hover = new PointerHoverEvent();
        public PointerHoverEvent Hover
        {
            get { return hover; }
        }

        /// <summary>
        /// Event containing all responses to pointer exit events
        /// </summary>
        [SerializeField] private PointerExitEvent exit = new PointerExitEvent();
        public PointerExitEvent Exit
        {
            get { return exit; }
        }

        /// <summary>
        /// Event containing all responses to pointer down events
        /// </summary>
        [SerializeField] private PointerDownEvent down = new PointerDownEvent();
        public PointerDownEvent Down
        {
            get { return down; }
        }

        /// <summary>
        /// Event containing all responses to pointer hold events
        /// </summary>
        [SerializeField] private PointerHoldEvent hold = new PointerHoldEvent();
        public PointerHoldEvent Hold
        {
            get { return hold; }
        }

        /// <summary>
        /// Event containing all responses to pointer drag events
        /// </summary>
        [SerializeField] private PointerDragEvent drag = new PointerDragEvent();
        public PointerDragEvent Drag
        {
            get { return drag; }
        }

        /// <summary>
        /// Event containing all responses to pointer up events
        /// </summary>
        [SerializeField] private PointerUpEvent up = new PointerUpEvent();
        public PointerUpEvent Up
        {
            get { return up; }
        }

        /// <summary>
        /// Event containing all responses to pointer click events
        /// </summary>
        [SerializeField] private PointerClickEvent click = new PointerClickEvent();
        public PointerClickEvent Click
        {
            get { return click; }
        }

        /// <summary>
        /// Whether or not we're currently focused
        /// </summary>
        private bool isFocused;

        /// <summary>
        /// Whether or not we're currently selected
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Whether or not we're currently hovering over
        /// </summary>
        private bool isHovering;

        /// <summary>
        /// Whether or not we're currently holding down
        /// </summary>
        private bool isDown;

        /// <summary>
        /// Whether or not we're currently holding down
        /// </summary>
        private bool isHolding;

        /// <summary>
        /// Whether or not we're dragging
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// Whether or not we're actively dragging (used to tell if we're paused while dragging)
        /// </summary>
        private bool isActivelyDragging;

        /// <summary>
        /// True when drag is temporarily paused for any reason
        /// </summary>
        private bool dragPaused;

        /// <summary>
        /// Current drag position
        /// </summary>
        private Vector2 dragPosition;

        /// <summary>
        /// Delta between the last drag position and the current one
        /// </summary>
        private Vector2 dragDelta;

        /// <summary>
        /// Prevents the OnPointerClick event from firing when true
        /// </summary>
        private bool clickDisabled;

        /// <summary>
        /// Whether or not this object has been touched yet. 
        /// Used to trigger hovers after a touch has been triggered
        /// </summary>
        private bool wasTouched;
        #endregion


        #region events
        [Serializable] public class PointerEventDataUnityEvent : UnityEvent<PointerEventData> {}

        [Serializable]
        public class PointerFocusEvent
        {
            [SerializeField] private PointerEventDataUnityEvent onFocus = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnFocus
            {
                get { return onFocus; }
            }

            [SerializeField] private PointerEventDataUnityEvent onMouseFocus = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnMouseFocus
            {
                get { return onMouseFocus; }
            }

            [SerializeField] private PointerEventDataUnityEvent onTouchFocus = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnTouchFocus
            {
                get { return onTouchFocus; }
            }

            [SerializeField] private PointerEventDataUnityEvent onUnfocus = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnUnfocus
            {
                get { return onUnfocus; }
            }
        }

        [Serializable]
        public class PointerSelectEvent
        {
            [SerializeField] private PointerEventDataUnityEvent onSelect = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnSelect
            {
                get { return onSelect; }
            }

            [SerializeField] private PointerEventDataUnityEvent onMouseSelect = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnMouseSelect
            {
                get { return onMouseSelect; }
            }

            [SerializeField] private PointerEventDataUnityEvent onLeftMouseSelect = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnLeftMouseSelect
            {
                get { return onLeftMouseSelect; }
            }

            [SerializeField] private PointerEventDataUnityEvent onRightMouseSelect = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnRightMouseSelect
            {
                get { return onRightMouseSelect; }
            }

            [SerializeField] private PointerEventDataUnityEvent onMiddleMouseSelect = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnMiddleMouseSelect
            {
                get { return onMiddleMouseSelect; }
            }

            [SerializeField] private PointerEventDataUnityEvent onTouchSelect = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnTouchSelect
            {
                get { return onTouchSelect; }
            }

            [SerializeField] private PointerEventDataUnityEvent onUnselect = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnUnselect
            {
                get { return onUnselect; }
            }
        }

        [Serializable]
        public class PointerEnterEvent
        {
            [SerializeField] private PointerEventDataUnityEvent onEnter = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnEnter
            {
                get { return onEnter; }
            }

            [SerializeField] private PointerEventDataUnityEvent onMouseEnter = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnMouseEnter
            {
                get { return onMouseEnter; }
            }

            [SerializeField] private PointerEventDataUnityEvent onTouchEnter = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnTouchEnter
            {
                get { return onTouchEnter; }
            }
        }

        [Serializable]
        public class PointerHoverEvent
        {
            [Serializable] public class PointerHoverUnityEvent : UnityEvent<PointerEventData, float> {}
            
            [SerializeField] private bool trackHovers;
            public bool TrackHovers
            {
                get { return trackHovers; }
                set
                {
                    // Switching tracking on or off empties both parallel lists, so entries from
                    // before the switch are not counted.
                    if (value != trackHovers)
                    {
                        hoverPointerEventData.Clear();
                        hoverDurations.Clear();
                    }
                    trackHovers = value;
                }
            }

            [SerializeField] private PointerHoverUnityEvent onHover = new PointerHoverUnityEvent();
            public PointerHoverUnityEvent OnHover
            {
                get { return onHover; }
            }

            /// <summary>
            /// Each entry here pairs by index with HoverDurations. Any outside edit must keep both
            /// lists the same length and order.
            /// </summary>
            private readonly List<PointerEventData> hoverPointerEventData = new List<PointerEventData>();
            public List<PointerEventData> HoverPointerEventData
            {
                get { return hoverPointerEventData; }
            }

            private readonly List<float> hoverDurations = new List<float>();
            public List<float> HoverDurations
            {
                get { return hoverDurations; }
            }
        }

        [Serializable]
        public class PointerExitEvent
        {
            [Space(10)] [SerializeField] private PointerEventDataUnityEvent onExit = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnExit
            {
                get { return onExit; }
            }

            [SerializeField] private PointerEventDataUnityEvent onMouseExit = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnMouseExit
            {
                get { return onMouseExit; }
            }

            [SerializeField] private PointerEventDataUnityEvent onTouchExit = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnTouchExit
            {
                get { return onTouchExit; }
            }

            /// <summary>
            /// Whether or not OnPointerExit gets called when our object is disabled
            /// </summary>
            public bool CallOnDisable = true;
        }

        [Serializable]
        public class PointerDownEvent
        {
            [SerializeField] private PointerEventDataUnityEvent onDown = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnDown
            {
                get { return onDown; }
            }

            [SerializeField] private PointerEventDataUnityEvent onMouseDown = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnMouseDown
            {
                get { return onMouseDown; }
            }

            [SerializeField] private PointerEventDataUnityEvent onLeftMouseDown = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnLeftMouseDown
            {
                get { return onLeftMouseDown; }
            }

            [SerializeField] private PointerEventDataUnityEvent onRightMouseDown = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnRightMouseDown
            {
                get { return onRightMouseDown; }
            }

            [SerializeField] private PointerEventDataUnityEvent onMiddleMouseDown = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnMiddleMouseDown
            {
                get { return onMiddleMouseDown; }
            }

            [SerializeField] private PointerEventDataUnityEvent onTouchDown = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnTouchDown
            {
                get { return onTouchDown; }
            }
        }

        [Serializable]
        public class PointerHoldEvent
        {
            [Serializable] public class PointerHoldUnityEvent : UnityEvent<PointerEventData, float> {}
            
            [SerializeField] private bool trackHolds;
            public bool TrackHolds
            {
                get { return trackHolds; }
                set
                {
                    // Switching hold tracking clears both lists together so indexes stay paired.
                    if (value != trackHolds)
                    {
                        holdPointerEventData.Clear();
                        holdDurations.Clear();
                    }
                    trackHolds = value;
                }
            }

            [SerializeField] private PointerHoldUnityEvent onHold = new PointerHoldUnityEvent();
            public PointerHoldUnityEvent OnHold
            {
                get { return onHold; }
            }

            /// <summary>
            /// Each entry pairs by index with HoldDurations.
            /// </summary>
            private readonly List<PointerEventData> holdPointerEventData = new List<PointerEventData>();
            public List<PointerEventData> HoldPointerEventData
            {
                get { return holdPointerEventData; }
            }

            private readonly List<float> holdDurations = new List<float>();
            public List<float> HoldDurations
            {
                get { return holdDurations; }
            }
        }

        [Serializable]
        public class PointerDragEvent
        {
            [Serializable] public class PointerDragUnityEvent : UnityEvent<PointerEventData, Vector2> {}
            
            [SerializeField, Space(10)] private PointerEventDataUnityEvent onDragStart = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnDragStart
            {
                get { return onDragStart; }
            }

            [SerializeField] private PointerDragUnityEvent onDrag = new PointerDragUnityEvent();
            public PointerDragUnityEvent OnDrag
            {
                get { return onDrag; }
            }

            [SerializeField] private PointerEventDataUnityEvent onDragEnter = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnDragEnter
            {
                get { return onDragEnter; }
            }

            [SerializeField] private PointerEventDataUnityEvent onDragExit = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnDragExit
            {
                get { return onDragExit; }
            }

            [SerializeField] private UnityEvent onDragPause = new UnityEvent();
            public UnityEvent OnDragPause
            {
                get { return onDragPause; }
            }

            [SerializeField] private UnityEvent onDragResume = new UnityEvent();
            public UnityEvent OnDragResume
            {
                get { return onDragResume; }
            }

            [SerializeField] private PointerEventDataUnityEvent onDragEnd = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnDragEnd
            {
                get { return onDragEnd; }
            }

            /// <summary>
            /// Whether or not OnEndDrag gets called when our object is disabled
            /// </summary>
            public bool CallDragEndOnDisable = true;

            /// <summary>
            /// Whether or not drag events are passed on to the drag handlers of our parents
            /// </summary>
            public bool PassDragEventsToParent;

            /// <summary>
            /// Pass this drag event through to a different component
            /// </summary>
            public GameObject DragPassthrough;
        }

        [Serializable]
        public class PointerUpEvent
        {
            /// <summary>
            /// Whether or not the OnPointerUp event requires the pointer to still be hovering over our element
            /// </summary>
            public bool CallOnlyIfOver = true;

            [Space(10)] [SerializeField] private PointerEventDataUnityEvent onUp = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnUp
            {
                get { return onUp; }
            }

            [SerializeField] private PointerEventDataUnityEvent onMouseUp = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnMouseUp
            {
                get { return onMouseUp; }
            }

            [SerializeField] private PointerEventDataUnityEvent onLeftMouseUp = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnLeftMouseUp
            {
                get { return onLeftMouseUp; }
            }

            [SerializeField] private PointerEventDataUnityEvent onRightMouseUp = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnRightMouseUp
            {
                get { return onRightMouseUp; }
            }

            [SerializeField] private PointerEventDataUnityEvent onMiddleMouseUp = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnMiddleMouseUp
            {
                get { return onMiddleMouseUp; }
            }

            [SerializeField] private PointerEventDataUnityEvent onTouchUp = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnTouchUp
            {
                get { return onTouchUp; }
            }
        }

        [Serializable]
        public class PointerClickEvent
        {
            [Space(10)] [SerializeField] private PointerEventDataUnityEvent onClick = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnClick
            {
                get { return onClick; }
            }

            [SerializeField] private PointerEventDataUnityEvent onMouseClick = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnMouseClick
            {
                get { return onMouseClick; }
            }

            [SerializeField] private PointerEventDataUnityEvent onLeftMouseClick = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnLeftMouseClick
            {
                get { return onLeftMouseClick; }
            }

            [SerializeField] private PointerEventDataUnityEvent onRightMouseClick = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnRightMouseClick
            {
                get { return onRightMouseClick; }
            }

            [SerializeField] private PointerEventDataUnityEvent onMiddleMouseClick = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnMiddleMouseClick
            {
                get { return onMiddleMouseClick; }
            }

            [SerializeField] private PointerEventDataUnityEvent onTouchClick = new PointerEventDataUnityEvent();
            public PointerEventDataUnityEvent OnTouchClick
            {
                get { return onTouchClick; }
            }

            /// <summary>
            /// Whether or not the OnPointerClick event is disabled once the pointer has been held down for DisableOnHoldTime
            /// </summary>
            public bool DisableOnHold;

            /// <summary>
            /// Disables the OnPointerClick event if the pointer has been held down for this long
            /// </summary>
            public float DisableOnHoldTime = 1f;

            /// <summary>
            /// Whether or not the OnPointerClick event requires the pointer to have not been dragging
            /// </summary>
            public bool DisableOnDrag;
        }
        #endregion


        #region properties
        /// <summary>
        /// Gets our Selectable component (or returns null if component is not present)
        /// </summary>
        private Selectable Selectable
        {
            get
            {
                if (selectable == null)
                    selectable = GetComponent<Selectable>();
                
                return selectable;
            }
            set { selectable = value; }
        }
        /// <summary>
        /// Backing field for the lazily fetched Selectable. It is fetched again on each access
        /// while null.
        /// </summary>
        private Selectable selectable;
        #endregion


        #region event functions
        /// <summary>
        /// Handles tracking some events
        /// NOTE: LateUpdate() is used instead of Update() because some scripts might change the value of this.isHovering or this.isDown in Update()
        /// This ensures that this script is always up to date with at least 1 update loop delay
        /// </summary>
        private void LateUpdate()
        {
            # region track hovers
            if (hover.TrackHovers)
            {
                for (int i = 0; i < hover.HoverPointerEventData.Count; i++)
                {
                    PointerEventData eventData = hover.HoverPointerEventData[i];

                    if (eventData != null)
                    {
                        // The index check guards against the two parallel lists getting out of
                        // step, since both are exposed through public getters.
                        if (i < hover.HoverDurations.Count)
                        {
                            // The unscaled frame time is added once per LateUpdate, so the stored
                            // duration follows real elapsed time.
                            hover.HoverDurations[i] += Time.unscaledDeltaTime;
                        
                            hover.OnHover.Invoke(eventData, hover.HoverDurations[i]);
                        }
                    }
                }
            }
            # endregion


            #region track holds
            if (hold.TrackHolds)
            {
                // Holds only accumulate while the pointer is both down and over the element.
                // Moving off pauses the count but keeps the entry until exit or release removes
                // it.
                if (isDown && isHovering)
                {
                    for (int i = 0; i < hold.HoldPointerEventData.Count; i++)
                    {
                        PointerEventData eventData = hold.HoldPointerEventData[i];

                        if (eventData != null)
                        {
                            if (i < hold.HoldDurations.Count)
                            {
                                isHolding = true;
                            
                                hold.HoldDurations[i] += Time.unscaledDeltaTime;
                                float duration = hold.HoldDurations[i];

                                /// If our Click script is disabled when we're over it for a certain amount of time
                                if (click.DisableOnHold)
                                {
                                    // With DisableOnHoldTime at 1, the click is disabled after one
                                    // second of holding.
                                    if (duration >= click.DisableOnHoldTime)
                                        if (!clickDisabled)
                                            clickDisabled = true;
                                }

                                hold.OnHold.Invoke(eventData, duration);
                            }
                        }
                    }
                }
                else
                {
                    if (isHolding)
                    {
                        // When a hold ends, the hold-based click block is lifted, unless
                        // DisableOnDrag is set and a drag is running. The condition reduces to:
                        // not DisableOnDrag, or not isDragging.
                        if (!click.DisableOnDrag || !isDragging)
                            clickDisabled = false;
                        
                        isHolding = false;
                    }
                }
            }
            #endregion
            

            #region check if actively dragging
            // isActivelyDragging is set by OnDrag and cleared at the end of each check here. A
            // frame with no drag event therefore pauses the drag, and the next drag event resumes
            // it.
            if (isDragging)
            {
                /// If no drag event arrived since the last check and we're not paused yet, the drag is paused
                if (!isActivelyDragging && !dragPaused)
                {
                    OnPointerDragPause();
                }

                /// If a drag event arrived while we're paused, the drag resumes
                else if (dragPaused && isActivelyDragging)
                {
                    OnPointerDragResume();
                }
                
                // This is cleared after the check, so the check looks back one frame at the drag
                // events that arrived since the last LateUpdate.
                isActivelyDragging = false;
            }
            #endregion
        }

        /// <summary>
        /// Called when this object is disabled
        /// </summary>
        private void OnDisable()
        {
            // OnDisable runs exit, end-drag, unfocus and unselect with a null event. Every invoked
            // listener must accept a null PointerEventData.
            if (isHovering)
                if (exit.CallOnDisable)
                    OnPointerExit(null);

            hover.HoverPointerEventData.Clear();
            hover.HoverDurations.Clear();

            if (isDragging)
                if (drag.CallDragEndOnDisable)
                    OnEndDrag(null);

            // Unfocus is attempted before unselect, so while still selected it returns early.
            // Focus then stays set unless unselect succeeds.
            if (isFocused)
                OnPointerUnfocus(null);

            if (isSelected)
                OnPointerUnselect(null);
            
            // Clearing wasTouched keeps a stale touch from turning the first mouse enter after
            // re-enabling into an exit.
            wasTouched = false;
        }

        /// <summary>
        /// Called when this component gets destroyed. This ensures that event listeners get cleared out when this component is destroyed
        /// NOTE: Even though UnityEvent objects are cleared out by Unity, this is kept as a safety net against memory leaks
        /// </summary>
        private void OnDestroy() 
        {
            // Only the combined events are cleared here. Per-button and touch-specific listeners
            // are left to Unity.
            enter.OnEnter.RemoveAllListeners();

            focus.OnFocus.RemoveAllListeners();
            focus.OnUnfocus.RemoveAllListeners();

            exit.OnExit.RemoveAllListeners();

            down.OnDown.RemoveAllListeners();

            hold.OnHold.RemoveAllListeners();

            drag.OnDragStart.RemoveAllListeners();
            drag.OnDrag.RemoveAllListeners();
            drag.OnDragEnter.RemoveAllListeners();
            drag.OnDragExit.RemoveAllListeners();
            drag.OnDragPause.RemoveAllListeners();
            drag.OnDragResume.RemoveAllListeners();
            drag.OnDragEnd.RemoveAllListeners();

            up.OnUp.RemoveAllListeners();

            click.OnClick.RemoveAllListeners();

            select.OnSelect.RemoveAllListeners();
            select.OnUnselect.RemoveAllListeners();
        }
        
        /// <summary>
        /// Called when the pointer enters the bounds of our image component
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            // A negative pointerId is a mouse pointer. If a mouse enter arrives after a touch
            // release, it is treated as the emulated pointer leaving: exit runs, the flag clears
            // and no enter events fire.
            if (eventData.pointerId < 0 && wasTouched)
            {
                OnPointerExit(eventData);
                wasTouched = false;
                return;
            }
            
            if (!ValidatePointerEvent(eventData))
                return;
            
            // Hover tracking adds each distinct PointerEventData once and starts its duration at
            // zero, even when another pointer is already hovering.
            if (hover.TrackHovers)
            {
                if (!hover.HoverPointerEventData.Contains(eventData))
                {
                    hover.HoverPointerEventData.Add(eventData);
                    hover.HoverDurations.Add(0);
                }
            }
            
            // Enter, focus and drag-enter fire only on the first pointer to arrive. Later pointers
            // are only added to hover tracking.
            if (isHovering)
                return;
            
            isHovering = true;
            
            OnPointerFocus(eventData);

            // During a drag, a re-entry raises only OnDragEnter. The plain, mouse and touch enter
            // events are skipped.
            if (isDragging)
            {
                drag.OnDragEnter.Invoke(eventData);
                return;
            }

            enter.OnEnter.Invoke(eventData);
            
            if (eventData != null)
            {
                if (eventData.pointerId < 0)
                {
                    enter.OnMouseEnter.Invoke(eventData);
                    return;
                }

                if (eventData.pointerId >= 0)
                    enter.OnTouchEnter.Invoke(eventData);
            }
        }
        
        /// <summary>
        /// Called when the pointer exits the bounds of our image component
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            // Tracked entries are removed by the list index that matches the event object, so both
            // lists shrink together. Exit does this before the isHovering check and without
            // validation, so it still happens when disabled.
            if (hold.TrackHolds)
            {
                if (hold.HoldPointerEventData.Contains(eventData))
                {
                    int index = hold.HoldPointerEventData.IndexOf(eventData);
                    hold.HoldPointerEventData.RemoveAt(index);
                    hold.HoldDurations.RemoveAt(index);
                }
            }

            if (hover.TrackHovers)
            {
                if (hover.HoverPointerEventData.Contains(eventData))
                {
                    int index = hover.HoverPointerEventData.IndexOf(eventData);
                    hover.HoverPointerEventData.RemoveAt(index);
                    hover.HoverDurations.RemoveAt(index);
                }
            }

            // Any exit after the first one clears isHovering even if other pointers are still
            // tracked as hovering.
            if (!isHovering)
                return;
            
            isHovering = false;

            if (isDragging)
            {
                drag.OnDragExit.Invoke(eventData);
            }
            else
            {
                exit.OnExit.Invoke(eventData);

                if (eventData != null)
                {
                    if (eventData.pointerId < 0)
                        exit.OnMouseExit.Invoke(eventData);

                    else if (eventData.pointerId >= 0)
                        exit.OnTouchExit.Invoke(eventData);
                }
            }

            // Unfocus after exit only succeeds when not selected. A pointer that left mid-press
            // stays focused until release.
            OnPointerUnfocus(eventData);
        }

        /// <summary>
        /// Called when the pointer is first pressed down 
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!ValidatePointerEvent(eventData))
                return;
            
            if (hold.TrackHolds)
            {
                if (!hold.HoldPointerEventData.Contains(eventData))
                {
                    hold.HoldPointerEventData.Add(eventData);
                    hold.HoldDurations.Add(0);
                }
            }

            // Only the first press raises select and down. Further pointers only get hold tracking
            // entries.
            if (isDown)
                return;
            
            isDown = true;
            
            OnPointerSelect(eventData);

            down.OnDown.Invoke(eventData);

            if (eventData != null)
            {
                // In Unity's event system, -1, -2 and -3 are the left, right and middle mouse
                // buttons, and non-negative ids are touches. Each mouse press fires both the
                // general mouse event and its button event.
                if (eventData.pointerId == -3)
                {
                    down.OnMouseDown.Invoke(eventData);
                    down.OnMiddleMouseDown.Invoke(eventData);
                    return;
                }

                if (eventData.pointerId == -2)
                {
                    down.OnMouseDown.Invoke(eventData);
                    down.OnRightMouseDown.Invoke(eventData);
                    return;
                }

                if (eventData.pointerId == -1)
                {
                    down.OnMouseDown.Invoke(eventData);
                    down.OnLeftMouseDown.Invoke(eventData);
                    return;
                }

                if (eventData.pointerId >= 0)
                    down.OnTouchDown.Invoke(eventData);
            }
        }
        
        /// <summary>
        /// Called when the pointer first starts draging 
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            /// Passthrough drag events
            if (drag.PassDragEventsToParent)
            {
                // GetComponentInParent starts at the parent, so this handler is never picked up.
                // The handlers are cached here and reused by OnDrag and OnEndDrag.
                if (transform.parent != null)
                {
                    parentHandlers.beginDrag = transform.parent.GetComponentInParent<IBeginDragHandler>();
                    parentHandlers.drag = transform.parent.GetComponentInParent<IDragHandler>();
                    parentHandlers.endDrag = transform.parent.GetComponentInParent<IEndDragHandler>();

                    // Handlers are forwarded before validation, so parents and the passthrough
                    // object receive begin, drag and end even when this component rejects the
                    // event.
                    if (parentHandlers.beginDrag != null)
                        parentHandlers.beginDrag.OnBeginDrag(eventData);
                }
            }

            if (drag.DragPassthrough != null)
            {
                IBeginDragHandler passThroughBeginDrag = drag.DragPassthrough.GetComponent<IBeginDragHandler>();

                if (passThroughBeginDrag != null)
                    passThroughBeginDrag.OnBeginDrag(eventData);
            }

            if (!ValidatePointerEvent(eventData))
                return;
            
            // A drag only starts when this element was pressed and the pointer is still over it. A
            // second begin during a drag is ignored.
            if (!isDown || !isHovering || isDragging)
                return;

            isDragging = true;
            // The drag start position is stored so the first delta is measured from where the drag
            // began.
            dragPosition = eventData.position;

            if (click.DisableOnDrag)
                clickDisabled = true;
            
            drag.OnDragStart.Invoke(eventData);
        }

        /// <summary>
        /// Called as the pointer is dragging. The MonoBehavior must be selected for this event to work. 
        /// Use PointerEventData.dragging to know if the pointer is still dragging.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            /// If we're not dragging, return
            if (!isDragging)
                return;
            
            /// If drag events was called, we ARE actively dragging and not paused
            isActivelyDragging = true;

            /// Passthrough drag events
            if (drag.PassDragEventsToParent)
                if (parentHandlers.drag != null)
                    parentHandlers.drag.OnDrag(eventData);
            
            if (drag.DragPassthrough != null)
            {
                IDragHandler passThroughBeginDrag = drag.DragPassthrough.GetComponent<IDragHandler>();

                if (passThroughBeginDrag != null)
                    passThroughBeginDrag.OnDrag(eventData);
            }
            
            #region calc drag delta
            // The delta is measured from the previous drag event. For example, moving from
            // (100,50) to (104,47) gives (4,-3).
            dragDelta = eventData.position - dragPosition;
            dragPosition = eventData.position;
            #endregion
            
            drag.OnDrag.Invoke(eventData, dragDelta);
        }
        
        /// <summary>
        /// Called when the pointer is released 
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            // A touch release sets wasTouched before validation, so even a rejected touch still
            // arms the touch-then-mouse check in OnPointerEnter.
            if (eventData.pointerId >= 0)
                wasTouched = true;

            // A rejected release keeps isDown set, so a later accepted release still finishes the
            // press.
            if (!ValidatePointerEvent(eventData))
                return;

            if (hold.TrackHolds)
            {
                if (hold.HoldPointerEventData.Contains(eventData))
                {
                    int index = hold.HoldPointerEventData.IndexOf(eventData);
                    hold.HoldPointerEventData.RemoveAt(index);
                    hold.HoldDurations.RemoveAt(index);
                }
            }

            if (!isDown)
                return;
            
            isDown = false;

            /// If the OnPointerUp callback doesn't require the pointer to be over our element (or if it does and we're hovering)
            if (!up.CallOnlyIfOver || (up.CallOnlyIfOver && isHovering))
            {
                up.OnUp.Invoke(eventData);

                if (eventData != null)
                {
                    if (eventData.pointerId == -3)
                    {
                        up.OnMouseUp.Invoke(eventData);
                        up.OnMiddleMouseUp.Invoke(eventData);
                    }
                    else if (eventData.pointerId == -2)
                    {
                        up.OnMouseUp.Invoke(eventData);
                        up.OnRightMouseUp.Invoke(eventData);
                    }
                    else if (eventData.pointerId == -1)
                    {
                        up.OnMouseUp.Invoke(eventData);
                        up.OnLeftMouseUp.Invoke(eventData);
                    }
                    else if (eventData.pointerId >= 0)
                        up.OnTouchUp.Invoke(eventData);
                }
            }

            // Click, drag end and unselect all run after isDown has been cleared. Click still
            // passes its guard while hovering, but when the pointer has left, isHovering and
            // isDown are both false and the click is skipped.
            OnPointerClick(eventData);
            // OnEndDrag is only raised from here and from OnDisable, so a drag ends on release
            // even if the pointer moved off this element.
            OnEndDrag(eventData);
            OnPointerUnselect(eventData);
        }
        
        /// <summary>
        /// Determine if the pointer event is valid or not, it's not if we're disabled or if the element has been disabled or if child events are being ignored
        /// </summary>
        private bool ValidatePointerEvent(PointerEventData eventData)
        {
            /// If we've been disabled
            if (!enabled)
                return false;
            
            /// If we are supposed to ignore disabled selectables and a selectable is present
            if (Selectable != null && ignoreDisableSelectables)
            {
                // The Selectable getter has just cached the component, so the field is non-null
                // here.
                if (!selectable.IsInteractable() || !selectable.enabled)
                    return false;
            }
            
            /// If we are supposed to only track the top most object in the stack and the pointer's raycast didn't hit our object
            if (eventData != null && ignoreChildEvents && EventSystem.current != null)
            {
                // With ignoreChildEvents set, events whose raycast hit a child rather than this
                // object are rejected.
                if (eventData.pointerCurrentRaycast.gameObject != gameObject)
                    return false;
            }

            /// If all is well, we're a valid pointer event
            return true;
        }

        private void OnPointerFocus(PointerEventData eventData)
        {
            if (isFocused)
                return;
            
            isFocused = true;
            
            focus.OnFocus.Invoke(eventData);

            if (eventData != null)
            {
                if (eventData.pointerId < 0)
                {
                    focus.OnMouseFocus.Invoke(eventData);
                    return;
                }
                
                if (eventData.pointerId >= 0)
                    focus.OnTouchFocus.Invoke(eventData);
            }
        }
        /// <summary>
        /// Unfocus needs the pointer to be neither over the element nor selected. Leaving while
        /// still pressed keeps focus until OnPointerUnselect runs on release.
        /// </summary>
        private void OnPointerUnfocus(PointerEventData eventData)
        {
            if (!isFocused)
                return;
            // Focus survives while selected or while the pointer is still over the element.
            if (isSelected)
                return;
            if (isHovering)
                return;
            
            isFocused = false;
            
            focus.OnUnfocus.Invoke(eventData);
        }

        private void OnPointerSelect(PointerEventData eventData)
        {
            if (isSelected)
                return;
            
            OnPointerFocus(eventData);
            
            isSelected = true;
            
            select.OnSelect.Invoke(eventData);

            if (eventData != null)
            {
                if (eventData.pointerId == -3)
                {
                    select.OnMouseSelect.Invoke(eventData);
                    select.OnMiddleMouseSelect.Invoke(eventData);
                    return;
                }

                if (eventData.pointerId == -2)
                {
                    select.OnMouseSelect.Invoke(eventData);
                    select.OnRightMouseSelect.Invoke(eventData);
                    return;
                }
                
                if (eventData.pointerId == -1)
                {
                    select.OnMouseSelect.Invoke(eventData);
                    select.OnLeftMouseSelect.Invoke(eventData);
                    return;
                }

                if (eventData.pointerId >= 0)
                    select.OnTouchSelect.Invoke(eventData);
            }
        }
        private void OnPointerUnselect(PointerEventData eventData)
        {
            if (!isSelected)
                return;

            // Selection is only cleared while focused. After OnDisable has unfocused,
            // OnPointerUnselect returns early unless isFocused is still set.
            if (!isFocused)
                return;
            
            isSelected = false;
            
            select.OnUnselect.Invoke(eventData);
            
            // Unfocus is tried again here because an earlier exit during a press was blocked by
            // isSelected.
            OnPointerUnfocus(eventData);
        }

        private void OnPointerDragPause()
        {
            if (dragPaused)
                return;

            dragPaused = true;
            
            drag.OnDragPause.Invoke();
        }
        /// <summary>
        /// OnDragResume fires only after a pause. Repeated calls do nothing until the next pause.
        /// </summary>
        private void OnPointerDragResume()
        {
            if (!dragPaused)
                return;

            dragPaused = false;
            
            drag.OnDragResume.Invoke();
        }

        /// <summary>
        /// Forwarding happens even when no drag is active, so every release also sends OnEndDrag to
        /// cached parent handlers and the passthrough.
        /// </summary>
        private void OnEndDrag(PointerEventData eventData)
        {
            if (drag.PassDragEventsToParent)
                if (parentHandlers.endDrag != null)
                    parentHandlers.endDrag.OnEndDrag(eventData);
            
            if (drag.DragPassthrough != null)
            {
                IEndDragHandler passThroughEndDrag = drag.DragPassthrough.GetComponent<IEndDragHandler>();

                if (passThroughEndDrag != null)
                    passThroughEndDrag.OnEndDrag(eventData);
            }

            if (!isDragging)
                return;
            
            isDragging = false;
            
            // Ending a drag lifts the drag click block. OnPointerUp calls OnPointerClick before
            // OnEndDrag, so the blocked click has already been consumed.
            if (click.DisableOnDrag)
                clickDisabled = false;
            
            drag.OnDragEnd.Invoke(eventData);
        }

        /// <summary>
        /// Called when the pointer down and up events have both been invoked on the same object 
        /// </summary>
        private void OnPointerClick(PointerEventData eventData)
        {
            // The click is skipped only when neither hovering nor down. Because OnPointerUp clears
            // isDown first, a release off the element raises no click.
            if (!isHovering && !isDown)
                return;
            
            // A disabled click is consumed once. eligibleForClick is cleared so the event system
            // raises no click of its own, and the flag resets so the next press can click again.
            if (clickDisabled)
            {
                if (eventData != null)
                    eventData.eligibleForClick = false;

                clickDisabled = false;
                return;
            }
            
            click.OnClick.Invoke(eventData);

            if (eventData != null)
            {
                if (eventData.pointerId == -3)
                {
                    click.OnMouseClick.Invoke(eventData);
                    click.OnMiddleMouseClick.Invoke(eventData);
                    return;
                }

                if (eventData.pointerId == -2)
                {
                    click.OnMouseClick.Invoke(eventData);
                    click.OnRightMouseClick.Invoke(eventData);
                    return;
                }

                if (eventData.pointerId == -1)
                {
                    click.OnMouseClick.Invoke(eventData);
                    click.OnLeftMouseClick.Invoke(eventData);
                    return;
                }

                if (eventData.pointerId >= 0)
                    click.OnTouchClick.Invoke(eventData);
            }
        }
        #endregion

        /// <summary>
        /// Drag handlers found on ancestors when a drag begins, reused for the rest of that drag.
        /// </summary>
        private class ParentHandlers
        {
            public IBeginDragHandler beginDrag;
            public IDragHandler drag;
            public IEndDragHandler endDrag;
        }
        private readonly ParentHandlers parentHandlers = new ParentHandlers();
    }
}
