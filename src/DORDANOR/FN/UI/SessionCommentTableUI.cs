/*
 * Keeps one pooled ShotCommentsUI row per Shot in a scrolling list, driven by session viewer
 * events wired in OnAddListeners. Shot add and remove events activate or deactivate pooled rows
 * and keep the shotCommentsEntries dictionary in step with them. Comment events are forwarded to
 * the matching row, and selection events toggle row focus. When autoScrollToActiveShot is set,
 * selection events also start an eased scroll coroutine through the shared CoroutineManager, using
 * the scrollCoroutine reference that reset and close also use to stop it. Print rebuilds rows only
 * for shots that have comments, then captures page textures by showing the rows one page slice at
 * a time, resetting before and after.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Source.GameObjects;
using DORDANOR.Utilities.Singletons;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.ObjectPooling;

namespace DORDANOR.FN.UI
{
    public class SessionCommentTableUI : SessionViewerComponent
    {
        [Space(15), SerializeField] private ScrollRect scrollRect = null;

        /// <summary>
        /// Pool preset; the pool itself is fetched from ObjectPoolManager on first use through
        /// ShotCommentsPool.
        /// </summary>
        [Header("SHOT COMMENTS ENTRIES"), SerializeField] private ObjectPoolPreset shotCommentsEntry = null;
        [SerializeField] private RectTransform shotCommentsEntryContainer = null;

        [SerializeField] private bool autoScrollToActiveShot = true;

        /// <summary>
        /// Maps each shot to its row. Comment, focus and scroll updates only reach shots present
        /// here, and OnReset clears it after returning the rows to the pool.
        /// </summary>
        private Dictionary<Shot, ShotCommentsUI> shotCommentsEntries = new Dictionary<Shot, ShotCommentsUI>();

        private ObjectPool shotCommentsPool = null;
        private LayoutGroup shotCommentsEntryContainerLayoutGroup = null;

        private RectTransform scrollRectTransform = null;

        /// <summary>
        /// Handle of the running scroll coroutine, passed by ref to the CoroutineManager so OnReset
        /// and OnClosed can stop the same coroutine that was started.
        /// </summary>
        private IEnumerator scrollCoroutine = null;

        #region Properties

        /// <summary>
        /// Fetched on first access and cached; while no preset is assigned it stays null and the
        /// lookup is retried on each access.
        /// </summary>
        private ObjectPool ShotCommentsPool
        {
            get
            {
                // Lazy Loading
                if (shotCommentsPool == null && shotCommentsEntry != null)
                {
                    shotCommentsPool = ScriptableObjectSingleton<ObjectPoolManager>.Instance.GetObjectPoolFromPreset(shotCommentsEntry);
                }

                return shotCommentsPool;
            }
        }

        /// <summary>
        /// Its top padding is subtracted in ScrollToSelected; null if the container has no
        /// LayoutGroup.
        /// </summary>
        private LayoutGroup ShotCommentsEntryContainerLayoutGroup
        {
            get
            {
                // Lazy Loading
                if (shotCommentsEntryContainerLayoutGroup == null && shotCommentsEntryContainer != null)
                {
                    shotCommentsEntryContainerLayoutGroup = shotCommentsEntryContainer.GetComponent<LayoutGroup>();
                }

                return shotCommentsEntryContainerLayoutGroup;
            }
        }

        /// <summary>
        /// Its height is the visible viewport height used to turn a row offset into a normalized
        /// scroll value.
        /// </summary>
        private RectTransform ScrollRectTransform
        {
            get
            {
                // Lazy Loading
                if (scrollRectTransform == null && scrollRect != null)
                {
                    scrollRectTransform = scrollRect.GetComponent<RectTransform>();
                }

                return scrollRectTransform;
            }
        }

        #endregion

        #region SessionViewerComponent

        /// <summary>
        /// Destroys any children the container already holds, but only while the pool has not yet
        /// been fetched, since the check reads the backing field rather than the lazy property.
        /// </summary>
        protected override void OnInitialized()
        {

            if (shotCommentsPool == null && shotCommentsEntryContainer != null)
            {
                // Remove all children
                for (int i = 0; i < shotCommentsEntryContainer.childCount; ++i)
                {
                    Destroy(shotCommentsEntryContainer.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Rows go back to the pool rather than being destroyed, so the next session reuses them;
        /// the dictionary is cleared only after the loop has walked it.
        /// </summary>
        protected override void OnReset()
        {
            if (ShotCommentsPool != null)
            {
                // Deactivate pool objects without destroying them
                foreach (var shotCommentEntry in shotCommentsEntries)
                {
                    ShotCommentsPool.Deactivate(shotCommentEntry.Value.gameObject);
                }
            }

            // Scroll to top
            if (scrollRect != null)
            {
                // In a ScrollRect a normalized vertical position of 1 is the top and 0 is the
                // bottom.
                scrollRect.verticalNormalizedPosition = 1.0f;
            }

            // Stop Coroutinges
            MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(ref scrollCoroutine);

            // Clear shot entries
            shotCommentsEntries.Clear();
        }

        protected override void OnOpened(bool calledFromOnEnable)
        {
            // Scroll to top
            if (scrollRect != null)
            {
                scrollRect.verticalNormalizedPosition = 1.0f;
            }
            
            // Scroll To Shot
            if (autoScrollToActiveShot)
            {
                ScrollToActiveShot();
            }
        }

        protected override void OnClosed(bool calledFromOnDisable)
        {
            // Stop Coroutinges
            MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(ref scrollCoroutine);
        }

        protected override void OnAddListeners()
        {
            // Both a viewer reset and a session restart route to Reset.
            sessionViewer.OnSessionViewerReset += Reset;
            sessionViewer.OnSessionRestarted += Reset;

            sessionViewer.OnShotAdded += OnShotAdded;
            sessionViewer.OnShotRemoved += OnShotRemoved;

            sessionViewer.OnShotSelected += OnShotSelected;
            sessionViewer.OnShotUnselected += OnShotUnselected;

            sessionViewer.OnShotCommentAdded += OnShotCommentAdded;
            sessionViewer.OnShotCommentRemoved += OnShotCommentRemoved;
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
        }

        /// <summary>
        /// Ignores a shot that already has a row. If the pool yields no object or the object has no
        /// ShotCommentsUI, the shot is never registered, so later comment and selection events for
        /// it are skipped.
        /// </summary>
        protected override void OnShotAdded(Shot shot, bool addedOnInitialization)
        {
            base.OnShotAdded(shot, addedOnInitialization);

            if (shotCommentsEntries.ContainsKey(shot))
            {
                return;
            }

            // Add Comment Entry
            GameObject shotCommentEntryObject = ShotCommentsPool.Activate(true, shotCommentsEntryContainer);
            if (shotCommentEntryObject == null)
            {
                return;
            }

            ShotCommentsUI shotCommentEntryUI = shotCommentEntryObject.GetComponent<ShotCommentsUI>();
            if (shotCommentEntryUI == null)
            {
                return;
            }

            shotCommentEntryUI.Initialize(shot, sessionViewer);
            shotCommentsEntries.Add(shot, shotCommentEntryUI);
        }

        protected override void OnShotRemoved(Shot shot)
        {
            base.OnShotRemoved(shot);

            if (!shotCommentsEntries.ContainsKey(shot))
            {
                return;
            }

            // Remove Comment Entry
            ShotCommentsUI shotCommentEntryUI;
            if (shotCommentsEntries.TryGetValue(shot, out shotCommentEntryUI))
            {
                ShotCommentsPool.Deactivate(shotCommentEntryUI.gameObject);
            }

            shotCommentsEntries.Remove(shot);

            // Fix indices
            foreach (KeyValuePair<Shot, ShotCommentsUI> shotCommentEntries in shotCommentsEntries)
            {
                shotCommentEntries.Value.UpdateShotNumber();
            }
        }

        /// <summary>
        /// Focuses the row if one exists; the scroll runs regardless, because ScrollToActiveShot
        /// checks for the active shot's row itself.
        /// </summary>
        protected override void OnShotSelected(Shot shot)
        {
            base.OnShotSelected(shot);

            ShotCommentsUI shotCommentEntryUI;
            if (shotCommentsEntries.TryGetValue(shot, out shotCommentEntryUI))
            {
                shotCommentEntryUI.SetFocus(true);
            }

            if (autoScrollToActiveShot)
            {
                ScrollToActiveShot();
            }
        }

        protected override void OnShotUnselected(Shot shot)
        {
            base.OnShotUnselected(shot);

            if (!shotCommentsEntries.ContainsKey(shot))
            {
                return;
            }

            ShotCommentsUI shotCommentEntryUI;
            if (shotCommentsEntries.TryGetValue(shot, out shotCommentEntryUI))
            {
                shotCommentEntryUI.SetFocus(false);
            }

            // Scrolls to whichever shot is active now, not to the shot that was just unselected.
            if (autoScrollToActiveShot)
            {
                ScrollToActiveShot();
            }
        }

        /// <summary>
        /// Forwards the comment to the shot's row; shots without a row are ignored.
        /// </summary>
        protected override void OnShotCommentAdded(Shot shot, Comment comment)
        {
            base.OnShotCommentAdded(shot, comment);

            if (!shotCommentsEntries.ContainsKey(shot))
            {
                return;
            }

            ShotCommentsUI shotCommentEntryUI;
            if (shotCommentsEntries.TryGetValue(shot, out shotCommentEntryUI))
            {
                shotCommentEntryUI.AddComment(comment);
            }
        }

        protected override void OnShotCommentRemoved(Shot shot, Comment comment)
        {
            base.OnShotCommentRemoved(shot, comment);

            if (!shotCommentsEntries.ContainsKey(shot))
            {
                return;
            }

            ShotCommentsUI shotCommentEntryUI;
            if (shotCommentsEntries.TryGetValue(shot, out shotCommentEntryUI))
            {
                shotCommentEntryUI.RemoveComment(comment);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Re-applies the current normalized position after the end of the frame, through the same
        /// coroutine handle as the other scroll path.
        /// </summary>
        private void ScrollToCurrentPosition()
        {
            if (scrollRect == null || !gameObject.activeInHierarchy)
            {
                return;
            }

            // Scroll To Current Position
            MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref scrollCoroutine, ScrollToPosition(scrollRect.verticalNormalizedPosition));
        }

        /// <summary>
        /// Returns early unless the table is active in the hierarchy and the active shot has a row,
        /// so the dictionary lookup inside ScrollToSelected finds its key.
        /// </summary>
        private void ScrollToActiveShot()
        {
            if (scrollRect == null || !gameObject.activeInHierarchy || shotCommentsEntryContainer == null || sessionViewer == null)
            {
                return;
            }

            if (sessionViewer.ActiveShot == null || !shotCommentsEntries.ContainsKey(sessionViewer.ActiveShot))
            {
                return;
            }

            // Scroll To Selected Entry Position
            MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref scrollCoroutine, ScrollToSelected());
        }

        #endregion

        #region Printing

        /// <summary>
        /// Resets, switches to the given viewer, and creates rows only for shots with at least one
        /// comment. It then waits one frame so the layout gives rows and container their heights
        /// before measuring. The viewer passed in stays assigned after printing.
        /// </summary>
        public IEnumerator Print(SessionViewerUI sessionViewer, PrintSessionUI sessionPrinter, RectTransform tableBody)
        {
            // Reset
            Reset();

            // Update Session Viewer Reference
            this.sessionViewer = sessionViewer;

            // Setup Shot Entries
            for (int shotIndex = 0; shotIndex < sessionViewer.CurrentShooter.Shots.Count; shotIndex++)
            {
                Shot shot = sessionViewer.CurrentShooter.Shots[shotIndex];
                if (shot != null && shot.Comments.Count > 0)
                {
                    OnShotAdded(shot, true);
                }
            }
            yield return Yielders.EndOfFrame;

            // Capture Page
            float tableBodyHeight = tableBody.rect.height;
            // If the whole container is shorter than the table body, the list is captured as a
            // single page as it stands.
            if (shotCommentsEntryContainer.rect.height < tableBodyHeight)
            {
                // Increment Page Count
                sessionPrinter.IncrementPageNumber();

                // Capture Current Page
                sessionPrinter.PageTextures.Add(MonoBehaviourSingleton<PrintManager>.Instance.CapturePage());
            }
            else
            {
                // Capture Comments
                SortedDictionary<int, List<ShotCommentsUI>> pageShotEntries = new SortedDictionary<int, List<ShotCommentsUI>>();

                // Sort entries based on page
                foreach (KeyValuePair<Shot, ShotCommentsUI> shotEntry in shotCommentsEntries)
                {
                    ShotCommentsUI shotCommentsEntry = shotEntry.Value;

                    // Example: tableBodyHeight 800 and a row at anchored y -1700 give 1700 / 800 =
                    // 2.125, floored to page 2.
                    int pageIndex = Mathf.FloorToInt(Mathf.Abs(shotCommentsEntry.RectTransform.anchoredPosition.y) / tableBodyHeight);
                    if (pageShotEntries.ContainsKey(pageIndex))
                    {
                        List<ShotCommentsUI> entries;
                        if (pageShotEntries.TryGetValue(pageIndex, out entries))
                        {
                            entries.Add(shotCommentsEntry);
                        }
                    }
                    else
                    {
                        List<ShotCommentsUI> entries = new List<ShotCommentsUI>();
                        entries.Add(shotCommentsEntry);
                        pageShotEntries.Add(pageIndex, entries);
                    }

                    // Disable entries
                    shotCommentsEntry.gameObject.SetActive(false);
                }

                // Process Pages
                foreach (int pageIndex in pageShotEntries.Keys)
                {
                    List<ShotCommentsUI> pageEntries;

                    if (pageShotEntries.TryGetValue(pageIndex, out pageEntries))
                    {
                        // Increment page count
                        sessionPrinter.IncrementPageNumber();

                        // Enable entries on page
                        for (int j = 0; j < pageEntries.Count; ++j)
                        {
                            pageEntries[j].gameObject.SetActive(true);
                        }

                        // Wait for the end of the frame for precise results
                        yield return Yielders.EndOfFrame;

                        // Capture Current Page
                        sessionPrinter.PageTextures.Add(MonoBehaviourSingleton<PrintManager>.Instance.CapturePage());

                        // Disable page entries
                        for (int j = 0; j < pageEntries.Count; ++j)
                        {
                            pageEntries[j].gameObject.SetActive(false);
                        }
                    }
                }
            }

            // Reset
            Reset();
        }

        #endregion

        #region Coroutines

        /// <summary>
        /// Waits until the end of the frame so the layout has placed the rows before their
        /// positions are read.
        /// </summary>
        private IEnumerator ScrollToSelected()
        {
            yield return Yielders.EndOfFrame;

            //Get Current Shot Row
            ShotCommentsUI entry = shotCommentsEntries[sessionViewer.ActiveShot];
            if (entry == null)
            {
                yield return null;
            }

            RectTransform entryRectTransform = entry.RectTransform;
            if (entryRectTransform == null)
            {
                yield return null;
            }

            // Calculate the end scroll position of the selected comment
            float position = Mathf.Abs(entryRectTransform.localPosition.y) - (1.0f - entryRectTransform.pivot.y) * entryRectTransform.rect.height;

            // Includes top padding
            if (ShotCommentsEntryContainerLayoutGroup != null)
            {
                position -= ShotCommentsEntryContainerLayoutGroup.padding.top;
            }

            // Divides by the scrollable range, which is the container height minus the viewport
            // height. Example: container 1200, viewport 400 and position 240 give 1 - 240 / 800 =
            // 0.7. Rows near the end clamp to 0.
            float targetScrollPosition = Mathf.Clamp01(1.0f - position / (shotCommentsEntryContainer.rect.height - ScrollRectTransform.rect.height));
            float startScrollPosition = scrollRect.verticalNormalizedPosition;

            // Scroll To!
            float lerp = 0.0f;
            float value = 0.0f;
            // The step of deltaTime / 0.5 brings lerp from 0 to 1 in about half a second, and
            // SmoothStep eases the motion at both ends.
            float duration = 0.5f;

            while (lerp < 1.0f && duration > 0.0f)
            {
                lerp = Mathf.MoveTowards(lerp, 1.0f, Time.deltaTime / duration);

                value = Mathf.SmoothStep(0.0f, 1.0f, lerp);

                // Set Final Position
                scrollRect.verticalNormalizedPosition = Mathf.Lerp(startScrollPosition, targetScrollPosition, value);

                // Yield
                yield return null;
            }

            // Snap to ensure it ends up in the exact final position
            scrollRect.verticalNormalizedPosition = targetScrollPosition;
        }

        /// <summary>
        /// Sets the given position once, after the end of the frame.
        /// </summary>
        private IEnumerator ScrollToPosition(float position)
        {
            yield return Yielders.EndOfFrame; scrollRect.verticalNormalizedPosition = position;
        }

        #endregion
    }
}
