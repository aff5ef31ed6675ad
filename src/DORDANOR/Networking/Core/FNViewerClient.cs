/*
 * Receives the viewer side of a training-session stream. On client start it registers handlers for
 * session, shot, comment, metadata and mode messages; on connect it announces itself once the
 * client reports connected. Sessions arrive as numbered JSON chunks, which are buffered per
 * session UUID until complete, then parsed and either merged into an existing listener or added as
 * a new one. Most other handlers parse their message and forward the change to
 * TrainingSessionManager by session UUID. Stop and disconnect run Shutdown, which marks sessions
 * offline and discards listeners and partial buffers.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Source.GameObjects;
using DORDANOR.Networking.Messages;
using DORDANOR.Networking.Objects;
using DORDANOR.Utilities.Singletons;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

namespace DORDANOR.Networking.Core {
  public class FNViewerClient : MonoBehaviour {

    [SerializeField]
    private FNViewerDiscovery networkDiscovery;

    /// <summary>
    /// One listener per received session, kept so that a later resend of the same GUID refreshes it
    /// instead of adding a duplicate.
    /// </summary>
    List<NetworkedViewerSessionListener> sessionListeners = new List<NetworkedViewerSessionListener>();
    /// <summary>
    /// Partial chunks sent with receiver -1, keyed by session UUID; each array has one slot per
    /// chunk index, which stays null until that chunk arrives.
    /// </summary>
    Dictionary<string, string[]> sessionUUIDToSessionJSON = new Dictionary<string, string[]>();
    /// <summary>
    /// Partial chunks sent with any other receiver value, kept apart so a targeted resend and a
    /// general announcement of one session never mix chunks.
    /// </summary>
    Dictionary<string, string[]> sessionUUIDToSessionJSONPersonal = new Dictionary<string, string[]>();

    FNNetworkManager networkManager;
    NetworkClient networkClient;
    TrainingSessionManager trainingSessionManager;

    void Awake() {
      networkManager = FNNetworkManager.Instance;
      trainingSessionManager = TrainingSessionManager.Instance;
      AddNetworkListeners();
    }

    void OnDestroy() {
      RemoveNetworkListeners();
    }

    /// <summary>
    /// Stores the client used by NotifyServerOfSelf and by the session listeners.
    /// </summary>
    void OnStartClient(NetworkClient client) {
      networkClient = client;
      networkClient.RegisterHandler((short)MessageIdEncoding.ASSIGN_MIGRATION_PRIORITY, OnAssignMigrationPriority);
      networkClient.RegisterHandler((short)MessageIdEncoding.SESSION_ADDED, OnAddSession);
      networkClient.RegisterHandler((short)MessageIdEncoding.REMOVE_SESSION, OnRemoveSession);
      networkClient.RegisterHandler((short)MessageIdEncoding.DEVICE_CALLMODE_CHANGED, OnDeviceCommunicationModeChanged);
      networkClient.RegisterHandler((short)MessageIdEncoding.DEVICE_STATUS_CHANGED, OnDeviceStatusChanged);
      networkClient.RegisterHandler((short)MessageIdEncoding.METADATA_CHANGED, OnMetadataChanged);
      networkClient.RegisterHandler((short)MessageIdEncoding.SESSION_RESTARTED, OnRestart);
      networkClient.RegisterHandler((short)MessageIdEncoding.SHOOTER_BODY_POSITION_CHANGED, OnShooterBodyPositionChanged);
      networkClient.RegisterHandler((short)MessageIdEncoding.SHOOTER_SKILL_LEVEL_CHANGED, OnShooterSkillLevelChanged);
      networkClient.RegisterHandler((short)MessageIdEncoding.SHOT_ADDED, OnShotAdded);
      networkClient.RegisterHandler((short)MessageIdEncoding.SHOT_REMOVED, OnShotRemoved);
      networkClient.RegisterHandler((short)MessageIdEncoding.SHOT_COMMENT_ADDED, OnShotCommentAdded);
      networkClient.RegisterHandler((short)MessageIdEncoding.SHOT_COMMENT_REMOVED, OnShotCommentRemoved);
      networkClient.RegisterHandler((short)MessageIdEncoding.SOFTWARE_ZEROING_MODE_CHANGED, OnSoftwareZeroModeChanged);
      networkClient.RegisterHandler((short)MessageIdEncoding.VIEWER_COUNT_CHANGED, OnViewerCountChanged);
    }

    void OnClientConnect(NetworkConnection conn) {
      // Runs as a coroutine because the announcement must wait until the client reports itself
      // connected.
      StartCoroutine(NotifyServerOfSelf());
    }

    void OnStopClient() {
      Shutdown();
    }

    void OnClientDisconnect(NetworkConnection conn) {
      Shutdown();
    }

    /*
     *	OnAssignMigrationPriority
    */
    void OnAssignMigrationPriority(NetworkMessage networkMessage) {
      IntegerMessage integerMessage = networkMessage.ReadMessage<IntegerMessage>();
      // Any nonzero value sets the flag; FNViewerDiscovery then stops listening and prefers
      // hosting on its next restart.
      networkDiscovery.AssignedHostMigrationPriority = integerMessage.value == 0 ? false : true;
    }

    /*
     *  NotifyServerOfSelf
    */
    IEnumerator NotifyServerOfSelf() {
      // Checks once per frame end and sends a single VIEWER_CONNECTED as soon as isConnected is
      // true.
      do {
        yield return new WaitForEndOfFrame();
      } while (!networkClient.isConnected);
      networkClient.Send((short)MessageIdEncoding.VIEWER_CONNECTED, new EmptyMessage());
    }

    /*
     *  OnAddSession
    */
    public void OnAddSession(NetworkMessage networkMessage) {
      SessionInitMessage sessionInitMessage = networkMessage.ReadMessage<SessionInitMessage>();
      string sessionUUID = sessionInitMessage.sessionUUID;
      int receiver = sessionInitMessage.receiver;
      int packageCount = sessionInitMessage.packageCount;
      int packageIndex = sessionInitMessage.packageIndex;
      string json = sessionInitMessage.json;

      Dictionary<string, string[]> sessionUUIDToSessionJSONDictionary;
      // Picks the buffer: receiver -1 goes to the shared one and every other value to the personal
      // one.
      if (receiver == -1) {
        sessionUUIDToSessionJSONDictionary = sessionUUIDToSessionJSON;
      }
      else {
        sessionUUIDToSessionJSONDictionary = sessionUUIDToSessionJSONPersonal;
      }

      // Rejects impossible chunks: with packageCount 3, indices 0–2 are kept, and index 3 or any
      // count of 0 is dropped.
      if (packageCount <= 0 || packageIndex < 0 || packageIndex >= packageCount) {
        return;
      }

      // The first chunk seen for a UUID sizes the buffer by its own packageCount.
      if (!sessionUUIDToSessionJSONDictionary.ContainsKey(sessionUUID)) {
        sessionUUIDToSessionJSONDictionary.Add(sessionUUID, new string[packageCount]);
      }
      // Drops a chunk whose count differs from the buffer: if the buffer holds 3 slots and the
      // chunk says 4, it is ignored and the old buffer stays until it completes or Shutdown clears
      // it.
      if (sessionUUIDToSessionJSONDictionary[sessionUUID].Length != packageCount) {
        return;
      }
      // A repeated index simply overwrites the earlier chunk in that slot.
      sessionUUIDToSessionJSONDictionary[sessionUUID][packageIndex] = json;

      // Joins the chunks in index order and returns at the first missing slot. For example, with
      // count 3 and only indices 0 and 2 present, it stops at slot 1 and waits for more chunks.
      string stitchedJSON = "";
      for (int i = 0; i < sessionUUIDToSessionJSONDictionary[sessionUUID].Length; i++) {
        string sessionJSONPackage = sessionUUIDToSessionJSONDictionary[sessionUUID][i];
        // An empty chunk counts as missing here, just like a null one.
        if (string.IsNullOrEmpty(sessionJSONPackage)) {
          return;
        }
        stitchedJSON += sessionJSONPackage;
      }
      // Removes the completed buffer, so the next resend of this UUID starts a new array.
      sessionUUIDToSessionJSONDictionary.Remove(sessionUUID);
      Session session = Session.FromJSON(stitchedJSON);

      // When a listener already tracks this GUID, the old session is removed from the manager
      // first, the listener is pointed at the new one, the new one is added, and the listener
      // merges; no second listener is created.
      for (int i = 0; i < sessionListeners.Count; i++) {
        NetworkedViewerSessionListener sessionListener = sessionListeners[i];
        if (sessionListener.Session != null && sessionListener.Session.GUID == session.GUID) {
          trainingSessionManager.RemoveSession(sessionListener.Session);
          sessionListener.Update(session);
          trainingSessionManager.AddSession(session);
          sessionListener.Merge();
          return;
        }
      }
      // When no listener tracks the GUID but the manager already lists a session with it,
      // RemoveSession is called before the networked add below.
      List<Session> sessions = trainingSessionManager.Sessions;
      for (int i = 0; i < sessions.Count; i++) {
        if (sessions[i].GUID == session.GUID) {
          trainingSessionManager.RemoveSession(session);
          break;
        }
      }
      // Starts tracking the new session so later updates and Shutdown can reach it.
      NetworkedViewerSessionListener newSessionListener = new NetworkedViewerSessionListener(networkClient, session);
      sessionListeners.Add(newSessionListener);
      trainingSessionManager.NetworkedAddSession(session);
    }

    /*
     *  OnRemoveSession
    */
    public void OnRemoveSession(NetworkMessage networkMessage) {
      // Keeps the session and its listener, and only marks the first matching one offline with its
      // shooter disconnected, so the session stays listed.
      string sessionUUID = networkMessage.ReadMessage<StringMessage>().value;
      for (int i = 0; i < sessionListeners.Count; i++) {
        NetworkedViewerSessionListener sessionListener = sessionListeners[i];
        if (sessionListener.Session != null && sessionListener.Session.GUID == sessionUUID) {
          sessionListener.Session.SetNetworkConnectionStatus(false);
          sessionListener.IsShooterConnected = false;
          return;
        }
      }
    }

    /*
     *  OnDeviceCommunicationModeChanged
    */
    void OnDeviceCommunicationModeChanged(NetworkMessage networkMessage) {
      SessionBoolMessage sessionBoolMessage = networkMessage.ReadMessage<SessionBoolMessage>();
      string sessionUUID = sessionBoolMessage.sessionUUID;
      bool value = sessionBoolMessage.value;
      // Forwards the session UUID and flag to the manager, which applies them to the matching
      // session.
      trainingSessionManager.NetworkedDeviceCommunicationMode(sessionUUID, value);
    }

    /*
     *  OnDeviceStatusChanged
    */
    void OnDeviceStatusChanged(NetworkMessage networkMessage) {
      SessionIntMessage sessionIntMessage = networkMessage.ReadMessage<SessionIntMessage>();
      string sessionUUID = sessionIntMessage.sessionUUID;
      int value = sessionIntMessage.value;
    }

    /*
     *  OnMetadataChanged
    */
    void OnMetadataChanged(NetworkMessage networkMessage) {
      SessionMetaMessage sessionMetaMessage = networkMessage.ReadMessage<SessionMetaMessage>();
      string sessionUUID = sessionMetaMessage.sessionUUID;
      string sessionName = sessionMetaMessage.sessionName;
      string shooterName = sessionMetaMessage.shooterName;
      string weaponName = sessionMetaMessage.weaponName;
      trainingSessionManager.NetworkedMetadataChanged(sessionUUID, sessionName, shooterName, weaponName);
    }

    /*
     *  OnRestart
    */
    void OnRestart(NetworkMessage networkMessage) {
      string sessionUUID = networkMessage.ReadMessage<SessionMessage>().sessionUUID;
      trainingSessionManager.NetworkedRestartSession(sessionUUID);
    }

    /*
     *  OnShooterBodyPositionChanged
    */
    void OnShooterBodyPositionChanged(NetworkMessage networkMessage) {
      SessionIntMessage sessionIntMessage = networkMessage.ReadMessage<SessionIntMessage>();
      string sessionUUID = sessionIntMessage.sessionUUID;
      int value = sessionIntMessage.value;
    }

    /*
     *  OnShooterSkillLevelChanged
    */
    void OnShooterSkillLevelChanged(NetworkMessage networkMessage) {
      SessionIntMessage sessionIntMessage = networkMessage.ReadMessage<SessionIntMessage>();
      string sessionUUID = sessionIntMessage.sessionUUID;
      int value = sessionIntMessage.value;
    }

    /*
     *  OnShotAdded
    */
    void OnShotAdded(NetworkMessage networkMessage) {
      SessionMessage sessionMessage = networkMessage.ReadMessage<SessionMessage>();
      string sessionUUID = sessionMessage.sessionUUID;
      // Only adding a shot parses its JSON here; removal below hands the raw JSON to the manager.
      Shot shot = Shot.FromJSON(sessionMessage.json, null);
      trainingSessionManager.NetworkedAddShot(sessionUUID, shot);
    }

    /*
     *  OnShotRemoved
    */
    void OnShotRemoved(NetworkMessage networkMessage) {
      SessionMessage sessionMessage = networkMessage.ReadMessage<SessionMessage>();
      string sessionUUID = sessionMessage.sessionUUID;
      string json = sessionMessage.json;
      // Passes the shot JSON unparsed; the manager works out which shot to remove.
      trainingSessionManager.NetworkedRemoveShot(sessionUUID, json);
    }

    /*
     *  OnShotCommentAdded
    */
    void OnShotCommentAdded(NetworkMessage networkMessage) {
      SessionCommentMessage sessionCommentMessage = networkMessage.ReadMessage<SessionCommentMessage>();
      string sessionUUID = sessionCommentMessage.sessionUUID;
      string shotId = sessionCommentMessage.shotId;
      // Comments arrive as JSON and are parsed before the manager attaches them to the given
      // session and shot.
      Comment comment = Comment.FromJSON(sessionCommentMessage.comment);
      trainingSessionManager.NetworkedAddShotComment(sessionUUID, shotId, comment);
    }

    /*
     *  OnShotCommentRemoved
    */
    void OnShotCommentRemoved(NetworkMessage networkMessage) {
      SessionCommentMessage sessionCommentMessage = networkMessage.ReadMessage<SessionCommentMessage>();
      string sessionUUID = sessionCommentMessage.sessionUUID;
      string shotId = sessionCommentMessage.shotId;
      Comment comment = Comment.FromJSON(sessionCommentMessage.comment);
      trainingSessionManager.NetworkedRemoveShotComment(sessionUUID, shotId, comment);
    }

    /*
	 *	OnSoftwareZeroModeChanged
    */
    void OnSoftwareZeroModeChanged(NetworkMessage networkMessage) {
      SessionBoolMessage sessionBoolMessage = networkMessage.ReadMessage<SessionBoolMessage>();
      string sessionUUID = sessionBoolMessage.sessionUUID;
      bool value = sessionBoolMessage.value;
      // Forwards the session's software zeroing flag to the manager.
      trainingSessionManager.NetworkedSoftwareZeroModeChanged(sessionUUID, value);
    }

    /*
	 *	OnViewerCountChanged
    */
    void OnViewerCountChanged(NetworkMessage networkMessage) {
    }

    /// <summary>
    /// Paired with RemoveNetworkListeners in OnDestroy, so the shared manager holds no delegates to
    /// a destroyed component.
    /// </summary>
    void AddNetworkListeners() {
      networkManager.HandleStartClient += OnStartClient;
      networkManager.HandleStopClient += OnStopClient;
      networkManager.HandleClientConnect += OnClientConnect;
      networkManager.HandleClientDisconnect += OnClientDisconnect;
    }

    void RemoveNetworkListeners() {
      networkManager.HandleStartClient -= OnStartClient;
      networkManager.HandleStopClient -= OnStopClient;
      networkManager.HandleClientConnect -= OnClientConnect;
      networkManager.HandleClientDisconnect -= OnClientDisconnect;
    }

    /// <summary>
    /// Also clears both chunk buffers, so partial data from an old connection cannot combine with
    /// chunks received after a reconnect.
    /// </summary>
    public void Shutdown() {
      for (int i = 0; i < sessionListeners.Count; i++) {
        NetworkedViewerSessionListener sessionListener = sessionListeners[i];
        if (sessionListener != null && sessionListener.Session != null) {
          sessionListener.Session.SetNetworkConnectionStatus(false);
        }
      }
      sessionListeners.Clear();
      sessionUUIDToSessionJSON.Clear();
      sessionUUIDToSessionJSONPersonal.Clear();
    }
  }
}
