/*
 * Plots the selected shot's horizontal and vertical deviation against time as two traces on a
 * graph scaled in ring scores, then overlays an aim band and two black-ring bands. Session viewer
 * events drive it: session initialization stores the current target and switches score markers,
 * shot selection stores the shot, and each Refresh redraws both traces from scratch through
 * DrawShot. Playback changes only move the shared material's _Reveal value, so both traces reveal
 * together without a redraw. Layout changes restart a coroutine that sizes the black bands once
 * the frame ends. A target must be set before any drawing, because DrawShot divides by
 * numSections, which UpdateScoreSegments derives from the target.
 */
using Assets.Source.GameObjects;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DORDANOR.FN.UI
{
    public class ShotXYtViewUI : SessionViewerComponent
    {
        [Header("GRAPH")]
        [SerializeField]
        private RectTransform graphContainer;
        [SerializeField]
        private RectTransform topBlackArea;
        [SerializeField]
        private RectTransform bottomBlackArea;
        /// <summary>
        /// Index i of each marker list belongs to ring i + 1; UpdateScoreSegments toggles only the
        /// first ten entries, while OnReset turns off every entry.
        /// </summary>
        [SerializeField]
        private List<GameObject> topScoreSpacers;
        [SerializeField]
        private List<GameObject> bottomScoreSpacers;
        [SerializeField]
        private List<RectTransform> topScoreLines;
        [SerializeField]
        private List<RectTransform> bottomScoreLines;

        [Header("SHOT TRACE")]
        [SerializeField]
        private RectTransform xAimPanel;
        [SerializeField]
        private RectTransform yAimPanel;
        [SerializeField]
        private RectTransform xShotTraceContainer;
        [SerializeField]
        private ShotTraceUI xShotTrace;
        [SerializeField]
        private Color xShotTraceColor = Color.white;
        [SerializeField]
        private RectTransform yShotTraceContainer;
        [SerializeField]
        private ShotTraceUI yShotTrace;
        [SerializeField]
        private Color yShotTraceColor = Color.white;
        [SerializeField]
        private int shotTraceWidth = 10;

        private Shot shot = null;
        private Target target = null;

        /// <summary>
        /// Set to (HighestRing - MinimumRing) * 2 + 2; DrawShot divides the graph height by it to
        /// get pixels per section.
        /// </summary>
        private int numSections       = 0;
        /// <summary>
        /// Set to HighestRing + 1; a sample sits (highestScore - score) sections away from the
        /// trace baseline.
        /// </summary>
        private float highestScore = 0;

        /// <summary>
        /// One copy is shared by both traces, so a single _Reveal value drives both.
        /// </summary>
        private Material shotTraceMaterial = null;

        /// <summary>
        /// Signed trace heights of samples inside the pre-hit window, rebuilt by each DrawShot and
        /// summarised by DrawAimPanel.
        /// </summary>
        private List<float> xAimPoints = new List<float>();
        private List<float> yAimPoints = new List<float>();

        protected override void OnInitialized()
        {
            // Both traces are required because they share one material copied from the x trace.
            // Changing the copy leaves the source material untouched. _Reveal starts at 1, so the
            // traces show fully until playback reports a position.
            if(xShotTrace != null && yShotTrace != null)
            {
                xShotTrace.SetWidth(shotTraceWidth);
                yShotTrace.SetWidth(shotTraceWidth);

                shotTraceMaterial = new Material(xShotTrace.material);
                shotTraceMaterial.SetFloat("_Reveal", 1);
                xShotTrace.material = shotTraceMaterial;
                yShotTrace.material = shotTraceMaterial;
            }
        }

        protected override void OnReset()
        {
            ClearShotTraces();
            HideAimPanels();
            HideBlackAreas();

            // Every configured marker is switched off here; UpdateScoreSegments switches the
            // matching range back on when a session initializes.
            for(int i = 0; i < topScoreLines.Count; i++)
            {
                GameObject scoreLineObject = topScoreLines[i].gameObject;
                if(scoreLineObject != null)
                {
                    scoreLineObject.SetActive(false);
                }
            }

            for(int i = 0; i < bottomScoreLines.Count; i++)
            {
                GameObject scoreLineObject = bottomScoreLines[i].gameObject;
                if (scoreLineObject != null)
                {
                    scoreLineObject.SetActive(false);
                }
            }

            for(int i = 0; i < topScoreSpacers.Count; i++)
            {
                GameObject scoreSpacerObject = topScoreSpacers[i];
                if(scoreSpacerObject != null)
                {
                    scoreSpacerObject.SetActive(false);
                }
            }

            for (int i = 0; i < bottomScoreSpacers.Count; i++)
            {
                GameObject scoreSpacerObject = bottomScoreSpacers[i];
                if (scoreSpacerObject != null)
                {
                    scoreSpacerObject.SetActive(false);
                }
            }

            // With target cleared, the Refresh below takes its clearing path, so nothing draws
            // until a new session supplies a target.
            shot = null;
            target = null;
            numSections = 0;
            highestScore = 0.0f;

            Refresh();
        }

        protected override void OnRectTransformChanged(bool calledFromOpen, bool calledFromOnEnable)
        {
            // When calledFromOpen is true only the black bands update here; OnOpened makes its own
            // Refresh call.
            UpdateBlackArea();
            if (!calledFromOpen) {
                Refresh();
            }
        }

        protected override void OnOpened(bool calledFromOnEnable)
        {
            Refresh();
        }

        protected override void OnAddListeners()
        {
            // Reset is wrapped in a new delegate. The matching removal still works because
            // delegates compare equal by target and method.
            sessionViewer.OnSessionViewerReset += new System.Action(Reset);
            sessionViewer.OnSessionInitialized += OnSessionInitialized;
            sessionViewer.OnSessionRestarted += OnSessionRestarted;
            sessionViewer.OnShotSelected += OnShotSelected;
            sessionViewer.OnShotUnselected += OnShotUnselected;
            sessionViewer.OnShotPlaybackChanged += OnShotPlaybackChanged;
        }

        protected override void OnRemoveListeners()
        {
            sessionViewer.OnSessionViewerReset -= new System.Action(Reset);
            sessionViewer.OnSessionInitialized -= OnSessionInitialized;
            sessionViewer.OnSessionRestarted -= OnSessionRestarted;
            sessionViewer.OnShotSelected -= OnShotSelected;
            sessionViewer.OnShotUnselected -= OnShotUnselected;
            sessionViewer.OnShotPlaybackChanged -= OnShotPlaybackChanged;
        }

        protected override void OnSessionInitialized(Session session)
        {
            base.OnSessionInitialized(session);

            // Null and field-mode sessions leave the stored target and score markers as they were.
            if(session == null || session.IsInFieldMode)
            {
                return;
            }

            // The target must be stored first, because UpdateScoreSegments reads its ring range.
            target = sessionViewer.CurrentTarget;

            UpdateScoreSegments();
        }

        protected override void OnSessionRestarted()
        {
            base.OnSessionRestarted();

            // Add the field mode checks, because this component still gets invoked in field mode
            if (currentSession == null || currentSession.IsInFieldMode)
            {
                return;
            }

            // A restart drops the displayed shot but keeps the target and markers, so Refresh only
            // clears the traces and aim panels.
            shot = null;

            Refresh();
        }

        protected override void OnShotSelected(Shot shot)
        {
            base.OnShotSelected(shot);

            if (currentSession == null || currentSession.IsInFieldMode)
            {
                return;
            }

            // Ignore this shot if it's not the active one
            if (shot != sessionViewer.ActiveShot)
            {
                return;
            }

            // The parameter shadows the field, hence this.shot.
            this.shot = shot;

            Refresh();
        }

        protected override void OnShotUnselected(Shot shot)
        {
            base.OnShotUnselected(shot);

            if (currentSession == null || currentSession.IsInFieldMode)
            {
                return;
            }

            // Don't clear the shot if we weren't the one who set it
            if (shot != this.shot)
            {
                return;
            }

            this.shot = null;

            Refresh();
        }

        protected override void OnShotPlaybackChanged(float shotPlaybackPosiion, bool isShotPlaying)
        {
            base.OnShotPlaybackChanged(shotPlaybackPosiion, isShotPlaying);

            if (currentSession == null || currentSession.IsInFieldMode)
            {
                return;
            }

            if(shotTraceMaterial != null)
            {
                // The playback position is passed straight through; both traces use this material,
                // so they reveal in step.
                shotTraceMaterial.SetFloat("_Reveal", shotPlaybackPosiion);
            }
        }

        void Refresh()
        {
            // Any missing piece leads to clearing rather than drawing; DrawShot uses every one of
            // these references without further checks.
            if(!gameObject.activeInHierarchy || shot == null || xShotTrace == null || yShotTrace == null || graphContainer == null || target == null)
            {
                ClearShotTraces();
                HideAimPanels();

                return;
            }

            DrawShot();
        }

        void UpdateScoreSegments()
        {
            // Both bounds default to 12. With no target, no i + 1 in 1..10 reaches 12, so every
            // marker turns off, and numSections and highestScore keep their previous values.
            int topScoreLine = 12;
            int bottomScoreLine = 12;
            if (target != null)
            {
                topScoreLine = target.HighestRing;
                bottomScoreLine = target.MinimumRing;

                // Example: rings 5 to 10 give (10 - 5) * 2 + 2 = 12 sections and highestScore 11.
                numSections = (target.HighestRing - target.MinimumRing) * 2 + 2;
                highestScore = target.HighestRing + 1;
            }

            GameObject scoreTop = null;
            GameObject scoreBot = null;
            GameObject spacerTop = null;
            GameObject spacerBot = null;
            for(int i = 0; i < 10; i++)
            {
                // Get the line segments
                if (i < topScoreLines.Count)
                {
                    scoreTop = topScoreLines[i].gameObject;
                }
                else
                {
                    scoreTop = null;
                }

                if (i < bottomScoreLines.Count)
                {
                    scoreBot = bottomScoreLines[i].gameObject;
                }
                else
                {
                    scoreBot = null;
                }

                // Get the spacers
                if (i < topScoreSpacers.Count)
                {
                    spacerTop = topScoreSpacers[i];
                }
                else
                {
                    spacerTop = null;
                }

                if (i < bottomScoreSpacers.Count)
                {
                    spacerBot = bottomScoreSpacers[i];
                }
                else
                {
                    spacerBot = null;
                }

                // Marker i is shown when ring i + 1 lies within MinimumRing..HighestRing
                // inclusive; with rings 5 to 10, indices 4 through 9 are on. All four objects at
                // index i share this flag.
                bool setActive = (i + 1 >= bottomScoreLine) && !(i + 1 > topScoreLine);
                if (scoreTop != null)
                {
                    scoreTop.SetActive(setActive);
                }

                if (spacerTop != null)
                {
                    spacerTop.SetActive(setActive);
                }

                if (scoreBot != null)
                {
                    scoreBot.SetActive(setActive);
                }

                if (spacerBot != null)
                {
                    spacerBot.SetActive(setActive);
                }
            }
        }

        void UpdateBlackArea()
        {
            // Cancels any DrawBlackArea still waiting for the end of the frame, so only the latest
            // layout is applied. StopAllCoroutines stops every coroutine on this component.
            StopAllCoroutines();

            // Unity cannot start a coroutine on an inactive object, so the bands are left
            // unchanged until a later call.
            if(!gameObject.activeInHierarchy || topBlackArea == null || bottomBlackArea == null || graphContainer == null || target == null)
            {
                return;
            }

            StartCoroutine(DrawBlackArea());
        }

        void DrawShot()
        {
            ClearShotTraces();

            xAimPoints.Clear();
            yAimPoints.Clear();

            // Kept as a float so that i / pointCount below is a fractional progress value and not
            // integer division.
            float pointCount = shot.points.Count;

            // position the starting edge
            float adjustedX = 1.0f - (((shot.GetShotDuration(includeFollowThrough: false) + 1) / 4.0f));
            // Step spreads the whole trace over its full duration divided by four of the graph
            // width. Starting at 1 - (d + 1) / 4, with d the duration without follow-through,
            // places the end of d at 0.75 of the width. For example, d = 2 starts at 0.25 and
            // reaches 0.75, leaving the last quarter for follow-through.
            xShotTraceContainer.anchorMin = new Vector2(adjustedX, xShotTraceContainer.anchorMin.y);
            xShotTraceContainer.anchorMax = new Vector2(adjustedX, xShotTraceContainer.anchorMax.y);

            yShotTraceContainer.anchorMin = new Vector2(adjustedX, yShotTraceContainer.anchorMin.y);
            yShotTraceContainer.anchorMax = new Vector2(adjustedX, yShotTraceContainer.anchorMax.y);

            // determine shot duration in px
            float step = (shot.GetShotDuration (includeFollowThrough: true) / 4.0f) * graphContainer.rect.width / shot.points.Count;


            // calculate the aim panels starting at the hit and ending at the follow through
            int hitIndex = shot.GetHitIndex() + 1;
            // With these constants the window runs from 79 samples before hitIndex (round(13.2 /
            // 50 * 300) = 79) to 13 samples before it (round(0.044 * 300) = 13). Only indices
            // strictly between these bounds are kept, so the window holds at most 65 samples.
            int startIndex = (int)(hitIndex - Mathf.Round(13.2f/50.0f*300.0f)); // Hardcoded due to pre-set testing settings
            int endIndex = (int)(hitIndex - Mathf.Round(0.044f * 300.0f));

            // determine section height in pixels
            float sectionHeight = graphContainer.rect.height / numSections;
            // An eighth of the width, so the aim panel width sectionWidth * 2 is a quarter of it.
            // triggerOffset below works out to 13 * step plus that panel width, and DrawAimPanel
            // places the panel at its negative.
            float sectionWidth = graphContainer.rect.width / 8;

            float triggerOffset = (hitIndex - endIndex) * step + (sectionWidth * 2);

            for(int i = 0; i < pointCount; i++)
            {
                CurvePoint sample = shot.points[i];
                // Samples with failures add neither a trace point nor an aim point, but their
                // index still advances x, leaving a gap.
                if(sample.failures == 0)
                {
                    // Each axis is scored alone by zeroing the other coordinate, so the two traces
                    // show horizontal and vertical deviation separately.
                    float xScore = target.CalculateScore(new Vector2(sample.X, 0.0f), true);
                    float yScore = target.CalculateScore(new Vector2(0.0f, sample.Y), true);

                    Vector3 xSample = Vector3.zero;
                    xSample.x = i * step;
                    if (xScore == 0) { xScore = 1e-6f; }
                    // Distance from the baseline grows as the score drops. With highestScore 11,
                    // sectionHeight 20 and score 10.5, the height is 10, flipped to -10 when X is
                    // positive.
                    xSample.y = (highestScore - xScore) * sectionHeight; 
                    if (sample.X > 0.0f)
                    {
                        xSample.y *= -1.0f;
                    }
                    xShotTrace.AddPoint(new ShotTraceUI.ShotTraceSample(xSample, xShotTraceColor, (i / pointCount)));

                    Vector3 ySample = Vector3.zero;
                    ySample.x = i * step;
                    if (yScore == 0) { yScore = 1e-6f; }
                    ySample.y = (highestScore - yScore) * sectionHeight;
                    if (sample.Y > 0.0f)
                    {
                        ySample.y *= -1.0f;
                    }
                    yShotTrace.AddPoint(new ShotTraceUI.ShotTraceSample(ySample, yShotTraceColor, (i / pointCount)));

                    // The signed heights are collected, so the aim panel's mean stays on the same
                    // side as the trace.
                    if (i > startIndex && i < endIndex)
                    {
                         xAimPoints.Add(xSample.y);
                         yAimPoints.Add(ySample.y);
                    }
                }
            }

            DrawAimPanel(xAimPanel, xAimPoints, sectionWidth * 2, triggerOffset);
            DrawAimPanel(yAimPanel, yAimPoints, sectionWidth * 2, triggerOffset);
        }

        void DrawAimPanel(RectTransform aimPanel, List<float> aimPoints, float widthWeight, float triggerOffset)
        {
            // Returns without touching the panel when the window is empty, for example when
            // hitIndex is 13 or less, which makes endIndex 0 or below.
            if(aimPanel == null || aimPoints.Count == 0)
            {
                return;
            }

            // Calculate the mean
            float scoreSum = 0.0f;
            float scoreVariance = 0.0f;
            int numPoints = aimPoints.Count;
            for(int pointIndex = 0; pointIndex < numPoints; pointIndex++)
            {
                scoreSum += aimPoints[pointIndex];
            }

            float mean = scoreSum / numPoints;

            // Calculate the standard deviation
            for(int pointIndex = 0; pointIndex < numPoints; pointIndex++)
            {
                scoreVariance += Mathf.Pow(aimPoints[pointIndex] - mean, 2);
            }

            // Population statistics: the squared deviations are divided by n, and after the square
            // root scoreVariance holds the standard deviation.
            scoreVariance /= numPoints;
            scoreVariance = Mathf.Sqrt(scoreVariance);
            // The panel is placed at the mean height and made two standard deviations tall. For
            // example, heights 10, 20 and 30 give a mean of 20, a deviation of about 8.16 and a
            // panel height of about 16.3.
            aimPanel.anchoredPosition = new Vector3(-1.0f * triggerOffset, mean);
            aimPanel.sizeDelta = new Vector2(widthWeight, scoreVariance * 2);
            aimPanel.gameObject.SetActive(true);
        }

        void ClearShotTraces()
        {
            if(xShotTrace != null)
            {
                xShotTrace.ClearPoints();
            }

            if(yShotTrace != null)
            {
                yShotTrace.ClearPoints();
            }
        }

        void HideAimPanels()
        {
            if(xAimPanel != null)
            {
                xAimPanel.gameObject.SetActive(false);
            }

            if(yAimPanel != null)
            {
                yAimPanel.gameObject.SetActive(false);
            }

            xAimPoints.Clear();
            yAimPoints.Clear();
        }

        void HideBlackAreas()
        {
            if(topBlackArea != null)
            {
                topBlackArea.gameObject.SetActive(false);
            }

            if(bottomBlackArea != null)
            {
                bottomBlackArea.gameObject.SetActive(false);
            }
        }

        IEnumerator DrawBlackArea()
        {
            // Waiting for the end of the frame means graphContainer.rect is read after this
            // frame's layout updates.
            yield return new WaitForEndOfFrame();

            // Equals numSections, (H - M + 1) * 2, but is read from the target each time;
            // sectionHeight therefore matches DrawShot's scale.
            int numSectionsHalf = (target.HighestRing - target.MinimumRing + 1) * 2;
            float sectionHeight = graphContainer.rect.height / numSectionsHalf;

            // calculate black offset
            float blackScore = Target.CalculateRingScore(target, target.DiameterBlackArea);
            float whiteScore = Target.CalculateRingScore(target, target.DiameterInnerWhite);

            // DrawShot's scale places a score s at (H + 1 - s) sections from the baseline.
            // Example: rings 5 to 10, height 240, blackScore 7 and whiteScore 10 give
            // sectionHeight 20, blackOffset (6 - 4) * 20 = 40 and whiteOffset 20 + 120 = 140.
            float blackOffset = (((numSectionsHalf / 2.0f) - (target.HighestRing + 1 - blackScore)) * sectionHeight);
            float whiteOffset = ((target.HighestRing + 1 - whiteScore) * sectionHeight) + graphContainer.rect.height / 2.0f;

            // Draw bottom area
            bottomBlackArea.offsetMin = new Vector2(bottomBlackArea.offsetMin.x, blackOffset);
            // offsetMax is negated because it measures down from the top anchor. If both bands
            // stretch over the container's 240 pixels, the bottom band covers 40 to 100 and the
            // top band 140 to 200. That is 20 to 80 pixels either side of the middle, the heights
            // DrawShot gives scores 10 and 7.
            bottomBlackArea.offsetMax = new Vector2(bottomBlackArea.offsetMax.x, -whiteOffset);
            bottomBlackArea.gameObject.SetActive(true);

            // Draw top area
            topBlackArea.offsetMin = new Vector2(topBlackArea.offsetMin.x, whiteOffset);
            topBlackArea.offsetMax = new Vector2(topBlackArea.offsetMax.x, -blackOffset);
            topBlackArea.gameObject.SetActive(true);
        }
    }
}
