/*
 * Holds the state of one training session: its shooters, the current device, rolling buffers of
 * timed curve samples and a set of flags, and raises an event for each change so other code can
 * react. Shot and comment edits mark the session dirty and notify listeners.
 * SetDeviceCommunicationMode drives the device: turning communication off completes pending shots
 * from the follow-through buffer and pauses the device, while turning it on clears both buffers
 * and starts the device. Most shooter-level operations act on the first entry of the shooters
 * list, so they need at least one shooter. toJSON and FromJSON write and read the session, its
 * shooters, their targets and their shots.
 */
using System;
using System.Collections.Generic;
using Assets.DataType;
using Assets.Source.GameObjects.Hardware;
using Newtonsoft.Json;
using DORDANOR.FN.UI;
using UnityEngine;
using DORDANOR.Utilities.Singletons;
using Assets.Source.Managers.DeviceManager;
using System.Linq;

namespace Assets.Source.GameObjects {
    /// <summary>
    /// Plain class; listeners learn of changes only through the events below, each of which is
    /// checked for null before it is raised.
    /// </summary>
    public class Session {

        public event Action OnRestart;
        public event Action<Session> OnMetadataChanged;
        public event Action<TrainingFrame> OnTrainingFrameUpdated;
        public event Action<Shot> OnShotAdded;
        public event Action<Shot> OnShotRemoved;
        /// <summary>
        /// The bool is the fromNetwork flag passed to AddShotComment or RemoveShotComment,
        /// forwarded unchanged.
        /// </summary>
        public event Action<Shot, Comment, bool> OnShotCommentAdded;
        public event Action<Shot, Comment, bool> OnShotCommentRemoved;
        /// <summary>
        /// Raised by SetDeviceCommunicationMode on a real change, and also by DeviceStatusChanged,
        /// which raises it without changing the stored mode.
        /// </summary>
        public event Action<bool> OnDeviceCommunicationModeChanged;
        public event Action<Device, Device.Connection> OnDeviceStatusChanged;
        public event Action<bool> OnSoftwareZeroModeChanged;
        public event Action<Shooter.SkillLevels> OnShooterSkillLevelChanged;
        public event Action<Shooter.BodyPositions> OnShooterBodyPositionChanged;
        /// <summary>
        /// Raised by SetNetworkConnectionStatus only when the stored value actually flips.
        /// </summary>
        public event Action<Session, bool> OnNetworkConnectionStatusChanged;

        public int NumberOfBullets;
        public int WakeupAngle;
        public int ShotRejectionAngle;
        public int SleepTimeout;
        public int TriggerSensitivity;
        public int SleepEnable;
        public int HIBEnabled;
        public int SoundEnabled;
        public int DisplayEnabled;
        public double CockingDelay;
        /// <summary>
        /// Same field that IsInFieldMode wraps; it is written by toJSON and restored by FromJSON.
        /// </summary>
        public bool isInFieldMode = false;
        /// <summary>
        /// Set by outside code. The next AddShot clears it and turns device communication off,
        /// which ends live capture once the series target is met.
        /// </summary>
        public bool seriesScoreReached = false;

        public enum ConnectionMode {
            Connected,
            StandAlone
        };

        public enum SessionType {
            PreviousSession,
            NewSession,
            NoSession
        };
        public SessionType Type {
            get {
                return type;
            }
            set {
                this.type = value;
            }
        }

        public enum SessionTrainingMode {
            Marksmanship,
            Field
        };
        public SessionTrainingMode TrainingMode {
            get {
                return trainingMode;
            }
            set {
                this.trainingMode = value;
            }
        }

        /// <summary>
        /// Moves the status subscription to the new device, so only the current device's connection
        /// changes reach DeviceStatusChanged. Assigning the same instance returns early, which
        /// avoids subscribing the handler twice.
        /// </summary>
        public Device Device {
            get {
                return device;
            }
            set {
                if (value == device) return;
                if (device != null) {
                    device.OnConnectionStatusChanged -= DeviceStatusChanged;
                }
                device = value;
                if (device != null) {
                    device.OnConnectionStatusChanged += DeviceStatusChanged;
                }
            }
        }

