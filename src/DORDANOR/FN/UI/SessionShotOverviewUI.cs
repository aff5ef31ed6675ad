/*
 * Shows a summary of one shooter's session: total score, overall grade, shot count, total time,
 * group size figures and a per-score distribution of shots. When the session viewer reports an
 * initialized session, the first shooter and their first target are taken, a sorted map from score
 * to shot count is built, and one pooled entry per score is activated with its score, bar and
 * count parts moved into three separate column containers. Added and removed shots adjust the
 * count for their floored score, and every change refreshes all texts and bars through UpdateData.
 * Reset returns the entries to the pool and clears both maps, so a new initialization must follow
 * before shots are counted again.
 */
using Assets.Source.GameObjects;
using DORDANOR.Utilities.Singletons;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DORDANOR.Utilities.ObjectPooling;
using Target = Assets.Source.GameObjects.Target;
using static Assets.Source.GameObjects.Target;

namespace DORDANOR.FN.UI
{
    public class SessionShotOverviewUI : SessionViewerComponent
    {
        // Fields
        [Space(15f)]
        [SerializeField] private Text totalScoreText;
        [SerializeField] private Text overallGradeText;
        [SerializeField] private Text totalShotsText;
        [SerializeField] private Text totalTimeText;

        [SerializeField] private Text groupDIAText;
        [SerializeField] private Text groupHLText;

        [Header("SHOT DISTRIBUTION ENTRIES")]
        [SerializeField] private ObjectPoolPreset shotDistributionEntry;
        [SerializeField] private RectTransform shotDistributionEntryContainer;

        [SerializeField] private Transform shotDistributionScoreContainer;
        [SerializeField] private Transform shotDistributionBarContainer;
        [SerializeField] private Transform shotDistributionCountContainer;

        private Shooter shooter;
        private Target target;
        /// <summary>
        /// Shot count for each score row; being sorted, rows are activated in ascending score
        /// order, and because SetParent appends each part as the last child, the columns list
        /// scores from lowest to highest.
        /// </summary>
        private SortedDictionary<int, int> shotCountByScore = new SortedDictionary<int, int>();
        /// <summary>
        /// Pooled entry for each score row; an activation that fails is skipped, so a score can
        /// have a count here but no entry.
        /// </summary>
        private Dictionary<int, ShotDistributionEntryUI> scoreDistributionEntries = new Dictionary<int, ShotDistributionEntryUI>();
        private ObjectPool distributionEntryPool = null;
        /// <summary>
        /// Fetches the pool from the preset on first use and keeps it; stays null while no preset
        /// is assigned, which every caller checks.
        /// </summary>
        private ObjectPool DistributionEntryPool
        {
            get
            {
                if (distributionEntryPool == null
                    && shotDistributionEntry != null)
                {
                    distributionEntryPool = ObjectPoolManager.Instance.GetObjectPoolFromPreset(shotDistributionEntry);
                }

                return distributionEntryPool;
            }
        }

        /// <summary>
        /// Suffix for the group figures, set again from the settings screen at every session
        /// initialization.
        /// </summary>
        private string unitOfMeasure = "mm";
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Paired with the subscription made in OnInitialized.
            LocalizationManager.OnLocalizeEvent -= UpdateLocalization;
        }

        protected override void OnInitialized()
        {
            //Destroy ShotEntry children
            if (shotDistributionEntryContainer != null)
            {
                // The first five children of the entry container are kept. Unity's Destroy is
                // deferred to the end of the frame, so childCount does not shrink while these
                // loops run and a forward index visits every child.
                for (int i = 5; i < shotDistributionEntryContainer.childCount; i++)
                {
                    Destroy(shotDistributionEntryContainer.GetChild(i).gameObject);
                }
            }
            if (shotDistributionScoreContainer != null)
            {
                for (int i = 0; i < shotDistributionScoreContainer.childCount; i++)
                {
                    Destroy(shotDistributionScoreContainer.GetChild(i).gameObject);
                }
            }
            if (shotDistributionBarContainer != null)
            {
                for (int i = 0; i < shotDistributionBarContainer.childCount; i++)
                {
                    Destroy(shotDistributionBarContainer.GetChild(i).gameObject);
                }
            }
            if (shotDistributionCountContainer != null)
            {
                for (int i = 0; i < shotDistributionCountContainer.childCount; i++)
                {
                    Destroy(shotDistributionCountContainer.GetChild(i).gameObject);
                }
            }

            // Lets the miss and hit labels follow a language change.
            LocalizationManager.OnLocalizeEvent += UpdateLocalization;
        }


