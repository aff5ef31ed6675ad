using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Source.GameObjects;
using Assets.Source.GameObjects.Hardware;
using Assets.Source.Managers.DeviceManager;
using DORDANOR.FN.UI;
using DORDANOR.Networking.Core;
using DORDANOR.Utilities.Singletons;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Runs the training sessions: which sessions are open and in which mode, the controls that act on
/// all of them at once, the live stream of every connected sensor, and what shooters and viewers
/// send over the network.
/// </summary>
public class TrainingSessionManager : MonoBehaviourSingleton<TrainingSessionManager>
{
    public enum TrainingSessionMode
    {
        Saved,
        Connected,
        Networked,
        Unconnected
    }

    /// <summary>
    /// The sensor stamps its frames in ticks of 1/66 s (see Shot.GetFormattedTime).
    /// </summary>
    private const float TicksPerSecond = 66f;

    public event Action<Session> OnSessionAdded;
    public event Action<Session> OnSessionRemoved;
    public event Action<bool> OnNetworkVisibilityChanged;

    private List<Session> sessions = new List<Session>();
    private TrainingSessionMode sessionMode;
    private bool inSession;
    private bool isInFieldMode;
    private bool isNetworkVisible;

    public TrainingSessionMode SessionMode
    {
        get { return sessionMode; }
    }

    public bool InSession
    {
        get { return inSession; }
    }

    public List<Session> Sessions
    {
        get { return sessions; }
    }

    /// <summary>
    /// The sessions of one start share the training mode chosen on the new session screen; it is
    /// known from the start, before the sessions are added.
    /// </summary>
    public bool IsInFieldMode
    {
        get { return isInFieldMode; }
    }

    public bool AreAnySessionsDirty
    {
        get { return sessions.Exists(session => session.IsDirty); }
    }

    #region Training

    /// <summary>
    /// The training screen opens before the sessions are added: its viewer, opened to select a
    /// session if one is available, selects the first session added after it. A networked
    /// session brings no sessions; they arrive from the shooters through the viewer client.
    /// </summary>
    public void StartTraining(TrainingSessionMode mode, List<Session> newSessions)
    {
        sessionMode = mode;
        inSession = true;
        isInFieldMode = newSessions != null && newSessions.Exists(session => session.IsInFieldMode);

        MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.TrainingSession);

        if (newSessions != null)
        {
            foreach (Session session in newSessions)
            {
                AddSession(session);
            }
        }

