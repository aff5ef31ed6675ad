using Assets.DataType;
using DORDANOR.FN.UI;
using DORDANOR.Utilities.Singletons;
using System.Collections.Generic;
using UnityEngine;
namespace Assets.Source.GameObjects
{
    public class Shot
    {
        public int seriesNumber;
        public string shooterId;
        public int startupCounter;
        public int rotation;
        public string targetId;

        public Target.TargetTypes targetType;


        public int ringTarget;
        //number of the ring target in the series
        public int silhouetteTargetId;
        //number of the silhouette target in the series
        public int ringTargetId;
        public int bodyPosition = -1;
        //Body position number
        public int timelineEvent;
        //Event number,
        public List<CurvePoint> points = new List<CurvePoint>();
        //the raw tracking points
        public string id;
        //Shot ID
        public int number;
        //aka Shot id, multiple entries might have the same shot number, but in that case each gets a different counter and we have to combine them
        public uint timeStamp;
        // the time stamp for this shot
        public uint timeHH;
        //the time stamp for this shot as 8 bit per so a total of 32 bit 
        public uint timeH;
        // the time stamp for this shot
        public uint timeL;
        // the time stamp for this shot
        public float connectedTimeStamp;
        //this is the time stamp that is got froma  connected device maybe this is gonna be deleted

        public double aimingTime;
        //The amount of time the shooter had before the trigger was pulled
        public int sampleCount;
        //The index of the shots sample which was the actual shot, and not followthrough
        public CurvePoint hitPoint;
        //The actual hit position
        public int hitPointIndex;
        //The index of the hit point sample
        public bool hasFollowThroughSamples;
        public float score;
        //the score that was scored
        public int hit;
        //the ring value
        public int sector;
        //the sector value 0-12 
        public bool wasGraded;
        //was the shot graded by shot master yet
        public float holdScore;
        //score of how well user was holding the gun
        public float aimScore;
        //score of how well user while aiming with gun
        public float triggerScore;
        //score of how well user pressed the trigger
        public float cogX;
        // collection o mass in AA for horizontal
        public float cogY;
        // collection o mass in AA for vertical
        public float devX;
        //deviator in mm for shot
        public float devY;
        //deviator in mm for shot
        public int overallGrade;
        //over all grade note null == none, -2 for fail, -1 for warning, 0 for Novice, 1 for Marksman, 2 for Expert
        public string gradeExpertTrigger = "";
        //Grade for how well the player pulled the trigger expert level
        public string gradeExpertAim = "";
        //Grade for how well the player aimed expert level
        public string gradeExpertHold = "";
        //Grade for how well the player held the gun expert level 
        public string gradeMarksmanTrigger = "";
        //Grade for how well the player pulled the trigger Marksman level
        public string gradeMarksmanAim = "";
        //Grade for how well the player aimed Marksman level
        public string gradeMarksmanHold = "";
        //Grade for how well the player held the gun Marksman level 
        public string gradeNoviceTrigger = "";
        //Grade for how well the player pulled the trigger Novice level
        public string gradeNoviceAim = "";
        //Grade for how well the player aimed Novice level
        public string gradeNoviceHold = "";
        // Grade for how well the player held the gun Novice level 
        private List<Shot> shotGrouping = new List<Shot>();
        // the shots that are to be grouped togheter
        private List<Comment> comments = new List<Comment>();

        //comments
        public List<Comment> Comments { get { return comments; } }
        public List<Shot> ShotGrouping { get { return shotGrouping; } set { shotGrouping = value; } }
        public bool IsPartOfShotGrouping
        {
            get
            {
                bool isPart = false;

                if (shotGrouping != null && shotGrouping.Count > 0)
                {
                    isPart = shotGrouping.Contains(this);
                }
                return isPart;
            }
        }

        public Comment AddComment(string author, string date, string message, Color color)
        {
            return AddComment(new Comment(author, date, message, color));
        }

        public Comment AddComment(Comment comment)
        {
            if (comment == null) return null;

            if (comments.Contains(comment))
                return null;

            comments.Add(comment);

            return comment;
        }

