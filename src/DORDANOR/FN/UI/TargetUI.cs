/*
 * Renders a zoomable, pannable target view that shows a live aim point, a marker for each drawn
 * shot, a group centre of gravity (COG), a coloured shot trace and a hold box. Session viewer
 * events subscribed in OnAddListeners drive the state. Adding or removing shots updates a
 * dictionary of pooled hit markers and a running sum of their positions. Selection events change
 * which markers are visible and recompute the COG and trace, and training frames move the aim
 * point. Content sits under positionContainer, which holds the pan offset, and zoomContainer,
 * which holds the scale. Zoom shrinks markers by the inverse zoom so they keep a constant
 * on-screen size, then calls BoundsCheck, which snaps the pan back when the content leaves a
 * padded viewport. ZoomCoroutine waits until end of frame before it measures the content and fits
 * it to the view.
 */
using Assets.Source.GameObjects;
using Assets.Source.GameObjects.Hardware;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.ObjectPooling;
using DORDANOR.Utilities.Singletons;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
    /// <summary>
    /// Takes pointer enter, exit, down, up, drag and end-drag events from the EventSystem, so one
    /// pointer can pan and a second can pinch-zoom; the scroll wheel and right-click are polled in
    /// Update.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class TargetUI : SessionViewerComponent, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        #region Variables
        #region Variables - Targets
        [SerializeField]
        [Header("TARGETS")]
        private SilhouetteTargetUI silhouetteTarget = default;
        [SerializeField]
        private RingTargetUI ringTarget = default;
        [SerializeField]
        private int ringTargetRingWidth = 3;
        [SerializeField]
        [Header("SHOT TRACE")]
        private ShotTraceUI shotTrace = default;
        [SerializeField]
        private int shotTraceWidth = 10;
        [SerializeField]
        private Color sightingSegmentColor = Color.white;
        [SerializeField]
        private Color aimSegmentColor = Color.white;
        [SerializeField]
        private Color triggerPullSegmentColor = Color.white;
        [SerializeField]
        private Color followThroughSegmentColor = Color.white;
        [SerializeField]
        [Header("AIM POINT")]
        private RectTransform aimPoint = default;
        /// <summary>
        /// Lerp rate per second for the aim point. It is multiplied by Time.deltaTime, so at 30 and
        /// 60 fps each frame closes half of the remaining distance.
        /// </summary>
        [SerializeField]
        private static float aimPointSmoothing = 30f;
        /// <summary>
        /// Aim point width and height in screen-scaled units; Zoom divides this by the current
        /// zoom.
        /// </summary>
        [SerializeField]
        private int aimPointSize = 50;
        [SerializeField]
        private RectTransform aimPointOffscreenContainer = default;
        [SerializeField]
        private RectTransform aimPointOffscreenOffset = default;
        /// <summary>
        /// Inset from the shorter half-side of the bounds rect at which the offscreen indicator
        /// sits (see UpdateAimPointOffscreenOffset).
        /// </summary>
        [SerializeField]
        private float aimPointOffscreenPadding = 50f;
        [SerializeField]
        [Header("HOLD BOX")]
        private RectTransform aimAverage = default;
        [SerializeField]
        private int aimAverageSize = 40;
        [SerializeField]
        private RectTransform holdBox = default;
        [SerializeField]
        private RectTransform holdBoxTopBorder = default;
        [SerializeField]
        private RectTransform holdBoxBottomBorder = default;
        [SerializeField]
        private RectTransform holdBoxLeftBorder = default;
        [SerializeField]
        private RectTransform holdBoxRightBorder = default;
        /// <summary>
        /// Border thickness before inverse-zoom scaling; Zoom applies it to one axis of each border
        /// and leaves the other axis at 0.
        /// </summary>
        [SerializeField]
        private int holdBoxBorderWidth = 2;
        [SerializeField]
        [Header("HITS")]
        private RectTransform selectedHit = default;
        [SerializeField]
        private RectTransform selectedHitReticle = default;
        [SerializeField]
        private int selectedHitReticleSize = 128;
        [SerializeField]
        private ObjectPoolPreset previousHitPoolPreset = default;
        [SerializeField]
        private Transform previousHitContainer = default;
        /// <summary>
        /// Hit marker size before inverse-zoom scaling; used for the selected hit and for every
        /// pooled marker.
        /// </summary>
        [SerializeField]
        private int hitSize = 18;
        [SerializeField]
        [Header("GROUP COG")]
        private RectTransform groupCOG = default;
        [SerializeField]
        private int groupCOGSize = 50;
        [SerializeField]
        [Header("CONTAINERS")]
        private RectTransform boundsContainer = default;
        [SerializeField]
        private RectTransform positionContainer = default;
        [SerializeField]
        private RectTransform zoomContainer = default;
        #endregion

        /// <summary>
        /// Set in Initialize when a matching target UI was initialized; ZoomExtents does nothing
        /// while both flags are false.
        /// </summary>
        private bool hasSilhouetteTarget = false;
        private bool hasRingTarget = false;
        /// <summary>
        /// Rect used for viewport, zoom and drag calculations. It is boundsContainer when assigned,
        /// otherwise this object's own RectTransform, which is fetched lazily and cached.
        /// </summary>
        private RectTransform BoundsRectTransform
        {
            get
            {
                // If the transform for where you want the component clamped to is unassigned, just use the root rect transform
                if (boundsContainer != null)
                {
                    return boundsContainer;
                }

                if (rectTransform == null)
                {
                    rectTransform = GetComponent<RectTransform>();
                }
                return rectTransform;
            }
        }
        private RectTransform rectTransform = default;
        /// <summary>
        /// Maps each drawn shot to its pooled marker. Its Count is the divisor for the session COG,
        /// so it must stay in step with sessionHitsPositionTotal.
        /// </summary>
        private Dictionary<Shot, PreviousHitUI> previousHits = new Dictionary<Shot, PreviousHitUI>();
        /// <summary>
        /// Pool resolved from the preset on first use. It stays null while no preset is assigned,
        /// and DrawPreviousHit then draws nothing.
        /// </summary>
        private ObjectPool PreviousHitPool
        {
            get
            {
                if (previousHitPool == null && previousHitPoolPreset != null)
                {
                    previousHitPool = ScriptableObjectSingleton<ObjectPoolManager>.Instance.GetObjectPoolFromPreset(previousHitPoolPreset);
                }
                return previousHitPool;
            }
        }
        private ObjectPool previousHitPool = null;
        /// <summary>
        /// Sum of the scaled hit positions of the shots in previousHits. AddShot and RemoveShot
        /// change it and OnReset zeroes it; selection changes never touch it.
        /// </summary>
        private Vector2 sessionHitsPositionTotal = Vector2.zero;
        /// <summary>
        /// Per-instance copy of the trace material, so writes to _Reveal, _Width and _StrokeWidth
        /// affect only this view.
        /// </summary>
        private Material shotTraceMaterial = default;
        /// <summary>
        /// Filled by DrawShotTrace and read by DrawHoldBox, so the trace must be drawn before the
        /// hold box.
        /// </summary>
        private List<Vector3> aimHoldPoints = new List<Vector3>();
        #endregion

        #region Variables - Drag-and-Zoom
        [SerializeField]
        [Header("PANNING")]
        private float dragDecelerationRate = 0.005f;
        /// <summary>
        /// Seconds that the eased zoom-to-extents takes; at 0 or less the easing loop is skipped
        /// and the view snaps.
        /// </summary>
        [SerializeField]
        private float positionChangeDuration = 0.75f;
        /// <summary>
        /// Starts at 100, but Zoom clamps it to [minZoom, maxZoom], so the first Zoom call in
        /// OnInitialized gives 50.
        /// </summary>
        private float currentZoom = 100f;
        private float currentInverseZoom = 0.01f;
        /// <summary>
        /// Replaced in ZoomCoroutine with 90% of the fit-to-extents scale (at zoomStep 0.1), so
        /// zooming out stops just past the full view.
        /// </summary>
        private float minZoom = 5f;
        /// <summary>
        /// Replaced in Initialize with 3000 divided by the target's size.
        /// </summary>
        private float maxZoom = 50f;
        [SerializeField]
        [Header("ZOOMING")]
        private float zoomStep = 0.1f;
        /// <summary>
        /// Content bounds in positionContainer local space, measured in ZoomCoroutine. Panning
        /// doesn't change them because they are local to the container that moves.
        /// </summary>
        private Bounds bounds;
        /// <summary>
        /// The viewport's corners expressed in positionContainer local space; rebuilt by
        /// CalculateViewportBounds.
        /// </summary>
        private Bounds viewportBounds;
        /// <summary>
        /// The viewport inset by 100 screen pixels per side, in the same space. BoundsCheck
        /// requires the content to overlap it.
        /// </summary>
        private Bounds dragBounds;
        #endregion

        #region Variables - Panning
        /// <summary>
        /// Pointer ids, with -1 meaning free. pointer1 pans; pointer2 exists only during a
        /// two-finger pinch.
        /// </summary>
        private int pointer1 = -1;
        private int pointer2 = -1;
        /// <summary>
        /// Seeded when the second pointer goes down, so the first pinch delta is measured from that
        /// spread and not from 0.
        /// </summary>
        private float previousDistanceBetweenPointers = -1f;
        private Vector2 pointer1Position = default;
        private Vector2 pointer2Position = default;
        private Vector2 pinchPosition = default;
        private float distanceBetweenPointers = 0f;
        private float pinchDelta = 0f;
        /// <summary>
        /// World-space point under pointer1 at the last drag or press event; each drag delta is
        /// measured from it.
        /// </summary>
        private Vector3 lastDragPosition = Vector3.zero;
        /// <summary>
        /// World-space movement of the last drag event, reused as the starting speed of the inertia
        /// coroutine.
        /// </summary>
        private Vector3 dragVelocity = Vector3.zero;
        #endregion

        #region Variables - States
        private bool isHovering = false;
        #endregion

        #region Variables - Misc.
        private float shotTraceWidthScaler = 1f;
        #endregion

        #region Variables - Coroutines
        /// <summary>
        /// Coroutine handles, passed by ref to CoroutineManager, so OnClosed and OnReset can stop a
        /// running zoom or inertia animation.
        /// </summary>
        private IEnumerator zoomCoroutine = null;
        private IEnumerator dragInertiaCoroutine = null;
        #endregion

        #region Unity
        /// <summary>
        /// Input is polled only while the pointer is over this UI. The mouse is converted with a
        /// null camera, as for a screen-space overlay canvas.
        /// </summary>
        private void Update()
        {
            if (isHovering)
            {
                float scroll = Input.GetAxis("Mouse ScrollWheel");
                // Handle zooming via mouse-scrolling, if we're in front of the Target UI
                if (Mathf.Abs(scroll) > 0.01f)
                {
                    Vector2 zoomPosition;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(BoundsRectTransform, Input.mousePosition, null, out zoomPosition);
                    ZoomAtPosition(zoomPosition, scroll);
                }

                // Handle Zoom Extents via right-click, if we're in front of the Target UI
                if (Input.GetMouseButtonUp(1))
                {
                    ZoomExtents();
                }
            }
        }
        #endregion

        #region Functions - UI Events
        public void OnPointerEnter(PointerEventData eventData)
        {
            isHovering = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isHovering = false;
        }

        /// <summary>
        /// The first press becomes the panning pointer and records its world point for drag deltas.
        /// The second becomes the pinch pointer. Any further pointers are ignored until one of
        /// these lifts.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (pointer1 == -1)
            {
                pointer1 = eventData.pointerId;
                pointer1Position = eventData.position;
                RectTransformUtility.ScreenPointToWorldPointInRectangle(BoundsRectTransform, eventData.position, eventData.pressEventCamera, out lastDragPosition);
            }
            else if (pointer2 == -1)
            {
                pointer2 = eventData.pointerId;
                pointer2Position = eventData.position;

                distanceBetweenPointers = Vector2.Distance(pointer1Position, pointer2Position);
                previousDistanceBetweenPointers = distanceBetweenPointers;
            }
        }

        /// <summary>
        /// Freeing pointer1 while pointer2 is still down promotes pointer2. Its world point is
        /// re-sampled so the next drag delta starts from where that finger is and doesn't jump.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (pointer1 == eventData.pointerId)
            {
                pointer1 = -1;

                // If the second pointer is still pressed, make it the first pointer so that we can properly stop dragging
                if (pointer2 != -1)
                {
                    pointer1 = pointer2;
                    pointer1Position = pointer2Position;
                    // pressEventCamera here comes from the lifted pointer's event, while the
                    // position converted is the remaining pointer's.
                    RectTransformUtility.ScreenPointToWorldPointInRectangle(BoundsRectTransform, pointer2Position, eventData.pressEventCamera, out lastDragPosition);
                    pointer2 = -1;
                }
            }
            if (pointer2 == eventData.pointerId)
            {
                pointer2 = -1;
            }
        }

        /// <summary>
        /// Drag events from pointer1 compute the pan delta and, with a single pointer, apply it.
        /// Drag events from pointer2 turn the change in finger spread into a zoom around the
        /// midpoint of the two fingers.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            // If the dragging event is for the first pointer, figure out the delta we need to move position container by
            if (pointer1 == eventData.pointerId)
            {
                pointer1Position = eventData.position;
                Vector3 currentDragPosition = Vector3.zero;

                // Get the current position of the dragging pointer
                RectTransformUtility.ScreenPointToWorldPointInRectangle(BoundsRectTransform, pointer1Position, eventData.pressEventCamera, out currentDragPosition);
                // Calculates a delta position from the last pointer position to the current one
                dragVelocity = currentDragPosition - lastDragPosition;

                // If there is only one pointer down, move the position container by the delta
                if (pointer2 == -1)
                {
                    positionContainer.position += dragVelocity;
                    // Checks if position container is still in the viewport, if not then reset dragVelocity
                    if (!BoundsCheck())
                    {
                        dragVelocity = Vector3.zero;
                    }
                }

                lastDragPosition = currentDragPosition;
            }
            // If the dragging event is for the second pointer, handle pinch-to-zoom
            if (pointer2 == eventData.pointerId && pointer1 != -1)
            {
                pointer2Position = eventData.position;

                // Midpoint of the two fingers in screen pixels, used as the zoom centre.
                pinchPosition = pointer1Position + (pointer2Position - pointer1Position) / 2f;

                distanceBetweenPointers = Vector2.Distance(pointer1Position, pointer2Position);
                // Spread change in pixels times 0.0025 gives the zoom fraction; fingers moving 40
                // px further apart give 0.1, a 10% larger scale.
                pinchDelta = (distanceBetweenPointers - previousDistanceBetweenPointers) * 0.0025f;
                previousDistanceBetweenPointers = distanceBetweenPointers;

                Vector2 zoomPosition;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(BoundsRectTransform, pinchPosition, null, out zoomPosition);
                ZoomAtPosition(zoomPosition, pinchDelta);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Drifts the view with the last drag velocity after release, decaying each frame (see
            // DragInertiaCoroutine).
            CoroutineManager.Instance.StartCoroutine(ref dragInertiaCoroutine, DragInertiaCoroutine());
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Sizes the markers, hides the shot-dependent UI and gives the trace its own material with
        /// _Reveal at 1, so a trace shows fully until playback sets it. It then resets, calls
        /// Open(false) and applies the starting zoom, which also rescales the markers just sized.
        /// </summary>
        protected override void OnInitialized()
        {
            // Size the Aim Point and Average UI based on parameters
            if (aimPoint != null)
            {
                aimPoint.sizeDelta = new Vector2(aimPointSize, aimPointSize);
            }
            if (aimAverage != null)
            {
                aimAverage.sizeDelta = new Vector2(aimAverageSize, aimAverageSize);
            }

            // Resize the offset for the Aim Point Offscreen UI
            UpdateAimPointOffscreenOffset();

            // Make sure Shot-dependent UI is hidden until a Shot is ready to be viewed
            if (aimPoint != null)
            {
                aimPoint.gameObject.SetActive(false);
            }
            if (aimPointOffscreenContainer != null)
            {
                aimPointOffscreenContainer.gameObject.SetActive(false);
            }

            if (shotTrace != null)
            {
                shotTrace.SetWidth(shotTraceWidth);
                shotTraceMaterial = new Material(shotTrace.material);
                shotTraceMaterial.SetFloat("_Reveal", 1);
                shotTrace.material = shotTraceMaterial;
            }
            // Size the Selected Hit and Average UI based on parameters
            if (selectedHit != null)
            {
                selectedHit.sizeDelta = new Vector2(hitSize, hitSize);
            }
            if (selectedHitReticle != null)
            {
                selectedHitReticle.sizeDelta = new Vector2(selectedHitReticleSize, selectedHitReticleSize);
            }
            if (groupCOG != null)
            {
                groupCOG.sizeDelta = new Vector2(groupCOGSize, groupCOGSize);
            }

            Reset();
            Open(false);
            Zoom(currentZoom);
        }

        protected override void OnReset()
        {
            // A plain reset also clears the targets, unlike a session restart.
            OnReset(false);
        }

        /// <summary>
        /// Viewport bounds and the offscreen offset depend on the rect size, so both are rebuilt on
        /// any size change. A refit happens only for real resizes; OnOpened already refits when
        /// opening.
        /// </summary>
        protected override void OnRectTransformChanged(bool calledFromOpen, bool calledFromOnEnable)
        {
            CalculateViewportBounds();
            UpdateAimPointOffscreenOffset();

            if (!calledFromOpen && !calledFromOnEnable)
            {
                ZoomExtents();
            }
        }

        protected override void OnOpened(bool calledFromOnEnable)
        {
            // Fits the view without easing when the view opens.
            ZoomExtents(false);
        }

        /// <summary>
        /// Stops any running zoom or inertia animation so it can't keep moving the containers while
        /// closed.
        /// </summary>
        protected override void OnClosed(bool calledFromOnEnable)
        {
            CoroutineManager.Instance.StopCoroutine(ref zoomCoroutine);
            CoroutineManager.Instance.StopCoroutine(ref dragInertiaCoroutine);
        }

        /// <summary>
        /// Each handler added here must also be removed in OnRemoveListeners, or the viewer keeps
        /// calling into this object.
        /// </summary>
        protected override void OnAddListeners()
        {
            sessionViewer.OnSessionViewerReset += Reset;
            sessionViewer.OnSessionInitialized += OnSessionInitialized;
            sessionViewer.OnSessionRestarted += OnSessionRestarted;
            sessionViewer.OnTrainingFrameUpdated += OnTrainingFrameUpdated;
            sessionViewer.OnShotAdded += OnShotAdded;
            sessionViewer.OnShotRemoved += OnShotRemoved;
            sessionViewer.OnShotSelected += OnShotSelected;
            sessionViewer.OnShotUnselected += OnShotUnselected;
            sessionViewer.OnShotPlaybackChanged += OnShotPlaybackChanged;
            sessionViewer.OnDeviceCommunicationModeChange += OnDeviceCommunicationModeChange;
        }

        protected override void OnRemoveListeners()
        {
            sessionViewer.OnSessionViewerReset -= Reset;
            sessionViewer.OnSessionInitialized -= OnSessionInitialized;
            sessionViewer.OnSessionRestarted -= OnSessionRestarted;
            sessionViewer.OnTrainingFrameUpdated -= OnTrainingFrameUpdated;
            sessionViewer.OnShotAdded -= OnShotAdded;
            sessionViewer.OnShotRemoved -= OnShotRemoved;
            sessionViewer.OnShotSelected -= OnShotSelected;
            sessionViewer.OnShotUnselected -= OnShotUnselected;
            sessionViewer.OnShotPlaybackChanged -= OnShotPlaybackChanged;
            sessionViewer.OnDeviceCommunicationModeChange -= OnDeviceCommunicationModeChange;
        }

        /// <summary>
        /// A new session rebuilds the targets from the current shooter and fits the view.
        /// </summary>
        protected override void OnSessionInitialized(Session session)
        {
            base.OnSessionInitialized(session);
            Initialize();
        }

        protected override void OnSessionRestarted()
        {
            base.OnSessionRestarted();
            // A restart clears hits, trace and hold box but keeps the targets, then refits the
            // view.
            OnReset(true);
        }

        /// <summary>
        /// Moves the aim point to the frame's position scaled by 1/25.4. It hides the aim point on
        /// a null or flagged frame, and shows a rotating offscreen indicator when the point is
        /// outside the viewport or only the measure flag is set.
        /// </summary>
        protected override void OnTrainingFrameUpdated(TrainingFrame frame)
        {
            base.OnTrainingFrameUpdated(frame);
            if (frame == null)
            {
                if (aimPoint != null)
                {
                    aimPoint.gameObject.SetActive(false);
                }
                if (aimPointOffscreenContainer != null)
                {
                    aimPointOffscreenContainer.gameObject.SetActive(false);
                }

                return;
            }

            float x = (float)frame.PositionX / 25.4f;
            float y = (float)frame.PositionY / 25.4f;

            // Any of these four flags hides both the aim point and the indicator. MeasureError
            // alone hides the aim point but still shows the indicator.
            bool isHidden = (frame.LowSignal == 1 || frame.HighSignal == 1 || frame.AngleError == 1 || frame.FSIError == 1);

            if (isHidden || frame.MeasureError == 1)
            {
                if (aimPoint != null)
                {
                    aimPoint.gameObject.SetActive(false);
                }
                if (aimPointOffscreenContainer != null)
                {
                    aimPointOffscreenContainer.gameObject.SetActive(!isHidden);
                    // The frame position is converted to world space through the aim point's
                    // parent when there is one. Otherwise the raw values are used as a world
                    // position.
                    Vector3 offscreenTarget = (aimPoint != null && aimPoint.parent != null) ? aimPoint.parent.TransformPoint(new Vector3(x, y, 0)) : new Vector3(x, y);
                    // LookRotation with forward fixed on Z turns the container so its up axis
                    // points from it toward the target position.
                    aimPointOffscreenContainer.rotation = Quaternion.LookRotation(Vector3.forward, offscreenTarget - aimPointOffscreenContainer.position);
                }
            }
            else if (aimPoint != null)
            {
                // When the aim point was hidden, it is placed directly on the new position first,
                // so it doesn't glide in from a stale spot.
                if (!aimPoint.gameObject.activeSelf)
                {
                    aimPoint.localPosition = new Vector3(x, y, 0);
                }
                aimPoint.gameObject.SetActive(true);
                aimPoint.localPosition = Vector3.Lerp(aimPoint.localPosition, new Vector3(x, y, 0), aimPointSmoothing * Time.deltaTime);
                if (aimPointOffscreenContainer != null)
                {
                    // viewportBounds is in positionContainer local space and is compared against
                    // the aim point's local position.
                    if (!viewportBounds.Contains(aimPoint.localPosition))
                    {
                        aimPointOffscreenContainer.gameObject.SetActive(true);
                        aimPointOffscreenContainer.rotation = Quaternion.LookRotation(Vector3.forward, aimPoint.position - aimPointOffscreenContainer.position);
                    }
                    else
                    {
                        aimPointOffscreenContainer.gameObject.SetActive(false);
                    }
                }
            }
        }

        protected override void OnShotAdded(Shot shot, bool addedOnInitialization)
        {
            base.OnShotAdded(shot, addedOnInitialization);

            // The refit flag is false, so adding shots doesn't refit the view one shot at a time.
            AddShot(shot, false, !addedOnInitialization);
        }

        protected override void OnShotRemoved(Shot shot)
        {
            base.OnShotRemoved(shot);
            RemoveShot(shot);
        }

        protected override void OnShotSelected(Shot shot)
        {
            base.OnShotSelected(shot);
            // Selection from the viewer is never in isolation mode and refits the view with
            // easing.
            SelectShot(shot, false, true, true);
        }

        protected override void OnShotUnselected(Shot shot)
        {
            base.OnShotUnselected(shot);
            UnselectShot(shot, true, true);
        }

        protected override void OnShotPlaybackChanged(float shotPlaybackPosiion, bool isShotPlaying)
        {
            base.OnShotPlaybackChanged(shotPlaybackPosiion, isShotPlaying);

            SetShotPlaybackProgress(shotPlaybackPosiion);
        }

        protected override void OnDeviceCommunicationModeChange(bool isCommunicating)
        {
            // Communication counts only when the session manager is in Connected mode. Losing it
            // hides the aim point and indicator; regaining it shows nothing until a frame arrives.
            isCommunicating = isCommunicating && TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Connected;
            base.OnDeviceCommunicationModeChange(isCommunicating);

            if (aimPoint != null && !isCommunicating)
            {
                aimPoint.gameObject.SetActive(isCommunicating);
            }
            if (aimPointOffscreenContainer != null && !isCommunicating)
            {
                aimPointOffscreenContainer.gameObject.SetActive(isCommunicating);
            }
        }
        #endregion

        #region Functions - Zoom
        public void ZoomIn()
        {
            // Zooms one step around the origin of the bounds rect's local space.
            ZoomAtPosition(Vector2.zero, zoomStep);
        }

        public void ZoomOut()
        {
            ZoomAtPosition(Vector2.zero, -zoomStep);
        }

        /// <summary>
        /// Has no effect until Initialize has found a ring or silhouette target.
        /// </summary>
        public void ZoomExtents(bool useZoomEasing = true)
        {
            if (hasRingTarget || hasSilhouetteTarget)
            {
                CoroutineManager.Instance.StartCoroutine(ref zoomCoroutine, ZoomCoroutine(useZoomEasing));
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Stops animations, returns all hit markers to the pool and clears the trace, markers,
        /// hold box, COG, aim point and running totals. A restart then refits and keeps the
        /// targets; a full reset clears the target flags and visuals instead.
        /// </summary>
        private void OnReset(bool fromSessionRestart)
        {
            CoroutineManager.Instance.StopCoroutine(ref zoomCoroutine);
            CoroutineManager.Instance.StopCoroutine(ref dragInertiaCoroutine);

            if (PreviousHitPool != null)
            {
                foreach (KeyValuePair<Shot, PreviousHitUI> kvp in previousHits)
                {
                    // Markers are returned to the pool before the dictionary is cleared below,
                    // because the dictionary is the only list of them here.
                    PreviousHitPool.Deactivate(kvp.Value.gameObject, 0f);
                }
            }
            if (shotTrace != null)
            {
                shotTrace.ClearPoints();
            }
            if (holdBox != null)
            {
                holdBox.gameObject.SetActive(false);
            }
            if (selectedHit != null)
            {
                selectedHit.gameObject.SetActive(false);
            }
            if (groupCOG != null)
            {
                groupCOG.gameObject.SetActive(false);
            }
            if (aimPoint != null)
            {
                aimPoint.gameObject.SetActive(false);
            }
            if (aimPointOffscreenContainer != null)
            {
                aimPointOffscreenContainer.gameObject.SetActive(false);
            }

            aimHoldPoints.Clear();
            previousHits.Clear();
            sessionHitsPositionTotal = Vector2.zero;

            if (fromSessionRestart)
            {
                ZoomExtents();
                return;
            }

            hasSilhouetteTarget = false;
            hasRingTarget = false;

            if (ringTarget != null)
            {
                ringTarget.Clear();
            }
            if (silhouetteTarget != null)
            {
                silhouetteTarget.Clear();
            }
        }

        /// <summary>
        /// Builds the target visuals from the current shooter's targets. With no shooter it returns
        /// and changes nothing. When several targets match, the last one decides maxZoom and the
        /// trace width. A size of 300 gives maxZoom 10.
        /// </summary>
        private void Initialize(bool resetZoomOnCompletion = true, bool useZoomEasing = false)
        {
            Shooter shooter = sessionViewer.CurrentShooter;

            if (shooter == null)
            {
                return;
            }

            hasRingTarget = false;
            hasSilhouetteTarget = false;

            for (int i = 0; i < shooter.Targets.Count; i++)
            {
                Target t = shooter.Targets[i];
                if (t != null)
                {
                    if (t.Type == Target.TargetTypes.RING_TARGET && ringTarget != null)
                    {
                        hasRingTarget = true;
                        float size = ringTarget.Initizalize(t);
                        this.maxZoom = 3000f / size;
                        SetShotTraceMeshWidth(size);
                    }
                    else if (t.Type == Target.TargetTypes.SILHOUETTE_TARGET && silhouetteTarget != null)
                    {
                        hasSilhouetteTarget = true;
                        float size = silhouetteTarget.Initizalize(t);
                        this.maxZoom = 3000f / size;
                        SetShotTraceMeshWidth(size);
                    }
                }
            }

            // Only target UIs whose type was found stay active; the other one is hidden.
            if (silhouetteTarget != null)
            {
                silhouetteTarget.gameObject.SetActive(hasSilhouetteTarget);
            }
            if (ringTarget != null)
            {
                ringTarget.gameObject.SetActive(hasRingTarget);
            }

            if (resetZoomOnCompletion)
            {
                ZoomExtents(useZoomEasing);
            }
        }

        /// <summary>
        /// Draws a marker at the hit position scaled by 1/25.4 and adds that position to the
        /// running sum only if a marker was drawn. It shows the session COG once two or more
        /// markers exist.
        /// </summary>
        private void AddShot(Shot shot, bool resetZoomOnCompletion = true, bool useZoomEasing = true)
        {
            if (shot == null)
            {
                return;
            }

            Vector2 hitPosition = Vector2.zero;
            hitPosition.x = shot.GetHitPoint().X / 25.4f;
            hitPosition.y = shot.GetHitPoint().Y / 25.4f;
            int hitCountBefore = previousHits.Count;
            DrawPreviousHit(shot, hitPosition);

            // The sum is added only when DrawPreviousHit drew the shot, so it matches the count of
            // drawn hits.
            if (previousHits.Count > hitCountBefore)
            {
                // The sum only grows when the count grew, so sum and count always describe the
                // same markers.
                sessionHitsPositionTotal = new Vector2(sessionHitsPositionTotal.x + hitPosition.x, sessionHitsPositionTotal.y + hitPosition.y);
            }
            if (previousHits.Count > 1)
            {
                // The session hits position total is only updated when we add/remove Shots
                Vector2 cogPosition = new Vector2(sessionHitsPositionTotal.x / previousHits.Count, sessionHitsPositionTotal.y / previousHits.Count);
                ShowGroupCOG(cogPosition);
            }

            if (resetZoomOnCompletion)
            {
                ZoomExtents(useZoomEasing);
            }
        }

        private void RemoveShot(Shot shot, bool resetZoomOnCompletion = true, bool useZoomEasing = true)
        {
            // Shots without a marker were never added to the sum, so they are skipped here to keep
            // the total correct.
            if (shot == null || !previousHits.ContainsKey(shot))
            {
                return;
            }

            if (PreviousHitPool != null)
            {
                PreviousHitPool.Deactivate(previousHits[shot].gameObject, 0f);
            }
            previousHits.Remove(shot);

            Vector2 hitPosition = Vector2.zero;
            hitPosition.x = shot.GetHitPoint().X / 25.4f;
            hitPosition.y = shot.GetHitPoint().Y / 25.4f;
            // The same scaled position that AddShot added is subtracted again.
            sessionHitsPositionTotal = new Vector2(sessionHitsPositionTotal.x - hitPosition.x, sessionHitsPositionTotal.y - hitPosition.y);
            if (previousHits.Count > 1)
            {
                // The session hits position total is only updated when we add/remove Shots
                Vector2 cogPosition = new Vector2(sessionHitsPositionTotal.x / previousHits.Count, sessionHitsPositionTotal.y / previousHits.Count);
                ShowGroupCOG(cogPosition);
            }
            else
            {
                // With one or no markers left there is no group to show.
                HideGroupCOG();
            }

            if (resetZoomOnCompletion)
            {
                ZoomExtents(useZoomEasing);
            }
        }

        /// <summary>
        /// Places the reticle, trace and hold box only for the viewer's active shot, or for any
        /// shot in isolation mode. Outside isolation it shows only the selected markers and a COG
        /// of the selection. Isolation mode, used by Print, hides the COG and leaves the markers
        /// and zoom untouched.
        /// </summary>
        private void SelectShot(Shot shot, bool shotIsolationMode = false, bool resetZoomOnCompletion = true, bool useZoomEasing = false)
        {
            Shot activeShot = sessionViewer.ActiveShot;
            int selectedShotCount = sessionViewer.SelectedShots.Count;
            if (shot == activeShot || shotIsolationMode)
            {
                // Move and show the selected Shot reticle at the proper position
                if (selectedHit != null)
                {
                    Vector2 position = Vector2.zero;
                    position.x = shot.GetHitPoint().X / 25.4f;
                    position.y = shot.GetHitPoint().Y / 25.4f;
                    selectedHit.localPosition = position;
                    selectedHit.gameObject.SetActive(true);
                }

                // Draw Shot Trace
                DrawShotTrace(shot);

                // Draw Hold Box
                DrawHoldBox();
            }
            if (!shotIsolationMode)
            {
                // Hide all other hits besides the selected ones
                if (sessionViewer.CurrentShooter == null || !sessionViewer.CurrentShooter.IsInSoftwareZero)
                {
                    foreach (KeyValuePair<Shot, PreviousHitUI> kvp in previousHits)
                    {
                        kvp.Value.gameObject.SetActive(sessionViewer.SelectedShots.Contains(kvp.Key));
                    }
                }

                // If we have 2+ selections, show the group CoG
                if (selectedShotCount > 1)
                {
                    Vector2 selectionGroupTotalPosition = Vector2.zero;
                    for (int i = 0; i < selectedShotCount; i++)
                    {
                        Shot selection = sessionViewer.SelectedShots[i];
                        if (selection != null)
                        {
                            Vector2 shotPosition = Vector2.zero;
                            shotPosition.x = selection.GetHitPoint().X / 25.4f;
                            shotPosition.y = selection.GetHitPoint().Y / 25.4f;
                            selectionGroupTotalPosition += shotPosition;
                        }
                    }

                    // Divides by the full selection count; two selected hits at (0,0) and (2,4)
                    // give a COG of (1,2).
                    selectionGroupTotalPosition = new Vector2(selectionGroupTotalPosition.x / selectedShotCount, selectionGroupTotalPosition.y / selectedShotCount);
                    ShowGroupCOG(selectionGroupTotalPosition);
                }
                else
                {
                    HideGroupCOG();
                }

                if (resetZoomOnCompletion)
                {
                    ZoomExtents(useZoomEasing);
                }
            }
            else
            {
                // If we're in Shot Isolation mode, hide the Group CoG
                HideGroupCOG();
            }
        }

        /// <summary>
        /// Refreshes marker visibility and the COG after a shot leaves the selection. With none
        /// selected it removes the reticle, trace and hold box, shows every marker again and
        /// restores the session COG from the running sum.
        /// </summary>
        private void UnselectShot(Shot shot, bool resetZoomOnCompletion = true, bool useZoomEasing = false)
        {
            int selectedShotCount = sessionViewer.SelectedShots.Count;

            // Hide all other hits besides the selected ones
            if (sessionViewer.CurrentShooter == null || !sessionViewer.CurrentShooter.IsInSoftwareZero)
            {
                foreach (KeyValuePair<Shot, PreviousHitUI> kvp in previousHits)
                {
                    kvp.Value.gameObject.SetActive(sessionViewer.SelectedShots.Contains(kvp.Key));
                }
            }

            // If we still have 2+ shots selected, calculate the Group CoG and show it
            if (selectedShotCount > 1)
            {
                Vector2 selectionGroupTotalPosition = Vector2.zero;
                for (int i = 0; i < selectedShotCount; i++)
                {
                    Shot selection = sessionViewer.SelectedShots[i];
                    if (selection != null)
                    {
                        Vector2 shotPosition = Vector2.zero;
                        shotPosition.x = selection.GetHitPoint().X / 25.4f;
                        shotPosition.y = selection.GetHitPoint().Y / 25.4f;
                        selectionGroupTotalPosition += shotPosition;
                    }
                }

                selectionGroupTotalPosition = new Vector2(selectionGroupTotalPosition.x / selectedShotCount, selectionGroupTotalPosition.y / selectedShotCount);
                ShowGroupCOG(selectionGroupTotalPosition);
            }
            else if (selectedShotCount == 1)
            {
                // We have but one shot selected, hide the Group CoG
                HideGroupCOG();
            }
            else
            {
                // We don't have any shot selected, hide the Selected Hit reticle
                if (selectedHit != null)
                {
                    selectedHit.gameObject.SetActive(false);
                }

                // We don't have any shot selected, hide the Shot Trace
                HideShotTrace();

                // We don't have any shot selected, hide the Hold Box
                HideHoldBox();

                // Show all hits and the session Group CoG
                foreach (KeyValuePair<Shot, PreviousHitUI> kvp in previousHits)
                {
                    kvp.Value.gameObject.SetActive(true);
                }
                if (previousHits.Count > 1)
                {
                    // The session hits position total is only updated when we add/remove Shots
                    Vector2 cogPosition = new Vector2(sessionHitsPositionTotal.x / previousHits.Count, sessionHitsPositionTotal.y / previousHits.Count);
                    ShowGroupCOG(cogPosition);
                }
            }

            if (resetZoomOnCompletion)
            {
                ZoomExtents(useZoomEasing);
            }
        }

        private void DrawPreviousHit(Shot shot, Vector2 position)
        {
            // Skips null shots, shots already drawn, shots without trace points and cases with no
            // container or pool, so a shot gets at most one marker.
            if (shot == null || previousHits.ContainsKey(shot) || shot.points.Count == 0 || previousHitContainer == null || PreviousHitPool == null)
            {
                return;
            }

            GameObject obj = PreviousHitPool.Activate(true, previousHitContainer, Vector3.zero, Vector3.one);
            if (obj == null)
            {
                return;
            }

            PreviousHitUI previousHit = obj.GetComponent<PreviousHitUI>();
            if (previousHit == null)
            {
                return;
            }

            // Clicking the marker asks the viewer to select this shot, which comes back through
            // OnShotSelected.
            previousHit.Initialize(shot, () =>
            {
                sessionViewer.SelectShot(shot);
            });
            obj.transform.localPosition = position;
            // Scaled by the current inverse zoom, so a marker created while zoomed in matches the
            // others on screen.
            previousHit.RectTransform.sizeDelta = new Vector2(hitSize * currentInverseZoom, hitSize * currentInverseZoom);

            previousHits.Add(shot, previousHit);

            previousHitContainer.gameObject.SetActive(true);
        }

        /// <summary>
        /// Moves the COG marker to a local position, but hides it instead when there are no drawn
        /// markers or the shooter reports no shots.
        /// </summary>
        private void ShowGroupCOG(Vector2 position)
        {
            if (groupCOG == null)
            {
                return;
            }

            // Don't bother showing the Group COG if there are no hits or Shots
            int shotCount = sessionViewer.CurrentShooter.GetShotCount();
            if (previousHits.Count == 0 || shotCount == 0)
            {
                HideGroupCOG();
                return;
            }

            groupCOG.gameObject.SetActive(true);
            groupCOG.localPosition = position;
        }

        private void HideGroupCOG()
        {
            if (groupCOG != null)
            {
                groupCOG.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Rebuilds the trace from the shot's samples, split into sighting, aim, trigger-pull and
        /// follow-through segments, each with its own colour. It also collects the samples that
        /// feed the hold box. Nothing is drawn in software zero or for a shot with no samples.
        /// </summary>
        private void DrawShotTrace(Shot shot)
        {
            if (shotTrace == null || shot == null || shot.sampleCount == 0)
            {
                return;
            }

            if (sessionViewer.CurrentShooter == null || sessionViewer.CurrentShooter.IsInSoftwareZero)
            {
                return;
            }

            // One past the hit sample. The window starts are offsets back from it: 33*2.4 rounds
            // to 79, 33*0.4 to 13 and 33*2 to 66.
            int shotHitIndex = shot.GetHitIndex() + 1;
            shotTrace.ClearPoints();
            aimHoldPoints.Clear();

            int aimPointStart = (int)(shotHitIndex - Mathf.Round(33 * 2.4f));
            int triggerPullStart = (int)(shotHitIndex - Mathf.Round(33 * 0.4f));
            // For a hit at index 199, shotHitIndex is 200. The aim-hold window is then 122..186,
            // sighting covers 0..134, aim 134..187, trigger pull 187..199 and follow-through 199
            // onward.
            int targetEngagedIndex = (int)(shotHitIndex - Mathf.Round(33 * 2f));

            // Stored as a float so i / pointCount is a fraction; sample 100 of 400 gives 0.25.
            float pointCount = shot.points.Count;
            for (int i = 0; i < shot.points.Count; i++)
            {
                CurvePoint point = shot.points[i];
                // Samples with failures are skipped entirely, leaving gaps in the trace and the
                // hold data.
                if (point.failures == 0)
                {
                    Vector3 position = Vector3.zero;
                    position.x = point.X / 25.4f;
                    position.y = point.Y / 25.4f;

                    // Sighting Segment
                    if (i <= targetEngagedIndex)
                    {
                        shotTrace.AddPoint(new ShotTraceUI.ShotTraceSample(position, sightingSegmentColor, i / pointCount));
                    }

                    // Add all points which are going into calculating the Shot's hold box size
                    if (i > aimPointStart && i < triggerPullStart)
                    {
                        aimHoldPoints.Add(position);
                    }

                    // Aim Segment
                    if (i >= targetEngagedIndex && i <= triggerPullStart)
                    {
                        shotTrace.AddPoint(new ShotTraceUI.ShotTraceSample(position, aimSegmentColor, i / pointCount));
                    }
                    // Squeeze Segment
                    if (i >= triggerPullStart && i <= shotHitIndex - 1)
                    {
                        shotTrace.AddPoint(new ShotTraceUI.ShotTraceSample(position, triggerPullSegmentColor, i / pointCount));
                    }
                    // Follow-Through Segment
                    if (i >= shotHitIndex - 1)
                    {
                        shotTrace.AddPoint(new ShotTraceUI.ShotTraceSample(position, followThroughSegmentColor, i / pointCount));
                    }
                }
            }
        }

        private void HideShotTrace()
        {
            if (shotTrace != null)
            {
                shotTrace.ClearPoints();
            }
        }

        /// <summary>
        /// Centres the box on the mean of the aim-hold samples and sizes it to twice the standard
        /// deviation on each axis. It hides the box when there are no samples or the session is in
        /// field mode, and draws nothing in software zero.
        /// </summary>
        private void DrawHoldBox()
        {
            if (holdBox == null)
            {
                return;
            }

            // Don't draw the Hold Box if the Shooter is in Software Zero
            if (sessionViewer.CurrentShooter == null || sessionViewer.CurrentShooter.IsInSoftwareZero)
            {
                return;
            }

            // Don't draw the Hold Box for no data, or Field Mode
            if (aimHoldPoints.Count == 0 || sessionViewer.CurrentSession.isInFieldMode)
            {
                holdBox.gameObject.SetActive(false);
                return;
            }

            // CoG = Centroid of points
            float dx = 0f, dy = 0f;
            for (int i = 0; i < aimHoldPoints.Count; i++)
            {
                dx += aimHoldPoints[i].x;
                dy += aimHoldPoints[i].y;
            }
            Vector3 CoG = Vector3.zero;
            CoG.x = dx / aimHoldPoints.Count;
            CoG.y = dy / aimHoldPoints.Count;

            holdBox.gameObject.SetActive(true);
            holdBox.localPosition = CoG;

            float dx2 = 0f, dy2 = 0f;
            for (int i = 0; i < aimHoldPoints.Count; i++)
            {
                dx2 += Mathf.Pow(aimHoldPoints[i].x - CoG.x, 2f);
                dy2 += Mathf.Pow(aimHoldPoints[i].y - CoG.y, 2f);
            }
            dx2 /= aimHoldPoints.Count;
            dy2 /= aimHoldPoints.Count;

            // Population standard deviation per axis; x values 0 and 2 give a mean of 1, a
            // variance of 1 and a box width of 2.
            float width = Mathf.Sqrt(dx2);
            float height = Mathf.Sqrt(dy2);
            holdBox.sizeDelta = new Vector2(width * 2f, height * 2f);
        }

        private void HideHoldBox()
        {
            if (holdBox == null)
            {
                return;
            }

            holdBox.gameObject.SetActive(false);
            // The points are cleared along with the box, so it can't be redrawn from an old shot.
            aimHoldPoints.Clear();
        }

        /// <summary>
        /// Works out a scaler that would fit three times the target size into the bounds rect, and
        /// thins the trace width by it. The same scaler sets the shader width in Zoom. Target size
        /// 100 at scale 10 in a 1000x500 rect gives aspects 3 and 6, a scaler of 10/6 and a width
        /// of shotTraceWidth*0.6.
        /// </summary>
        private void SetShotTraceMeshWidth(float width)
        {
            if (shotTrace == null)
            {
                return;
            }

            shotTraceWidthScaler = 1f;
            float targetSize = width * 3 * zoomContainer.localScale.x;
            float aspectX = targetSize / BoundsRectTransform.rect.width;
            float aspectY = targetSize / BoundsRectTransform.rect.height;
            if (aspectX > aspectY)
            {
                shotTraceWidthScaler = zoomContainer.localScale.x / aspectX;
            }
            else
            {
                shotTraceWidthScaler = zoomContainer.localScale.x / aspectY;
            }

            shotTrace.SetWidth(shotTraceWidth * (1f / shotTraceWidthScaler));
        }

        /// <summary>
        /// The value is written straight to the shader's _Reveal; Print uses 1 to show the whole
        /// trace.
        /// </summary>
        private void SetShotPlaybackProgress(float progress)
        {
            if (shotTrace != null && shotTraceMaterial != null)
            {
                shotTraceMaterial.SetFloat("_Reveal", progress);
            }
        }
        #endregion

        #region Functions - Bounds
        /// <summary>
        /// Recomputes the viewport, and if the padded drag area no longer overlaps the content
        /// bounds, shifts positionContainer by the gap on each axis so the content edge just
        /// touches it. Returns false when a shift was made.
        /// </summary>
        private bool BoundsCheck()
        {
            // The position, zoom, and bounds calculations are all rather finicky, and required that we check panning at least twice to get correct bounds checking
            CalculateViewportBounds();

            // Move the viewport where necessary to keep the viewport contained within the target.
            // If the viewportBounds don't intersect the panning bounds then snap the positionContainer position to the nearest viewable position.
            if (!dragBounds.Intersects(bounds))
            {
                float x = 0f;
                float y = 0f;
                if (bounds.min.x > dragBounds.max.x)
                {
                    // Content entirely to the right of the drag area: with bounds.min.x at 120 and
                    // dragBounds.max.x at 100, x is -20 and the content moves left by 20.
                    x = (dragBounds.max.x - bounds.min.x);
                }
                if (bounds.max.x < dragBounds.min.x)
                {
                    x = dragBounds.min.x - bounds.max.x;
                }
                if (bounds.min.y > dragBounds.max.y)
                {
                    y = dragBounds.max.y - bounds.min.y;
                }
                if (bounds.max.y < dragBounds.min.y)
                {
                    y = dragBounds.min.y - bounds.max.y;
                }

                // Adjust the position by the determined offsets
                positionContainer.localPosition = new Vector3(positionContainer.localPosition.x + x, positionContainer.localPosition.y + y, 0f);
                // Callers use false to cancel drag velocity so the view stops at the edge.
                return false;
            }
            return true;
        }

        private void CalculateViewportBounds()
        {
            // Calculates the World position of 4 corner points of the viewport
            Vector3[] worldCorners = new Vector3[4];
            // Unity returns the corners as bottom-left, top-left, top-right, bottom-right, which
            // the padding switch below relies on.
            BoundsRectTransform.GetWorldCorners(worldCorners);

            // Sets viewportBounds temporary min/max to their inverse max/min extents
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);  // Bottom left corner of RectTransform.rect
            Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);  // Top right corner of RectTransform.rect

            // For each corner of the rectTransform, find the local position still within the viewport bounds, use that as the new min/max
            for (int i = 0; i < 4; i++)
            {
                Vector2 localPosition;
                // A null camera is passed both ways, so world and screen points coincide as on an
                // overlay canvas.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(positionContainer, RectTransformUtility.WorldToScreenPoint(null, worldCorners[i]), null, out localPosition);

                // These are cumulative min/max positions
                min = Vector3.Min(localPosition, min);
                max = Vector3.Max(localPosition, max);
            }

            // The viewport bounds, reset in world space in case our rect position/zoom is out of whack it won't matter
            // We need to pass in a zero center so that the remembered min/max values are properly set
            viewportBounds = new Bounds(min, Vector3.zero);
            viewportBounds.Encapsulate(max);

            // Reset then recalculate the temp min/max for the dragBounds, to control panning during drag/zoom events
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);    // Bottom left corner of RectTransform.rect
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);    // Top right corner of RectTransform.rect
            for (int i = 0; i < 4; i++)
            {
                Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(null, worldCorners[i]);
                // Each case moves its corner 100 px inward on both axes, matching the corner
                // order, so dragBounds is the viewport shrunk by 100 screen pixels per side.
                float padding = 100f;
                switch (i)
                {
                    case 0:
                        screenPoint = new Vector2(screenPoint.x + padding, screenPoint.y + padding);
                        break;
                    case 1:
                        screenPoint = new Vector2(screenPoint.x + padding, screenPoint.y - padding);
                        break;
                    case 2:
                        screenPoint = new Vector2(screenPoint.x - padding, screenPoint.y - padding);
                        break;
                    case 3:
                        screenPoint = new Vector2(screenPoint.x - padding, screenPoint.y + padding);
                        break;
                }

                Vector2 localPosition;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(positionContainer, screenPoint, null, out localPosition);

                // These are cumulative min/max positions
                min = Vector3.Min(localPosition, min);
                max = Vector3.Max(localPosition, max);
            }

            dragBounds = new Bounds(min, Vector3.zero);
            dragBounds.Encapsulate(max);
        }
        #endregion

        #region Functions - Zoom
        /// <summary>
        /// Changes the scale around a point in the bounds rect. It moves the zoom pivot there and
        /// shifts positionContainer by the opposite amount divided by the current scale so the
        /// content stays put, then scales by (1 + zoomDelta).
        /// </summary>
        private void ZoomAtPosition(Vector2 zoomPosition, float zoomDelta)
        {
            if (zoomContainer == null || positionContainer == null)
            {
                return;
            }

            // Adjust the position (the top-left of the positionContainer rect, not zoomed) by a delta from the target zoom position
            positionContainer.localPosition = new Vector3(positionContainer.localPosition.x - ((zoomPosition.x - zoomContainer.localPosition.x) / zoomContainer.localScale.x),
                positionContainer.localPosition.y - ((zoomPosition.y - zoomContainer.localPosition.y) / zoomContainer.localScale.x),
                0f);

            // Move this to the last zoom position we were at, before the latest zoom event
            zoomContainer.localPosition = new Vector3(zoomPosition.x, zoomPosition.y, 0f);

            // Now zoom in based on the delta passed into this function
            Zoom(zoomContainer.localScale.x + zoomContainer.localScale.x * zoomDelta);
        }

        /// <summary>
        /// Clamps and applies a uniform scale, then divides every marker, border and ring width by
        /// it so they keep their on-screen size while the content scales. Ends with BoundsCheck so
        /// a zoom can't leave the content outside the view.
        /// </summary>
        private void Zoom(float scale)
        {
            if (zoomContainer == null)
            {
                return;
            }

            // At zoom 6, a hit size of 18 becomes 3 local units below and still appears as 18
            // after scaling.
            currentZoom = Mathf.Clamp(scale, minZoom, maxZoom);
            currentInverseZoom = 1f / currentZoom;
            zoomContainer.localScale = new Vector3(currentZoom, currentZoom, currentZoom);
            if (shotTraceMaterial != null)
            {
                // Same scaler as SetShotTraceMeshWidth, divided by zoom; the stroke is a quarter
                // of that width.
                float shotTraceWidth = shotTraceWidthScaler / currentZoom;
                shotTraceMaterial.SetFloat("_Width", shotTraceWidth);
                shotTraceMaterial.SetFloat("_StrokeWidth", shotTraceWidth * 0.25f);
            }

            if (ringTarget != null)
            {
                if (ringTarget.XRing != null)
                {
                    // Ring width is given relative to the ring's own size; width 3 on a 100-wide
                    // ring at zoom 10 gives 0.003.
                    ringTarget.XRing.SetWidth(ringTargetRingWidth / ringTarget.XRing.RectTransform.sizeDelta.x * currentInverseZoom);
                }
                if (ringTarget.HighestRing != null)
                {
                    ringTarget.HighestRing.SetWidth(ringTargetRingWidth / ringTarget.HighestRing.RectTransform.sizeDelta.x * currentInverseZoom);
                }
                for (int i = 0; i < ringTarget.Rings.Count; i++)
                {
                    RingTargetRingUI ring = ringTarget.Rings[i];
                    if (ring != null)
                    {
                        ring.SetWidth(ringTargetRingWidth / ring.RectTransform.sizeDelta.x * currentInverseZoom);
                    }
                }
            }

            if (selectedHit != null)
            {
                selectedHit.sizeDelta = new Vector2(hitSize * currentInverseZoom, hitSize * currentInverseZoom);
            }
            if (selectedHitReticle != null)
            {
                selectedHitReticle.sizeDelta = new Vector2(selectedHitReticleSize * currentInverseZoom, selectedHitReticleSize * currentInverseZoom);
            }
            foreach(KeyValuePair<Shot, PreviousHitUI> kvp in previousHits)
            {
                kvp.Value.RectTransform.sizeDelta = new Vector2(hitSize * currentInverseZoom, hitSize * currentInverseZoom);
            }
            if (groupCOG != null)
            {
                groupCOG.sizeDelta = new Vector2(groupCOGSize * currentInverseZoom, groupCOGSize * currentInverseZoom);
            }
            if (aimPoint != null)
            {
                this.aimPoint.sizeDelta = new Vector2(aimPointSize * currentInverseZoom, aimPointSize * currentInverseZoom);
            }
            if (aimAverage != null)
            {
                aimAverage.sizeDelta = new Vector2(aimAverageSize * currentInverseZoom, aimAverageSize * currentInverseZoom);
            }

            if (holdBoxTopBorder != null)
            {
                holdBoxTopBorder.sizeDelta = new Vector2(0, holdBoxBorderWidth * currentInverseZoom);
            }
            if (holdBoxBottomBorder != null)
            {
                holdBoxBottomBorder.sizeDelta = new Vector2(0, holdBoxBorderWidth * currentInverseZoom);
            }
            if (holdBoxLeftBorder != null)
            {
                holdBoxLeftBorder.sizeDelta = new Vector2(holdBoxBorderWidth * currentInverseZoom, 0);
            }
            if (holdBoxRightBorder != null)
            {
                holdBoxRightBorder.sizeDelta = new Vector2(holdBoxBorderWidth * currentInverseZoom, 0);
            }

            BoundsCheck();
        }

        /// <summary>
        /// Places the offscreen indicator at half the shorter side of the bounds rect minus the
        /// padding, so it stays inside the view while rotating. An 800x600 rect with padding 50
        /// gives 250.
        /// </summary>
        private void UpdateAimPointOffscreenOffset()
        {
            if (aimPointOffscreenOffset == null)
            {
                return;
            }

            float yOffset;
            if (BoundsRectTransform.rect.height > BoundsRectTransform.rect.width)
            {
                yOffset = BoundsRectTransform.rect.width / 2f - aimPointOffscreenPadding;
            }
            else
            {
                yOffset = BoundsRectTransform.rect.height / 2f - aimPointOffscreenPadding;
            }
            aimPointOffscreenOffset.anchoredPosition = new Vector2(0f, yOffset);
        }
        #endregion

        #region Functions - Coroutines
        /// <summary>
        /// Rebuilds this view from the given viewer for printing. It draws every shot of the
        /// current shooter, or only the given shot in isolation with its trace fully revealed.
        /// After one frame it fits the view without easing.
        /// </summary>
        public IEnumerator Print(SessionViewerUI sessionViewer, Shot shotToPrint = null)
        {
            Reset();
            // Replaces the viewer reference after Reset, so the calls below read from the printing
            // viewer.
            this.sessionViewer = sessionViewer;

            // Loop through the Session's Shots, turning them on.  The last enabled Shot is the currently selected Shot.
            Initialize(false, false);
            if (shotToPrint == null)
            {
                for (int i = 0; i < sessionViewer.CurrentShooter.Shots.Count; i++)
                {
                    AddShot(sessionViewer.CurrentShooter.Shots[i], false, true);
                }
            }
            else
            {
                AddShot(shotToPrint, false, true);
                // Isolation mode places the reticle, trace and hold box even when this shot isn't
                // the viewer's active shot, and leaves zoom alone.
                SelectShot(shotToPrint, true, false);
                SetShotPlaybackProgress(1f);
            }

            // Waits for layout so the bounds that ZoomExtents measures include everything just
            // drawn.
            yield return Yielders.EndOfFrame;
            ZoomExtents(false);
        }

        /// <summary>
        /// Measures the content, works out the scale that fits it in the bounds rect, then eases or
        /// snaps the pan to centre the content and the zoom to that scale. It also sets minZoom
        /// just below the fitted scale.
        /// </summary>
        private IEnumerator ZoomCoroutine(bool useZoomEasing = true)
        {
            // We need to wait for all of our UI to properly be in place, or bounds calculations will be off when the Target UI resets
            yield return Yielders.EndOfFrame;

            // We will disable our Selected Hit and Aim Point UI so that they aren't included in the viewport bounds that the ZoomExtents update uses
            // This makes ZoomExtents viewable bounds only the Target and Shot Trace UI
            bool isSelectedHitActive = false;
            if (selectedHit != null && selectedHit.gameObject.activeSelf)
            {
                selectedHit.gameObject.SetActive(false);
                isSelectedHitActive = true;
            }
            bool isAimPointActive = false;
            if (aimPoint != null && aimPoint.gameObject.activeSelf)
            {
                aimPoint.gameObject.SetActive(false);
                isAimPointActive = true;
            }

            // Relative to positionContainer, so the bounds stay valid however the container is
            // later panned.
            bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(positionContainer);
            if (isSelectedHitActive)
            {
                selectedHit.gameObject.SetActive(true);
            }
            if (isAimPointActive)
            {
                aimPoint.gameObject.SetActive(true);
            }

            if (shotTrace != null)
            {
                // The trace mesh is added on its own, since its vertex bounds are not part of the
                // rect hierarchy.
                bounds.Encapsulate(shotTrace.MeshBounds);
            }

            // Calculate target's total aspect ratio, zoom in/out to fit all targets
            float zoomExtentScale = 100f;
            // Content 40x20 at scale 10 gives 400x200; in an 800x600 rect the aspects are 0.5 and
            // 0.333, so the larger axis gives a fitted scale of 10/0.5 = 20.
            Vector2 targetSize = new Vector2(bounds.size.x * zoomContainer.localScale.x, bounds.size.y * zoomContainer.localScale.x);
            float aspectX = targetSize.x / BoundsRectTransform.rect.width;
            float aspectY = targetSize.y / BoundsRectTransform.rect.height;
            if (aspectX > aspectY)
            {
                zoomExtentScale = zoomContainer.localScale.x / aspectX;
            }
            else
            {
                zoomExtentScale = zoomContainer.localScale.x / aspectY;
            }

            // Dropped to 0 so Zoom's clamp doesn't stop the easing below the old minimum; maxZoom
            // still caps the fitted scale.
            minZoom = 0f;
            if (useZoomEasing)
            {
                Vector3 positionStart = positionContainer.localPosition;
                Vector3 zoomPositionStart = zoomContainer.localPosition;
                float zoomScaleStart = zoomContainer.localScale.x;
                float lerp = 0f;
                float currentLerp = 0f;
                while (lerp < 1f && positionChangeDuration > 0f)
                {
                    lerp = Mathf.MoveTowards(lerp, 1f, Time.deltaTime / positionChangeDuration);
                    currentLerp = Mathf.SmoothStep(0f, 1f, lerp);
                    // -bounds.center moves the content's centre onto the container origin;
                    // SmoothStep eases the start and end.
                    positionContainer.localPosition = Vector3.Lerp(positionStart, -bounds.center, currentLerp);
                    zoomContainer.localPosition = Vector3.Lerp(zoomPositionStart, Vector3.zero, currentLerp);
                    Zoom(Mathf.Lerp(zoomScaleStart, zoomExtentScale, currentLerp));

                    yield return null;
                }
            }

            // This is what the user's min zoom will return to from zooming out
            minZoom = zoomExtentScale + zoomExtentScale * -zoomStep;

            // Move to zoom-to-extent position without easing if we're already zoomed into it fully
            positionContainer.localPosition = -bounds.center;
            zoomContainer.localPosition = Vector3.zero;
            Zoom(zoomExtentScale);
        }

        /// <summary>
        /// Keeps panning with the release velocity, multiplying it by dragDecelerationRate^dt each
        /// frame. Stops once the per-frame movement's squared length is 1 or less, or when
        /// BoundsCheck has to pull the view back.
        /// </summary>
        private IEnumerator DragInertiaCoroutine()
        {
            while (dragVelocity.sqrMagnitude > 1f)
            {
                // Unscaled time keeps the decay going when game time is paused or slowed.
                dragVelocity *= Mathf.Pow(dragDecelerationRate, Time.unscaledDeltaTime);
                positionContainer.position += dragVelocity;

                // This forces the drag movement to stop as soon as we hit an edge of the viewport
                if (!BoundsCheck())
                {
                    dragVelocity = Vector3.zero;
                }

                yield return null;
            }
        }
        #endregion
    }
}
