/*
 * Drives the shot playback panel of a session viewer. It switches between three shot views through
 * a dropdown, and it turns the playback buttons, the timeline slider and pointer presses into
 * calls on sessionViewer. It also draws the shot's sighting, aim, trigger-pull and follow-through
 * phases as consecutive segments along the timeline. Session viewer events come in through the
 * handlers added in OnAddListeners, update the held shot or view, and end in Refresh, which lays
 * out the segments by anchors and then schedules UpdateLayout. UpdateLayout runs after the frame
 * ends, once those anchors have become pixel sizes, to size the slider overlays and hide labels
 * that do not fit.
 */
using Assets.Source.GameObjects;

using DORDANOR.EventHandlers;
using DORDANOR.FN.Managers;
using DORDANOR.UI;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.Singletons;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Utilities = DORDANOR.Utilities;

namespace DORDANOR.FN.UI
{
    /// <summary>
    /// Inherits sessionViewer and the overridden hooks below from SessionViewerComponent; the held
    /// shot, currentView and layoutCoroutine are the state these methods share.
    /// </summary>
    public class ShotViewerUI : SessionViewerComponent
    {
        #region Enums

        /// <summary>
        /// The numeric order matters because SetView casts dropdown indexes straight to View, so
        /// item 0 is Target, 1 is Rt and 2 is XYt. OnSessionInitialized and
        /// OnSoftwareZeroModeChanged also disable items 1 and 2 by index.
        /// </summary>
        public enum View
        {
            Target,
            Rt,
            XYt,
        }

        #endregion

        #region Serialized Variables

        /// <summary>
        /// View shown after every reset, and on session start when the session is not in field mode
        /// and has no stored last view.
        /// </summary>
        [SerializeField, Header("VIEWS")]
        private View defaultView = View.Target;

        /// <summary>
        /// Dropdown whose item indexes are View values; SetView selects items in it and relies on
        /// its change event to call back in.
        /// </summary>
        [SerializeField]
        private UIDropdown viewDropdown = null;

        [SerializeField]
        private ShotTargetViewUI shotTargetView = null;

        [SerializeField]
        private ShotRtViewUI shotRtView = null;

        [SerializeField]
        private ShotXYtViewUI shotXYtView = null;

        [SerializeField, Header("PLAYBACK BUTTONS")]
        private Button jumpToBeginningButton = null;

        /// <summary>
        /// Its on state is the wanted play state; releasing the timeline resumes or keeps paused
        /// according to it.
        /// </summary>
        [SerializeField]
        private Toggle playbackToggle = null;

        [SerializeField]
        private Button jumpToEndButton = null;

        /// <summary>
        /// Slider whose value is sent to sessionViewer as the playback position, on the same 0 to 1
        /// scale the jump buttons use.
        /// </summary>
        [SerializeField, Header("TIMELINE")]
        private Slider timelineSlider = null;

        /// <summary>
        /// Pointer events of the timeline slider: pressing pauses playback and releasing restores
        /// the toggle's state.
        /// </summary>
        [SerializeField]
        private PointerEventHandler timelineSliderPointerEventHandler = null;

        /// <summary>
        /// Sighting segment rect; Refresh sets its horizontal anchors to the phase's share of the
        /// shot, and UpdateLayout reads its resulting pixel width.
        /// </summary>
        [SerializeField]
        private RectTransform sightingSegment = null;

        [SerializeField]
        private Text sightingSegmentText = null;

        /// <summary>
        /// CanvasGroup whose alpha UpdateLayout sets to 0 when the sighting label would not fit
        /// inside its segment.
        /// </summary>
        [SerializeField]
        private CanvasGroup sightingSegmentTextCanvasGroup = null;

        /// <summary>
        /// Overlay on the slider track that UpdateLayout resizes to the sighting segment's pixel
        /// width.
        /// </summary>
        [SerializeField]
        private RectTransform sightingSegmentSliderRect = null;

        [SerializeField]
        private Image sightingSegmentSliderImage = null;

        [SerializeField]
        private RectTransform aimSegment = null;

        [SerializeField]
        private Text aimSegmentText = null;

        [SerializeField]
        private CanvasGroup aimSegmentTextCanvasGroup = null;

        [SerializeField]
        private RectTransform aimSegmentSliderRect = null;

        [SerializeField]
        private Image aimSegmentSliderImage = null;

        [SerializeField]
        private RectTransform triggerPullSegment = null;