        protected override void OnReset()
        {
            if (DistributionEntryPool != null)
            {
                foreach (var item in scoreDistributionEntries)
                {
                    // Entries go back to the pool before the dictionary is cleared; with no pool
                    // they are only dropped from the map.
                    DistributionEntryPool.Deactivate(item.Value.gameObject, 0f);
                }
            }

            shooter = null;
            target = null;

            shotCountByScore.Clear();
            scoreDistributionEntries.Clear();
        }

        protected override void OnAddListeners()
        {
            sessionViewer.OnSessionViewerReset += Reset;
            sessionViewer.OnSessionInitialized += OnSessionInitialized;
            sessionViewer.OnSessionRestarted += OnSessionRestarted;

            sessionViewer.OnShotAdded += OnShotAdded;
            sessionViewer.OnShotRemoved += OnShotRemoved;
        }

        protected override void OnRemoveListeners()
        {
            sessionViewer.OnSessionViewerReset -= Reset;
            sessionViewer.OnSessionInitialized -= OnSessionInitialized;
            sessionViewer.OnSessionRestarted -= OnSessionRestarted;

            sessionViewer.OnShotAdded -= OnShotAdded;
            sessionViewer.OnShotRemoved -= OnShotRemoved;
        }


        protected override void OnSessionInitialized(Session session)
        {
            base.OnSessionInitialized(session);
            // Only the first shooter and that shooter's first target are summarized.
            shooter = session.Shooters[0];

            // The unit follows the current setting each time a session is initialized.
            if (MonoBehaviourSingleton<UIManager>.Instance.ApplicationSettingsScreen.ShotSummaryUnitOfMeasure == "in")
            {
                unitOfMeasure = "in";
            }
            else
            {
                unitOfMeasure = "mm";
            }

            target = shooter.Targets[0];

            if (target != null)
            {
                // Only counts are cleared here; scoreDistributionEntries is filled with Add, which
                // throws on an existing key, so Reset has to run before a second initialization,
                // as Print does. Example: a ring target with MinimumRing 5 and HighestRing 10
                // yields keys 0, 5, 6, 7, 8, 9, 10, seven rows.
                shotCountByScore.Clear();
                // Score 0 is always present so misses get their own row; for a ring target with
                // MinimumRing 0 the loop below sets 0 again without adding a second key.
                shotCountByScore.Add(0, 0);
                if (target.Type == TargetTypes.RING_TARGET)
                {
                    for (int i = target.MinimumRing; i <= target.HighestRing; i++)
                    {
                        shotCountByScore[i] = 0;
                    }
                }
                else
                {
                    // Any non-ring target gets just two rows: 0 for a miss and 1 for a hit.
                    shotCountByScore.Add(1, 0);
                }
                if (shotDistributionEntryContainer != null && DistributionEntryPool != null)
                {
                    foreach (var item in shotCountByScore)
                    {
                        GameObject gameObject = DistributionEntryPool.Activate
                        (
                            true,
                            shotDistributionEntryContainer,
                            Vector3.zero,
                            Vector3.zero
                        );

                        if (gameObject == null)
                        {
                            continue;
                        }

                        ShotDistributionEntryUI scoreCountEntry = gameObject.GetComponent<ShotDistributionEntryUI>();

                        if (scoreCountEntry == null)
                        {
                            continue;
                        }

                        // Splitting each entry's parts into three columns keeps scores, bars and
                        // counts aligned row by row.
                        if (scoreCountEntry.ScoreTransform != null
                            && shotDistributionScoreContainer != null)
                        {
                            scoreCountEntry.ScoreTransform.SetParent(shotDistributionScoreContainer);
                        }

                        if (scoreCountEntry.CountRectTransform != null
                            && shotDistributionCountContainer != null)
                        {
                            scoreCountEntry.CountRectTransform.SetParent(shotDistributionCountContainer);
                        }

                        if (scoreCountEntry.BarRectTransform != null
                            && shotDistributionBarContainer != null)
                        {
                            scoreCountEntry.BarRectTransform.SetParent(shotDistributionBarContainer);
                        }

                        scoreDistributionEntries.Add(item.Key, scoreCountEntry);
                    }
                }
                // Labels are written only after every entry exists, so each row gets its text.
                UpdateDistributionEntryScores();
            }

            // Shows the fresh rows with zero counts and the shooter's current totals.
            UpdateData(null);
        }