        /// <summary>
        /// Writes the flag directly, with no device calls and no event; SetDeviceCommunicationMode
        /// performs the full transition.
        /// </summary>
        public bool DeviceCommunicationMode {
            get {
                return deviceCommunicationMode;
            }
            set {
                deviceCommunicationMode = value;
            }
        }

        /// <summary>
        /// Outside a session this is false. In Connected mode it needs a device, a status other
        /// than NoConnection and communication turned on. For example, a device that reports
        /// NoConnection gives false even when the mode is on. In Networked mode only the
        /// communication flag counts, and any other mode gives false.
        /// </summary>
        public bool ConnectedToDevice {
            get {
                if (!TrainingSessionManager.Instance.InSession) {
                    return false;
                }
                if (TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Connected) {
                    return ((device != null) && (device.ConnectionStatus != Device.Connection.NoConnection) && deviceCommunicationMode);
                } else if (TrainingSessionManager.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Networked) {
                    return deviceCommunicationMode;
                }
                return false;
            }
        }

        /// <summary>
        /// Read-only here; it changes through SetNetworkConnectionStatus or when FromJSON restores
        /// it.
        /// </summary>
        public bool IsNetworkConnected {
            get {
                return isNetworkConnected;
            }
        }

        /// <summary>
        /// Set to true by shot, comment and metadata changes; within this class only the setter can
        /// put it back to false.
        /// </summary>
        public bool IsDirty {
            get {
                return isDirty;
            }
            set {
                isDirty = value;
            }
        }

        /// <summary>
        /// Holds a TimelineEvent constant. SetDeviceCommunicationMode and DeviceStatusChanged set
        /// it to Pause, and SetSoftwareZeroMode sets it to SoftwareZero.
        /// </summary>
        public int TimelineEvent {
            get {
                return timelineEvent;
            }
            set {
                this.timelineEvent = value;
            }
        }

        public string Path {
            get {
                return path;
            }
            set {
                path = value;
            }
        }

        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        public string GUID {
            get {
                return guid;
            }
            set {
                guid = value;
            }
        }

        public string ApplicationVersion {
            get {
                return applicationVersion;
            }
            set {
                applicationVersion = value;
            }
        }

        /// <summary>
        /// After FromJSON this holds display text, not the raw stored value.
        /// </summary>
        public string Date {
            get {
                return date;
            }
            set {
                date = value;
            }
        }

        public List<Shooter> Shooters {
            get {
                return this.shooters;
            }
            set {
                this.shooters = value;
            }
        }
        /// <summary>
        /// Shots waiting for their follow-through samples. AddShot takes a shot out of this list,
        /// and turning communication off processes every entry still in it.
        /// </summary>
        public List<Shot> pendingShots = new List<Shot>();

        public bool IsInFieldMode {
            get {
                return this.isInFieldMode;
            }
            set {
                this.isInFieldMode = value;
            }
        }

        public float ShotDelayTimer {
            get {
                return shotDelayTime;
            }
            set {
                this.shotDelayTime = value;
            }
        }

        public int LastSessionView {
            get {
                return lastSessionView;
            }
            set {
                this.lastSessionView = value;
            }
        }

        /// <summary>
        /// Rolling buffer built with a size argument of 300. It is cleared when communication
        /// starts and on Exit.
        /// </summary>
        public QueueSet<TimedCurvePoint> RecentCurvePoints {
            get {
                return this.recentCurvePoints;
            }
            set {
                this.recentCurvePoints = value;
            }
        }

        /// <summary>
        /// Buffer built with a size argument of 600. SetDeviceCommunicationMode scans it for
        /// samples in the one second after each pending shot.
        /// </summary>
        public QueueSet<TimedCurvePoint> FollowThroughCurvePoints {
            get {
                return this.followThroughCurvePoints;
            }
            set {
                this.followThroughCurvePoints = value;
            }
        }

        /// <summary>
        /// Reset to 0.5 every time device communication is started.
        /// </summary>
        public float ThrowAwayFrames {
            get {
                return this.throwAwayFrames;
            }
            set {
                this.throwAwayFrames = value;
            }
        }

        private string path = "";
        private string guid = "";
        private string applicationVersion = "";
        private SessionType type;
        private SessionTrainingMode trainingMode;

        private bool isDirty = false;

        private string name;
        private string date;
        private int lastSessionView = -1;
        private List<Shooter> shooters = new List<Shooter>();

