/*
 * Lays out a session on hidden print pages, one at a time, and captures each page as a texture for
 * the PDF. Print opens the component, stores the viewer and starts ProcessPrinting. That fills the
 * shared header and footer, then goes through the overview, details, comments and shot detail
 * pages in that order, waiting for the end of a frame before each capture. Shot details fit two to
 * a page, using the designed container for the top half and a copy made at initialization for the
 * bottom half. All textures go to PrintManager.SavePDF, and then the component closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DORDANOR.Utilities.Coroutines;
using DORDANOR.UI;
using Assets.Source.GameObjects;
using DORDANOR.Utilities.Singletons;

namespace DORDANOR.FN.UI
{
    public class PrintSessionUI : UIComponent
    {
        /// <summary>
        /// Returns the live list, not a copy, and it is cleared on every reset.
        /// </summary>
        public List<Texture2D> PageTextures
        {
            get { return pageTextures; }
        }

        [SerializeField] [Header("HEADER")] private SessionDataUI sessionData;

        [SerializeField] [Header("SESSION OVERVIEW PAGE")] private GameObject sessionOverviewPage;
        [SerializeField] private TargetUI sessionTarget;
        [SerializeField] private SessionShotOverviewUI sessionShotOverview;

        [SerializeField] [Header("SESSION DETAILS PAGE")] private GameObject sessionDetailsPage;
        [SerializeField] private ShotDataTableUI sessionShotTable;
        [SerializeField] private RectTransform sessionShotTableBody;

        [SerializeField] [Header("SESSION COMMENTS PAGE")] private GameObject sessionCommentPage;
        [SerializeField] private SessionCommentTableUI sessionCommentTable;
        [SerializeField] private RectTransform sessionCommentTableBody;

        [SerializeField] [Header("SHOT DETAILS PAGE")] private GameObject shotDetailsPage;
        [SerializeField] private RectTransform shotDetailsContainer;
        [SerializeField] private ShotDataTableUI shotDetailsShotTable;
        [SerializeField] private TargetUI shotDetailsTarget;

        [SerializeField] [Header("FOOTER")] private Text printDateText;
        [SerializeField] private Text pageNumberText;

        private GameObject activePage;

        private SessionViewerUI sessionViewer;

        private RectTransform bottomShotDetailsContainer;
        private ShotDataTableUI bottomShotDetailsShotTable;
        private TargetUI bottomShotDetailsTarget;

        private IEnumerator printCoroutine;

        protected override void OnInitialized()
        {
            // Without a shot table or target, the shot container is dropped and no bottom copy is
            // made; shot pages are then still numbered and captured, but no shot is filled in.
            if (shotDetailsShotTable == null || shotDetailsTarget == null)
            {
                shotDetailsContainer = null;
            }
            if (shotDetailsContainer != null)
            {
                // The copy shares the parent and is anchored to its lower half; the code expects
                // its first child to be the shot table and its second the target.
                bottomShotDetailsContainer = Instantiate(shotDetailsContainer, shotDetailsContainer.parent).GetComponent<RectTransform>();
                bottomShotDetailsContainer.anchorMin = Vector2.zero;
                bottomShotDetailsContainer.anchorMax = new Vector2(1, 0.5f);

                bottomShotDetailsShotTable = bottomShotDetailsContainer.GetChild(0).GetComponent<ShotDataTableUI>();
                bottomShotDetailsTarget = bottomShotDetailsContainer.GetChild(1).GetComponent<TargetUI>();
            }

            Close();
        }

        protected override void OnReset()
        {
            CloseAllPages();

            // Coroutines started on this component, such as the nested Print calls, are stopped.
            StopAllCoroutines();

            if (sessionTarget != null)
            {
                sessionTarget.Reset();
            }
            if (sessionShotOverview != null)
            {
                sessionShotOverview.Reset();
            }
            if (sessionShotTable != null)
            {
                sessionShotTable.Reset();
            }
            if (sessionCommentTable != null)
            {
                sessionCommentTable.Reset();
            }
            if (shotDetailsShotTable != null)
            {
                shotDetailsShotTable.Reset();
            }
            if (bottomShotDetailsShotTable != null)
            {
                bottomShotDetailsShotTable.Reset();
            }
            if (shotDetailsTarget != null)
            {
                shotDetailsTarget.Reset();
            }
            if (bottomShotDetailsTarget != null)
            {
                bottomShotDetailsTarget.Reset();
            }

            sessionViewer = null;
            activePage = null;
            // A new print numbers its first page 1 and collects into an emptied list.
            currentPageNumber = 1;
            pageTextures.Clear();
        }

        protected override void OnOpened(bool calledFromOnEnable)
        {
            // Each open resets, so state from an earlier print is gone before Print stores the
            // viewer.
            Reset();
        }

        public void Print(SessionViewerUI sessionViewer, string filename, bool printSessionOverview, bool printSessionDetails, bool printSessionComments, List<Shot> printShotDetails)
        {
            Open();
            // Assigned after Open, because the reset run on opening sets sessionViewer to null;
            // PrintManager.PrintSession rejects a null viewer before this point.
            this.sessionViewer = sessionViewer;
            CoroutineManager.Instance.StartCoroutine(ref printCoroutine, ProcessPrinting(filename, printSessionOverview, printSessionDetails, printSessionComments, printShotDetails));
        }

        public void IncrementPageNumber()
        {
            // Shows the number of the page being laid out, then advances: from 1, the first page
            // reads "1" and the counter becomes 2.
            if (pageNumberText != null)
            {
                pageNumberText.text = currentPageNumber.ToString();
            }
            ++currentPageNumber;
        }

        private void OpenPage(GameObject page)
        {
            if (page == null)
            {
                return;
            }
            // Only one page object is active at a time, so the camera captures just the current
            // layout.
            if (activePage != null)
            {
                activePage.SetActive(false);
            }
            page.SetActive(true);
            activePage = page;
        }

        private void CloseAllPages()
        {
            if (sessionOverviewPage != null)
            {
                sessionOverviewPage.SetActive(false);
            }
            if (sessionDetailsPage != null)
            {
                sessionDetailsPage.SetActive(false);
            }
            if (sessionCommentPage != null)
            {
                sessionCommentPage.SetActive(false);
            }
            if (shotDetailsPage != null)
            {
                shotDetailsPage.SetActive(false);
            }
        }

        private IEnumerator ProcessPrinting(string filename, bool printSessionOverview, bool printSessionDetails, bool printSessionComments, List<Shot> printShots)
        {
            if (sessionData != null)
            {
                sessionData.SetSession(sessionViewer.CurrentSession);
            }
            if (printDateText != null)
            {
                // Set once, so every page of one print shows the same date and time.
                var currentTime = DateTime.Now.ToLocalTime();
                printDateText.text = currentTime.ToShortDateString() + " " + currentTime.ToShortTimeString();
            }

            if (printSessionOverview && sessionOverviewPage != null)
            {
                OpenPage(sessionOverviewPage);

                // Numbered before the capture, so the footer in the texture shows this page's
                // number.
                IncrementPageNumber();

                if (sessionTarget != null)
                {
                    yield return StartCoroutine(sessionTarget.Print(sessionViewer, null));
                }
                if (sessionShotOverview != null)
                {
                    sessionShotOverview.Print(sessionViewer.CurrentSession);
                }

                // Waiting for the end of the frame lets the changed UI lay out and draw before the
                // camera renders it.
                yield return Yielders.EndOfFrame;

                pageTextures.Add(PrintManager.Instance.CapturePage());
            }

            // Skipped when the current shooter has no shots. This block captures no texture
            // itself; the table's Print receives this component and the body to fill.
            if (printSessionDetails && sessionShotTable != null && sessionDetailsPage != null && sessionViewer.CurrentShooter.Shots.Count > 0)
            {
                OpenPage(sessionDetailsPage);

                yield return StartCoroutine(sessionShotTable.Print(sessionViewer, this, sessionShotTableBody, null));
            }

            if (printSessionComments && sessionCommentTable != null && sessionCommentPage != null && sessionViewer.CurrentShooter.Shots.Count > 0)
            {
                OpenPage(sessionCommentPage);

                yield return StartCoroutine(sessionCommentTable.Print(sessionViewer, this, sessionCommentTableBody));
            }

            if (printShots != null && printShots.Count > 0 && shotDetailsPage != null)
            {
                OpenPage(shotDetailsPage);

                // Two shots to a page: 5 shots give ceil(2.5) = 3 pages, with shots 0 and 1 on the
                // first, 2 and 3 on the second, and shot 4 alone on the third.
                int neededPages = Mathf.CeilToInt(printShots.Count / 2.0f);
                for (int pageNumber = 0; pageNumber < neededPages; ++pageNumber)
                {
                    IncrementPageNumber();

                    if (shotDetailsContainer != null)
                    {
                        if (pageNumber * 2 < printShots.Count)
                        {
                            var shot = printShots[pageNumber * 2];
                            yield return StartCoroutine(shotDetailsShotTable.Print(sessionViewer, null, null, shot));
                            yield return StartCoroutine(shotDetailsTarget.Print(sessionViewer, shot));
                            shotDetailsContainer.gameObject.SetActive(true);
                        }
                        else
                        {
                            shotDetailsContainer.gameObject.SetActive(false);
                        }
                    }
                    if (bottomShotDetailsContainer != null)
                    {
                        // With an odd count, the last page has no second shot and the bottom half
                        // is hidden; for 5 shots on page index 2, index 5 is past the end.
                        if (pageNumber * 2 + 1 < printShots.Count)
                        {
                            var shot = printShots[pageNumber * 2 + 1];
                            yield return StartCoroutine(bottomShotDetailsShotTable.Print(sessionViewer, null, null, shot));
                            yield return StartCoroutine(bottomShotDetailsTarget.Print(sessionViewer, shot));
                            bottomShotDetailsContainer.gameObject.SetActive(true);
                        }
                        else
                        {
                            bottomShotDetailsContainer.gameObject.SetActive(false);
                        }
                    }

                    yield return Yielders.EndOfFrame;

                    pageTextures.Add(PrintManager.Instance.CapturePage());
                }
            }

            // Called even when no page was captured; SavePDF then returns without writing a file.
            PrintManager.Instance.SavePDF(filename, pageTextures);

            Close();
        }



        private int currentPageNumber = 1;
        /// <summary>
        /// This same list is passed to SavePDF and exposed through PageTextures.
        /// </summary>
        private List<Texture2D> pageTextures = new List<Texture2D>();
    }
}
