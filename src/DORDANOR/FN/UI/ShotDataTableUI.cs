/*
 * Shows a session's shots as a scrollable table whose header row, divider columns and body rows
 * must line up column by column. Rows come from an object pool and are kept in a dictionary keyed
 * by shot. Session viewer events add, remove, focus and regrade rows, and most changes restart one
 * RebuildLayout coroutine while the table is open. RebuildLayout clears all widths, waits a frame
 * for layout groups to measure, takes the widest cell per column across rows and header (capped by
 * columnMaxWidth), then pushes those widths to header, rows and dividers. Print fills the table
 * outside the event flow and captures it as page textures, splitting rows by page height.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Source.GameObjects;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.ObjectPooling;
using DORDANOR.Utilities.Singletons;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
    /// <summary>
    /// The RectTransform property reads this object's width, which RebuildLayout applies as the
    /// minimum width of the header, body and divider areas.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ShotDataTableUI : SessionViewerComponent
    {
        #region Serialized Fields

        // Header
        [Header("HEADER"), SerializeField]
        LayoutElement[] headerHeightLayoutElements;

        [SerializeField]
        LayoutElement headerWidthLayoutElement;

        [SerializeField]
        RectTransform headerColumnContainer;

        [SerializeField]
        ScrollRect headerScrollRect;

        // Main Panel
        [Header("BODY"), SerializeField]
        LayoutElement bodyWidthLayoutElement;

        [SerializeField]
        ScrollRect bodyScrollRect;

        // Dividers

        [Header("DIVIDERS"), SerializeField]
        LayoutElement dividerWidthLayoutElement;

        [SerializeField]
        RectTransform dividerColumnContainer;

        /// <summary>
        /// Minimum height given to each header height element and to each row's own layout element.
        /// </summary>
        [SerializeField]
        float rowMinHeight = 42f;

        [SerializeField]
        ScrollRect dividerScrollRect;

        /// <summary>
        /// Upper bound for any column width; header cells are clamped to it in RebuildLayout and
        /// rows receive it in GetColumnWidths, so a 180 wide header cell counts as 130.
        /// </summary>
        [SerializeField]
        float columnMaxWidth = 130f;

        // Shot Data Entries

        [Header("SHOT DATA ENTRIES"), SerializeField]
        ObjectPoolPreset shotDataEntry;

        [SerializeField]
        RectTransform shotDataEntryContainer;

        /// <summary>
        /// When true, selecting the active shot animates the body scroll so its row comes into
        /// view.
        /// </summary>
        [SerializeField]
        bool autoScrollToActiveShot = true;

        #endregion

        #region Properties

        RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null)
                    rectTransform = GetComponent<RectTransform>();

                return rectTransform;
            }
        }

        /// <summary>
        /// Fetched from the ObjectPoolManager singleton on first read, and only once a preset is
        /// assigned; while it is null OnShotAdded returns early and OnReset skips returning rows.
        /// </summary>
        ObjectPool ShotDataEntryPool
        {
            get
            {
                if (shotDataEntryPool == null && shotDataEntry != null)
                    shotDataEntryPool = ScriptableObjectSingleton<ObjectPoolManager>.Instance.GetObjectPoolFromPreset(shotDataEntry);

                return shotDataEntryPool;
            }
        }

        /// <summary>
        /// Read by ScrollToSelected so the container's top padding is left out of a row's offset.
        /// </summary>
        LayoutGroup ShotDataEntryContainerLayoutGroup
        {
            get
            {
                if (shotDataEntryContainerLayoutGroup == null && shotDataEntryContainer != null)
                    shotDataEntryContainerLayoutGroup = shotDataEntryContainer.GetComponent<LayoutGroup>();

                return shotDataEntryContainerLayoutGroup;
            }
        }

        RectTransform BodyScrollRectTransform
        {
            get
            {
                if (scrollRectTransform == null && bodyScrollRect != null)
                    scrollRectTransform = bodyScrollRect.GetComponent<RectTransform>();

                return scrollRectTransform;
            }
        }

        #endregion

        #region Runtime Fields

        /// <summary>
        /// Filled together with headerColumnLayoutElements in OnInitialized, so index i in both
        /// lists is the same header column; RebuildLayout relies on that pairing.
        /// </summary>
        readonly List<RectTransform> headerColumnRectTransforms = new List<RectTransform>();
        readonly List<LayoutElement> headerColumnLayoutElements = new List<LayoutElement>();

        /// <summary>
        /// RebuildLayout gives divider column i the width in columnWidths[i], and that array has
        /// one slot per header column.
        /// </summary>
        readonly List<LayoutElement> dividerColumnLayoutElements = new List<LayoutElement>();

        /// <summary>
        /// One row per shot; OnShotAdded refuses a shot that is already a key, and Print groups
        /// rows into pages by walking this dictionary.
        /// </summary>
        readonly Dictionary<Shot, ShotDataUI> shotDataEntries = new Dictionary<Shot, ShotDataUI>();

        RectTransform rectTransform;

        ObjectPool shotDataEntryPool;
        LayoutGroup shotDataEntryContainerLayoutGroup;

        RectTransform scrollRectTransform;

        /// <summary>
        /// Both handles are passed by ref so CoroutineManager can start and stop them through these
        /// fields; OnReset and OnClosed stop both.
        /// </summary>
        IEnumerator scrollCoroutine;
        IEnumerator rebuildLayoutCoroutine;

        /// <summary>
        /// One slot per header column, sized once in OnInitialized; RebuildLayout zeroes and
        /// refills it on every pass.
        /// </summary>
        float[] columnWidths;

        /// <summary>
        /// Handed to each row in InitializeShot along with metricMultiplier when the row is
        /// created.
        /// </summary>
        string unitOfMeasure = "mm";
        float metricMultiplier = 25.4f;

        #endregion

        #region Coroutine

        /// <summary>
        /// OnLocalizeEvent is reached through the LocalizationManager class itself, so the handler
        /// added in OnInitialized is removed here before the component goes away.
        /// </summary>
        protected override void OnDestroy()
        {
            LocalizationManager.OnLocalizeEvent -= UpdateLocalization;
            base.OnDestroy();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Runs once to put every header, divider and body layout element into the state that
        /// RebuildLayout later adjusts.
        /// </summary>
        protected override void OnInitialized()
        {
            LocalizationManager.OnLocalizeEvent += UpdateLocalization;

            if (bodyScrollRect != null)
            {
                // Each body scroll change is copied horizontally to the header and dividers by
                // UpdateScrolling.
                bodyScrollRect.onValueChanged.AddListener(UpdateScrolling);
            }

            for (int i = 0; i < headerHeightLayoutElements.Length; i++)
            {
                LayoutElement layoutElement = headerHeightLayoutElements[i];

                if (layoutElement == null)
                    continue;

                // Header rows get a fixed minimum height; -1 leaves preferred height unset and 0
                // flexible height keeps them from stretching.
                layoutElement.minHeight = rowMinHeight;
                layoutElement.preferredHeight = -1f;
                layoutElement.flexibleHeight = 0f;
            }

            if (headerWidthLayoutElement != null)
                headerWidthLayoutElement.minWidth = 0f;

            if (headerColumnContainer != null)
            {
                for (int i = 0; i < headerColumnContainer.childCount; i++)
                {
                    // Every child of the header container counts as one column and is cast to
                    // RectTransform, so the number of children sets the column count.
                    RectTransform headerColumnRectTransform = headerColumnContainer.GetChild(i) as RectTransform;
                    headerColumnRectTransforms.Add(headerColumnRectTransform);
                    LayoutElement headerColumnLayoutElement = headerColumnRectTransform.GetComponent<LayoutElement>();

                    // A missing LayoutElement is added, so each header child always ends up in
                    // headerColumnLayoutElements.
                    if (headerColumnLayoutElement == null)
                        headerColumnLayoutElement = headerColumnRectTransform.gameObject.AddComponent<LayoutElement>();

                    if (headerColumnLayoutElement != null)
                    {
                        // All sizes are unset (-1) with flexible 1, so columns share space evenly
                        // until RebuildLayout assigns preferred widths.
                        headerColumnLayoutElement.minWidth = -1f;
                        headerColumnLayoutElement.minHeight = -1f;
                        headerColumnLayoutElement.preferredWidth = -1f;
                        headerColumnLayoutElement.preferredHeight = -1f;
                        headerColumnLayoutElement.flexibleWidth = 1f;
                        headerColumnLayoutElement.flexibleHeight = 1f;

                        headerColumnLayoutElements.Add(headerColumnLayoutElement);
                    }
                }
            }

            // Sized after the header loop so there is one width slot for each header column
            // collected above.
            columnWidths = new float[headerColumnRectTransforms.Count];

            if (bodyWidthLayoutElement != null)
                bodyWidthLayoutElement.minWidth = 0f;

            if (dividerWidthLayoutElement != null)
                dividerWidthLayoutElement.minWidth = 0f;

            if (dividerColumnContainer != null)
            {
                for (int i = 0; i < dividerColumnContainer.childCount; i++)
                {
                    // Divider children get the same unset, flexible setup as header columns and
                    // later take the header's column widths.
                    RectTransform dividerColumnRectTransform = dividerColumnContainer.GetChild(i) as RectTransform;
                    LayoutElement dividerColumnLayoutElement = dividerColumnRectTransform.GetComponent<LayoutElement>();

                    if (dividerColumnLayoutElement == null)
                        dividerColumnLayoutElement = dividerColumnRectTransform.gameObject.AddComponent<LayoutElement>();

                    if (dividerColumnLayoutElement != null)
                    {
                        dividerColumnLayoutElement.minWidth = -1f;
                        dividerColumnLayoutElement.minHeight = -1f;
                        dividerColumnLayoutElement.preferredWidth = -1f;
                        dividerColumnLayoutElement.preferredHeight = -1f;
                        dividerColumnLayoutElement.flexibleWidth = 1f;
                        dividerColumnLayoutElement.flexibleHeight = 1f;

                        dividerColumnLayoutElements.Add(dividerColumnLayoutElement);
                    }
                }
            }

            if (shotDataEntryContainer != null)
            {
                for (int i = 0; i < shotDataEntryContainer.childCount; i++)
                {
                    // Clears whatever children the container holds in the scene, so it holds only
                    // rows that OnShotAdded creates from the pool.
                    Destroy(shotDataEntryContainer.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Returns every row to the pool, moves all scroll areas back to the left, with the body at
        /// the top (vertical 1), and stops both coroutines. The dictionary is cleared last because
        /// the loop above still walks it.
        /// </summary>
        protected override void OnReset()
        {
            if (ShotDataEntryPool != null)
            {
                foreach (KeyValuePair<Shot, ShotDataUI> shotEntry in shotDataEntries)
                {
                    ShotDataEntryPool.Deactivate(shotEntry.Value.gameObject, 0f);
                }
            }

            if (headerScrollRect != null)
                headerScrollRect.horizontalNormalizedPosition = 0f;

            if (bodyScrollRect != null)
            {
                bodyScrollRect.horizontalNormalizedPosition = 0f;
                bodyScrollRect.verticalNormalizedPosition = 1f;
            }

            if (dividerScrollRect != null)
                dividerScrollRect.horizontalNormalizedPosition = 0f;

            CoroutineManager.Instance.StopCoroutine(ref scrollCoroutine);
            CoroutineManager.Instance.StopCoroutine(ref rebuildLayoutCoroutine);

            shotDataEntries.Clear();
        }

        #endregion

        #region Open/Close

        /// <summary>
        /// OnOpened already starts a rebuild, so a size change reported during opening is skipped
        /// to avoid a second pass.
        /// </summary>
        protected override void OnRectTransformChanged(bool calledFromOpen, bool calledFromOnEnable)
        {
            if (calledFromOpen)
                return;

            CoroutineManager.Instance.StartCoroutine(ref rebuildLayoutCoroutine, RebuildLayout());
        }

        /// <summary>
        /// Resets the body to top-left and rebuilds, since rows added while closed did not trigger
        /// a rebuild.
        /// </summary>
        protected override void OnOpened(bool calledFromOnEnable)
        {
            if (bodyScrollRect != null)
            {
                bodyScrollRect.horizontalNormalizedPosition = 0f;
                bodyScrollRect.verticalNormalizedPosition = 1f;
            }

            CoroutineManager.Instance.StartCoroutine(ref rebuildLayoutCoroutine, RebuildLayout());
        }

        protected override void OnClosed(bool calledFromOnDisable)
        {
            CoroutineManager.Instance.StopCoroutine(ref scrollCoroutine);
            CoroutineManager.Instance.StopCoroutine(ref rebuildLayoutCoroutine);
        }

        #endregion

        #region Event Handlers

        protected override void OnAddListeners()
        {
            // Reset is hooked to both viewer reset and session restart, so either event empties
            // the table.
            sessionViewer.OnSessionViewerReset += Reset;
            sessionViewer.OnSessionInitialized += OnSessionInitialized;
            sessionViewer.OnSessionRestarted += Reset;
            sessionViewer.OnShotAdded += OnShotAdded;
            sessionViewer.OnShotRemoved += OnShotRemoved;
            sessionViewer.OnShotSelected += OnShotSelected;
            sessionViewer.OnShotUnselected += OnShotUnselected;
            sessionViewer.OnSkillChanged += OnSkillChanged;
        }

        protected override void OnRemoveListeners()
        {
            sessionViewer.OnSessionViewerReset -= Reset;
            sessionViewer.OnSessionInitialized -= OnSessionInitialized;
            sessionViewer.OnSessionRestarted -= Reset;
            sessionViewer.OnShotAdded -= OnShotAdded;
            sessionViewer.OnShotRemoved -= OnShotRemoved;
            sessionViewer.OnShotSelected -= OnShotSelected;
            sessionViewer.OnShotUnselected -= OnShotUnselected;
            sessionViewer.OnSkillChanged -= OnSkillChanged;
        }

        protected override void OnSessionInitialized(Session session)
        {
            base.OnSessionInitialized(session);

            // The unit is read only when the session is initialized. The fields start as
            // millimetres with 25.4 (millimetres per inch), and are set to inches with a
            // multiplier of 1 or back to millimetres to match the setting.
            if (UIManager.Instance.ApplicationSettingsScreen.ShotSummaryUnitOfMeasure == "in")
            {
                metricMultiplier = 1f;
                unitOfMeasure = "in";
            }
            else
            {
                metricMultiplier = 25.4f;
                unitOfMeasure = "mm";
            }
        }

        /// <summary>
        /// Creates one row for a new shot under the container and sets its layout: minimum height
        /// rowMinHeight and no flexible size, so rows are not stretched, while its cells are unset
        /// and flexible until RebuildLayout locks their widths.
        /// </summary>
        protected override void OnShotAdded(Shot shot, bool addedOnInitialization)
        {
            base.OnShotAdded(shot, addedOnInitialization);

            if (shotDataEntryContainer == null || ShotDataEntryPool == null) return;
            if (shotDataEntries.ContainsKey(shot)) return;

            // The row takes the unit and multiplier in effect now, so a unit change applies only
            // to rows added after the next session initialization.
            GameObject shotDataEntry = ShotDataEntryPool.Activate(true, shotDataEntryContainer, Vector3.zero, Vector3.zero);

            if (shotDataEntry == null) return;

            ShotDataUI shotData = shotDataEntry.GetComponent<ShotDataUI>();

            if (shotData == null) return;

            shotData.InitializeShot(shot, sessionViewer, unitOfMeasure, metricMultiplier);

            LayoutElement shotDataLayoutElement = shotData.LayoutElement;
            shotDataLayoutElement.minWidth = 0f;
            shotDataLayoutElement.minHeight = rowMinHeight;
            shotDataLayoutElement.preferredWidth = -1f;
            shotDataLayoutElement.preferredHeight = -1f;
            shotDataLayoutElement.flexibleWidth = 0f;
            shotDataLayoutElement.flexibleHeight = 0f;

            for (int i = 0; i < shotData.ColumnLayoutElements.Length; i++)
            {
                LayoutElement layoutElement = shotData.ColumnLayoutElements[i];
                layoutElement.minWidth = -1f;
                layoutElement.minHeight = -1f;
                layoutElement.preferredWidth = -1f;
                layoutElement.preferredHeight = -1f;
                layoutElement.flexibleWidth = 1f;
                layoutElement.flexibleHeight = 1f;
            }

            shotDataEntries.Add(shot, shotData);

            // Closed tables skip the rebuild; OnOpened does one when the table opens.
            if (IsOpen)
                CoroutineManager.Instance.StartCoroutine(ref rebuildLayoutCoroutine, RebuildLayout());
        }

        /// <summary>
        /// Returns the row to the pool and removes it, then asks every remaining row to refresh its
        /// shot number, since numbers can shift after a removal.
        /// </summary>
        protected override void OnShotRemoved(Shot shot)
        {
            base.OnShotRemoved(shot);

            if (!shotDataEntries.ContainsKey(shot)) return;

            ShotDataEntryPool.Deactivate(shotDataEntries[shot].gameObject, 0f);
            shotDataEntries.Remove(shot);

            foreach (KeyValuePair<Shot, ShotDataUI> shotEntry in shotDataEntries)
            {
                shotEntry.Value.UpdateShotNumbers();
            }

            if (IsOpen)
                CoroutineManager.Instance.StartCoroutine(ref rebuildLayoutCoroutine, RebuildLayout());
        }

        /// <summary>
        /// A selection that is not the viewer's current active shot is ignored, so only the active
        /// shot's row gains focus and is scrolled to.
        /// </summary>
        protected override void OnShotSelected(Shot shot)
        {
            base.OnShotSelected(shot);

            if (sessionViewer != null && sessionViewer.ActiveShot != shot) return;
            if (!shotDataEntries.ContainsKey(shot)) return;

            if (shotDataEntries.TryGetValue(shot, out ShotDataUI shotData))
                shotData.SetFocus(true);

            if (autoScrollToActiveShot)
                ScrollToActiveShot();
        }

        protected override void OnShotUnselected(Shot shot)
        {
            base.OnShotUnselected(shot);

            if (!shotDataEntries.ContainsKey(shot)) return;

            if (shotDataEntries.TryGetValue(shot, out ShotDataUI shotData))
                shotData.SetFocus(false);
        }

        /// <summary>
        /// A skill level change regrades every row in place without rebuilding the layout.
        /// </summary>
        protected override void OnSkillChanged(Shooter.SkillLevels skill)
        {
            base.OnSkillChanged(skill);

            foreach (KeyValuePair<Shot, ShotDataUI> shotEntry in shotDataEntries)
            {
                shotEntry.Value.UpdateGrading();
            }
        }

        #endregion

        #region Event Callbacks

        /// <summary>
        /// Called when the scroll position of the table is changed to keep the header and dividers horizontally aligned.
        /// </summary>
        void UpdateScrolling(Vector2 position)
        {
            // Only x is copied, so header and dividers follow horizontal scrolling while the body
            // scrolls vertically on its own.
            if (headerScrollRect != null)
                headerScrollRect.horizontalNormalizedPosition = position.x;

            if (dividerScrollRect != null)
                dividerScrollRect.horizontalNormalizedPosition = position.x;
        }

        /// <summary>
        /// Recalulates the current scroll position of the table.
        /// Useful when the size of the scroll rect changed and we need to scroll back to our position.
        /// </summary>
        void ScrollToCurrentPosition()
        {
            // Reapplies the body's current normalized position at the end of the frame, after a
            // size change has moved the content.
            if (bodyScrollRect == null || !gameObject.activeInHierarchy) return;

            CoroutineManager.Instance.StartCoroutine(ref scrollCoroutine, ScrollToPosition(bodyScrollRect.normalizedPosition));
        }

        /// <summary>
        /// Scrolls to the point at which the active shot is visible.
        /// </summary>
        void ScrollToActiveShot()
        {
            // These guards ensure ScrollToSelected can index the dictionary with the active shot
            // directly.
            if (bodyScrollRect == null || !gameObject.activeInHierarchy || shotDataEntryContainer == null || sessionViewer == null || sessionViewer.ActiveShot == null || !shotDataEntries.ContainsKey(sessionViewer.ActiveShot)) return;

            CoroutineManager.Instance.StartCoroutine(ref scrollCoroutine, ScrollToSelected());
        }

        /// <summary>
        /// New translated text can change cell widths, so an open table rebuilds its columns.
        /// </summary>
        void UpdateLocalization()
        {
            if (IsOpen)
                CoroutineManager.Instance.StartCoroutine(ref rebuildLayoutCoroutine, RebuildLayout());
        }

        #endregion

        #region Display

        /// <summary>
        /// Used to store all the shot data screenshots for a session for printing purposes.
        /// </summary>
        public IEnumerator Print(SessionViewerUI sessionViewer, PrintSessionUI sessionPrinter = null, RectTransform tableBody = null, Shot shotToPrint = null)
        {
            // Clears the table, switches to the given viewer, and adds rows for every shot of the
            // current shooter, or only shotToPrint. It waits on RebuildLayout through this
            // component's own StartCoroutine so capturing starts only after widths are set.
            Reset();

            this.sessionViewer = sessionViewer;

            if (shotToPrint == null)
            {
                for (int i = 0; i < sessionViewer.CurrentShooter.Shots.Count; i++)
                {
                    OnShotAdded(sessionViewer.CurrentShooter.Shots[i], true);
                }
            }
            else
            {
                OnShotAdded(shotToPrint, true);
            }

            yield return StartCoroutine(RebuildLayout());

            if (sessionPrinter != null)
            {
                float bodyHeight = 0f;

                if (tableBody != null)
                    bodyHeight = tableBody.rect.height;

                // Without a body rect, or when all rows fit within its height, the whole table is
                // captured as a single page.
                if (tableBody == null || shotDataEntryContainer.rect.height < bodyHeight)
                {
                    sessionPrinter.IncrementPageNumber();
                    sessionPrinter.PageTextures.Add(PrintManager.Instance.CapturePage());
                }
                else
                {
                    SortedDictionary<int, List<ShotDataUI>> pageShotEntries = new SortedDictionary<int, List<ShotDataUI>>();

                    foreach (KeyValuePair<Shot, ShotDataUI> shotEntry in shotDataEntries)
                    {
                        ShotDataUI shotDataEntry = shotEntry.Value;
                        // Page index is the row's vertical distance from the top divided by page
                        // height, rounded down; with a body height of 500, a row at y -1230 gives
                        // 2.46 and page 2.
                        int startingPageNumber = Mathf.FloorToInt(Mathf.Abs(shotDataEntry.RectTransform.anchoredPosition.y) / bodyHeight);

                        if (pageShotEntries.ContainsKey(startingPageNumber))
                        {
                            if (pageShotEntries.TryGetValue(startingPageNumber, out List<ShotDataUI> shotEntries))
                            {
                                shotEntries.Add(shotDataEntry);
                            }
                        }
                        else
                        {
                            List<ShotDataUI> shotEntries = new List<ShotDataUI>();
                            shotEntries.Add(shotDataEntry);

                            pageShotEntries.Add(startingPageNumber, shotEntries);
                        }

                        // Every row is hidden while grouping, so each page below shows only its
                        // own rows.
                        shotDataEntry.gameObject.SetActive(false);
                    }

                    // The SortedDictionary yields page numbers in ascending order, so pages are
                    // captured top to bottom. Each page shows its rows, waits for end of frame so
                    // they are drawn, captures, then hides them, which leaves all rows inactive
                    // after the last page.
                    foreach (int pageNumber in pageShotEntries.Keys)
                    {
                        if (pageShotEntries.TryGetValue(pageNumber, out List<ShotDataUI> pageEntries))
                        {
                            sessionPrinter.IncrementPageNumber();

                            for (int i = 0; i < pageEntries.Count; i++)
                            {
                                pageEntries[i].gameObject.SetActive(true);
                            }

                            yield return new WaitForEndOfFrame();

                            sessionPrinter.PageTextures.Add(PrintManager.Instance.CapturePage());

                            for (int i = 0; i < pageEntries.Count; i++)
                            {
                                pageEntries[i].gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls to the shot when it was selected.
        /// </summary>
        IEnumerator ScrollToSelected()
        {
            // Waits a frame so row positions reflect the latest layout before the target is
            // computed.
            yield return Yielders.EndOfFrame;

            ShotDataUI entry = shotDataEntries[sessionViewer.ActiveShot];

            if (entry == null) yield return null;

            RectTransform entryRectTransform = entry.RectTransform;

            if (entryRectTransform == null) yield return null;

            // Distance from the container top to the row's top edge: the row's offset minus the
            // part of its height above the pivot. A pivot of 0.5, height 42 and y -300 give 300 -
            // 21 = 279.
            float upY = Mathf.Abs(entryRectTransform.localPosition.y) - (1f - entryRectTransform.pivot.y) * entryRectTransform.rect.height;

            if (ShotDataEntryContainerLayoutGroup != null)
                upY -= ShotDataEntryContainerLayoutGroup.padding.top;

            // Converts that offset to a normalized position over the scrollable range, with 1 at
            // the top. With padding 10 the offset is 269; a 2000 high container in a 500 high
            // viewport gives 1 - 269 / 1500 ≈ 0.82, clamped to 0..1.
            float targetScrollPosition = Mathf.Clamp01(1f - (upY / (shotDataEntryContainer.rect.height - BodyScrollRectTransform.rect.height)));
            float startScrollPosition = bodyScrollRect.verticalNormalizedPosition;

            float lerp = 0f;
            float smoothStepLerp = 0f;
            float duration = 0.5f;

            // Eases from the start position to the target over 0.5 seconds with smoothstep. lerp
            // rises by deltaTime / duration each frame, about 30 frames at 60 fps.
            while (lerp < 1f && duration > 0f)
            {
                lerp = Mathf.MoveTowards(lerp, 1f, Time.deltaTime / duration);
                smoothStepLerp = Mathf.SmoothStep(0f, 1f, lerp);
                bodyScrollRect.verticalNormalizedPosition = Mathf.Lerp(startScrollPosition, targetScrollPosition, smoothStepLerp);

                yield return null;
            }

            // Sets the exact target after the loop, so the last frame's rounding leaves no gap.
            bodyScrollRect.verticalNormalizedPosition = targetScrollPosition;
        }

        /// <summary>
        /// Waits until the end of the frame before applying the position, so it lands after the
        /// layout has updated.
        /// </summary>
        IEnumerator ScrollToPosition(Vector2 position)
        {
            yield return Yielders.EndOfFrame;
            bodyScrollRect.normalizedPosition = position;
        }

        /// <summary>
        /// Rebuilds the overall layout of the ShotDataTable.
        /// 
        /// Updates the component hierarchy and forces the column widths to align.
        /// </summary>
        IEnumerator RebuildLayout()
        {
            // Reset column width
            for (int i = 0; i < columnWidths.Length; i++)
                columnWidths[i] = 0f;

            // Reset layout element widths
            if (headerWidthLayoutElement != null)
                headerWidthLayoutElement.minWidth = -1f;

            // Minimum widths go back to unset before measuring, so the areas can shrink when
            // content gets narrower.
            if (bodyWidthLayoutElement != null)
                bodyWidthLayoutElement.minWidth = -1f;

            if (dividerWidthLayoutElement != null)
                dividerWidthLayoutElement.minWidth = -1f;

            // Reset column preferred width
            for (int i = 0; i < headerColumnLayoutElements.Count; i++)
                headerColumnLayoutElements[i].preferredWidth = -1f;

            // Rows drop their locked widths as well, so the frame wait below measures their
            // natural sizes.
            foreach (KeyValuePair<Shot, ShotDataUI> shotEntry in shotDataEntries)
            {
                if (shotEntry.Value != null)
                    shotEntry.Value.ResetColumnWidths();
            }

            // Wait for layout groups to adjust to new scale and reset
            yield return Yielders.EndOfFrame;

            // Recalculate column widths
            foreach (KeyValuePair<Shot, ShotDataUI> shotEntry in shotDataEntries)
            {
                // Each row receives the shared array by ref along with the cap, so after this loop
                // every slot holds the widest row cell seen for that column.
                if (shotEntry.Value != null)
                    shotEntry.Value.GetColumnWidths(ref columnWidths, columnMaxWidth);
            }

            // Update header column locks with width and recalculate header column width
            for (int i = 0; i < headerColumnLayoutElements.Count; i++)
            {
                // The header cell can widen its column but is capped too: row width 90 with header
                // 110 gives 110, while a header of 150 gives 130.
                float headerColumnWidth = Mathf.Clamp(headerColumnRectTransforms[i].rect.width, 0f, columnMaxWidth);

                if (headerColumnWidth > columnWidths[i])
                    columnWidths[i] = headerColumnWidth;

                // The final width locks the header column, and the same array is applied to rows
                // and dividers below, which keeps all three aligned.
                headerColumnLayoutElements[i].preferredWidth = columnWidths[i];
            }

            // Update shot data entry locks with width
            foreach (KeyValuePair<Shot, ShotDataUI> shotEntry in shotDataEntries)
            {
                if (shotEntry.Value != null)
                    shotEntry.Value.SetColumnWidths(columnWidths);
            }

            // Update divider column locks with width
            for (int i = 0; i < dividerColumnLayoutElements.Count; i++)
            {
                dividerColumnLayoutElements[i].preferredWidth = columnWidths[i];
            }

            // The component's own width becomes the minimum width of header, body and dividers, so
            // they fill it at least and can grow wider when the columns need more space.
            float rootWidth = RectTransform.rect.width;

            // Set widths to width of the class
            if (headerWidthLayoutElement != null)
                headerWidthLayoutElement.minWidth = rootWidth;

            if (bodyWidthLayoutElement != null)
                bodyWidthLayoutElement.minWidth = rootWidth;

            if (dividerWidthLayoutElement != null)
                dividerWidthLayoutElement.minWidth = rootWidth;
        }

        #endregion
    }
}
