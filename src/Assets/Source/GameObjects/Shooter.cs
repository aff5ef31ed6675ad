using System;
using System.Collections.Generic;
using Assets.DataType;
using DORDANOR.FN.UI;
using Newtonsoft.Json;
using SimpleJSON;
using UnityEngine;

namespace Assets.Source.GameObjects
{
    /// <summary>
    /// One shooter of a session: the targets, the regular and the zeroing shots, skill level and
    /// body position. The scalar fields are serialized so JsonUtility restores them from toJSON.
    /// </summary>
    [Serializable]
    public class Shooter
    {
        public enum SkillLevels
        {
            Unknown,
            Unqualified,
            Marksman,
            Expert
        }

        public enum BodyPositions
        {
            Unknown,
            Standing,
            Kneeling,
            Sitting,
            Prone
        }

        [SerializeField] private string name;
        [SerializeField] private string team;
        [SerializeField] private string serialNumber;
        [SerializeField] private string shotFileName;
        [SerializeField] private string weapon;
        [SerializeField] private bool isInSoftwareZero;
        [SerializeField] private SkillLevels skillLevel;
        [SerializeField] private BodyPositions bodyPosition;

        private List<Target> targets = new List<Target>();
        private List<Shot> shots = new List<Shot>();
        private List<Shot> zeroingShots = new List<Shot>();

        public string Name { get { return name; } set { name = value; } }

        /// <summary>
        /// Saved under "team", which is where Session.FromJSON reads it back from.
        /// </summary>
        public string Id { get { return team; } set { team = value; } }

        public string SerialNumber { get { return serialNumber; } set { serialNumber = value; } }

        public string ShotFileName { get { return shotFileName; } set { shotFileName = value; } }

        public string Weapon { get { return weapon; } set { weapon = value; } }

        public bool IsInSoftwareZero { get { return isInSoftwareZero; } set { isInSoftwareZero = value; } }

        public SkillLevels SkillLevel { get { return skillLevel; } set { skillLevel = value; } }

        public BodyPositions BodyPosition { get { return bodyPosition; } set { bodyPosition = value; } }

        public List<Target> Targets { get { return targets; } }

        /// <summary>
        /// The regular shots, whatever the software zero mode.
        /// </summary>
        public List<Shot> Shots { get { return shots; } }

        /// <summary>
        /// The shots the viewer shows: the zeroing shots while in software zero, else the regular
        /// ones.
        /// </summary>
        private List<Shot> CurrentShots { get { return isInSoftwareZero ? zeroingShots : shots; } }

        public int GetShotCount()
        {
            return CurrentShots.Count;
        }

        public Shot GetShot(int index)
        {
            if (index < 0 || index >= CurrentShots.Count)
                return null;
            return CurrentShots[index];
        }

        public int GetShotIndex(Shot shot)
        {
            return CurrentShots.IndexOf(shot);
        }

        public void AddTarget(Target target)
        {
            targets.Add(target);
        }

        public void AddShot(Shot shot, bool isZeroingShot)
        {
            if (isZeroingShot)
                zeroingShots.Add(shot);
            else
                shots.Add(shot);
        }

        /// <summary>
        /// The shots after the removed one move down a place, so their numbers follow their new
        /// positions; the removed shot keeps its number.
        /// </summary>
        public void RemoveShot(Shot shot)
        {
            List<Shot> list = zeroingShots.Contains(shot) ? zeroingShots : shots;
            if (!list.Remove(shot))
                return;
            for (int i = 0; i < list.Count; i++)
                list[i].number = i;
        }

        public void ClearZeroingShots()
        {
            zeroingShots.Clear();
        }

        public void ClearAllShots()
        {
            shots.Clear();
            zeroingShots.Clear();
        }

        /// <summary>
        /// Sensor time between the earliest and the latest regular shot, at 66 ticks a second, as
        /// mm:ss.
        /// </summary>
        public string GetFormattedTotalTime()
        {
            uint first = uint.MaxValue, last = 0;
            foreach (Shot shot in shots)
            {
                first = Math.Min(first, shot.GetTimeStamp());
                last = Math.Max(last, shot.GetTimeStamp());
            }
            int seconds = shots.Count == 0 ? 0 : (int)((last - first) / 66);
            return string.Format("{0:D2}:{1:D2}", seconds / 60, seconds % 60);
        }

        /// <summary>
        /// Group height plus group length: the extent of the hit points in y added to their extent
        /// in x, in the shot summary unit.
        /// </summary>
        public float GetHL()
        {
            float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
            foreach (CurvePoint hit in GetHitPoints())
            {
                minX = Mathf.Min(minX, hit.X);
                maxX = Mathf.Max(maxX, hit.X);
                minY = Mathf.Min(minY, hit.Y);
                maxY = Mathf.Max(maxY, hit.Y);
            }
            return maxX < minX ? 0 : InSummaryUnit((maxX - minX) + (maxY - minY));
        }