        [SerializeField]
        private Text triggerPullSegmentText = null;

        [SerializeField]
        private CanvasGroup triggerPullSegmentTextCanvasGroup = null;

        [SerializeField]
        private RectTransform triggerPullSegmentSliderRect = null;

        [SerializeField]
        private Image triggerPullSegmentImage = null;

        [SerializeField]
        private RectTransform followThroughSegment = null;

        [SerializeField]
        private Text followThroughSegmentText = null;

        [SerializeField]
        private CanvasGroup followThroughSegmentTextCanvasGroup = null;

        [SerializeField]
        private RectTransform followThroughSegmentSliderRect = null;

        [SerializeField]
        private Image followThroughSegmentImage = null;

        /// <summary>
        /// Phase colours; the private Color setters below apply a colour to the matching slider
        /// image when that image is assigned.
        /// </summary>
        [SerializeField]
        private Color sightingSegmentColor = Color.white;

        [SerializeField]
        private Color aimSegmentColor = Color.white;

        [SerializeField]
        private Color triggerPullSegmentColor = Color.white;

        [SerializeField]
        private Color followThroughSegmentColor = Color.white;

        #endregion

        /// <summary>
        /// Shot currently shown. When it is null, Refresh hides the segments and disables the
        /// playback controls.
        /// </summary>
        Shot shot;
        /// <summary>
        /// Maps each View to the GameObject shown for it. It is filled in OnInitialized, so
        /// UpdateViewContainer finds nothing before then.
        /// </summary>
        Dictionary<ShotViewerUI.View, GameObject> viewToContainer = new Dictionary<View, GameObject>();

        /// <summary>
        /// Looks up the slider's RectTransform on first use and caches it; it stays null while
        /// timelineSlider is unassigned.
        /// </summary>
        private RectTransform TimelineSliderRectTransform
        {
            get
            {
                if (timelineSliderRectTransform == null && timelineSlider != null)
                {
                    timelineSliderRectTransform = timelineSlider.GetComponent<RectTransform>();
                }
                return timelineSliderRectTransform;
            }
        }

        RectTransform timelineSliderRectTransform;

        /// <summary>
        /// Lazily fetched RectTransform of the sighting label, which UpdateLayout uses to compare
        /// the label's width with the segment's width. The aim, trigger-pull and follow-through
        /// versions below work the same way.
        /// </summary>
        private RectTransform SightingSegmentTextRectTransform
        {
            get
            {
                if (sightingSegmentTextRectTransform == null && sightingSegmentText != null)
                {
                    sightingSegmentTextRectTransform = sightingSegmentText.GetComponent<RectTransform>();
                }
                return sightingSegmentTextRectTransform;
            }
        }

        RectTransform sightingSegmentTextRectTransform;

        private RectTransform AimSegmentTextRectTransform
        {
            get
            {
                if (aimSegmentTextRectTransform == null && aimSegmentText != null)
                {
                    aimSegmentTextRectTransform = aimSegmentText.GetComponent<RectTransform>();
                }
                return aimSegmentTextRectTransform;
            }
        }

        RectTransform aimSegmentTextRectTransform;

        private RectTransform TriggerPullSegmentTextRectTransform
        {
            get
            {
                if (triggerPullSegmentTextRectTransform == null && triggerPullSegmentText != null)
                {
                    triggerPullSegmentTextRectTransform = triggerPullSegmentText.GetComponent<RectTransform>();
                }
                return triggerPullSegmentTextRectTransform;
            }
        }

        RectTransform triggerPullSegmentTextRectTransform;

        private RectTransform FollowThroughSegmentTextRectTransform
        {
            get
            {
                if (followThroughSegmentTextRectTransform == null && followThroughSegmentText != null)
                {
                    followThroughSegmentTextRectTransform = followThroughSegmentText.GetComponent<RectTransform>();
                }
                return followThroughSegmentTextRectTransform;
            }
        }

        RectTransform followThroughSegmentTextRectTransform;

        /// <summary>
        /// Write-only; tints the sighting slider image and does nothing when no image is assigned.
        /// </summary>
        private Color SightingSegmentColor
        {
            set
            {
                if (sightingSegmentSliderImage != null)
                {
                    sightingSegmentSliderImage.color = value;
                }
            }
        }

        private Color AimSegmentColor
        {
            set
            {
                if (aimSegmentSliderImage != null)
                {
                    aimSegmentSliderImage.color = value;
                }
            }
        }

