using DORDANOR.FN.UI;
using UnityEngine;

namespace Assets.Source.GameObjects
{
    /// <summary>
    /// Grades a shot's hold, aim and trigger pull from its own samples, in the phase windows the
    /// target view draws (33 samples to the unit, counted back from the hit): the hold box from 79
    /// to 13 samples before the hit, the aim phase from 66 to 13, the trigger pull the last 13.
    /// Samples with failures are left out, as the trace leaves them out.
    /// </summary>
    public static class GradingManager
    {
        public struct GradeInfo
        {
            public GradeEntryUI.Grade HoldGrade;
            public GradeEntryUI.Grade AimGrade;
            public GradeEntryUI.Grade TriggerGrade;
        }

        /// <summary>
        /// Good limits in millimetres, per skill level from Unqualified to Expert, for the hold
        /// spread, the aim offset from the target centre and the movement during the trigger pull.
        /// Up to twice the limit grades Neutral, beyond it Bad.
        /// </summary>
        private static readonly float[,] goodLimits = { { 8f, 12f, 6f }, { 5f, 8f, 4f }, { 3f, 5f, 2f } };

        /// <summary>
        /// Every grade is NaN for an unknown skill level; a phase whose window starts before the
        /// first sample, or holds no clean sample, is NaN too. The measures are kept on the shot
        /// as its hold, aim and trigger scores.
        /// </summary>
        public static GradeInfo GradeShot(Shot shot, Shooter.SkillLevels skillLevel)
        {
            GradeInfo info = new GradeInfo { HoldGrade = GradeEntryUI.Grade.NaN, AimGrade = GradeEntryUI.Grade.NaN, TriggerGrade = GradeEntryUI.Grade.NaN };
            if (shot == null || skillLevel == Shooter.SkillLevels.Unknown)
                return info;

            int level = (int)skillLevel - 1;
            int shotHitIndex = shot.GetHitIndex() + 1;
            Vector2 mean;
            float spread;

            if (Measure(shot, shotHitIndex - 78, shotHitIndex - 13, out mean, out spread))
            {
                shot.holdScore = spread;
                info.HoldGrade = Grade(spread, goodLimits[level, 0]);
            }
            if (Measure(shot, shotHitIndex - 66, shotHitIndex - 13, out mean, out spread))
            {
                shot.aimScore = mean.magnitude;
                info.AimGrade = Grade(shot.aimScore, goodLimits[level, 1]);
            }
            if (Measure(shot, shotHitIndex - 13, shotHitIndex, out mean, out spread))
            {
                shot.triggerScore = spread;
                info.TriggerGrade = Grade(spread, goodLimits[level, 2]);
            }
            return info;
        }

        private static GradeEntryUI.Grade Grade(float value, float goodLimit)
        {
            if (value <= goodLimit)
                return GradeEntryUI.Grade.Good;
            return value <= 2 * goodLimit ? GradeEntryUI.Grade.Neutral : GradeEntryUI.Grade.Bad;
        }

        /// <summary>
        /// Centroid and population spread (the root of the summed x and y variances) of the clean
        /// samples from index `from` up to, not including, `to`.
        /// </summary>
        private static bool Measure(Shot shot, int from, int to, out Vector2 mean, out float spread)
        {
            mean = Vector2.zero;
            spread = 0;
            if (from < 0 || to > shot.points.Count)
                return false;

            int count = 0;
            for (int i = from; i < to; i++)
            {
                if (shot.points[i].failures != 0) continue;
                mean += shot.points[i].point;
                count++;
            }
            if (count == 0)
                return false;
            mean /= count;

            for (int i = from; i < to; i++)
            {
                if (shot.points[i].failures != 0) continue;
                spread += (shot.points[i].point - mean).sqrMagnitude;
            }
            spread = Mathf.Sqrt(spread / count);
            return true;
        }
    }
}