        /// <summary>
        /// Group diameter: the largest distance between two hit points, in the shot summary unit.
        /// </summary>
        public float GetDia()
        {
            List<CurvePoint> hits = GetHitPoints();
            float diameter = 0;
            for (int i = 0; i < hits.Count; i++)
                for (int j = i + 1; j < hits.Count; j++)
                    diameter = Mathf.Max(diameter, Vector2.Distance(hits[i].point, hits[j].point));
            return InSummaryUnit(diameter);
        }

        /// <summary>
        /// Millimetres as the shot data table shows them: unchanged, or in inches when the shot
        /// summary unit is "in".
        /// </summary>
        private static float InSummaryUnit(float millimetres)
        {
            return UIManager.Instance.ApplicationSettingsScreen.ShotSummaryUnitOfMeasure == "in" ? millimetres / 25.4f : millimetres;
        }

        private List<CurvePoint> GetHitPoints()
        {
            List<CurvePoint> hits = new List<CurvePoint>();
            foreach (Shot shot in shots)
            {
                CurvePoint hit = shot.GetHitPoint();
                if (hit != null)
                    hits.Add(hit);
            }
            return hits;
        }

        /// <summary>
        /// How many hold, aim and trigger grades the regular shots get at this skill level; NaN
        /// grades do not count.
        /// </summary>
        public int GetOverallNumberOfGrades()
        {
            int count;
            GetGradeTotal(out count);
            return count;
        }

        /// <summary>
        /// The mean of the graded hold, aim and trigger grades of the regular shots, rounded to the
        /// nearest grade; NaN when nothing is graded.
        /// </summary>
        public GradeEntryUI.Grade GetOverall()
        {
            int count;
            int total = GetGradeTotal(out count);
            return count == 0 ? GradeEntryUI.Grade.NaN : (GradeEntryUI.Grade)Mathf.RoundToInt((float)total / count);
        }

        private int GetGradeTotal(out int count)
        {
            int total = 0;
            count = 0;
            foreach (Shot shot in shots)
            {
                GradingManager.GradeInfo info = GradingManager.GradeShot(shot, skillLevel);
                foreach (GradeEntryUI.Grade grade in new[] { info.HoldGrade, info.AimGrade, info.TriggerGrade })
                {
                    if (grade == GradeEntryUI.Grade.NaN)
                        continue;
                    total += (int)grade;
                    count++;
                }
            }
            return total;
        }

        /// <summary>
        /// The sum of the regular shots' scores as the score display shows them.
        /// </summary>
        public float GetTotalScore()
        {
            float total = 0;
            foreach (Shot shot in shots)
                total += Shot.GetScore(shot);
            return total;
        }

        /// <summary>
        /// Writes the keys Session.FromJSON reads. A target keeps every public field that is set,
        /// with "Type" as the enum name and the silhouette grid as an array of rows.
        /// </summary>
        public ZALDATODataTypeJSON toJSON()
        {
            ZALDATODataTypeJSON shooterJson = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);
            shooterJson.setValueById("name", name);
            shooterJson.setValueById("team", team);
            shooterJson.setValueById("serialNumber", serialNumber);
            shooterJson.setValueById("shotFileName", shotFileName);
            shooterJson.setValueById("weapon", weapon);
            shooterJson.setValueById("isInSoftwareZero", isInSoftwareZero);
            shooterJson.setValueById("skillLevel", (int)skillLevel);
            shooterJson.setValueById("bodyPosition", (int)bodyPosition);

            JSONArray targetsArray = new JSONArray();
            foreach (Target target in targets)
            {
                ZALDATODataTypeJSON targetJson = new ZALDATODataTypeJSON();
                targetJson.Parse(JsonConvert.SerializeObject(target, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                targetJson.setValueById("Type", target.Type.ToString());
                targetsArray.Add(targetJson.mJSONNode);
            }
            shooterJson.mJSONNode.Add("targets", targetsArray);

            shooterJson.mJSONNode.Add("shots", ShotsToJSON(shots));
            shooterJson.mJSONNode.Add("zeroingShots", ShotsToJSON(zeroingShots));
            return shooterJson;
        }

        private static JSONArray ShotsToJSON(List<Shot> list)
        {
            JSONArray array = new JSONArray();
            foreach (Shot shot in list)
                array.Add(shot.toJSON().mJSONNode);
            return array;
        }
    }
}
