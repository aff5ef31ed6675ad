/*
 * Draws the active shot's distance-from-centre trace for the session viewer. Session viewer events
 * set the target and the shown shot, and each of these changes, as well as a layout change, calls
 * Refresh. Refresh clears the trace and redraws it through DrawShot only when the object is active
 * and the shot, target and serialized parts are all present. Playback changes only the _Reveal
 * value of a material copy made at initialization, so the trace is not rebuilt while a shot plays.
 */
using Assets.Source.GameObjects;
using UnityEngine;

namespace DORDANOR.FN.UI
{
    /// <summary>
    /// R-t view of the active shot: the score of each sample's distance from the target centre
    /// against time, on the 4 s window of the X-Y-t view. The centre is the bottom edge; each ring
    /// further out is one section higher.
    /// </summary>
    public class ShotRtViewUI : SessionViewerComponent
    {
        [Header("GRAPH")]
        [SerializeField]
        private RectTransform graphContainer;

        [Header("SHOT TRACE")]
        [SerializeField]
        private RectTransform rShotTraceContainer;
        [SerializeField]
        private ShotTraceUI rShotTrace;
        [SerializeField]
        private Color rShotTraceColor = Color.white;
        [SerializeField]
        private int shotTraceWidth = 10;

        private Shot shot = null;
        private Target target = null;

        private Material shotTraceMaterial = null;

        protected override void OnInitialized()
        {
            if (rShotTrace != null)
            {
                rShotTrace.SetWidth(shotTraceWidth);

                // A per-instance copy so playback's _Reveal changes only this trace.
                shotTraceMaterial = new Material(rShotTrace.material);
                // The trace is fully revealed until the first playback change sets _Reveal.
                shotTraceMaterial.SetFloat("_Reveal", 1);
                rShotTrace.material = shotTraceMaterial;
            }
        }

        protected override void OnReset()
        {
            shot = null;
            target = null;

            Refresh();
        }

        protected override void OnRectTransformChanged(bool calledFromOpen, bool calledFromOnEnable)
        {
            // Opening already refreshes in OnOpened, so a layout change that comes from opening is
            // skipped to avoid drawing twice.
            if (!calledFromOpen)
            {
                Refresh();
            }
        }

        protected override void OnOpened(bool calledFromOnEnable)
        {
            Refresh();
        }

        protected override void OnAddListeners()
        {
            sessionViewer.OnSessionViewerReset += Reset;
            sessionViewer.OnSessionInitialized += OnSessionInitialized;
            sessionViewer.OnSessionRestarted += OnSessionRestarted;
            sessionViewer.OnShotSelected += OnShotSelected;
            sessionViewer.OnShotUnselected += OnShotUnselected;
            sessionViewer.OnShotPlaybackChanged += OnShotPlaybackChanged;
        }

        protected override void OnRemoveListeners()
        {
            sessionViewer.OnSessionViewerReset -= Reset;
            sessionViewer.OnSessionInitialized -= OnSessionInitialized;
            sessionViewer.OnSessionRestarted -= OnSessionRestarted;
            sessionViewer.OnShotSelected -= OnShotSelected;
            sessionViewer.OnShotUnselected -= OnShotUnselected;
            sessionViewer.OnShotPlaybackChanged -= OnShotPlaybackChanged;
        }

        protected override void OnSessionInitialized(Session session)
        {
            base.OnSessionInitialized(session);

            // In field mode or without a session the target is left as it was; after OnReset that
            // is null, so Refresh draws nothing.
            if (session == null || session.IsInFieldMode)
            {
                return;
            }

            target = sessionViewer.CurrentTarget;
        }

        protected override void OnSessionRestarted()
        {
            base.OnSessionRestarted();

            // A restart drops the shot but keeps the session's target.
            shot = null;

            Refresh();
        }

        protected override void OnShotSelected(Shot shot)
        {
            base.OnShotSelected(shot);

            // Only the active shot is drawn; selecting any other shot leaves the trace as it is.
            if (shot != sessionViewer.ActiveShot)
            {
                return;
            }

            this.shot = shot;

            Refresh();
        }

        protected override void OnShotUnselected(Shot shot)
        {
            base.OnShotUnselected(shot);

            // Unselecting a shot other than the one drawn changes nothing.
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

            if (shotTraceMaterial != null)
            {
                shotTraceMaterial.SetFloat("_Reveal", shotPlaybackPosiion);
            }
        }

        void Refresh()
        {
            if (rShotTrace != null)
            {
                // Clearing comes before the checks, so a missing shot or target leaves an empty
                // graph rather than the last trace.
                rShotTrace.ClearPoints();
            }

            // While the view is inactive nothing is drawn; OnOpened draws it again when the view
            // opens.
            if (!gameObject.activeInHierarchy || shot == null || target == null || rShotTrace == null || rShotTraceContainer == null || graphContainer == null)
            {
                return;
            }

            DrawShot();
        }

        void DrawShot()
        {
            // This is a float so that i / pointCount below gives a fraction rather than an integer
            // division.
            float pointCount = shot.points.Count;

            // The trace starts where the X-Y-t view starts it, so the hit sits 1 s from the right
            // edge of the 4 s window.
            float adjustedX = 1.0f - ((shot.GetShotDuration(includeFollowThrough: false) + 1) / 4.0f);
            // With a 2 s shot duration, adjustedX is 1 - (2 + 1) / 4 = 0.25, so the trace starts a
            // quarter of the way in and the hit falls at 0.25 + 2 / 4 = 0.75.
            rShotTraceContainer.anchorMin = new Vector2(adjustedX, rShotTraceContainer.anchorMin.y);
            rShotTraceContainer.anchorMax = new Vector2(adjustedX, rShotTraceContainer.anchorMax.y);

            // The whole duration, follow-through included, is spread over the samples: 3 s on an
            // 800-wide graph with 300 points gives 3 / 4 * 800 / 300 = 2 units per sample. With no
            // points the loop below draws nothing.
            float step = (shot.GetShotDuration(includeFollowThrough: true) / 4.0f) * graphContainer.rect.width / pointCount;

            // From the centre (one above the highest ring) out to the ring below the lowest.
            float highestScore = target.HighestRing + 1;
            // With rings 1 to 10 the graph has 10 - 1 + 2 = 11 sections and highestScore is 11, so
            // a score of 10 sits one section up and a score of 0 sits at the top.
            float sectionHeight = graphContainer.rect.height / (target.HighestRing - target.MinimumRing + 2);

            for (int i = 0; i < pointCount; i++)
            {
                CurvePoint sample = shot.points[i];
                // Samples with failures are skipped but keep their index, so the later samples
                // keep their place in time.
                if (sample.failures == 0)
                {
                    float score = target.CalculateScore(sample.point, true);

                    Vector3 rSample = Vector3.zero;
                    rSample.x = i * step;
                    rSample.y = (highestScore - score) * sectionHeight;
                    // The last argument is the sample's fraction of the trace, from 0 up to just
                    // under 1.
                    rShotTrace.AddPoint(new ShotTraceUI.ShotTraceSample(rSample, rShotTraceColor, (i / pointCount)));
                }
            }
        }
    }
}