        if (mode == TrainingSessionMode.Networked)
        {
            FNNetworkManager.Instance.StartViewerClient();
        }
    }

    /// <summary>
    /// Shots still waiting for their follow-through belong to the training being cleared, so
    /// they are dropped before each session restarts.
    /// </summary>
    public void RestartTraining()
    {
        foreach (Session session in sessions)
        {
            session.pendingShots.Clear();
            session.Restart();
        }
    }

    /// <summary>
    /// Stops every sensor, leaves the network and returns to the main menu, whose opening clears
    /// the devices' session data.
    /// </summary>
    public void ExitTraining()
    {
        for (int i = sessions.Count - 1; i >= 0; i--)
        {
            Session session = sessions[i];
            session.Exit();
            RemoveSession(session);
        }

        SetNetworkVisibilityMode(false);
        FNNetworkManager.Instance.ShutdownAll();
        inSession = false;

        MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIManager.UIScreen.MainMenu);
    }

    public void SetDeviceCommunicationMode(bool communicateWithDevice)
    {
        foreach (Session session in sessions)
        {
            session.SetDeviceCommunicationMode(communicateWithDevice);
        }
    }

    public void SetSofwareZeroMode(bool isInSoftwareZero)
    {
        foreach (Session session in sessions)
        {
            session.SetSoftwareZeroMode(isInSoftwareZero);
        }
    }

    public void SetShooterSkillLevel(Shooter.SkillLevels skillLevel)
    {
        foreach (Session session in sessions)
        {
            session.SetShooterSkillLevel(skillLevel);
        }
    }

    public void SetShooterBodyPosition(Shooter.BodyPositions bodyPosition)
    {
        foreach (Session session in sessions)
        {
            session.SetShooterBodyPosition(bodyPosition);
        }
    }

    /// <summary>
    /// Called when a device scan ends. A scan during a connected session pauses every sensor and
    /// a reconnected sensor takes its session back; both start streaming again here when their
    /// session was communicating.
    /// </summary>
    public void DeviceConnectionComplete()
    {
        if (!inSession || sessionMode != TrainingSessionMode.Connected)
        {
            return;
        }

        foreach (Session session in sessions)
        {
            if (session.Device != null && session.DeviceCommunicationMode)
            {
                session.Device.StartCommunication();
            }
        }
    }

    #endregion

    #region Sessions

    public void AddSession(Session session)
    {
        if (session == null || sessions.Contains(session))
        {
            return;
        }

        sessions.Add(session);

        if (OnSessionAdded != null)
        {
            OnSessionAdded(session);
        }
    }

    /// <summary>
    /// Removes the session with the same GUID: the viewer client passes a session it has just
    /// rebuilt from the network in place of the one held here.
    /// </summary>
    public void RemoveSession(Session session)
    {
        Session held = session == null ? null : FindSession(session.GUID);
        if (held == null)
        {
            return;
        }

        sessions.Remove(held);

        if (OnSessionRemoved != null)
        {
            OnSessionRemoved(held);
        }
    }

    private Session FindSession(string sessionUUID)
    {
        return sessions.Find(session => session.GUID == sessionUUID);
    }

    private Shot FindShot(Session session, string shotId)
    {
        if (session == null || session.Shooters.Count == 0)
        {
            return null;
        }

        return session.Shooters[0].Shots.Find(shot => shot.id == shotId);
    }

    #endregion

    #region Live Training

    /// <summary>
    /// Reads every frame a communicating sensor has sent since the last frame, then files the
    /// shots whose follow-through second has passed.
    /// </summary>
    private void Update()
    {
        if (!inSession || sessionMode != TrainingSessionMode.Connected)
        {
            return;
        }

        for (int i = 0; i < sessions.Count; i++)
        {
            Session session = sessions[i];
            DeviceManager deviceManager = MonoBehaviourSingleton<DeviceManager>.Instance;

            // The same conditions under which Session.Restart reads the sensor.
            if (session.ConnectedToDevice && deviceManager.Devices.ContainsKey(session.Device.ComPort) && !deviceManager.CheckDisconnect(session.Device.ComPort))
            {
                ReadLiveFrames(session);
            }

            FilePendingShots(session);
        }
    }

    /// <summary>
    /// The sensor answers in the shape of a download, {"TrainingFrames":[...]}. An aiming frame
    /// (ShotNumber -1) goes into the recent and the follow-through buffers; any other frame closes
    /// a shot.
    /// </summary>
    private void ReadLiveFrames(Session session)
    {
        JSONNode frames = JSON.Parse(session.Device.getLiveTrainingData())["TrainingFrames"];

        for (int i = 0; i < frames.Count; i++)
        {
            TrainingFrame frame = JsonUtility.FromJson<TrainingFrame>(frames[i].ToString());
            session.TrainingFrameUpdated(frame);
            // The device readout follows the newest frame; a low signal means the sensor does not
            // see the target.
            session.Device.IsOnTarget = frame.LowSignal == 0;
            session.Device.TiltDeg = frame.TiltInDegrees;
            session.Device.RotDeg = frame.RotationInDegrees;

            float timeStamp = frame.Time / TicksPerSecond;
            CurvePoint point = new CurvePoint(new Vector2((float)frame.PositionX, (float)frame.PositionY));
            point.failures = frame.LowSignal + frame.HighSignal + frame.MeasureError + frame.AngleError + frame.FSIError;
            point.timeStamp = timeStamp;

            if (frame.ShotNumber != -1)
            {
                AddLiveShot(session, frame, point, timeStamp);
                continue;
            }

            session.RecentCurvePoints.Enqueue(new TimedCurvePoint(point, timeStamp));
            // The follow-through buffer keeps its own copy, because filing a shot marks its
            // follow-through samples in place.
            session.FollowThroughCurvePoints.Enqueue(new TimedCurvePoint(new CurvePoint(point), timeStamp));
        }
    }

    /// <summary>
    /// Makes the shot as a download does: the aiming samples since the previous shot, then the
    /// shot sample, scored against the device's target and numbered by the shooter. It is stored
    /// on the shooter at once (as a zeroing shot in software zero) and waits in pendingShots for
    /// its follow-through.
    /// </summary>
    private void AddLiveShot(Session session, TrainingFrame frame, CurvePoint point, float timeStamp)
    {
        Shooter shooter = session.Shooters[0];
        Target target = session.Device.Target;
        Shot shot = new Shot();

        foreach (TimedCurvePoint recentPoint in session.RecentCurvePoints)
        {
            shot.points.Add(recentPoint.CRVPoint);
        }
        session.RecentCurvePoints.Clear();

        point.sampleType = 3;
        shot.points.Add(point);
        shot.sampleCount = shot.points.Count;

        shot.id = "" + shooter.GetShotCount();
        shot.number = shooter.GetShotCount();
        shot.rotation = frame.RotationInDegrees;
        shot.targetId = "0";
        shot.targetType = target.Type;
        shot.score = target.CalculateScore(point.point, false);
        shot.hit = shot.score > 0 ? 1 : 0;
        // Sectors 1 to 12 around the centre as in a download: 3 right, 9 left and at the centre.
        shot.sector = point.Y == 0 ? (point.X > 0 ? 3 : 9) : Mathf.FloorToInt(6.5f + (Mathf.Atan2(-point.X, -point.Y) * 6) / Mathf.PI);
        shot.sector = shot.sector < 1 ? 12 : shot.sector;
        shot.timeStamp = (uint)frame.Time;
        shot.connectedTimeStamp = timeStamp;

        // The first shot after a pause or the end of software zero carries that event to the
        // timeline; later shots are plain again.
        shot.timelineEvent = session.TimelineEvent;
        session.TimelineEvent = TimelineEvent.Play;

        shooter.AddShot(shot, shooter.IsInSoftwareZero);
        session.pendingShots.Add(shot);
    }

    /// <summary>
    /// Once the sensor's stream has passed one second after a pending shot, the shot takes its
    /// follow-through samples and is filed, exactly as Session.SetDeviceCommunicationMode(false)
    /// files it: the samples of (shot, shot + 1 s] up to the last one without failures.
    /// </summary>
    private void FilePendingShots(Session session)
    {
        TimedCurvePoint latest = session.FollowThroughCurvePoints.LastOrDefault();

        foreach (Shot shot in session.pendingShots.ToList())
        {
            if (shot.hasFollowThroughSamples || latest == null || latest.TimeStamp < shot.connectedTimeStamp + 1f)
            {
                continue;
            }

            List<TimedCurvePoint> window = session.FollowThroughCurvePoints.Where(sample => sample.TimeStamp > shot.connectedTimeStamp && sample.TimeStamp <= shot.connectedTimeStamp + 1f).ToList();
            int kept = window.FindLastIndex(sample => sample.CRVPoint != null && sample.CRVPoint.failures == 0) + 1;

            foreach (TimedCurvePoint sample in window.Take(kept))
            {
                sample.CRVPoint.sampleType = 4;
                shot.points.Add(sample.CRVPoint);
            }

            shot.sampleCount = shot.points.Count;
            shot.hasFollowThroughSamples = true;
            session.AddShot(shot);
        }
    }

    #endregion

    #region Network

    /// <summary>
    /// Shares the live sessions on the local network through the shooter client, or stops
    /// sharing. Only a real change acts and is reported, since the screen's toggles call back here
    /// when they show the new state.
    /// </summary>
    public void SetNetworkVisibilityMode(bool isPublic)
    {
        if (isPublic == isNetworkVisible)
        {
            return;
        }

        isNetworkVisible = isPublic;

        if (isPublic)
        {
            FNNetworkManager.Instance.StartShooterClient();
        }
        else
        {
            FNNetworkManager.Instance.ShutdownAll();
        }

        if (OnNetworkVisibilityChanged != null)
        {
            OnNetworkVisibilityChanged(isPublic);
        }
    }

    public void NetworkedAddSession(Session session)
    {
        AddSession(session);
    }

    public void NetworkedDeviceCommunicationMode(string sessionUUID, bool value)
    {
        Session session = FindSession(sessionUUID);
        if (session != null)
        {
            session.SetDeviceCommunicationMode(value);
        }
    }

    public void NetworkedMetadataChanged(string sessionUUID, string sessionName, string shooterName, string weaponName)
    {
        Session session = FindSession(sessionUUID);
        if (session == null || session.Shooters.Count == 0)
        {
            return;
        }

        session.Name = sessionName;
        session.Shooters[0].Name = shooterName;
        session.Shooters[0].Weapon = weaponName;
        session.MetaDataUpdated();
    }

    public void NetworkedRestartSession(string sessionUUID)
    {
        Session session = FindSession(sessionUUID);
        if (session != null)
        {
            session.Restart();
        }
    }

    /// <summary>
    /// Session.AddShot only reports a shot, so the shot is stored on the shooter first, as the
    /// shooter's own live loop stores it.
    /// </summary>
    public void NetworkedAddShot(string sessionUUID, Shot shot)
    {
        Session session = FindSession(sessionUUID);
        if (session == null || session.Shooters.Count == 0)
        {
            return;
        }

        session.Shooters[0].AddShot(shot, session.Shooters[0].IsInSoftwareZero);
        session.AddShot(shot);
    }

    public void NetworkedRemoveShot(string sessionUUID, string json)
    {
        Session session = FindSession(sessionUUID);
        Shot shot = FindShot(session, json);
        if (shot != null)
        {
            session.RemoveShot(shot);
        }
    }

    /// <summary>
    /// The shooter sends every comment back to all viewers, the one that wrote it among them, so a
    /// comment the shot already holds is not added again.
    /// </summary>
    public void NetworkedAddShotComment(string sessionUUID, string shotId, Comment comment)
    {
        Session session = FindSession(sessionUUID);
        Shot shot = FindShot(session, shotId);
        if (shot == null || shot.Comments.Exists(held => held.UUID == comment.UUID))
        {
            return;
        }

        session.AddShotComment(shot, comment, true);
    }

    /// <summary>
    /// The comment arrives rebuilt from the network, so the shot's own comment with that UUID is
    /// the one removed.
    /// </summary>
    public void NetworkedRemoveShotComment(string sessionUUID, string shotId, Comment comment)
    {
        Session session = FindSession(sessionUUID);
        Shot shot = FindShot(session, shotId);
        Comment held = shot == null ? null : shot.Comments.Find(existing => existing.UUID == comment.UUID);
        if (held != null)
        {
            session.RemoveShotComment(shot, held, true);
        }
    }

    public void NetworkedSoftwareZeroModeChanged(string sessionUUID, bool value)
    {
        Session session = FindSession(sessionUUID);
        if (session != null)
        {
            session.SetSoftwareZeroMode(value);
        }
    }

    #endregion
}