        private Device device;
        private bool deviceCommunicationMode;

        private QueueSet<TimedCurvePoint> recentCurvePoints = new QueueSet<TimedCurvePoint>(300);
        private QueueSet<TimedCurvePoint> followThroughCurvePoints = new QueueSet<TimedCurvePoint>(600);

        /// <summary>
        /// saveData and relativePath are written by toJSON under keys of the same names.
        /// </summary>
        private string saveData;
        private string relativePath;
        
        private float throwAwayFrames = 0.5f;
        private float shotDelayTime = 0f;
        private int timelineEvent;

        private bool isNetworkConnected = false;

        /// <summary>
        /// Each new session gets a random GUID. FromJSON replaces it when the stored data has a
        /// "guid" key.
        /// </summary>
        public Session() {
            this.GUID = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Null shots are ignored. This method does not add the shot to any shooter's list; it
        /// removes it from pendingShots, marks the session dirty and notifies OnShotAdded
        /// listeners.
        /// </summary>
        public void AddShot(Shot shot) {
            if (shot == null) {
                return;
            }

            this.isDirty = true;

            if (this.pendingShots.Contains(shot)) {
                this.pendingShots.Remove(shot);
            }

            if (this.OnShotAdded != null) {
                this.OnShotAdded(shot);
            }

            // Runs after the listeners, so the shot that reaches the series score is reported
            // before communication is switched off.
            if (this.seriesScoreReached) {
                this.seriesScoreReached = false;
                this.SetDeviceCommunicationMode(false);
            }
        }

        /// <summary>
        /// Works only on the first shooter. An unknown shot is logged but the removal still goes
        /// ahead, and the dirty flag and event follow in both cases.
        /// </summary>
        public void RemoveShot(Shot shot) {
            if (shot == null) return;
            Shooter shooter = this.shooters[0];
            if (shooter == null) {
                return;
            }

            int index = shooter.GetShotIndex(shot);
            if (index < 0) {
                // Only logs; execution carries on to the removal below.
                Debug.LogAssertion(shot);
            }
            shooter.RemoveShot(shot);

            this.isDirty = true;

            if (this.OnShotRemoved != null) {
                this.OnShotRemoved(shot);
            }
        }

        /// <summary>
        /// Null shot or comment makes this a no-op. Otherwise the comment is stored on the shot and
        /// fromNetwork is passed through to listeners.
        /// </summary>
        public void AddShotComment(Shot shot, Comment comment, bool fromNetwork = false) {
            if ((shot == null) || (comment == null)) {
                return;
            }

            shot.AddComment(comment);

            this.isDirty = true;

            if (this.OnShotCommentAdded != null) {
                this.OnShotCommentAdded(shot, comment, fromNetwork);
            }
        }

        /// <summary>
        /// Mirrors AddShotComment: it does nothing on null input, and otherwise removes the
        /// comment, marks the session dirty and forwards fromNetwork.
        /// </summary>
        public void RemoveShotComment(Shot shot, Comment comment, bool fromNetwork = false) {
            if ((shot == null) || (comment == null)) {
                return;
            }

            shot.RemoveComment(comment);

            this.isDirty = true;

            if (this.OnShotCommentRemoved != null) {
                this.OnShotCommentRemoved(shot, comment, fromNetwork);
            }
        }

        /// <summary>
        /// Acts only on a transition. Requesting the mode that is already set does nothing,
        /// including raising no event.
        /// </summary>
        public void SetDeviceCommunicationMode(bool communicateWithDevice) {
            if ((communicateWithDevice == false) && (this.deviceCommunicationMode == true)) {
                this.deviceCommunicationMode = false;
                // Walks backwards because AddShot removes each completed shot from pendingShots
                // during the loop; going backwards keeps the remaining indices valid.
                for (int shotIndex = pendingShots.Count - 1; shotIndex >= 0; shotIndex--) {
                    Shot shot = pendingShots[shotIndex];
                    if (shot == null)
                        continue;
                    // A shot that already has follow-through samples is skipped and not passed to
                    // AddShot, so it stays in pendingShots.
                    if (shot.hasFollowThroughSamples == false) {
                        var hitPoint = shot.GetHitPoint();    //this to trigger the follow through after shot event.
                        int i = 0;
                        // The follow-through window is the one second after
                        // shot.connectedTimeStamp, with the start excluded and the end included.
                        // The first pass finds the position, within that window, of the last
                        // sample with zero failures. The second pass copies samples only up to
                        // that position. Only trailing failed samples are dropped; failed ones
                        // before the last good sample are kept. Example: window failures 0,0,2,0,3
                        // give lastCleanSampleIndex 4, so the first four samples are copied,
                        // including the one with 2 failures. If no sample in the window is clean,
                        // the index stays 0 and nothing is copied.
                        int lastCleanSampleIndex = 0;
                        foreach (var item in FollowThroughCurvePoints) {
                            // For a shot with connectedTimeStamp 10.0, samples stamped 10.0 are
                            // left out, while 10.5 and 11.0 are counted.
                            if ((item.TimeStamp > shot.connectedTimeStamp) && (item.TimeStamp <= (shot.connectedTimeStamp + 1f))) {
                                i++;

                                if (item.CRVPoint != null && item.CRVPoint.failures == 0) {
                                    lastCleanSampleIndex = i;
                                }// end if
                            }// end if
                        }// end foreach
                        i = 0;
                        foreach (var item in FollowThroughCurvePoints) {
                            if ((item.TimeStamp > shot.connectedTimeStamp) && (item.TimeStamp <= (shot.connectedTimeStamp + 1f))) {
                                i++;

                                if (i <= lastCleanSampleIndex) {
                                    TimedCurvePoint point = new TimedCurvePoint(item.CRVPoint, item.TimeStamp);
                                    point.CRVPoint.sampleType = 4;
                                    shot.points.Add(point.CRVPoint);
                                }
                            }
                        }
                        // The flag is set before AddShot, so a later pass over this shot skips it
                        // instead of appending the samples again.
                        shot.sampleCount = shot.points.Count;
                        shot.hasFollowThroughSamples = true;
                        AddShot(shot);
                    }
                }
                // The device is paused only if one is present and connected. The mode flag,
                // timeline event and notification change either way.
                if ((this.device != null) && (this.device.ConnectionStatus != Device.Connection.NoConnection)) {
                    this.device.PauseCommunication();
                }
                // TimelineEvent.Pause marks that communication stopped; SetSoftwareZeroMode uses
                // SoftwareZero when zeroing ends.
                this.timelineEvent = Assets.Source.GameObjects.TimelineEvent.Pause;
                if (this.OnDeviceCommunicationModeChanged != null) {
                    this.OnDeviceCommunicationModeChanged(false);
                }
            } else if ((communicateWithDevice == true) && (this.deviceCommunicationMode == false)) {
                // The flag turns on even when there is no connected device; in that case the
                // buffers and device are left alone.
                this.deviceCommunicationMode = true;
                if ((this.device != null) && (this.device.ConnectionStatus != Device.Connection.NoConnection)) {
                    // Clearing both buffers before starting keeps samples from an earlier run out
                    // of the next shot's follow-through window.
                    recentCurvePoints.Clear();
                    followThroughCurvePoints.Clear();
                    this.throwAwayFrames = 0.5f;
                    this.device.StartCommunication();
                }
                if (this.OnDeviceCommunicationModeChanged != null) {
                    this.OnDeviceCommunicationModeChanged(true);
                }
            }
        }

        /// <summary>
        /// Uses the first shooter. Entering zero mode forces communication on and clears previous
        /// zeroing shots. Leaving it records SoftwareZero as the timeline event and makes no device
        /// calls. Requests that match the current state do nothing.
        /// </summary>
        public void SetSoftwareZeroMode(bool isInSoftwareZero) {
            Shooter shooter = this.shooters[0];
            if (shooter == null) {
                return;
            }

            if ((shooter.IsInSoftwareZero == false) && (isInSoftwareZero != false)) {
                this.SetDeviceCommunicationMode(true);
                shooter.IsInSoftwareZero = true;
                shooter.ClearZeroingShots(); //beginning of zeroing shot

                if (this.OnSoftwareZeroModeChanged != null) {
                    this.OnSoftwareZeroModeChanged(true);
                }
            } else if ((shooter.IsInSoftwareZero == true) && (isInSoftwareZero == false)) {
                shooter.IsInSoftwareZero = false;
                this.timelineEvent = Assets.Source.GameObjects.TimelineEvent.SoftwareZero;
                if (this.OnSoftwareZeroModeChanged != null) {
                    this.OnSoftwareZeroModeChanged(false);
                }
            }
        }

        /// <summary>
        /// Returns without raising an event when the level is unchanged.
        /// </summary>
        public void SetShooterSkillLevel(Shooter.SkillLevels skillLevel) {
            Shooter shooter = this.shooters[0];
            if ((shooter == null) || (shooter.SkillLevel == skillLevel)) {
                return;
            }

            shooter.SkillLevel = skillLevel;

            if (this.OnShooterSkillLevelChanged != null) {
                this.OnShooterSkillLevelChanged(skillLevel);
            }
        }

        /// <summary>
        /// Returns without raising an event when the position is unchanged.
        /// </summary>
        public void SetShooterBodyPosition(Shooter.BodyPositions bodyPosition) {
            Shooter shooter = this.shooters[0];
            if ((shooter == null) || (shooter.BodyPosition == bodyPosition)) {
                return;
            }

            shooter.BodyPosition = bodyPosition;

            if (this.OnShooterBodyPositionChanged != null) {
                this.OnShooterBodyPositionChanged(bodyPosition);
            }
        }

        /// <summary>
        /// Passes each non-null frame to listeners; null frames are dropped.
        /// </summary>
        public void TrainingFrameUpdated(TrainingFrame traingingFrame) {
            if (traingingFrame == null) {
                return;
            }

            if (this.OnTrainingFrameUpdated != null) {
                this.OnTrainingFrameUpdated(traingingFrame);
            }
        }

        /// <summary>
        /// Called after external edits to session details; it marks the session dirty and hands the
        /// whole session to listeners.
        /// </summary>
        public void MetaDataUpdated() {
            this.isDirty = true;
            if (this.OnMetadataChanged != null) {
                this.OnMetadataChanged(this);
            }
        }

        /// <summary>
        /// Live training data is requested only when the device is connected under
        /// ConnectedToDevice, DeviceManager still lists its port, and DeviceManager does not report
        /// that port as disconnected. After that the first shooter's shots are cleared, software
        /// zero mode is left, and listeners are told of the restart.
        /// </summary>
        public void Restart() {
            if ((device != null) && this.ConnectedToDevice && DeviceManager.Instance.Devices.ContainsKey(this.device.ComPort) && !DeviceManager.Instance.CheckDisconnect(this.device.ComPort)) {
                this.device.getLiveTrainingData();
            }

            Shooter shooter = this.shooters[0];
            if (shooter != null) {
                shooter.ClearAllShots();
                this.SetSoftwareZeroMode(false);
            }

            if (this.OnRestart != null) {
                this.OnRestart();
            }
        }

        /// <summary>
        /// Empties the shooters list, so shooter-level methods cannot be used until shooters are
        /// added again.
        /// </summary>
        public void Exit() {
            this.shooters.Clear();

            this.recentCurvePoints.Clear();
            this.followThroughCurvePoints.Clear();

            if (this.device != null) {
                this.device.StopCommunication();
                // Goes through the property rather than the field so that the status handler is
                // detached from the old device.
                this.Device = null;
            }

            this.recentCurvePoints.Clear();
            this.followThroughCurvePoints.Clear();

            // Raises OnNetworkConnectionStatusChanged only if the session was connected.
            this.SetNetworkConnectionStatus(false);
        }

        /// <summary>
        /// The key names written here must match the ones FromJSON checks for. Each shooter is
        /// serialized by its own toJSON into the "shooters" array.
        /// </summary>
        public ZALDATODataTypeJSON toJSON() {
            ZALDATODataTypeJSON returnVal = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT);
            returnVal.setValueById("saveData", this.saveData);
            returnVal.setValueById("relativePath", this.relativePath);
            returnVal.setValueById("guid", this.guid);
            returnVal.setValueById("applicationVersion", this.applicationVersion);
            returnVal.setValueById("name", this.name);
            returnVal.setValueById("date", this.date);
            returnVal.setValueById("isInFieldMode", this.isInFieldMode);
            returnVal.setValueById("deviceCommunicationMode", this.deviceCommunicationMode);
            returnVal.setValueById("isNetworkConnected", this.isNetworkConnected);
            //save shooters array
            ZALDATODataTypeJSON shootersArray = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);

