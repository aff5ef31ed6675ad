/*
 * Handles the shooter side of the link to viewers. It subscribes to FNNetworkManager client events
 * in Awake. When the client starts, it stores the client and registers handlers for viewer
 * comments, viewer-count changes and session requests. On connect, it marks each training session
 * as networked, keeps a listener for each one and sends each session in chunks. Stop and
 * disconnect both go through Shutdown, which marks sessions offline, reports zero viewers and
 * drops the listeners. OnStartClient must run before OnClientConnect, because sending uses the
 * client stored there.
 */
using System.Collections.Generic;
using Assets.Source.GameObjects;
using DORDANOR.Networking.Messages;
using DORDANOR.Networking.Objects;
using DORDANOR.Utilities.Singletons;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

namespace DORDANOR.Networking.Core {
  public class FNShooterClient : MonoBehaviour {

    [SerializeField]
    private FNShooterDiscovery networkDiscovery;

    /// <summary>
    /// Holds one listener per session announced on connect; Shutdown walks this list to mark those
    /// sessions offline before clearing it.
    /// </summary>
    List<NetworkedSessionListener> sessionListeners = new List<NetworkedSessionListener>();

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
    /// Keeps the client for every later Send; the handlers below are registered on this client, so
    /// they only fire after the client has started.
    /// </summary>
    void OnStartClient(NetworkClient client) {
      networkClient = client;
      networkClient.RegisterHandler((short)MessageIdEncoding.VIEWER_SHOT_COMMENT_ADDED, OnShotCommentAdded);
      networkClient.RegisterHandler((short)MessageIdEncoding.VIEWER_SHOT_COMMENT_REMOVED, OnShotCommentRemoved);
      networkClient.RegisterHandler((short)MessageIdEncoding.VIEWER_COUNT_CHANGED, OnViewerCountChanged);
      networkClient.RegisterHandler((short)MessageIdEncoding.REQUEST_SESSIONS, OnRequestSessions);
    }

    void OnStopClient() {
      Shutdown();
    }

    void OnClientConnect(NetworkConnection conn) {
      // Reads the manager instance again and checks it for null rather than relying on the copy
      // cached in Awake.
      TrainingSessionManager trainingSessionManager = TrainingSessionManager.Instance;

      if (trainingSessionManager != null) {
        for (int i = 0; i < trainingSessionManager.Sessions.Count; i++) {
          Session session = trainingSessionManager.Sessions[i];
          session.SetNetworkConnectionStatus(true);

          // Keeps a listener per session so Shutdown can later reach the session and clear its
          // connection flag.
          NetworkedSessionListener sessionListener = new NetworkedSessionListener(networkClient, session);
          sessionListeners.Add(sessionListener);

          // A receiver of -1 makes FNViewerClient file these chunks in its shared buffer rather
          // than its personal one.
          List<SessionInitMessage> sessionInitMessages = SessionMessageHelper.SplitSessionInitMessage(session, -1);
          for (int j = 0; j < sessionInitMessages.Count; j++) {
            // Sends each chunk as its own ADD_SESSION message; the viewer rebuilds the session
            // once every index has arrived.
            networkClient.Send((short)MessageIdEncoding.ADD_SESSION, sessionInitMessages[j]);
          }
        }
      }
    }

    void OnClientDisconnect(NetworkConnection conn) {
      Shutdown();
    }

    /*
     *  OnShotCommentAdded
    */
    void OnShotCommentAdded(NetworkMessage networkMessage) {
      SessionCommentMessage sessionCommentMessage = networkMessage.ReadMessage<SessionCommentMessage>();
      string sessionUUID = sessionCommentMessage.sessionUUID;
      string shotId = sessionCommentMessage.shotId;
      // The comment travels as JSON and is parsed into a Comment before the manager applies it to
      // the matching session and shot.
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
     *  OnViewerCountChanged
    */
    void OnViewerCountChanged(NetworkMessage networkMessage) {
      IntegerMessage integerMessage = networkMessage.ReadMessage<IntegerMessage>();
      // Passes the viewer count from the message straight to the network manager.
      networkManager.ViewerChange(integerMessage.value);
    }

    /*
     *  OnRequestSessions
    */
    void OnRequestSessions(NetworkMessage networkMessage) {
      // The requested integer becomes the receiver of every chunk, so any value other than -1
      // lands in the viewer's personal buffer; unlike OnClientConnect, no listeners are added
      // here.
      IntegerMessage integerMessage = networkMessage.ReadMessage<IntegerMessage>();
      TrainingSessionManager trainingSessionManager = TrainingSessionManager.Instance;

      if (trainingSessionManager != null) {
        for (int i = 0; i < trainingSessionManager.Sessions.Count; i++) {
          Session session = trainingSessionManager.Sessions[i];
          List<SessionInitMessage> sessionInitMessages = SessionMessageHelper.SplitSessionInitMessage(session, integerMessage.value);
          for (int j = 0; j < sessionInitMessages.Count; j++) {
            networkClient.Send((short)MessageIdEncoding.ADD_SESSION, sessionInitMessages[j]);
          }
        }
      }
    }

    /// <summary>
    /// Called from Awake and undone in OnDestroy, so the manager does not keep delegates to a
    /// destroyed component.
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
    /// Clears the connection flag of each tracked session, reports zero viewers to the manager,
    /// then empties the listener list so a later connect starts fresh.
    /// </summary>
    public void Shutdown() {
      for (int i = 0; i < sessionListeners.Count; i++) {
        NetworkedSessionListener sessionListener = sessionListeners[i];
        if (sessionListener != null && sessionListener.Session != null) {
          sessionListener.Session.SetNetworkConnectionStatus(false);
        }
      }
      networkManager.ViewerChange(0);
      sessionListeners.Clear();
    }
  }
}
