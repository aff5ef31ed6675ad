/*
 * Loads and saves shooting sessions as files. ReadShotFile sends any path containing ".json" to
 * Session.FromJSON. Any other path is parsed as XML in a fixed order: targets first, then
 * SessionInfo, which replaces the session's shooter list, then the Shooter elements, which merge
 * shot data into that list by serial number. Finally every target is attached to the first
 * shooter. Any exception while reading is logged and gives a null result. The write methods
 * serialize a Session to JSON and overwrite the file at the target path, and
 * WriteShotFileFromDownload first builds that session from a device's training frames.
 */
using Assets.DataType;
using Assets.Source.GameObjects;
using DORDANOR.Utilities.Headers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;
using static Assets.Source.GameObjects.Session;

namespace Assets.Source.Data
{
    public class ShotFile
    {
        public ShotFile()
        {
        }

        #region Reading
        /// <summary>
        /// Reads a file located at the filepath provided.
        /// </summary>
        public static Session ReadShotFile(string filePath)
        {
            // Every failure below ends in the catch block, including a missing element that yields
            // a null reference and a number that fails to parse, so callers get null rather than
            // an exception.
            try
            {
                Session session = new Session();
                // This is a substring test, not an extension check: a path such as
                // "backup.json.xml" also takes the JSON branch.
                if (filePath.Contains(".json"))
                {
                    session = Session.FromJSON(File.ReadAllText(filePath));
                    // Both branches record the source path and mark the session as
                    // PreviousSession, whichever format it came from.
                    session.Path = filePath;
                    session.Type = SessionType.PreviousSession;
                }
                else
                {
                    session = new Session();
                    session.Path = filePath;
                    session.Type = SessionType.PreviousSession;

                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, loading does not fetch external resources such as DTDs or
                    // entities that the file refers to.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(filePath);

                    // Only the first ShotFile element is used; if there is none, Item(0) returns
                    // null and the next line throws, which ends in the catch block.
                    XmlElement shotFileElement = (XmlElement)xmlDoc.GetElementsByTagName("ShotFile").Item(0);
                    // This name is provisional: ReadSessionInfo later overwrites session.Name with
                    // the text of the SessionInfo Name element.
                    session.Name = shotFileElement.GetAttribute("CreatedBy");

                    // GetElementsByTagName matches descendants at any depth, so these lists are
                    // not limited to direct children; the Shooter list also picks up Shooter
                    // elements nested inside SessionInfo.
                    XmlNodeList targetInfoNL = shotFileElement.GetElementsByTagName("TargetInfo");
                    XmlNodeList sessionInfoNL = shotFileElement.GetElementsByTagName("SessionInfo");
                    XmlNodeList shooterNL = shotFileElement.GetElementsByTagName("Shooter");

                    // Targets from every TargetInfo are collected in document order and attached
                    // to a shooter only once the shooters exist.
                    List<Target> targets = ReadTargetInfo(targetInfoNL, session);
                    // Order matters: ReadSessionInfo assigns a new session.Shooters list, which
                    // ReadShooters then searches and extends; in the other order the merged
                    // shooters would be thrown away.
                    ReadSessionInfo(sessionInfoNL, session, targets);
                    ReadShooters(shooterNL, session);
                    // Indexing an empty shooter list throws rather than yielding null, so a file
                    // with no shooters ends in the catch block and returns null.
                    if(session.Shooters[0] != null)
                    {
                        Shooter shooter = session.Shooters[0];

                        // All targets go to the first shooter only; the other shooters get none.
                        for (int i = 0; i < targets.Count; i++)
                        {
                            // Silhouette targets get number 0 and every other type gets 255.
                            if(targets[i].Type == Target.TargetTypes.SILHOUETTE_TARGET)
                            {
                                targets[i].SilhouetteTargetNumber = 0;
                            }
                            else
                            {
                                targets[i].SilhouetteTargetNumber = 255;
                            }

                            shooter.AddTarget(targets[i]);
                        }
                    }
                    
                }
                return session;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to Parse ShotFile: " + filePath + " - ERROR MESSAGE: " + e.Message);
            }

            // Null reaches the caller only through the catch path, and callers have to check for
            // it.
            return null;
        }