        public void RemoveComment(string uuid)
        {
            for (int i = 0; i < comments.Count; i++)
            {
                if (comments[i].UUID == uuid)
                {
                    comments.RemoveAt(i);
                    break;
                }
            }
        }

        public void RemoveComment(Comment comment)
        {
            if (comment == null) return;

            if (!comments.Contains(comment))
                return;

            comments.Remove(comment);
        }

        public float GetShotDuration(bool includeFollowThrough = true)
        {

            // Duration assumes a sample every 0.2/13.2 s, about 15.2 ms; with the hit at index 65,
            // (65+1)*0.2/13.2 = 1.0 s. An empty points list gives index -1 and so 0.
            float time = (float)((GetHitIndex() + 1) * 0.2f) / 13.2f;
            if (!includeFollowThrough)
                return time;

            time += GetFollowThroughDuration();

            return time;
        }

        /// <summary>
        /// Sighting is whatever comes before the last second up to the hit; a shot under 1 s has
        /// none.
        /// </summary>
        public float GetSightingDuration()
        {
            float time = (float)((GetHitIndex() + 1) * 0.2f) / 13.2f;
            float sighting = 0;

            if (time >= 1)
                sighting = time - 1;

            return sighting;
        }

        /// <summary>
        /// Aim is the 0.8 s before the final 0.2 s trigger window, capped at 0.8 and clamped to 0
        /// for very short shots.
        /// </summary>
        public float GetAimDuration()
        {
            float time = ((float)(GetHitIndex() + 1) * 0.2f) / 13.2f;
            float aim = 0;
            if (time >= 1)
                aim = 0.8f;
            else
                aim = time - 0.2f;

            if (aim < 0) aim = 0;
            return aim;
        }

        /// <summary>
        /// Trigger pull is the last 0.2 s up to the hit, or the whole shot if shorter.
        /// </summary>
        public float GetTriggerPullDuration()
        {
            float time = (float)(GetHitIndex() + 1) * 0.2f / 13.2f;
            float triggerPull = 0;
            if (time >= 0.2f)
                triggerPull = 0.2f;
            else
                triggerPull = time;
            return triggerPull;
        }

        /// <summary>
        /// Counts samples from the hit index through sampleCount, using the same 0.2/13.2 s step;
        /// with no follow-through flag it is always 0.
        /// </summary>
        public float GetFollowThroughDuration()
        {
            float time = 0;

            if (hasFollowThroughSamples)
                time = (sampleCount - GetHitIndex() + 1) * 0.2f / 13.2f;

            return time;
        }

        /// <summary>
        /// Returns the first point with sampleType 3 among the first sampleCount points, otherwise
        /// the last point, or null when there are no points.
        /// </summary>
        public CurvePoint GetHitPoint()
        {
            CurvePoint p = null;

            //return the shot point, remember the sampleCount doesn't include the shooting sample, so it counts from 1 not 0
            for (int i = 0; i < sampleCount; i++)
            {
                p = points[i];
                if (p.sampleType == 3) return p;
            }

            //else return the last sample (the shot sample can be missing if for example the lens or receiver is missing)
            if (points.Count > 0)
            {
                int index = points.Count - 1;
                p = points[index];
            }
            return p;

        }

        /// <summary>
        /// Index form of GetHitPoint: the first sampleType 3 index below sampleCount, else the last
        /// index, else -1 for an empty list.
        /// </summary>
        public int GetHitIndex()
        {
            //return the shot point, remember the sampleCount doesn't include the shooting sample, so it counts from 1 not 0
            for (int i = 0; i < sampleCount; i++)
                if (points[i].sampleType == 3) return i;

            //else return the last sample (the shot sample can be missing if for example the lens or receiver is missing)
            if (points.Count > 0)
            {
                return (int)points.Count - 1;
            }

            return -1;

        }

        /// <summary>
        /// The three parts form a 24-bit stamp, HH in bits 16-23, H in 8-15, L in 0-7; when all are
        /// zero the stored timeStamp is used.
        /// </summary>
        public uint GetTimeStamp()
        {
            uint stamp = (timeHH << 16) | (timeH << 8) | timeL;
            if (stamp == 0)
                stamp = timeStamp;

            return stamp;
        }

