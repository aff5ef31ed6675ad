/*
 * Shows one horizontal timeline entry per shot of the current session, and enables or disables the
 * previous, next, display-all and multi-select controls to match the shot list. Shot events from
 * the registered SessionViewerUI add, remove, relabel and restyle the pooled entries, which are
 * tracked in a Shot-to-entry dictionary. After most of these events Refresh re-derives the control
 * states. ScrollToActiveShot can then animate the scroll rect to the active entry. When the
 * component's rect changes, a coroutine waits until the end of the frame and then shows either the
 * condensed or the expanded controls, depending on the width.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Source.GameObjects;
using DORDANOR.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.ObjectPooling;
using DORDANOR.Utilities.Singletons;

namespace DORDANOR.FN.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class SessionTimelineUI : SessionViewerComponent
    {
        #region Properties

        /// <summary>
        /// Looks up this object's RectTransform on first use and caches it; the RequireComponent
        /// attribute ensures the component exists.
        /// </summary>
        private RectTransform RectTransform
        {
            get
            {
                if(rectTransform == null)
                {
                    rectTransform = GetComponent<RectTransform>();
                }

                return rectTransform;
            }
        }

        /// <summary>
        /// Returns null while no scroll rect is assigned, so the cache is only filled once the
        /// inspector reference is set.
        /// </summary>
        private RectTransform SessionTimelineScrollRectTransform
        {
            get
            {
                if(sessionTimelineScrollRectTransform == null && sessionTimelineScrollRect != null)
                {
                    sessionTimelineScrollRectTransform = sessionTimelineScrollRect.GetComponent<RectTransform>();
                }

                return sessionTimelineScrollRectTransform;
            }
        }

        private LayoutGroup SessionTimelineEntryContainerLayoutGroup
        {
            get
            {
                if (sessionTimelineEntryContainerLayoutGroup == null && sessionTimelineEntryContainer != null)
                {
                    sessionTimelineEntryContainerLayoutGroup = sessionTimelineEntryContainer.GetComponent<LayoutGroup>();
                }

                return sessionTimelineEntryContainerLayoutGroup;
            }
        }

        /// <summary>
        /// Gets the entry pool from the ObjectPoolManager singleton by passing it the entry preset,
        /// and caches it; it stays null when no preset is assigned, and OnShotAdded then adds no
        /// entries.
        /// </summary>
        private ObjectPool SessionTimelineEntryPool
        {
            get
            {
                if (sessionTimelineEntryPool == null && sessionTimelineEntry != null)
                {
                    sessionTimelineEntryPool = ScriptableObjectSingleton<ObjectPoolManager>.Instance.GetObjectPoolFromPreset(sessionTimelineEntry);
                }

                return sessionTimelineEntryPool;
            }
        }

        #endregion

        #region Members

        //parameters
        [SerializeField] bool scrollToActiveShotIfOffscreen = true;

        /// <summary>
        /// Width threshold in the same units as this RectTransform's rect: a width at or below it
        /// shows the condensed controls, and a wider rect shows the expanded ones.
        /// </summary>
        [SerializeField] float condensedControlsSize = 650;

        //cached references
        RectTransform rectTransform;

        float shotTimelineEntryWidth = -1;
        RectTransform sessionTimelineScrollRectTransform;
        LayoutGroup sessionTimelineEntryContainerLayoutGroup;
        float timelineScrollPosition;
        ObjectPool sessionTimelineEntryPool;
        Shooter shooter;

        /// <summary>
        /// Holds one entry per shot; OnShotAdded uses it to ignore a shot it has already added, and
        /// the shot handlers use it to find the entry to update.
        /// </summary>
        Dictionary<Shot, SessionTimelineEntryUI> sessionTimelineEntries = new Dictionary<Shot, SessionTimelineEntryUI>();

        //coroutine references
        IEnumerator rectTransformChangeCoroutine = null;

        #region Inspector References

        [Space(15)]
        [SerializeField] ScrollRect sessionTimelineScrollRect = null;

        [Header("CONTROLS")]

        [SerializeField] GameObject condensedControlsContainer = null;
        [SerializeField] GameObject expandedControlsContainer = null;
        [SerializeField] Button[] previousShotButtons = null;
        [SerializeField] Button[] nextShotButtons = null;
        [SerializeField] Button[] displayAllButtons = null;
        [SerializeField] Toggle[] multiSelectToggles = null;

        [Header("SESSION TIMELINE ENTRIES")]

        [SerializeField] ObjectPoolPreset sessionTimelineEntry = null;
        [SerializeField] RectTransform sessionTimelineEntryContainer = null;

        #endregion

        #endregion

        #region Unity Functions

        /// <summary>
        /// Empties the entry container, wires every control to the session viewer, and then sets
        /// the first control states before calling Open(false).
        /// </summary>
        protected override void OnInitialized()
        {
            // Destroys any child objects already under the container, so the container holds only
            // entries that this component creates.
            if (sessionTimelineEntryPool == null && sessionTimelineEntryContainer != null)
            {
                for (int i = 0; i < sessionTimelineEntryContainer.childCount; i++)
                {
                    Destroy(sessionTimelineEntryContainer.GetChild(i).gameObject);
                }
            }

            for (int i = 0; i < previousShotButtons.Length; i++)
            {
                Button previousShotButton = previousShotButtons[i];
                if(previousShotButton == null)
                {
                    return;
                }
                // Each listener checks sessionViewer when it is clicked rather than when it is
                // added, because the viewer is registered, replaced or cleared after these
                // listeners are wired.
                previousShotButton.onClick.AddListener(delegate { 
                    if (sessionViewer != null)
                    {
                        sessionViewer.SelectPreviousShot();
                    }
                });
            }

            for (int i = 0; i < nextShotButtons.Length; i++)
            {
                Button nextShotButton = nextShotButtons[i];
                if (nextShotButton == null)
                {
                    return;
                }

                nextShotButton.onClick.AddListener(delegate {
                    if (sessionViewer != null)
                    {
                        sessionViewer.SelectNextShot();
                    }
                });
            }

            for (int i = 0; i < displayAllButtons.Length; i++)
            {
                Button displayAllButton = displayAllButtons[i];
                if (displayAllButton == null)
                {
                    return;
                }
                displayAllButton.onClick.AddListener(delegate {
                    if (sessionViewer != null)
                    {
                        sessionViewer.UnselectAllShots();
                    }
                });
            }

            for (int i = 0; i < multiSelectToggles.Length; i++)
            {
                Toggle multiSelectToggle = multiSelectToggles[i];
                if (multiSelectToggle == null)
                {
                    return;
                }
                multiSelectToggle.onValueChanged.AddListener(delegate (bool value)
                {
                    if (sessionViewer != null)
                    {
                        sessionViewer.SetShotSelectionMode(value);
                    }
                });
            }

            if (sessionTimelineScrollRect != null)
            {
                sessionTimelineScrollRect.onValueChanged.AddListener(delegate (Vector2 value)
                {
                    timelineScrollPosition = value.x;
                });
            }

            Refresh();
            Open(false);
        }

        /// <summary>
        /// Puts the timeline back to empty: entries go back to the pool, the controls are
        /// refreshed, the container width is set to zero and the scroll returns to the left edge.
        /// </summary>
        protected override void OnReset()
        {
            if (SessionTimelineEntryPool != null)
            {
                // The entries are deactivated while the dictionary still holds them; the
                // dictionary is cleared last, so these entries are not lost before they return to
                // the pool.
                foreach (KeyValuePair<Shot, SessionTimelineEntryUI> entry in sessionTimelineEntries)
                {
                    SessionTimelineEntryPool.Deactivate(entry.Value.gameObject);
                }
            }

            Refresh();

            for (int i = 0; i < multiSelectToggles.Length; i++)
            {
                Toggle multiSelectToggle = multiSelectToggles[i];
                if (multiSelectToggle == null) 
                {
                    return;
                }
                multiSelectToggle.isOn = sessionViewer.CanSelectMultipleShots;
            }

            // Only the width is zeroed and the height is kept, so an empty timeline has no
            // leftover scroll range.
            if(sessionTimelineEntryContainer != null)
            {
                sessionTimelineEntryContainer.sizeDelta = new Vector2(0, sessionTimelineEntryContainer.sizeDelta.y);
            }

            if(sessionTimelineScrollRect != null)
            {
                sessionTimelineScrollRect.horizontalNormalizedPosition = 0;
            }

            sessionTimelineEntries.Clear();
        }

        /// <summary>
        /// Swaps the control layout for the new size and, unless the change came from opening,
        /// restores the scroll so a resize does not leave the view at a shifted offset.
        /// </summary>
        protected override void OnRectTransformChanged(bool calledFromOpen, bool calledFromOnEnable)
        {
            // RectTransformChanged runs through the CoroutineManager singleton, with this field
            // passed by ref, and not on this component, so the StopAllCoroutines calls in the
            // scroll helpers do not cancel it.
            MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref rectTransformChangeCoroutine, RectTransformChanged());

            if (!calledFromOpen)
            {
                if (scrollToActiveShotIfOffscreen)
                {
                    ScrollToActiveShot();
                }
                else
                {
                    ScrollToCurrentPosition();
                }
            }
        }

        /// <summary>
        /// Opening starts at the left edge; if scrollToActiveShotIfOffscreen is set, the view then
        /// animates to the active shot from there.
        /// </summary>
        protected override void OnOpened(bool calledFromOnEnable)
        {
            if (sessionTimelineScrollRect != null)
            {
                sessionTimelineScrollRect.horizontalNormalizedPosition = 0;
            }

            if (scrollToActiveShotIfOffscreen)
            {
                ScrollToActiveShot();
            }
        }

        #endregion

        #region Listener Functions

        protected override void OnAddListeners()
        {
            // The same inherited Reset handler is attached to both the viewer reset and the
            // session restart, so both clear the timeline in the same way.
            sessionViewer.OnSessionViewerReset += Reset;
            sessionViewer.OnSessionRestarted += Reset;
            sessionViewer.OnShotAdded += OnShotAdded;
            sessionViewer.OnShotRemoved += OnShotRemoved;
            sessionViewer.OnShotSelected += OnShotSelected;
            sessionViewer.OnShotUnselected += OnShotUnselected;
            sessionViewer.OnShotCommentAdded += OnShotCommentAdded;
            sessionViewer.OnShotCommentRemoved += OnShotCommentRemoved;

            sessionViewer.OnShotSelectionModeChanged += OnShotSelectionModeChanged;
        }

        protected override void OnRemoveListeners()
        {
            sessionViewer.OnSessionViewerReset -= Reset;
            sessionViewer.OnSessionRestarted -= Reset;
            sessionViewer.OnShotAdded -= OnShotAdded;
            sessionViewer.OnShotRemoved -= OnShotRemoved;
            sessionViewer.OnShotSelected -= OnShotSelected;
            sessionViewer.OnShotUnselected -= OnShotUnselected;
            sessionViewer.OnShotCommentAdded -= OnShotCommentAdded;
            sessionViewer.OnShotCommentRemoved -= OnShotCommentRemoved;

            sessionViewer.OnShotSelectionModeChanged -= OnShotSelectionModeChanged;
        }

        /// <summary>
        /// Creates an entry for a new shot: it takes an object from the pool under the container,
        /// binds the shot and viewer to it, records it in the dictionary and refreshes the
        /// controls.
        /// </summary>
        protected override void OnShotAdded(Shot shot, bool addedOnInitialization)
        {
            base.OnShotAdded(shot, addedOnInitialization);

            // Without a container or a pool there is nowhere to place an entry, so the shot is
            // skipped and gets no entry.
            if (sessionTimelineEntryContainer == null || SessionTimelineEntryPool == null)
            {
                return;
            }

            // A shot that already has an entry is ignored, so repeated add events never create a
            // second entry or throw from Dictionary.Add.
            if (sessionTimelineEntries.ContainsKey(shot))
            {
                return;
            }

            GameObject sessionTimelineEntry = SessionTimelineEntryPool.Activate(true, sessionTimelineEntryContainer);
            if (sessionTimelineEntry == null)
            {
                return;
            }

            SessionTimelineEntryUI sessionTimelineEntryUI = sessionTimelineEntry.GetComponent<SessionTimelineEntryUI>();
            if (sessionTimelineEntryUI == null)
            {
                return;
            }

            sessionTimelineEntryUI.InitializeShot(shot, sessionViewer);

            sessionTimelineEntries.Add(shot, sessionTimelineEntryUI);

            Refresh();
        }

        /// <summary>
        /// Returns the removed shot's entry to the pool and tells every remaining entry to update
        /// its shot number, since removing a shot can change the numbering of the others.
        /// </summary>
        protected override void OnShotRemoved(Shot shot)
        {
            base.OnShotRemoved(shot);

            if (!sessionTimelineEntries.ContainsKey(shot))
            {
                return;
            }

            if(sessionTimelineEntries.TryGetValue(shot, out SessionTimelineEntryUI sessionTimelineEntry))
            {
                SessionTimelineEntryPool.Deactivate(sessionTimelineEntry.gameObject);
            }

            sessionTimelineEntries.Remove(shot);

            foreach (KeyValuePair<Shot, SessionTimelineEntryUI> entry in sessionTimelineEntries)
            {
                entry.Value.SetShotNumber();
            }

            Refresh();
        }

        protected override void OnShotSelected(Shot shot)
        {
            base.OnShotSelected(shot);

            if (!sessionTimelineEntries.ContainsKey(shot))
            {
                return;
            }

            if(sessionTimelineEntries.TryGetValue(shot, out SessionTimelineEntryUI sessionTimelineEntry))
            {
                sessionTimelineEntry.SetSelectionState(true);

                Refresh();

                if (scrollToActiveShotIfOffscreen)
                {
                    ScrollToActiveShot();
                }
            }
        }

        /// <summary>
        /// Clears the entry's selected state and, for a grouped shot, the connection marker on the
        /// next shot in its grouping.
        /// </summary>
        protected override void OnShotUnselected(Shot shot)
        {
            base.OnShotUnselected(shot);

            if (!sessionTimelineEntries.ContainsKey(shot))
            {
                return;
            }

            if (sessionTimelineEntries.TryGetValue(shot, out SessionTimelineEntryUI sessionTimelineEntry))
            {
                sessionTimelineEntry.SetSelectionState(false);

                // Example: with grouping [A, B, C], unselecting B (index 1 < 2) turns off C's
                // connection state; unselecting C (index 2) has no following shot, so nothing else
                // changes.
                if (shot.IsPartOfShotGrouping)
                {
                    int index = shot.ShotGrouping.IndexOf(shot);
                    if(index < shot.ShotGrouping.Count - 1)
                    {
                        Shot groupedShot = shot.ShotGrouping[index + 1];
                        if(sessionTimelineEntries.ContainsKey(groupedShot) && sessionTimelineEntries.TryGetValue(groupedShot, out SessionTimelineEntryUI groupedShotTimelineEntry))
                        {
                            groupedShotTimelineEntry.SetShotGroupingConnectionState(false);
                        }
                    }
                }

                Refresh();

                if (scrollToActiveShotIfOffscreen)
                {
                    ScrollToActiveShot();
                }
            }
        }

        /// <summary>
        /// Keeps every multi-select toggle in step with the viewer's selection mode when the mode
        /// is changed from elsewhere.
        /// </summary>
        protected override void OnShotSelectionModeChanged(bool canMultiSelect)
        {
            base.OnShotSelectionModeChanged(canMultiSelect);

            for (int i = 0; i < multiSelectToggles.Length; i++)
            {
                Toggle multiSelectToggle = multiSelectToggles[i];
                if (multiSelectToggle == null)
                {
                    return;
                }
                multiSelectToggle.isOn = canMultiSelect;
            }
        }

        protected override void OnShotCommentAdded(Shot shot, Comment comment)
        {
            base.OnShotCommentAdded(shot, comment);

            if (!sessionTimelineEntries.ContainsKey(shot))
            {
                return;
            }

            if(sessionTimelineEntries.TryGetValue(shot, out SessionTimelineEntryUI sessionTimelineEntry))
            {
                sessionTimelineEntry.UpdateComments();
            }
        }

        protected override void OnShotCommentRemoved(Shot shot, Comment comment)
        {
            base.OnShotCommentRemoved(shot, comment);

            if (!sessionTimelineEntries.ContainsKey(shot))
            {
                return;
            }

            if (sessionTimelineEntries.TryGetValue(shot, out SessionTimelineEntryUI sessionTimelineEntry))
            {
                sessionTimelineEntry.UpdateComments();
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Sets each control's interactable state from the current shooter's shot count and the
        /// viewer's active shot. Example: with 3 shots and shot 0 active, previous is disabled,
        /// while next, display-all and multi-select are enabled.
        /// </summary>
        void Refresh()
        {
            int shotCount = 0;

            if (sessionViewer != null && sessionViewer.CurrentShooter != null)
            {
                shotCount = sessionViewer.CurrentShooter.GetShotCount();
            }

            bool interactableStateChanged;
            for (int i = 0; i < previousShotButtons.Length; i++)
            {
                Button previousShotButton = previousShotButtons[i];
                if (previousShotButton == null)
                {
                    return;
                }

                // Previous is enabled only when there is an active shot and it is not the
                // shooter's first shot (index 0).
                if (shotCount > 0 && sessionViewer.ActiveShot != null && sessionViewer.ActiveShot != sessionViewer.CurrentShooter.GetShot(0))
                {
                    interactableStateChanged = !previousShotButton.IsInteractable();
                    previousShotButton.interactable = true;
                    if (interactableStateChanged) //simple way to get button graphic transition to refresh
                    {
                        previousShotButton.OnPointerExit(null);
                    }
                }
                else
                {
                    previousShotButton.interactable = false;
                }
            }

            for (int i = 0; i < nextShotButtons.Length; i++)
            {
                Button nextShotButton = nextShotButtons[i];
                if (nextShotButton == null)
                {
                    return;
                }

                // Next is enabled only when there is an active shot and it is not the last shot
                // (index shotCount - 1).
                if (shotCount > 0 && sessionViewer.ActiveShot != null && sessionViewer.ActiveShot != sessionViewer.CurrentShooter.GetShot(shotCount - 1))
                {
                    interactableStateChanged = !nextShotButton.IsInteractable();
                    nextShotButton.interactable = true;
                    if (interactableStateChanged) //simple way to get button graphic transition to refresh
                    {
                        nextShotButton.OnPointerExit(null);
                    }
                }
                else
                {
                    nextShotButton.interactable = false;
                }
            }

            for (int i = 0; i < displayAllButtons.Length; i++)
            {
                Button displayAllButton = displayAllButtons[i];
                if (displayAllButton == null)
                {
                    return;
                }

                // Display-all needs at least one shot and an active shot.
                if (shotCount > 0 && sessionViewer.ActiveShot != null)
                {
                    interactableStateChanged = !displayAllButton.IsInteractable();
                    displayAllButton.interactable = true;
                    if (interactableStateChanged) //simple way to get button graphic transition to refresh
                    {
                        displayAllButton.OnPointerExit(null);
                    }
                }
                else
                {
                    displayAllButton.interactable = false;
                }
            }

            for (int i = 0; i < multiSelectToggles.Length; i++)
            {
                Toggle multiSelectToggle = multiSelectToggles[i];
                if (multiSelectToggle == null)
                {
                    return;
                }

                // Multi-select depends only on whether any shots exist, not on the current
                // selection.
                if (shotCount > 0)
                {
                    multiSelectToggle.interactable = true;
                }
                else
                {
                    multiSelectToggle.interactable = false;
                }
            }
        }

        /// <summary>
        /// Re-applies the current normalized scroll position after the end of the frame, so the
        /// view keeps the same offset after a resize.
        /// </summary>
        void ScrollToCurrentPosition()
        {
            // Cancels any scroll animation running on this component, so a newer scroll request
            // replaces an older one and the two never compete.
            StopAllCoroutines();

            // Unity cannot start a coroutine on an inactive GameObject, so an inactive timeline
            // returns here and does not scroll.
            if (sessionTimelineScrollRect == null || !gameObject.activeInHierarchy)
            {
                return;
            }

            // The position is read now and applied one frame later.
            StartCoroutine(ScrollToPosition(sessionTimelineScrollRect.horizontalNormalizedPosition));
        }

        /// <summary>
        /// Starts the animated scroll to the active shot's entry; it returns without scrolling when
        /// there is no scroll rect, no active shot, or no entry for that shot.
        /// </summary>
        void ScrollToActiveShot()
        {
            StopAllCoroutines();

            if (sessionTimelineScrollRect == null || !gameObject.activeInHierarchy || sessionTimelineEntryContainer == null || sessionViewer == null || sessionViewer.ActiveShot == null || !sessionTimelineEntries.ContainsKey(sessionViewer.ActiveShot))
            {
                return;
            }

            StartCoroutine(ScrollToSelected());
        }

        #endregion

        #region Coroutines

        /// <summary>
        /// Scrolls so that the active entry's left edge is at the left of the viewport, easing from
        /// the current position over half a second.
        /// </summary>
        IEnumerator ScrollToSelected()
        {
            // Waits until the end of the frame so that the entry and container sizes read below
            // come from this frame's layout.
            yield return new WaitForEndOfFrame();

            SessionTimelineEntryUI entry = sessionTimelineEntries[sessionViewer.ActiveShot];
            if (entry == null)
            {
                yield break;
            }

            RectTransform entryRectTransform = entry.RectTransform;
            if (entryRectTransform == null)
            {
                yield break;
            }

            // Gives the entry's left edge relative to the content start: the absolute local x,
            // minus the pivot share of its width, minus the layout's left padding.
            float targetPosition = Mathf.Abs(entryRectTransform.localPosition.x) - entryRectTransform.pivot.x * entryRectTransform.rect.width;
            if(SessionTimelineEntryContainerLayoutGroup != null)
            {
                targetPosition -= SessionTimelineEntryContainerLayoutGroup.padding.left;
            }
            // Divides by the scrollable width, which is the content width minus the viewport
            // width. Example: left edge 300 - 0.5 * 100 - 10 = 240, with a content width of 1200
            // and a viewport of 400, gives 240 / 800 = 0.3; entries near the end clamp to 1.
            float targetScrollPosition = Mathf.Clamp01(targetPosition / (sessionTimelineEntryContainer.rect.width - SessionTimelineScrollRectTransform.rect.width));

            float startScrollPosition = sessionTimelineScrollRect.horizontalNormalizedPosition;
            float lerp = 0;
            float smoothedLerp = 0;
            float duration = 0.5f;

            // lerp moves toward 1 by deltaTime / duration each frame, so about 30 frames at 60
            // fps; SmoothStep eases the start and end of the motion.
            while (lerp < 1 && duration > 0)
            {
                lerp = Mathf.MoveTowards(lerp, 1, Time.deltaTime / duration);
                smoothedLerp = Mathf.SmoothStep(0, 1, lerp);

                sessionTimelineScrollRect.horizontalNormalizedPosition = Mathf.Lerp(startScrollPosition, targetScrollPosition, smoothedLerp);

                yield return null;
            }

            // Sets the exact target after the loop, so the final position has no rounding error
            // from the last interpolation step.
            sessionTimelineScrollRect.horizontalNormalizedPosition = targetScrollPosition;
        }

        IEnumerator ScrollToPosition(float position)
        {
            yield return new WaitForEndOfFrame();

            sessionTimelineScrollRect.horizontalNormalizedPosition = position;
        }

        /// <summary>
        /// Shows exactly one of the two control sets. Example: a width of 650 with the default
        /// threshold shows the condensed controls, and a width of 651 shows the expanded ones.
        /// </summary>
        IEnumerator RectTransformChanged()
        {
            yield return Yielders.EndOfFrame;

            if (condensedControlsContainer != null)
            {
                condensedControlsContainer.SetActive(RectTransform.rect.width <= condensedControlsSize);
            }

            if (expandedControlsContainer != null)
            {
                expandedControlsContainer.SetActive(RectTransform.rect.width > condensedControlsSize);
            }
        }

        #endregion
    }
}