        /// <summary>
        /// Returns the name of the first entry in the JSON "shooters" array that has a "name" key;
        /// an XML path, or no such entry, gives an empty string. Unlike ReadShotFile, nothing here
        /// catches exceptions, so an unreadable file throws to the caller.
        /// </summary>
        public static string ReadShooterName(string filePath)
        {
            if (filePath.Contains(".json"))
            {
                string jsonFileText = File.ReadAllText(filePath);
                ZALDATODataTypeJSON jsonFile = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);
                jsonFile.Parse(jsonFileText);

                ZALDATODataTypeJSON shooters = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
                shooters = (ZALDATODataTypeJSON)jsonFile.getValueById("shooters", typeof(ZALDATODataTypeJSON));
                for (int i = 0; i < shooters.mJSONNode.Count; i++)
                {
                    ZALDATODataTypeJSON shooter = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);
                    // Each array element is wrapped in an object-typed wrapper so that ContainsKey
                    // and getValueById can be used on it.
                    shooter.mJSONNode = shooters.mJSONNode[i];

                    if (shooter.ContainsKey("name"))
                    {
                        return (string)shooter.getValueById("name", typeof(string));
                    }

                }
            }
            return "";
        }
        #endregion

        #region Writing
        /// <summary>
        /// Stamps the running application version and the current time before serializing, so every
        /// save changes those fields; session.Path must already be set, and any existing file there
        /// is replaced.
        /// </summary>
        public static void WriteShotFile(Session session)
        {
            session.ApplicationVersion = Application.version;
            // ToFileTimeUtc gives the number of 100-nanosecond intervals since the start of 1601
            // UTC, stored here as a decimal string.
            session.Date = DateTime.Now.ToFileTimeUtc().ToString();
            // Grades are filled in before toJSON so that they are part of the written text.
            session.FillOutShotGrades();

            string fileText = session.toJSON().toString();
            File.WriteAllText(session.Path, fileText);
        }

        /// <summary>
        /// File.Exists returns false rather than throwing for a null or invalid path, a directory,
        /// or a file the caller cannot access.
        /// </summary>
        public static bool DoesShotFileExist(string savePath)
        {
            if (File.Exists(savePath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// File.Delete does nothing when the file is absent.
        /// </summary>
        public static void Delete(string savePath)
        {
            File.Delete(savePath);
        }

        /// <summary>
        /// Writes out a shotfile from the downloaded device.
        /// </summary>
        public static void WriteShotFileFromDownload(string savePath, string shooterName, Device device)
        {
            // Builds a one-shooter session from the device's frames and writes it as JSON; no path
            // or date is set on this session.
            Session session = new Session();
            session.Name = "Downloaded Session";
            session.ApplicationVersion = Application.version;

            Shooter shooter = new Shooter();

            // A Shot collects points until a frame with a shot number finishes it.
            Shot shot = new Shot();
            
            for(int i = 0; i < device.TrainingFrames.Count; i++)
            {
                Assets.Source.GameObjects.Hardware.TrainingFrame frame = ((Assets.Source.GameObjects.Hardware.TrainingFrame)device.TrainingFrames[i]);

                Vector2 point = new Vector2((float)frame.PositionX, (float)frame.PositionY);
                CurvePoint curvePoint = new CurvePoint(point);

                // Frames with ShotNumber -1 add intermediate points to the shot in progress, and
                // any other value finishes that shot with this frame's point. Points from -1
                // frames after the last finishing frame are never added to a shot, because no
                // finishing frame follows them.
                if (frame.ShotNumber == -1)
                {
                    shot.points.Add(curvePoint);
                    continue;
                }

                // The id and number come from the shooter's shot count before this shot is added,
                // so they follow the order in which shots are finished.
                shot.id = "" + shooter.GetShotCount();
                shot.rotation = frame.RotationInDegrees;
                shot.number = shooter.GetShotCount();

                // The target type is matched against exact strings; a type other than "RING" or
                // "SILHOUETTE" leaves the shot's targetType at its default.
                if (device.Target.TargetType == "RING")
                {
                    shot.ringTarget = device.Target.RingTargetNumber;
                    shot.targetType = Target.TargetTypes.RING_TARGET;
                }
                if (device.Target.TargetType == "SILHOUETTE")
                    shot.targetType = Target.TargetTypes.SILHOUETTE_TARGET;

                shot.points.Add(curvePoint);
                // Only the finishing frame's point is scored; a score above zero counts as a hit
                // (1), and zero or less as a miss (0).
                shot.score = device.Target.CalculateScore(point, false);
                shot.hit = shot.score > 0 ? 1 : 0;
                // sampleCount includes the finishing point: three -1 frames followed by one
                // finishing frame give 4.
                shot.sampleCount = shot.points.Count;
                shot.timeStamp = (uint)frame.Time;
                
                // The sector is a clock position from 1 to 12. When y is 0 it is set directly, 3
                // for x > 0 and 9 otherwise, so the centre (0, 0) also lands in 9.
                if (point.y == 0)
                {
                    if (point.x > 0)
                        shot.sector = 3;
                    else
                        shot.sector = 9;
                }
                else
                {

                    // atan2(-x, -y) lies in (-π, π], and 6.5 + 6a/π maps it to (0.5, 12.5], one
                    // unit per 30 degrees. For example, (0, 1) gives a = π and 12.5, sector 12;
                    // (0, -1) gives 0 and 6.5, sector 6; (1, 1) gives -3π/4 and 2.0, sector 2.
                    float a = Mathf.Atan2(-point.x, -point.y);
                    shot.sector = Mathf.FloorToInt(6.5f + ((a * 6) / Mathf.PI));

                    // Just clockwise of straight up, for example (0.01, 1), a is near -π and the
                    // value is near 0.5, which floors to 0; folding it into 12 makes sector 12
                    // cover both sides of the vertical.
                    if (shot.sector < 1)
                        shot.sector = 12;
                }

                // Every downloaded shot gets target id "0" and silhouette target id 1, whatever
                // the device target is.
                shot.targetId = "0";
                shot.silhouetteTargetId = 1;


                shot.timeStamp = (uint)frame.Time;

                shooter.AddShot(shot, false);
                // IsInFieldMode is overwritten for each finished shot, so the last finishing
                // frame's mode decides the saved flag.
                if (frame.FunctionMode == (int)DeviceData.FunctionMode.F_FIELD_MODE)
                    session.IsInFieldMode = true;
                else
                    session.IsInFieldMode = false;

                // Later -1 frames collect their points into this new shot.
                shot = new Shot();
            }

            // All device targets are attached to the single shooter, not only the one used for
            // scoring.
            foreach (Target target in device.AllTargets)
            {
                shooter.AddTarget(target);
            }

            session.Shooters.Add(shooter);
            
            string fileText = session.toJSON().toString();

            // WriteAllText creates the file at savePath or overwrites it.
            File.WriteAllText(savePath, fileText);
        }
        #endregion



        #region Readers
        /// <summary>
        /// Flattens the Target elements of every TargetInfo element into one list in document
        /// order; with no TargetInfo the list is empty.
        /// </summary>
        private static List<Target> ReadTargetInfo(XmlNodeList targetInfoNL, Session session)
        {
            List<Target> targets = new List<Target>();

            for (int i = 0; i < targetInfoNL.Count; i++)
            {
                // The descendant search also finds Target elements nested deeper than direct
                // children.
                XmlNodeList targetNL = ((XmlElement)targetInfoNL.Item(i)).GetElementsByTagName("Target");
                List<Target> targetsInfo = ReadTargets(targetNL);

                for (int j = 0; j < targetsInfo.Count; j++)
                {
                    targets.Add(targetsInfo[j]);
                }
            }

            return targets;
        }

        /// <summary>
        /// Each Target element becomes a Target. Its child elements are optional, and a missing one
        /// leaves that property at its default, but a present element whose text does not parse
        /// throws and fails the whole read in ReadShotFile.
        /// </summary>
        private static List<Target> ReadTargets(XmlNodeList targetNL)
        {
            List<Target> targets = new List<Target>();
            for (int i = 0; i < targetNL.Count; i++)
            {
                Target target = new Target();
                XmlElement targetElement = (XmlElement)targetNL.Item(i);

                string type = targetElement.GetAttribute("Type");
                string name = targetElement.GetAttribute("TargetName");
                string number = targetElement.GetAttribute("TargetNumber");

                target.Id = number;
                target.TargetName = name;
                // Only the exact value "Ring" gives a ring target; any other value, including a
                // missing attribute (an empty string), gives a silhouette target.
                target.Type = type.Equals("Ring") ? Target.TargetTypes.RING_TARGET : Target.TargetTypes.SILHOUETTE_TARGET;

                // Each optional child is looked up by tag and only the first match is used; later
                // duplicates are ignored.
                XmlNodeList gapNL = targetElement.GetElementsByTagName("RingGaps");
                XmlElement gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.RingsGapsUnit = gapElement.InnerText;
                    target.RingGapUnitType = gapElement.GetAttribute("Unit");
                }

                gapNL = targetElement.GetElementsByTagName("NominalDistance");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    // NominalDistance must be a whole number; text such as "10.5" throws
                    // FormatException.
                    target.NominalDistance = Int32.Parse(gapElement.InnerText);
                    target.NominalShootingDistanceUnit = gapElement.GetAttribute("Unit");
                }

                gapNL = targetElement.GetElementsByTagName("Caliber");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    // XML numbers are read with the invariant culture, so the decimal point does
                    // not follow the device locale.
                    target.Caliber = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                    target.CaliberUnit = gapElement.GetAttribute("Unit");
                }

                gapNL = targetElement.GetElementsByTagName("HighestRing");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.HighestRing = int.Parse(gapElement.InnerText);
                }

                gapNL = targetElement.GetElementsByTagName("MinimumRing");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.MinimumRing = int.Parse(gapElement.InnerText);
                }

                gapNL = targetElement.GetElementsByTagName("TargetWidth");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.TargetWidth = Int32.Parse(gapElement.InnerText);
                    // A non-zero width or height overwrites RingGapUnitType with its own Unit,
                    // replacing the unit read from RingGaps, so the height's unit wins when both
                    // are non-zero; a value of 0 leaves the unit alone.
                    if (target.TargetWidth != 0)
                    {
                        target.RingGapUnitType = gapElement.GetAttribute("Unit");
                    }
                }


                gapNL = targetElement.GetElementsByTagName("TargetHeight");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.TargetHeight = Int32.Parse(gapElement.InnerText);
                    if (target.TargetHeight != 0)
                    {
                        target.RingGapUnitType = gapElement.GetAttribute("Unit");
                    }
                }

                gapNL = targetElement.GetElementsByTagName("HIBMinScore");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.HIBMinScore = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("PrismPlaceX");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.PrismPlaceX = int.Parse(gapElement.InnerText);
                }

                gapNL = targetElement.GetElementsByTagName("PrismPlaceY");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.PrismPlaceY = int.Parse(gapElement.InnerText);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterInnerWhite");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterInnerWhite = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterBlackArea");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterBlackArea = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterX");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterX = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterHighestRing");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterHighestRing = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("HitRingGap");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.HitRingGap = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                // The eleven DiameterVariableHminus values are read the same way: each is optional
                // and parsed as an invariant-culture float.
                gapNL = targetElement.GetElementsByTagName("DiameterVariableHminus1");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterVariableHminus1 = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterVariableHminus2");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterVariableHminus2 = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterVariableHminus3");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterVariableHminus3 = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterVariableHminus4");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterVariableHminus4 = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterVariableHminus5");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterVariableHminus5 = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterVariableHminus6");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterVariableHminus6 = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterVariableHminus7");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterVariableHminus7 = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterVariableHminus8");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterVariableHminus8 = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterVariableHminus9");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterVariableHminus9 = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterVariableHminus10");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterVariableHminus10 = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }

                gapNL = targetElement.GetElementsByTagName("DiameterVariableHminus11");
                gapElement = (XmlElement)gapNL.Item(0);
                if (gapElement != null)
                {
                    target.DiameterVariableHminus11 = float.Parse(gapElement.InnerText, CultureInfo.InvariantCulture);
                }



                // MatrixRow elements fill a 64 by 64 grid, which is created only when at least one
                // row exists; cells that no row names stay 0.
                gapNL = targetElement.GetElementsByTagName("MatrixRow");
                if (gapNL != null && gapNL.Count > 0)
                {
                    target.SilhouetteTarget = new int[64, 64];
                    for (int j = 0; j < gapNL.Count; j++)
                    {
                        gapElement = (XmlElement)gapNL.Item(j);
                        if (gapElement != null)
                        {
                            // Row picks the grid row, and each character of Columns is one digit
                            // for consecutive columns: Row="5" Columns="0120" sets [5,0]=0,
                            // [5,1]=1, [5,2]=2 and [5,3]=0. An index of 64 or more throws
                            // IndexOutOfRangeException and a non-digit character throws
                            // FormatException; either ends the read.
                            int row = int.Parse(gapElement.GetAttribute("Row"));
                            string columns = gapElement.GetAttribute("Columns");

                            for (int k = 0; k < columns.Length; k++)
                            {
                                target.SilhouetteTarget[row, k] = int.Parse(columns[k].ToString());
                            }
                        }
                    }
                }

                // Units are defaulted after all children are read, so a missing element and an
                // element without a Unit attribute (GetAttribute returns an empty string) both end
                // up with mm, yd and mm.
                if (string.IsNullOrEmpty(target.CaliberUnit))
                {
                    target.CaliberUnit = "mm";
                }
                if (string.IsNullOrEmpty(target.NominalShootingDistanceUnit))
                {
                    target.NominalShootingDistanceUnit = "yd";
                }
                if (string.IsNullOrEmpty(target.RingGapUnitType))
                {
                    target.RingGapUnitType = "mm";
                }


                targets.Add(target);
            }

            return targets;
        }


        /// <summary>
        /// Requires a SessionInfo element with a Name child; if either is missing, a null reference
        /// throws and ReadShotFile returns null.
        /// </summary>
        private static void ReadSessionInfo(XmlNodeList sessionInfoNL, Session session, List<Target> targets)
        {
            XmlElement sesstionInfoElement = (XmlElement)sessionInfoNL.Item(0);
            XmlElement nameElement = (XmlElement)sesstionInfoElement.GetElementsByTagName("Name").Item(0);
            session.Name = nameElement.InnerText;

            XmlNodeList shooterNL = sesstionInfoElement.GetElementsByTagName("Shooter");
            List<Shooter> shooters = new List<Shooter>();
            for (int i = 0; i < shooterNL.Count; i++)
            {
                XmlElement shooterElement = (XmlElement)shooterNL.Item(i);
                string name = shooterElement.GetAttribute("Name");
                string serialNumber = shooterElement.GetAttribute("SerialNumber");
                string targetName = shooterElement.GetAttribute("TargetName");


                // Shooters with the same SerialNumber are merged into one entry and the last Name
                // wins: two entries with serial "7" named A and then B leave one shooter named B.
                bool exists = false;
                Shooter shooter = null;
                for (int j = 0; j < shooters.Count; j++)
                {
                    if (shooters[j].SerialNumber == serialNumber)
                    {
                        shooter = shooters[j];
                        exists = true;
                        break;
                    }
                }

                if (shooter == null)
                {
                    shooter = new Shooter();
                }

                shooter.Name = name;
                shooter.SerialNumber = serialNumber;

                if (!exists)
                {
                    shooters.Add(shooter);
                }
            }
            // Assigning the new list discards any shooters the session held before.
            session.Shooters = shooters;

            XmlElement element = (XmlElement)sesstionInfoElement.GetElementsByTagName("Date").Item(0);
            // Date is optional and is kept as the raw element text.
            if (element != null)
                session.Date = element.InnerText;
        }

        /// <summary>
        /// Each Shooter element updates the session shooter with the same SerialNumber, or adds a
        /// new one; Id and Name are overwritten even when the attribute is missing, which gives an
        /// empty string.
        /// </summary>
        private static void ReadShooters(XmlNodeList shooterNL, Session session)
        {
            for (int i = 0; i < shooterNL.Count; i++)
            {
                XmlElement shooterElement = (XmlElement)shooterNL.Item(i);
                string serialNumber = shooterElement.GetAttribute("SerialNumber");

                bool exists = false;
                Shooter shooter = null;
                for (int j = 0; j < session.Shooters.Count; j++)
                {
                    if (session.Shooters[j].SerialNumber.Equals(serialNumber))
                    {
                        shooter = session.Shooters[j];
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    shooter = new Shooter();
                }
                shooter.Id = shooterElement.GetAttribute("ShooterIndex");
                shooter.Name = shooterElement.GetAttribute("Name");
                shooter.SerialNumber = serialNumber;

                // Shots are appended to the matched shooter, so a serial number that appears in
                // several Shooter elements collects the shots of all of them.
                ReadShot(shooterElement.GetElementsByTagName("Shot"), shooter, session);

                if (!exists)
                {
                    session.Shooters.Add(shooter);
                }
            }
        }

        /// <summary>
        /// ShotIndex must be an integer; a missing or non-numeric value throws and fails the whole
        /// read.
        /// </summary>
        private static void ReadShot(XmlNodeList shotNL, Shooter shooter, Session session)
        {
            for (int i = 0; i < shotNL.Count; i++)
            {
                XmlElement shotElement = (XmlElement)shotNL.Item(i);
                Shot shot = new Shot();
                shot.id = shotElement.GetAttribute("ShotIndex");
                shot.number = int.Parse(shot.id);

                // Any FunctionMode other than exactly "Classic", including a missing attribute,
                // sets field mode; this runs for each shot, so the last shot read decides the
                // session flag.
                if (shotElement.GetAttribute("FunctionMode") != "Classic")
                    session.IsInFieldMode = true;
                else
                    session.IsInFieldMode = false;

                ReadShotInfo(shotElement.GetElementsByTagName("ShotInfo"), shot);
                ReadCurve(shotElement.GetElementsByTagName("Curve"), shot);
                // sampleCount is set after the curve is read, so it counts every point from all of
                // the shot's Curve elements.
                shot.sampleCount = shot.points.Count;

                shooter.AddShot(shot, false);
            }
        }

        /// <summary>
        /// Score with its X attribute, Sector, RingTarget, StartupCounter and Rotation are
        /// required, while the time fields and AimingTime are optional; if a shot has several
        /// ShotInfo elements, later ones overwrite earlier values.
        /// </summary>
        private static void ReadShotInfo(XmlNodeList shotInfoNL, Shot shot)
        {
            for (int i = 0; i < shotInfoNL.Count; i++)
            {
                XmlElement shotInfo = (XmlElement)shotInfoNL.Item(i);

                XmlElement element = (XmlElement)shotInfo.GetElementsByTagName("Score").Item(0);
                shot.score = float.Parse(element.InnerText, CultureInfo.InvariantCulture);
                // The Score's X attribute is stored as the hit value.
                shot.hit = int.Parse(element.GetAttribute("X"));

                element = (XmlElement)shotInfo.GetElementsByTagName("Sector").Item(0);
                shot.sector = int.Parse(element.InnerText);

                element = (XmlElement)shotInfo.GetElementsByTagName("RingTarget").Item(0);
                shot.ringTarget = int.Parse(element.InnerText);

                element = (XmlElement)shotInfo.GetElementsByTagName("StartupCounter").Item(0);
                shot.startupCounter = int.Parse(element.InnerText);

                element = (XmlElement)shotInfo.GetElementsByTagName("Time").Item(0);
                if (element != null)
                {
                    shot.timeStamp = uint.Parse(element.InnerText);
                }

                element = (XmlElement)shotInfo.GetElementsByTagName("TimeHH").Item(0);
                if (element != null)
                {
                    shot.timeHH = uint.Parse(element.InnerText);
                }

                element = (XmlElement)shotInfo.GetElementsByTagName("TimeH").Item(0);
                if (element != null)
                {
                    shot.timeH = uint.Parse(element.InnerText);
                }

                element = (XmlElement)shotInfo.GetElementsByTagName("TimeL").Item(0);
                if (element != null)
                {
                    shot.timeL = uint.Parse(element.InnerText);
                }

                // The three parts are packed with TimeHH in the highest bits: HH = 1, H = 2 and L
                // = 3 give 65536 + 512 + 3 = 66051. A part missing from the file keeps the shot's
                // existing value.
                uint time = (shot.timeHH << 16) | (shot.timeH << 8) | shot.timeL;

                // A packed value of 0 keeps the Time value read above; any other value replaces
                // it.
                if (time != 0)
                {
                    shot.timeStamp = time;
                }

                element = (XmlElement)shotInfo.GetElementsByTagName("Rotation").Item(0);
                shot.rotation = int.Parse(element.InnerText);

                XmlNodeList encNL = shotInfo.GetElementsByTagName("AimingTime");

                // When AimingTime is absent, the shot keeps its existing aiming time.
                if (encNL.Count > 0)
                {
                    element = (XmlElement)encNL.Item(0);
                    shot.aimingTime = int.Parse(element.InnerText);
                }
            }
        }

        /// <summary>
        /// Points from every Curve element under the shot are appended to the same point list in
        /// document order.
        /// </summary>
        private static void ReadCurve(XmlNodeList curveNL, Shot shot)
        {
            for (int i = 0; i < curveNL.Count; i++)
            {
                XmlElement curveElement = (XmlElement)curveNL.Item(i);
                XmlNodeList pointNL = curveElement.GetElementsByTagName("Pt");

                ReadPoints(pointNL, shot);
            }
        }

        /// <summary>
        /// X and Y are required invariant-culture floats; Failures, sampleType and timeStamp are
        /// optional and default to 0 when missing or empty. Attribute names are case-sensitive, so
        /// sampleType and timeStamp must be written exactly in that case.
        /// </summary>
        private static void ReadPoints(XmlNodeList pointNL, Shot shot)
        {
            for (int i = 0; i < pointNL.Count; i++)
            {
                XmlElement pointElement = (XmlElement)pointNL.Item(i);

                Vector2 vector2 = new Vector2();
                vector2.x = float.Parse(pointElement.GetAttribute("X"), CultureInfo.InvariantCulture);
                vector2.y = float.Parse(pointElement.GetAttribute("Y"), CultureInfo.InvariantCulture);

                int failures = 0;
                string failureString = pointElement.GetAttribute("Failures");
                if (!string.IsNullOrEmpty(failureString))
                {
                    failures = int.Parse(failureString);
                }

                int sampleType = 0;
                string sampleTypeString = pointElement.GetAttribute("sampleType");
                if (!string.IsNullOrEmpty(sampleTypeString))
                {
                    sampleType = int.Parse(sampleTypeString);
                }

                float timeStamp = 0;
                string timeStampString = pointElement.GetAttribute("timeStamp");
                if (!string.IsNullOrEmpty(timeStampString))
                {
                    timeStamp = float.Parse(timeStampString, CultureInfo.InvariantCulture);
                }

                CurvePoint curvePoint = new CurvePoint(vector2);
                curvePoint.failures = failures;
                curvePoint.sampleType = sampleType;
                curvePoint.timeStamp = timeStamp;
                shot.points.Add(curvePoint);
            }
        }
        #endregion
    }
}