        protected override void OnSessionRestarted()
        {
            base.OnSessionRestarted();

            // The keys are copied first because assigning values while enumerating the dictionary
            // itself would invalidate the enumerator; rows and entries stay, only counts return to
            // zero.
            foreach (int key in new List<int>(shotCountByScore.Keys))
            {
                shotCountByScore[key] = 0;
            }

            UpdateData(null);
        }

        protected override void OnShotAdded(Shot shot, bool addedOnInitialization)
        {
            base.OnShotAdded(shot, addedOnInitialization);

            //Update scorecount.
            int score = Mathf.FloorToInt(shot.score);

            if (shotCountByScore.ContainsKey(score))
            {
                shotCountByScore[score] += 1;
            }

            UpdateData(shot);
        }

        protected override void OnShotRemoved(Shot shot)
        {
            base.OnShotRemoved(shot);

            //Update scorecount.
            int score = Mathf.FloorToInt(shot.score);
            if (shotCountByScore.ContainsKey(score))
            {
                // Decrements without a lower bound, so it relies on the same shot having been
                // counted when it was added.
                shotCountByScore[score] -= 1;
            }

            UpdateData(shot);
        }

        public void Print(Session session)
        {
            // Rebuilds the whole summary for a session, then replays every shot of the first
            // shooter as added on initialization; shooter is only set once OnSessionInitialized
            // has run.
            Reset();
            OnSessionInitialized(session);
            for (int i = 0; i < shooter.Shots.Count; i++)
            {
                OnShotAdded(shooter.Shots[i], true);
            }
        }

        private void UpdateData(Shot shot)
        {
            int shotCount = 0;
            if (shooter != null)
            {
                shotCount = shooter.GetShotCount();
            }

            if (totalShotsText != null)
            {
                totalShotsText.text = shotCount.ToString();
            }

            if (totalTimeText != null)
            {
                totalTimeText.text = shooter != null ? shooter.GetFormattedTotalTime() : "00:00";
            }

            if (groupHLText != null)
            {
                // Group figures need at least two shots and use one decimal, for example "--mm" or
                // "12.3mm".
                groupHLText.text = shooter == null || shotCount < 2 ? "--" + unitOfMeasure : shooter.GetHL().ToString("F1") + unitOfMeasure;
            }

            if (groupDIAText != null)
            {
                groupDIAText.text = shooter == null || shotCount < 2 ? "--" + unitOfMeasure : shooter.GetDia().ToString("F1") + unitOfMeasure;
            }

            if (overallGradeText != null)
            {
                // The grade is hidden for silhouette targets and while the shooter has no grades.
                overallGradeText.text = shooter == null || target == null || target.Type == TargetTypes.SILHOUETTE_TARGET || shooter.GetOverallNumberOfGrades() < 1 ?
                    "--" : shooter.GetOverall().ToString();
            }

            if (totalScoreText != null)
            {
                // The total score is hidden with no shots and for silhouette targets.
                totalScoreText.text = shotCount == 0 || shooter == null || target == null || target.Type == TargetTypes.SILHOUETTE_TARGET ? "--" : shooter.GetTotalScore().ToString();
            }

            foreach (var item in shotCountByScore)
            {
                if (scoreDistributionEntries.TryGetValue(item.Key, out ShotDistributionEntryUI entry))
                {
                    // The bar fraction is the row's count over all of the shooter's shots, for
                    // example 3 of 12 gives 0.25; shots with no row make the fractions add up to
                    // less than 1.
                    entry.UpdateCount(item.Value, (float)item.Value / (float)shotCount);
                }
            }
        }

        private void UpdateDistributionEntryScores()
        {
            // Without a target there is nothing to label.
            if (target == null)
            {
                return;
            }

            foreach (var item in scoreDistributionEntries)
            {
                string itemScoreText = string.Empty;
                // Rings show their number and 0 shows the localized miss word; other targets show
                // the miss word for 0 and the hit word for every other key, all upper-cased.
                if (target.Type == TargetTypes.RING_TARGET)
                {
                    if (item.Key == 0)
                    {
                        itemScoreText = ScriptLocalization.ScriptAccess.MISS.ToUpper();
                    }
                    else
                    {
                        itemScoreText = item.Key.ToString();
                    }
                }
                else if (item.Key == 0)
                {
                    itemScoreText = ScriptLocalization.ScriptAccess.MISS.ToUpper();
                }
                else
                {
                    itemScoreText = ScriptLocalization.ScriptAccess.HIT.ToUpper();
                }

                item.Value.UpdateScore(itemScoreText);
            }
        }

        private void UpdateLocalization()
        {
            // Re-applies the row labels in the new language.
            UpdateDistributionEntryScores();
        }
    }
}