        private Color TriggerPullSegmentColor
        {
            set
            {
                if (triggerPullSegmentImage != null)
                {
                    triggerPullSegmentImage.color = value;
                }
            }
        }

        private Color FollowThroughSegmentColor
        {
            set
            {
                if (followThroughSegmentImage != null)
                {
                    followThroughSegmentImage.color = value;
                }
            }
        }

        /// <summary>
        /// View whose container is currently active; SetView hides this one before switching to
        /// another.
        /// </summary>
        View currentView = View.Target;

        /// <summary>
        /// Handle of the pending UpdateLayout run, passed by ref to CoroutineManager so that
        /// OnReset and OnClosed can stop it.
        /// </summary>
        IEnumerator layoutCoroutine = null;

        private void OnValidate()
        {
        }

        /// <summary>
        /// Wires every control once. The dictionary must be filled before the hide loop and before
        /// Reset, because UpdateViewContainer and SetView look containers up in it. The three view
        /// fields must be assigned, since their gameObject is read without a null check.
        /// </summary>
        protected override void OnInitialized()
        {
            // Add views to our dictionary
            viewToContainer.Add(View.Target, shotTargetView.gameObject);
            viewToContainer.Add(View.Rt, shotRtView.gameObject);
            viewToContainer.Add(View.XYt, shotXYtView.gameObject);

            // Hide all views
            foreach (View view in Enum.GetValues(typeof(View)))
            {
                UpdateViewContainer(view, false);
            }

            // Listen for dropdown changes
            if (viewDropdown != null)
            {
                viewDropdown.OnSelectedIndexesChanged.AddListener
                (
                    delegate (List<int> selectedIndexes)
                    {
                        // Only the first selected index is used, so the dropdown acts as a single
                        // choice; SetView(int) turns the index into a View.
                        SetView(selectedIndexes[0]);
                    }
                );
            }

            // Listen for playback changes
            if (playbackToggle != null)
            {
                playbackToggle.onValueChanged.AddListener
                (
                    delegate (bool toggle)
                    {
                        if (sessionViewer != null)
                        {
                            // Toggle on plays the shot and off pauses it.
                            sessionViewer.PlayShot(toggle);
                        }
                    }
                );
            }

            if (jumpToBeginningButton != null)
            {
                jumpToBeginningButton.onClick.AddListener
                (
                    delegate ()
                    {
                        if (sessionViewer != null)
                        {
                            // 0 is the start of the shot, on the same scale the timeline slider
                            // sends.
                            sessionViewer.SetShotPlaybackPosition(0.0f);
                        }
                    }
                );
            }

            if (jumpToEndButton != null)
            {
                jumpToEndButton.onClick.AddListener
                (
                    delegate ()
                    {
                        if (sessionViewer != null)
                        {
                            sessionViewer.SetShotPlaybackPosition(1.0f);
                        }
                    }
                );
            }

            // Start timeline at 0
            if (timelineSlider != null)
            {
                timelineSlider.value = 0.0f;
            }

            // Listen for timeline changes
            if (timelineSlider != null)
            {
                timelineSlider.onValueChanged.AddListener
                (
                    delegate (float value)
                    {
                        if (sessionViewer != null)
                        {
                            // The slider value goes straight through as the playback position, so
                            // dragging scrubs the shot.
                            sessionViewer.SetShotPlaybackPosition(value);
                        }
                    }
                );
            }

            // Listen for timeline slider events
            if (timelineSliderPointerEventHandler != null)
            {
                // On mouse down, pause playback
                timelineSliderPointerEventHandler.Down.OnDown.AddListener
                (
                    delegate (UnityEngine.EventSystems.PointerEventData eventData)
                    {
                        if (sessionViewer != null)
                        {
                            sessionViewer.PlayShot(false);
                        }
                    }
                );

                // On mouse up, resume previous playback state
                timelineSliderPointerEventHandler.Up.OnUp.AddListener
                (
                    delegate (UnityEngine.EventSystems.PointerEventData eventData)
                    {
                        // The resume state is read from the toggle, so both references are
                        // required here.
                        if (sessionViewer != null && playbackToggle != null)
                        {
                            sessionViewer.PlayShot(playbackToggle.isOn);
                        }
                    }
                );
            }

            // On phones the dropdown uses the UI manager's condensed entry selector.
            if (ScriptableObjectSingleton<ApplicationManager>.Instance.IsPhone && viewDropdown != null)
            {
                viewDropdown.DropdownEntrySelector = UIManager.Instance.CondensedDropdownSelector;
            }

            // Do initial stuff
            Reset();
            Open(false);
        }