            foreach (var shooter in this.shooters) {
                shootersArray.mJSONNode.Add(shooter.toJSON().mJSONNode);
            }
            returnVal.mJSONNode.Add("shooters", shootersArray.mJSONNode);
            return returnVal;

        }


    /// <summary>
    /// Converts a Json String to a Session and returns it
    /// </summary>
    /// <param name="json">The string containing the Json</param>
    /// <returns>A Session</returns>
    public static Session FromJSON(string json) {
            // Any key that is missing leaves the default of a new session, including the freshly
            // generated GUID.
            Session returnVal = new Session();
            ZALDATODataTypeJSON newObj = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT); //create json object to parse string
            newObj.Parse(json);


            string saveData = null;
            string relativePath = null;
            string name = null;
            string date = null;
            bool isInFieldMode = false;

            if (newObj.ContainsKey("saveData")) {
                saveData = (string)newObj.getValueById("saveData", typeof(string));
            }

            if (newObj.ContainsKey("relativePath")) {
                relativePath = (string)newObj.getValueById("relativePath", typeof(string));
            }

            if (newObj.ContainsKey("name")) {
                name = (string)newObj.getValueById("name", typeof(string));
            }

            if (newObj.ContainsKey("date")) {
                date = (string)newObj.getValueById("date", typeof(string));
            }