        /// <summary>
        /// Builds the saved form; FromJSON reads these same keys, so any rename here must be
        /// matched there.
        /// </summary>
        public ZALDATODataTypeJSON toJSON()
        {
            ZALDATODataTypeJSON shotJson = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);

            shotJson.setValueById("aimingTime", aimingTime);
            shotJson.setValueById("hit", hit);
            shotJson.setValueById("id", id);
            shotJson.setValueById("ringTarget", ringTarget);
            shotJson.setValueById("silhouetteTargetId", silhouetteTargetId);
            shotJson.setValueById("rotation", rotation);
            shotJson.setValueById("bodyPosition", bodyPosition);
            shotJson.setValueById("timelineEvent", timelineEvent);
            shotJson.setValueById("hasFollowThroughSamples", hasFollowThroughSamples);
            shotJson.setValueById("sampleCount", sampleCount);
            shotJson.setValueById("score", score);
            shotJson.setValueById("sector", sector);
            shotJson.setValueById("seriesNumber", seriesNumber);
            shotJson.setValueById("shooterId", shooterId);
            // Stored under "shotNumber", not "number".
            shotJson.setValueById("shotNumber", number);
            shotJson.setValueById("startupCounter", startupCounter);
            shotJson.setValueById("targetId", targetId);
            shotJson.setValueById("targetType", (int)targetType);
            shotJson.setValueById("timeStamp", timeStamp);
            //Experts
            shotJson.setValueById("gradeExpertTrigger", gradeExpertTrigger);
            shotJson.setValueById("gradeExpertAim", gradeExpertAim);
            shotJson.setValueById("gradeExpertHold", gradeExpertHold);
            //Marksmans
            shotJson.setValueById("gradeMarksmanTrigger", gradeMarksmanTrigger);
            shotJson.setValueById("gradeMarksmanAim", gradeMarksmanAim);
            shotJson.setValueById("gradeMarksmanHold", gradeMarksmanHold);
            //Novices
            shotJson.setValueById("gradeNoviceTrigger", gradeNoviceTrigger);
            shotJson.setValueById("gradeNoviceAim", gradeNoviceAim);
            shotJson.setValueById("gradeNoviceHold", gradeNoviceHold);

            //Scores
            shotJson.setValueById("scoreTrigger", triggerScore);
            shotJson.setValueById("scoreAim", aimScore);
            shotJson.setValueById("scoreHold", holdScore);

            ZALDATODataTypeJSON pointsArrayJson = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);

            foreach (CurvePoint point in points)
            {
                ZALDATODataTypeJSON jsonPoint = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);
                jsonPoint.setValueById("x", point.X);
                jsonPoint.setValueById("y", point.Y);
                // The point key is "Failures" with a capital F, and FromJSON reads it that way.
                jsonPoint.setValueById("Failures", point.failures);
                jsonPoint.setValueById("sampleType", point.sampleType);
                jsonPoint.setValueById("timeStamp", point.timeStamp);