        /// <summary>
        /// Returns to the default view with no shot. It stops any pending layout pass so that pass
        /// cannot size segments of the cleared shot, and Refresh then hides the segments.
        /// </summary>
        protected override void OnReset()
        {
            SetView(defaultView);
            CoroutineManager.Instance.StopCoroutine(ref layoutCoroutine);
            shot = null;
            Refresh();
        }

        /// <summary>
        /// Any size change makes the segment pixel widths stale, so UpdateLayout is scheduled
        /// again; it waits for the frame end so the new size has been applied.
        /// </summary>
        protected override void OnRectTransformChanged(bool calledFromOpen, bool calledFromOnEnable)
        {
            // Update layout in the next frame
            CoroutineManager.Instance.StartCoroutine(ref layoutCoroutine, UpdateLayout());
        }

        protected override void OnOpened(bool calledFromOnEnable)
        {
            Refresh();
        }

        /// <summary>
        /// Stops the pending layout pass so it does not run while the panel is closed.
        /// </summary>
        protected override void OnClosed(bool calledFromOnDisable)
        {
            CoroutineManager.Instance.StopCoroutine(ref layoutCoroutine);
        }

        /// <summary>
        /// Session reset and restart both route to Reset, so either one clears the shot and the
        /// view. OnRemoveListeners mirrors this list exactly so that no handler stays attached.
        /// </summary>
        protected override void OnAddListeners()
        {
            sessionViewer.OnSessionViewerReset += Reset;
            sessionViewer.OnSessionInitialized += OnSessionInitialized;
            sessionViewer.OnSessionRestarted += Reset;
            sessionViewer.OnShotSelected += OnShotSelected;
            sessionViewer.OnShotUnselected += OnShotUnselected;
            sessionViewer.OnShotPlaybackChanged += OnShotPlaybackChanged;
            sessionViewer.OnSoftwareZeroModeChanged += OnSoftwareZeroModeChanged;
        }

        protected override void OnRemoveListeners()
        {
            sessionViewer.OnSessionViewerReset -= Reset;
            sessionViewer.OnSessionInitialized -= OnSessionInitialized;
            sessionViewer.OnSessionRestarted -= Reset;
            sessionViewer.OnShotSelected -= OnShotSelected;
            sessionViewer.OnShotUnselected -= OnShotUnselected;
            sessionViewer.OnShotPlaybackChanged -= OnShotPlaybackChanged;
            sessionViewer.OnSoftwareZeroModeChanged -= OnSoftwareZeroModeChanged;
        }

        /// <summary>
        /// Chooses the starting view. Field mode forces Target; otherwise the session's stored
        /// LastSessionView is restored, where -1 means none, and failing that defaultView is used.
        /// The Rt and XYt items are then locked in field mode.
        /// </summary>
        protected override void OnSessionInitialized(Session session)
        {
            base.OnSessionInitialized(session);

            if (session != null)
            {
                // In field mode, we don't want to use sight view
                if (session.IsInFieldMode)
                {
                    SetView(View.Target);
                }
                else if (session.LastSessionView != -1)
                {
                    // Restore last session view
                    SetView(session.LastSessionView);
                }
                else
                {
                    SetView(defaultView);
                }

                if (viewDropdown != null)
                {
                    viewDropdown.Items[1].IsInteractable = !session.IsInFieldMode;
                    viewDropdown.Items[2].IsInteractable = !session.IsInFieldMode;
                }
            }
        }

        /// <summary>
        /// Selections of shots other than sessionViewer.ActiveShot are ignored, so the panel only
        /// follows the active shot.
        /// </summary>
        protected override void OnShotSelected(Shot shot)
        {
            base.OnShotSelected(shot);

            // We only care about the current shot
            if (shot != sessionViewer.ActiveShot)
            {
                return;
            }

            this.shot = shot;
            Refresh();
        }

        /// <summary>
        /// Clears only when the unselected shot is the held one, so unselecting another shot leaves
        /// the display unchanged.
        /// </summary>
        protected override void OnShotUnselected(Shot shot)
        {
            base.OnShotUnselected(shot);

            // We only care about the current shot
            if (shot != this.shot)
            {
                return;
            }

            this.shot = null;
            Refresh();
        }