            if (newObj.ContainsKey("isInFieldMode")) {
                isInFieldMode = (bool)newObj.getValueById("isInFieldMode", typeof(bool));
            }

            if (newObj.ContainsKey("deviceCommunicationMode")) {
                returnVal.deviceCommunicationMode = (bool)newObj.getValueById("deviceCommunicationMode", typeof(bool));
            }

            if (newObj.ContainsKey("guid")) {
                returnVal.guid = (string)newObj.getValueById("guid", typeof(string));
            }
            if (newObj.ContainsKey("applicationVersion")) {
            returnVal.applicationVersion = (string)newObj.getValueById("applicationVersion", typeof(string));
            }
            if (newObj.ContainsKey("isNetworkConnected")) {
                returnVal.isNetworkConnected = (bool)newObj.getValueById("isNetworkConnected", typeof(bool));
            }

            returnVal.Name = name;
            // The stored date is a Windows file time, a count of 100-nanosecond ticks in UTC. It
            // is shown in local short date and time. A value that is not a whole number is kept
            // as the already formatted text.
            if (!string.IsNullOrEmpty(date)) {
                long longDate;
                if (long.TryParse(date, out longDate)) {
                    System.DateTime tmpDate = System.DateTime.FromFileTimeUtc(longDate).ToLocalTime();
                    returnVal.Date = tmpDate.ToShortDateString() + " " + tmpDate.ToShortTimeString();
                } else {
                    returnVal.Date = date;
                }
            }
            returnVal.IsInFieldMode = isInFieldMode;
            ZALDATODataTypeJSON shootersArray = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);//Json file declaration.

            shootersArray = (ZALDATODataTypeJSON)newObj.getValueById("shooters", typeof(ZALDATODataTypeJSON));
            for (int i = 0; i < shootersArray.mJSONNode.Count; i++) {
                ZALDATODataTypeJSON shooterObj = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_OBJECT); //create json object to parse string
                shooterObj.mJSONNode = shootersArray.mJSONNode[i];
                Shooter shooter = new Shooter();
                // JsonUtility fills the fields it can map. The explicit reads below then set the
                // name, team, serial number, shot file name and weapon, each of which becomes null
                // when its key is missing.
                shooter = JsonUtility.FromJson<Shooter>(shooterObj.toString());
                string sName = null;
                string team = null;
                string serialNumber = null;
                string shotFileName = null;
                string weapon = null;
                if (shooterObj.ContainsKey("name")) {
                    sName = (string)shooterObj.getValueById("name", typeof(string));
                }

                if (shooterObj.ContainsKey("team")) {
                    team = (string)shooterObj.getValueById("team", typeof(string));
                }

                if (shooterObj.ContainsKey("serialNumber")) {
                    serialNumber = (string)shooterObj.getValueById("serialNumber", typeof(string));
                }

                if (shooterObj.ContainsKey("shotFileName")) {
                    shotFileName = (string)shooterObj.getValueById("shotFileName", typeof(string));
                }

                if (shooterObj.ContainsKey("weapon")) {
                    weapon = (string)shooterObj.getValueById("weapon", typeof(string));
                }

                if (shooterObj.ContainsKey("isInSoftwareZero")) {
                    shooter.IsInSoftwareZero = (bool)shooterObj.getValueById("isInSoftwareZero", typeof(bool));
                }
                shooter.Name = sName;
                // The stored "team" value is placed in Id.
                shooter.Id = team;
                shooter.SerialNumber = serialNumber;
                shooter.ShotFileName = shotFileName;
                shooter.Weapon = weapon;
                ZALDATODataTypeJSON targetsArray = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
                targetsArray.mJSONNode = shooterObj.mJSONNode["targets"];
                for (int x = 0; x < targetsArray.mJSONNode.Count; x++) {
                    Target newTarget = JsonUtility.FromJson<Target>(targetsArray.mJSONNode[x].ToString());
                    ZALDATODataTypeJSON targetObject = new ZALDATODataTypeJSON();
                    targetObject.Parse(targetsArray.mJSONNode[x].ToString());
                    var tType = (string)targetObject.getValueById("Type", typeof(string));
                    var tName = (string)targetObject.getValueById("TargetName", typeof(string));

                    // The type is read from "Type" and, when that is empty, from "TargetName". The
                    // match ignores case: "Ring" or "RING_TARGET" gives a ring target, and any
                    // other text, such as "Silhouette", gives a silhouette target.
                    if (string.IsNullOrEmpty(tType) == true) {
                        newTarget.Type = (tName.ToLower().Equals("ring") || tName.ToLower().Equals("ring_target")) ? (Target.TargetTypes.RING_TARGET) : (Target.TargetTypes.SILHOUETTE_TARGET);
                    } else {
                        newTarget.Type = (tType.ToLower().Equals("ring") || tType.ToLower().Equals("ring_target")) ? (Target.TargetTypes.RING_TARGET) : (Target.TargetTypes.SILHOUETTE_TARGET);
                    }

                    // Maps the unit spellings "in" and "Inches" to "inch"; any other value is kept
                    // as it is.
                    if ((newTarget.RingGapUnitType == "in") || (newTarget.RingGapUnitType == "Inches")) {
                        newTarget.RingGapUnitType = "inch";
                    }

                    if (newTarget.Type == Target.TargetTypes.SILHOUETTE_TARGET) {
                        ZALDATODataTypeJSON silhouetteArray = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
                        silhouetteArray.mJSONNode = targetObject.mJSONNode["SilhouetteTarget"].AsArray;
                        // Silhouette targets get a fresh 64 by 64 grid filled as row k, column j
                        // from the nested arrays. Cells that the data does not supply stay 0.
                        newTarget.SilhouetteTarget = new int[64, 64];
                        for (int k = 0; k < silhouetteArray.mJSONNode.Count; k++) {
                            ZALDATODataTypeJSON targetArray = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
                            targetArray.mJSONNode = silhouetteArray.mJSONNode[k].AsArray;
                            for (int j = 0; j < targetArray.mJSONNode.Count; j++) {
                                newTarget.SilhouetteTarget[k, j] = targetArray.mJSONNode[j].AsInt;
                            }
                        }
                    }
                    shooter.AddTarget(newTarget);
                }

                ZALDATODataTypeJSON shotsArray = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
                // Normal shots are added with false and zeroing shots with true, so each list is
                // rebuilt for the right shot kind.
                shotsArray.mJSONNode = shootersArray.mJSONNode[i]["shots"].AsArray;
                for (int j = 0; j < shotsArray.mJSONNode.Count; j++) {
                    Shot shot = Shot.FromJSON(shotsArray.mJSONNode[j].AsObject.ToString(), shooter);
                    shooter.AddShot(shot, false);
                }

                ZALDATODataTypeJSON zeroingArray = new ZALDATODataTypeJSON(ZALDATODataTypeJSON.JSONType.JSON_ARRAY);
                zeroingArray.mJSONNode = shootersArray.mJSONNode[i]["zeroingShots"].AsArray;
                for (int j = 0; j < zeroingArray.mJSONNode.Count; j++) {
                    Shot shot = Shot.FromJSON(zeroingArray.mJSONNode[j].AsObject.ToString(), shooter);
                    shooter.AddShot(shot, true);
                }
                returnVal.Shooters.Add(shooter);
            }
            return returnVal;
        }

        /// <summary>
        /// Grades every shot of every shooter at three skill levels and stores the grade names as
        /// text. Results for the Unqualified level go into the Novice fields.
        /// </summary>
        public void FillOutShotGrades() {
            //incase the scores is a custom string, fill out expert, noob, marksman anyway.
            foreach (Shooter shooter in this.shooters) {
                foreach (Shot shot in shooter.Shots) {// update criteria
                    var gradeInfo = GradingManager.GradeShot(shot, Shooter.SkillLevels.Expert);
                    // Enum.GetName gives null for a value that is not defined in
                    // GradeEntryUI.Grade.
                    shot.gradeExpertTrigger = System.Enum.GetName(typeof(GradeEntryUI.Grade), gradeInfo.TriggerGrade);
                    shot.gradeExpertAim = System.Enum.GetName(typeof(GradeEntryUI.Grade), gradeInfo.AimGrade);
                    shot.gradeExpertHold = System.Enum.GetName(typeof(GradeEntryUI.Grade), gradeInfo.HoldGrade);


                    gradeInfo = GradingManager.GradeShot(shot, Shooter.SkillLevels.Marksman);
                    shot.gradeMarksmanTrigger = System.Enum.GetName(typeof(GradeEntryUI.Grade), gradeInfo.TriggerGrade);
                    shot.gradeMarksmanAim = System.Enum.GetName(typeof(GradeEntryUI.Grade), gradeInfo.AimGrade);
                    shot.gradeMarksmanHold = System.Enum.GetName(typeof(GradeEntryUI.Grade), gradeInfo.HoldGrade);

                    gradeInfo = GradingManager.GradeShot(shot, Shooter.SkillLevels.Unqualified);
                    shot.gradeNoviceTrigger = System.Enum.GetName(typeof(GradeEntryUI.Grade), gradeInfo.TriggerGrade);
                    shot.gradeNoviceAim = System.Enum.GetName(typeof(GradeEntryUI.Grade), gradeInfo.AimGrade);
                    shot.gradeNoviceHold = System.Enum.GetName(typeof(GradeEntryUI.Grade), gradeInfo.HoldGrade);

                }
            }
        }
        /// <summary>
        /// This handler is attached through the Device setter. When the link drops while
        /// communication is on, it leaves software zero mode, records Pause and reports false, but
        /// the stored communication flag stays true. Any other status while communication is on
        /// restarts communication and reports true. With communication off, only
        /// OnDeviceStatusChanged is raised.
        /// </summary>
        public void DeviceStatusChanged(Device device, Device.Connection connection) {
            if (device == null) {
                return;
            }

            if ((connection == Device.Connection.NoConnection) && (this.deviceCommunicationMode == true)) {
                this.SetSoftwareZeroMode(false);
                this.timelineEvent = Assets.Source.GameObjects.TimelineEvent.Pause;
                if (this.OnDeviceCommunicationModeChanged != null) {
                    this.OnDeviceCommunicationModeChanged(false);
                }
            } else if (this.deviceCommunicationMode == true) {
                device.StartCommunication();

                if (this.OnDeviceCommunicationModeChanged != null) {
                    this.OnDeviceCommunicationModeChanged(true);
                }
            }

            if (this.OnDeviceStatusChanged != null) {
                this.OnDeviceStatusChanged(device, connection);
            }
        }

        /// <summary>
        /// Updates the flag and notifies listeners only on a real change; repeating the current
        /// value does nothing.
        /// </summary>
        public void SetNetworkConnectionStatus(bool isNetworkConnected) {
            if (isNetworkConnected == true && this.isNetworkConnected == false) {
                this.isNetworkConnected = true;

                if (this.OnNetworkConnectionStatusChanged != null) {
                    this.OnNetworkConnectionStatusChanged(this, true);
                }
            } else if (isNetworkConnected == false && this.isNetworkConnected == true) {
                this.isNetworkConnected = false;

                if (this.OnNetworkConnectionStatusChanged != null) {
                    this.OnNetworkConnectionStatusChanged(this, false);
                }
            }
        }
    }
}