                pointsArrayJson.mJSONNode.Add(jsonPoint.mJSONNode);
            }
            shotJson.mJSONNode.Add("points", pointsArrayJson.mJSONNode);


            ZALDATODataTypeJSON feedBackArrayJson = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
            foreach (Comment comment in Comments)
            {
                feedBackArrayJson.mJSONNode.Add(comment.toJSON().mJSONNode);
            }
            shotJson.mJSONNode.Add("feedback", feedBackArrayJson.mJSONNode);

            return shotJson;
        }

        /// <summary>
        /// Rebuilds a shot from its saved JSON. The id must parse as an integer or int.Parse
        /// throws.
        /// </summary>
        public static Shot FromJSON(string json, Shooter shooter = null)
        {
            Shot shot = new Shot();
            ZALDATODataTypeJSON shotJson = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);
            shotJson.Parse(json);

            shot.id = (string)shotJson.mJSONNode["id"];
            shot.timeStamp = (uint)(shotJson.mJSONNode["timeStamp"].AsInt);
            shot.sampleCount = shotJson.mJSONNode["sampleCount"].AsInt;
            //read aiming time
            shot.aimingTime = shotJson.mJSONNode["aimingTime"].AsFloat;

            shot.number = shotJson.mJSONNode["shotNumber"].AsInt;
            // The shot number always ends up equal to the numeric id, so a stored shotNumber that
            // differs is overwritten.
            if (shot.number == -1 || shot.number != int.Parse(shot.id))
                shot.number = int.Parse(shot.id);

            shot.seriesNumber = shotJson.mJSONNode["seriesNumber"].AsInt;
            shot.shooterId = (string)shotJson.mJSONNode["shooterId"];
            shot.targetId = (string)shotJson.mJSONNode["targetId"];
            shot.score = shotJson.mJSONNode["score"].AsFloat;
            shot.hit = shotJson.mJSONNode["hit"].AsInt;
            shot.sector = shotJson.mJSONNode["sector"].AsInt;
            shot.ringTarget = shotJson.mJSONNode["ringTarget"].AsInt;
            shot.silhouetteTargetId = shotJson.mJSONNode["silhouetteTargetId"].AsInt;
            shot.startupCounter = shotJson.mJSONNode["startupCounter"].AsInt;
            shot.rotation = shotJson.mJSONNode["rotation"].AsInt;

            // Keys that newer saves added fall back to defaults when absent: body position -1,
            // event 0, no follow-through.
            shot.bodyPosition = shotJson.mJSONNode["bodyPosition"] == null ? -1 : shotJson.mJSONNode["bodyPosition"].AsInt;

            shot.timelineEvent = shotJson.mJSONNode["timelineEvent"] == null ? TimelineEvent.Play : shotJson.mJSONNode["timelineEvent"].AsInt;
            shot.hasFollowThroughSamples = shotJson.mJSONNode["hasFollowThroughSamples"] == null ? false : shotJson.mJSONNode["hasFollowThroughSamples"].AsBool;
            //Experts
            shot.gradeExpertTrigger = (string)shotJson.mJSONNode["gradeExpertTrigger"];
            shot.gradeExpertAim = (string)shotJson.mJSONNode["gradeExpertAim"];
            shot.gradeExpertHold = (string)shotJson.mJSONNode["gradeExpertHold"];
            //Marksmans
            shot.gradeMarksmanTrigger = (string)shotJson.mJSONNode["gradeMarksmanTrigger"];
            shot.gradeMarksmanAim = (string)shotJson.mJSONNode["gradeMarksmanAim"];
            shot.gradeMarksmanHold = (string)shotJson.mJSONNode["gradeMarksmanHold"];
            //Novices
            shot.gradeNoviceTrigger = (string)shotJson.mJSONNode["gradeNoviceTrigger"];
            shot.gradeNoviceAim = (string)shotJson.mJSONNode["gradeNoviceAim"];
            shot.gradeNoviceHold = (string)shotJson.mJSONNode["gradeNoviceHold"];
            //Sores
            shot.triggerScore = shotJson.mJSONNode["scoreTrigger"].AsFloat;
            shot.aimScore = shotJson.mJSONNode["scoreAim"].AsFloat;
            shot.holdScore = shotJson.mJSONNode["scoreHold"].AsFloat;

            // Older saves have no targetType; it is then inferred as ring if the shooter has any
            // ring target, else silhouette. With no shooter it stays at the enum default,
            // RING_TARGET.
            if (shotJson.mJSONNode["targetType"] != null)
            {
                shot.targetType = (Target.TargetTypes)shotJson.mJSONNode["targetType"].AsInt;
            }
            else if (shooter != null)
            {
                bool isRingTarget = false;
                for (int t = 0; t < shooter.Targets.Count; t++)
                {
                    if (shooter.Targets[t].Type == Target.TargetTypes.RING_TARGET)
                    {
                        isRingTarget = true;
                        break;
                    }
                }
                shot.targetType = isRingTarget ? Target.TargetTypes.RING_TARGET : Target.TargetTypes.SILHOUETTE_TARGET;
            }

            ZALDATODataTypeJSON pointsArrayJson = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);

            // Assumes "points" and "feedback" exist in the JSON; their Count drives the loops.
            pointsArrayJson.mJSONNode = shotJson.mJSONNode["points"];

            for (int i = 0; i < pointsArrayJson.mJSONNode.Count; i++)
            {
                ZALDATODataTypeJSON pointJson = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);
                pointJson.mJSONNode = pointsArrayJson.mJSONNode[i];
                float x = pointJson.mJSONNode["x"].AsFloat;
                float y = pointJson.mJSONNode["y"].AsFloat;
                int failuers = pointJson.mJSONNode["Failures"].AsInt;
                int sampleType = pointJson.mJSONNode["sampleType"].AsInt;
                float timeStamp = pointJson.mJSONNode["timeStamp"].AsFloat;

                CurvePoint p = new CurvePoint(new Vector2(x, y));
                p.failures = failuers;
                p.sampleType = sampleType;
                p.timeStamp = timeStamp;
                shot.points.Add(p);
            }


            ZALDATODataTypeJSON feedBackArrayJson = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);

            feedBackArrayJson.mJSONNode = shotJson.mJSONNode["feedback"];

            for (int k = 0; k < feedBackArrayJson.mJSONNode.Count; k++)
            {
                Comment comment = Comment.FromJSON(feedBackArrayJson.mJSONNode[k].AsObject.ToString());
                // AddComment skips a comment already held, so repeated feedback entries that
                // compare equal are kept only once.
                shot.AddComment(comment);
            }

            return shot;
        }

        /// <summary>
        /// Formats the stamp as m:ss, or h:mm:ss when it reaches an hour.
        /// </summary>
        public static string GetFormattedTime(Shot shot)
        {
            if (shot == null)
                return string.Empty;

            uint stamp = (shot.timeHH << 16) | (shot.timeH << 8) | shot.timeL;

            if (stamp == 0)
                stamp = shot.timeStamp;
            //calculate the time to this shot
            string time = "";
            // The divisors treat 66 stamp ticks as one second: 66*60 = 3960 per minute, 3960*60 =
            // 237600 per hour. Example: 250000 gives 1:00:52.
            int hh = (int)(stamp / 237600);
            int mm = (int)(stamp / (3960) % 60);
            int ss = (int)(stamp / 66) % 60;

            if (hh == 0)
            {
                time = string.Format("{0:D}:{1:D2}", mm, ss);
            }
            else
            {
                time = string.Format("{0:D}:{1:D2}:{2:D2}", hh, mm, ss);
            }

            return time;
        }

        /// <summary>
        /// Ring scores are floored when the decimal-scores setting is off; silhouette scores come
        /// back unchanged.
        /// </summary>
        public static float GetScore(Shot shot)
        {
            if (shot == null)
                return 0;

            float factoredScore = shot.score;
            //apply global decimal settings to ring target shots
            if (shot.targetType == Target.TargetTypes.RING_TARGET && !UIManager.Instance.ApplicationSettingsScreen.DecimalScores)
            {
                factoredScore = Mathf.FloorToInt(shot.score);
            }

            return factoredScore;
        }

        /// <summary>
        /// Ring targets show the number; other targets show a localized hit or miss, by whether
        /// score is above 0.
        /// </summary>
        public static string GetFormattedScore(Shot shot)
        {
            if (shot == null)
                return string.Empty;

            string score = shot.score.ToString();

            //apply global decimal settings to ring target shots
            if (shot.targetType == Target.TargetTypes.RING_TARGET)
            {
                if (!UIManager.Instance.ApplicationSettingsScreen.DecimalScores)
                {
                    score = Mathf.FloorToInt(shot.score).ToString();
                }
            }
            else
            {
                score = shot.score > 0 ? I2.Loc.ScriptLocalization.ScriptAccess.HIT : I2.Loc.ScriptLocalization.ScriptAccess.MISS;
            }

            return score;
        }

    }
}