        /// <summary>
        /// Mirrors sessionViewer's playback into the controls: the position goes to the slider as a
        /// normalized 0 to 1 value, and the play state goes to the toggle.
        /// </summary>
        protected override void OnShotPlaybackChanged(float shotPlaybackPosiion, bool isShotPlaying)
        {
            base.OnShotPlaybackChanged(shotPlaybackPosiion, isShotPlaying);

            if (timelineSlider != null)
            {
                timelineSlider.normalizedValue = shotPlaybackPosiion;
            }

            // Update play button state
            if (playbackToggle != null)
            {
                playbackToggle.isOn = isShotPlaying;
            }
        }

        /// <summary>
        /// Entering software zero forces the Target view. The Rt and XYt items are interactable
        /// only with a session that is in neither field mode nor software zero. Refresh then hides
        /// the segments, since it checks the current shooter's software zero state.
        /// </summary>
        protected override void OnSoftwareZeroModeChanged(bool isInSoftwareZero)
        {
            base.OnSoftwareZeroModeChanged(isInSoftwareZero);

            // Force target view in software zero
            if (isInSoftwareZero)
            {
                SetView(View.Target);
            }

            // Update dropdown interactability
            if (viewDropdown != null)
            {
                bool isInteractable = sessionViewer != null && sessionViewer.CurrentSession != null && !sessionViewer.CurrentSession.IsInFieldMode && !isInSoftwareZero;
                viewDropdown.Items[1].IsInteractable = isInteractable;
                viewDropdown.Items[2].IsInteractable = isInteractable;
            }

            Refresh();
        }

        /// <summary>
        /// Public entry point; it goes through the index form so the dropdown selection stays in
        /// step with the shown view.
        /// </summary>
        public void SetView(View view)
        {
            SetView((int)view);
        }

        /// <summary>
        /// With no dropdown, the view is applied directly. On the second pass from the dropdown
        /// event the index is already selected, so the check falls through. A value outside the
        /// enum still casts to View, and UpdateViewContainer then finds no container for it.
        /// </summary>
        void SetView(int viewValue)
        {
            // If view dropdown does not contain the given view, set the dropdown and return (which will trigger the dropdown changed event and call this function again with the new value)
            if (viewDropdown != null && !viewDropdown.SelectedIndexes.Contains(viewValue))
            {
                viewDropdown.SelectItem(viewValue, true);
                return;
            }

            View view = (View)viewValue;

            if (view != currentView)
            {
                // The old container is hidden only on an actual change. The new one is shown every
                // time, which covers the first call after OnInitialized hid all views.
                UpdateViewContainer(currentView, false);
                currentView = view;
            }

            UpdateViewContainer(currentView, true);
            Refresh();
        }

        /// <summary>
        /// Does nothing for a view without a registered or assigned container.
        /// </summary>
        void UpdateViewContainer(View view, bool visibility = true)
        {
            if (viewToContainer.TryGetValue(view, out GameObject container) && container != null)
            {
                container.SetActive(visibility);
            }
        }

        /// <summary>
        /// Rebuilds the timeline from the held shot. Segments sit end to end, and each one spans
        /// from the previous anchorMax.x over its duration divided by the shot duration. For
        /// example, with sighting 2 s, aim 1 s, trigger pull 0.5 s, follow through 0.5 s and a shot
        /// duration of 4 s, the spans are 0 to 0.5, 0.5 to 0.75, 0.75 to 0.875 and 0.875 to 1.
        /// </summary>
        void Refresh()
        {
            if (viewDropdown != null)
            {
                viewDropdown.interactable = sessionViewer != null && sessionViewer.CurrentSession != null;
            }

            // With no shot, no viewer, no shooter, or software zero there is nothing to play, so
            // segments hide and the controls lock.
            if
            (
                shot == null ||
                sessionViewer == null ||
                sessionViewer.CurrentShooter == null ||
                sessionViewer.CurrentShooter.IsInSoftwareZero
            )
            {
                if (sightingSegment != null)
                {
                    sightingSegment.gameObject.SetActive(false);
                }

                if (aimSegment != null)
                {
                    aimSegment.gameObject.SetActive(false);
                }

                if (triggerPullSegment != null)
                {
                    triggerPullSegment.gameObject.SetActive(false);
                }

                if (followThroughSegment != null)
                {
                    followThroughSegment.gameObject.SetActive(false);
                }

                if (jumpToBeginningButton != null)
                {
                    jumpToBeginningButton.interactable = false;
                }

                if (playbackToggle != null)
                {
                    playbackToggle.interactable = false;
                }

                if (jumpToEndButton != null)
                {
                    jumpToEndButton.interactable = false;
                }

                if (timelineSlider != null)
                {
                    timelineSlider.interactable = false;
                    // The handle is hidden too, so the slider shows no position while there is no
                    // shot.
                    timelineSlider.handleRect.gameObject.SetActive(false);
                }
            }
            else
            {
                float sightingDuration = shot.GetSightingDuration();
                float aimDuration = shot.GetAimDuration();
                float triggerPullDuration = shot.GetTriggerPullDuration();
                float followThroughDuration = shot.GetFollowThroughDuration();
                // GetShotDuration(true) is the denominator of all four anchor fractions.
                float shotDuration = shot.GetShotDuration(true);

                if (sightingSegment != null)
                {
                    sightingSegment.anchorMax = new Vector2(sightingDuration / shotDuration, 1.0f);
                }

                if (sightingSegmentText != null)
                {
                    // Labels count back to the end of the trigger pull. With the example
                    // durations, sighting reads "  -3.5s", aim "  -1.5s" and trigger pull "
                    // -0.5s".
                    sightingSegmentText.text = "  -" + (sightingDuration + aimDuration + triggerPullDuration).ToString("f1") + "s";
                }

                if (sightingSegment != null)
                {
                    // A phase of zero duration hides both its segment and its slider overlay.
                    sightingSegment.gameObject.SetActive(sightingDuration > 0.0f);
                }

                if (sightingSegmentSliderRect != null)
                {
                    sightingSegmentSliderRect.gameObject.SetActive(sightingDuration > 0.0f);
                }

                if (sightingSegment != null && aimSegment != null)
                {
                    // Chained from the sighting anchor, so while sightingSegment is unassigned the
                    // aim segment keeps its previous anchors.
                    aimSegment.anchorMin = new Vector2(sightingSegment.anchorMax.x, 0.0f);
                    aimSegment.anchorMax = new Vector2(sightingSegment.anchorMax.x + aimDuration / shotDuration, 1.0f);
                }

                if (aimSegmentText != null)
                {
                    aimSegmentText.text = "  -" + (aimDuration + triggerPullDuration).ToString("f1") + "s";
                }

                if (aimSegment != null)
                {
                    aimSegment.gameObject.SetActive(aimDuration > 0.0f);
                }

                if (aimSegmentSliderRect != null)
                {
                    aimSegmentSliderRect.gameObject.SetActive(aimDuration > 0.0f);
                }

                if (aimSegment != null && triggerPullSegment != null)
                {
                    // The width offset is zeroed so the rect spans exactly its anchor range.
                    triggerPullSegment.sizeDelta = new Vector2(0.0f, triggerPullSegment.sizeDelta.y);
                    triggerPullSegment.anchorMin = new Vector2(aimSegment.anchorMax.x, 0.0f);
                    triggerPullSegment.anchorMax = new Vector2(aimSegment.anchorMax.x + triggerPullDuration / shotDuration, 1.0f);
                }

                if (triggerPullSegmentText != null)
                {
                    triggerPullSegmentText.text = "  -" + triggerPullDuration.ToString("f1") + "s";
                }

                if (triggerPullSegment != null)
                {
                    triggerPullSegment.gameObject.SetActive(triggerPullDuration > 0.0f);
                }

                if (triggerPullSegmentSliderRect != null)
                {
                    triggerPullSegmentSliderRect.gameObject.SetActive(triggerPullDuration > 0.0f);
                }

                if (triggerPullSegment != null && followThroughSegment != null)
                {
                    followThroughSegment.sizeDelta = new Vector2(0.0f, followThroughSegment.sizeDelta.y);
                    followThroughSegment.anchorMin = new Vector2(triggerPullSegment.anchorMax.x, 0.0f);
                    followThroughSegment.anchorMax = new Vector2(triggerPullSegment.anchorMax.x + followThroughDuration / shotDuration, 1.0f);
                }

                if (followThroughSegmentText != null)
                {
                    // Follow through counts forward after the pull, so it reads "+0.5s  " in the
                    // example, padded on the right instead of the left.
                    followThroughSegmentText.text = "+" + followThroughDuration.ToString("f1") + "s  ";
                }

                if (followThroughSegment != null)
                {
                    followThroughSegment.gameObject.SetActive(followThroughDuration > 0.0f);
                }

                if (followThroughSegmentSliderRect != null)
                {
                    followThroughSegmentSliderRect.gameObject.SetActive(followThroughDuration > 0.0f);
                }

                if (jumpToBeginningButton != null)
                {
                    jumpToBeginningButton.interactable = true;
                }

                if (playbackToggle != null)
                {
                    playbackToggle.interactable = true;
                }

                if (jumpToEndButton != null)
                {
                    jumpToEndButton.interactable = true;
                }

                if (timelineSlider != null)
                {
                    timelineSlider.interactable = true;
                    timelineSlider.handleRect.gameObject.SetActive(true);
                }

                // Segment rects only get their new pixel widths after layout, so the overlays and
                // labels are sized in the deferred UpdateLayout.
                CoroutineManager.Instance.StartCoroutine(ref layoutCoroutine, UpdateLayout());
            }
        }

        /// <summary>
        /// Waits for the end of the frame so that rect.width reflects the anchors set in Refresh.
        /// It then copies each segment's width to its slider overlay. The aim, trigger-pull and
        /// follow-through overlays are placed at timeline width times the segment's anchorMin.x, so
        /// 400 px times 0.75 gives x 300 for the trigger pull.
        /// </summary>
        IEnumerator UpdateLayout()
        {
            yield return Yielders.EndOfFrame;

            if (sightingSegment != null)
            {
                if (sightingSegmentSliderRect != null)
                {
                    sightingSegmentSliderRect.sizeDelta = new Vector2(sightingSegment.rect.width, sightingSegmentSliderRect.sizeDelta.y);
                }
                if (sightingSegmentTextCanvasGroup != null)
                {
                    // A label shows only when its segment is wider than the label plus 5 px; a 40
                    // px label needs a segment wider than 45 px.
                    sightingSegmentTextCanvasGroup.alpha = sightingSegment.rect.width <= SightingSegmentTextRectTransform.rect.width + 5.0f ? 0 : 1;
                }
            }

            if (aimSegment != null)
            {
                if (aimSegmentSliderRect != null)
                {
                    aimSegmentSliderRect.anchoredPosition = new Vector2(TimelineSliderRectTransform.rect.width * aimSegment.anchorMin.x, aimSegmentSliderRect.anchoredPosition.y);
                    aimSegmentSliderRect.sizeDelta = new Vector2(aimSegment.rect.width, aimSegmentSliderRect.sizeDelta.y);
                }
                if (aimSegmentTextCanvasGroup != null)
                {
                    aimSegmentTextCanvasGroup.alpha = aimSegment.rect.width <= AimSegmentTextRectTransform.rect.width + 5.0f ? 0 : 1;
                }
            }

            if (triggerPullSegment != null)
            {
                if (triggerPullSegmentSliderRect != null)
                {
                    triggerPullSegmentSliderRect.anchoredPosition = new Vector2(TimelineSliderRectTransform.rect.width * triggerPullSegment.anchorMin.x, triggerPullSegmentSliderRect.anchoredPosition.y);
                    triggerPullSegmentSliderRect.sizeDelta = new Vector2(triggerPullSegment.rect.width, triggerPullSegmentSliderRect.sizeDelta.y);
                }
                if (triggerPullSegmentTextCanvasGroup != null)
                {
                    triggerPullSegmentTextCanvasGroup.alpha = triggerPullSegment.rect.width <= TriggerPullSegmentTextRectTransform.rect.width + 5.0f ? 0 : 1;
                }
            }

            if (followThroughSegment != null)
            {
                if (followThroughSegmentSliderRect != null)
                {
                    followThroughSegmentSliderRect.anchoredPosition = new Vector2(TimelineSliderRectTransform.rect.width * followThroughSegment.anchorMin.x, followThroughSegmentSliderRect.anchoredPosition.y);
                    followThroughSegmentSliderRect.sizeDelta = new Vector2(followThroughSegment.rect.width, followThroughSegmentSliderRect.sizeDelta.y);
                }
                if (followThroughSegmentTextCanvasGroup != null)
                {
                    followThroughSegmentTextCanvasGroup.alpha = followThroughSegment.rect.width <= FollowThroughSegmentTextRectTransform.rect.width + 5.0f ? 0 : 1;
                }
            }
        }
    }
}
