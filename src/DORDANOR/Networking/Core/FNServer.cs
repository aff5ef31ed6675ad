/*
 * Relays session data between shooter and viewer clients on the hosting side. It subscribes to
 * FNNetworkManager's server events on Awake, and when the server starts it registers a handler for
 * each incoming message id. Most handlers read a message and resend it unchanged to every known
 * viewer under the matching viewer id, while comment changes coming from viewers go to every
 * shooter. Two collections carry the state: the viewer connections in join order, which decides
 * migration priority, and a map from each shooter connection to the session UUIDs it announced,
 * which doubles as the list of shooters to notify.
 */
using DORDANOR.Networking.Core.Interfaces;
using DORDANOR.Networking.Messages;
using DORDANOR.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

namespace DORDANOR.Networking.Core
{
    public class FNServer : MonoBehaviour, IServer
    {
        /// <summary>
        /// Viewer connections in the order they registered; the entry at index 1 is the one given
        /// migration priority 1.
        /// </summary>
        private List<NetworkConnection> viewerConnections = new List<NetworkConnection>();
        /// <summary>
        /// A connection becomes a key only after it sends the first package of a session, so a
        /// shooter that has connected but sent no session gets no viewer counts, viewer comments or
        /// session requests beyond the count sent on connect.
        /// </summary>
        private Dictionary<NetworkConnection, List<String>> clientConnectionsToSessionUUID = new Dictionary<NetworkConnection, List<String>>();

        private FNNetworkManager networkManager;

        /// <summary>
        /// FNNetworkManager.Instance must already be set, because AddListeners subscribes to its
        /// events straight away; subscribing before the server starts is what lets OnStartServer
        /// register the message handlers.
        /// </summary>
        void Awake()
        {
            networkManager = FNNetworkManager.Instance;
            AddListeners();
        }

        /// <summary>
        /// Unsubscribes so the manager stops calling into a destroyed component.
        /// </summary>
        void OnDestroy()
        {
            RemoveListeners();
        }



        #region Set Listeners
        //Callback Handlers
        #region Handlers Shooter/Viewer Client
        private void OnAddViewerClient(NetworkMessage networkMessage)
        {
            // The check keeps a viewer that registers twice from appearing twice in the list.
            if (!viewerConnections.Contains(networkMessage.conn))
                viewerConnections.Add(networkMessage.conn);

            // Every viewer is re-told its priority: only index 1 gets 1, all others 0, e.g.
            // viewers A, B, C get 0, 1, 0, and a lone viewer gets 0.
            for (int i = 0; i < viewerConnections.Count; i++)
            {
                if (i == 1)
                {
                    NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_ASSIGN_MIGRATION_PRIORITY, new IntegerMessage(1));
                }
                else
                {
                    NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_ASSIGN_MIGRATION_PRIORITY, new IntegerMessage(0));
                }
            }

            // Each known shooter receives the new viewer's connectionId in RequestSessions, the
            // same id OnAddSession matches against a session's receiver, followed by the updated
            // viewer count.
            foreach (NetworkConnection key in clientConnectionsToSessionUUID.Keys)
            {
                NetworkServer.SendToClient(key.connectionId, FNMsgType.TO_SHOOTER_CLIENT_RequestSessions, new IntegerMessage((int)networkMessage.conn.connectionId));
                NetworkServer.SendToClient(key.connectionId, FNMsgType.TO_SHOOTER_CLIENT_ViewerCountChanged, new IntegerMessage((int)viewerConnections.Count));
            }
        }

        private void OnAddSession(NetworkMessage networkMessage)
        {
            // ReadMessage deserializes the SessionInitMessage whose fields SessionMessageHelper
            // fills.
            SessionInitMessage sessionMessage = networkMessage.ReadMessage<SessionInitMessage>();

            // Only the first package of a session (index 0) records its UUID, so later packages of
            // the same session are relayed without touching the map.
            if(sessionMessage.packageIndex == 0)
            {
                // A known shooter adds the UUID once even if the session is sent again; a null
                // list is replaced first so Add cannot fail.
                if (clientConnectionsToSessionUUID.ContainsKey(networkMessage.conn))
                {
                    if(clientConnectionsToSessionUUID[networkMessage.conn] == null)
                    {
                        clientConnectionsToSessionUUID[networkMessage.conn] = new List<string>();
                    }
                    if (!clientConnectionsToSessionUUID[networkMessage.conn].Contains(sessionMessage.sessionUUID))
                    {
                        clientConnectionsToSessionUUID[networkMessage.conn].Add(sessionMessage.sessionUUID);
                    }
                } else
                {
                    // The first session from this connection creates its entry, which also makes
                    // it count as a shooter from now on.
                    clientConnectionsToSessionUUID.Add(networkMessage.conn, new List<string>());
                    clientConnectionsToSessionUUID[networkMessage.conn].Add(sessionMessage.sessionUUID);
                }
            }

            // A receiver of -1 broadcasts to all viewers; any other value targets one viewer.
            if (sessionMessage.receiver == -1)
            {
                for (int i = 0; i < viewerConnections.Count; i++)
                {
                    // The package is forwarded as read, keeping its index and count.
                    NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_ADD_SESSION, sessionMessage);
                }
            }
            else
            {
                // Should be the viewer client on startup.
                for (int i = 0; i < viewerConnections.Count; i++)
                {
                    NetworkConnection connection = viewerConnections[i];

                    // The package is sent only if the receiver is still a registered viewer; if
                    // that viewer has gone, it is dropped without notice.
                    if (connection != null && connection.connectionId == sessionMessage.receiver)
                    {
                        NetworkServer.SendToClient(sessionMessage.receiver, FNMsgType.TO_VIEWER_CLIENT_ADD_SESSION, sessionMessage);
                        break;
                    }
                }
            }

        }

        private void OnDeviceCommunicationModeChanged(NetworkMessage networkMessage)
        {
            // Each relay handler reads the message type the sender wrote, then resends the same
            // object to every viewer; with no viewers nothing is sent. Reading a different type
            // would misread the payload.
            SessionBoolMessage sessionMessage = networkMessage.ReadMessage<SessionBoolMessage>();

            for (int i = 0; i < viewerConnections.Count; i++)
            {
                NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_DeviceCommunicationModeChanged, sessionMessage);
            }
        }

        private void OnDeviceStatusChanged(NetworkMessage networkMessage)
        {
            SessionIntMessage sessionMessage = networkMessage.ReadMessage<SessionIntMessage>();

            for (int i = 0; i < viewerConnections.Count; i++)
            {
                NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_DeviceStatusChanged, sessionMessage);
            }
        }

        private void OnMetadataChanged(NetworkMessage networkMessage)
        {
            // Metadata uses SessionMetaMessage, whose four strings are read in the order they were
            // written.
            SessionMetaMessage sessionMessage = networkMessage.ReadMessage<SessionMetaMessage>();

            for (int i = 0; i < viewerConnections.Count; i++)
            {
                NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_MetadataChanged, sessionMessage);
            }
        }

        private void OnRestart(NetworkMessage networkMessage)
        {
            // Restart, ShotAdded and ShotRemoved carry a plain SessionMessage; body position and
            // skill level use SessionIntMessage.
            SessionMessage sessionMessage = networkMessage.ReadMessage<SessionMessage>();

            for (int i = 0; i < viewerConnections.Count; i++)
            {
                NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_Restart, sessionMessage);
            }
        }

        private void OnShooterBodyPositionChanged(NetworkMessage networkMessage)
        {
            SessionIntMessage sessionMessage = networkMessage.ReadMessage<SessionIntMessage>();

            for (int i = 0; i < viewerConnections.Count; i++)
            {
                NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_ShooterBodyPositionChanged, sessionMessage);
            }
        }

        private void OnShooterSkillLevelChanged(NetworkMessage networkMessage)
        {
            SessionIntMessage sessionMessage = networkMessage.ReadMessage<SessionIntMessage>();

            for (int i = 0; i < viewerConnections.Count; i++)
            {
                NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_ShooterSkillLevelChanged, sessionMessage);
            }
        }

        private void OnShotAdded(NetworkMessage networkMessage)
        {
            SessionMessage sessionMessage = networkMessage.ReadMessage<SessionMessage>();

            for (int i = 0; i < viewerConnections.Count; i++)
            {
                NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_ShotAdded, sessionMessage);
            }
        }

        private void OnShotRemoved(NetworkMessage networkMessage)
        {
            SessionMessage sessionMessage = networkMessage.ReadMessage<SessionMessage>();

            for (int i = 0; i < viewerConnections.Count; i++)
            {
                NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_ShotRemoved, sessionMessage);
            }
        }

        // Add/Remove comments.
        private void OnShotCommentAdded(NetworkMessage networkMessage)
        {
            // Comments from a shooter go to viewers; the viewer variants below go the other way.
            SessionCommentMessage sessionCommentMessage = networkMessage.ReadMessage<SessionCommentMessage>();

            for (int i = 0; i < viewerConnections.Count; i++)
            {
                NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_ShotCommentAdded, sessionCommentMessage);
            }
        }

        private void OnShotCommentRemoved(NetworkMessage networkMessage)
        {
            SessionCommentMessage sessionCommentMessage = networkMessage.ReadMessage<SessionCommentMessage>();

            for (int i = 0; i < viewerConnections.Count; i++)
            {
                NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_ShotCommentRemoved, sessionCommentMessage);
            }
        }

        // Viewer Comments stuff
        private void OnShotViewerCommentAdded(NetworkMessage networkMessage)
        {
            SessionCommentMessage sessionCommentMessage = networkMessage.ReadMessage<SessionCommentMessage>();

            // Sent to every shooter key, whichever session the comment belongs to.
            foreach (NetworkConnection key in clientConnectionsToSessionUUID.Keys)
            {
                NetworkServer.SendToClient(key.connectionId, FNMsgType.TO_SHOOTER_CLIENT_ShotCommentAdded, sessionCommentMessage);
            }
        }

        private void OnShotViewerCommentRemoved(NetworkMessage networkMessage)
        {
            SessionCommentMessage sessionCommentMessage = networkMessage.ReadMessage<SessionCommentMessage>();

            foreach (NetworkConnection key in clientConnectionsToSessionUUID.Keys)
            {
                NetworkServer.SendToClient(key.connectionId, FNMsgType.TO_SHOOTER_CLIENT_ShotCommentRemoved, sessionCommentMessage);
            }
        }

        private void OnSoftwareZeroModeChanged(NetworkMessage networkMessage)
        {
            // Software zero mode, like device communication mode, is a SessionBoolMessage.
            SessionBoolMessage sessionMessage = networkMessage.ReadMessage<SessionBoolMessage>();

            for (int i = 0; i < viewerConnections.Count; i++)
            {
                NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_SoftwareZeroModeChanged, sessionMessage);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Runs from HandleStartServer, so handlers exist only once the server has started and this
        /// component is subscribed.
        /// </summary>
        public void OnStartServer()
        {
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_ADD_VIEWER_CLIENT, OnAddViewerClient);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_ADD_SESSION, OnAddSession);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_DeviceCommunicationModeChanged, OnDeviceCommunicationModeChanged);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_DeviceStatusChanged, OnDeviceStatusChanged);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_MetadataChanged, OnMetadataChanged);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_Restart, OnRestart);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_ShooterBodyPositionChanged, OnShooterBodyPositionChanged);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_ShooterSkillLevelChanged, OnShooterSkillLevelChanged);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_ShotAdded, OnShotAdded);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_ShotRemoved, OnShotRemoved);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_ShotCommentAdded, OnShotCommentAdded);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_ShotCommentRemoved, OnShotCommentRemoved);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_SoftwareZeroModeChanged, OnSoftwareZeroModeChanged);

            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_FROM_VIEWER_ShotCommentAdded, OnShotViewerCommentAdded);
            NetworkServer.RegisterHandler(FNMsgType.TO_SERVER_FROM_VIEWER_ShotCommentRemoved, OnShotViewerCommentRemoved);
        }

        /// <summary>
        /// Empties both collections and destroys this object, so a later server run needs a new
        /// FNServer instance.
        /// </summary>
        public void OnStopServer()
        {

            viewerConnections.Clear();
            clientConnectionsToSessionUUID.Clear();
            Destroy(gameObject);
        }

        public void OnServerConnect(NetworkConnection conn)
        {
            // At connect time the server cannot yet tell viewers from shooters, so every new
            // connection gets the current viewer count.
            NetworkServer.SendToClient(conn.connectionId, FNMsgType.TO_SHOOTER_CLIENT_ViewerCountChanged, new IntegerMessage((int)viewerConnections.Count));
        }

        public void OnServerDisconnect(NetworkConnection conn)
        {
            // A connection is a viewer if its id is in viewerConnections; otherwise it is treated
            // as a shooter.
            bool isViewer = false;

            // INFO: It's a viewer client
            for (int i = 0; i < viewerConnections.Count; i++)
            {

                if (viewerConnections[i].connectionId == conn.connectionId)
                {
                    // Removing inside the loop is fine because the loop breaks right after.
                    viewerConnections.RemoveAt(i);

                    foreach (NetworkConnection key in clientConnectionsToSessionUUID.Keys)
                    {
                        // Remaining shooters learn the reduced count; e.g. with two viewers and
                        // one leaving, each shooter receives 1.
                        NetworkServer.SendToClient(key.connectionId, FNMsgType.TO_SHOOTER_CLIENT_ViewerCountChanged, new IntegerMessage((int)viewerConnections.Count));
                    }

                    isViewer = true;
                    break;
                }
            }

            // INFO: It's a shooter client
            if(!isViewer)
            {
                // Covers connections that never registered as a viewer or sent a session; they are
                // logged and ignored.
                if (!clientConnectionsToSessionUUID.ContainsKey(conn))
                {
                    Debug.LogError("FNServer has no knowledge of a connection: " + conn);
                    return;
                }

                // The list may be null, checked below, since it is read straight from the map.
                List<string> uuids = clientConnectionsToSessionUUID[conn];

                if (uuids != null)
                {
                    // Every viewer gets one REMOVE_SESSION per UUID, e.g. two sessions and three
                    // viewers mean six messages.
                    for (int i = 0; i < uuids.Count; i++)
                    {
                        for (int j = 0; j < viewerConnections.Count; j++)
                        {
                            NetworkServer.SendToClient(viewerConnections[j].connectionId, FNMsgType.TO_VIEWER_CLIENT_REMOVE_SESSION, new StringMessage(uuids[i]));
                        }
                    }
                }

                // Dropping the entry stops this connection from receiving shooter broadcasts.
                clientConnectionsToSessionUUID.Remove(conn);
            } else
            {
                // INFO: Calculate the next priority viewer
                for (int i = 0; i < viewerConnections.Count; i++)
                {
                    if (i == 1)
                    {
                        NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_ASSIGN_MIGRATION_PRIORITY, new IntegerMessage(1));
                    }
                    else
                    {
                        NetworkServer.SendToClient(viewerConnections[i].connectionId, FNMsgType.TO_VIEWER_CLIENT_ASSIGN_MIGRATION_PRIORITY, new IntegerMessage(0));
                    }
                }
            }
        }

        public void OnServerError(NetworkConnection conn, int errorCode)
        {
        }

        public void OnServerReady(NetworkConnection conn)
        {
        }

        /// <summary>
        /// Subscribes all six server callbacks; RemoveListeners must undo exactly the same set.
        /// </summary>
        public void AddListeners()
        {
            networkManager.HandleStartServer += OnStartServer;
            networkManager.HandleStopServer += OnStopServer;
            networkManager.HandleServerConnect += OnServerConnect;
            networkManager.HandleServerDisconnect += OnServerDisconnect;
            networkManager.HandleServerError += OnServerError;
            networkManager.HandleServerReady += OnServerReady;
        }

        public void RemoveListeners()
        {
            networkManager.HandleStartServer -= OnStartServer;
            networkManager.HandleStopServer -= OnStopServer;
            networkManager.HandleServerConnect -= OnServerConnect;
            networkManager.HandleServerDisconnect -= OnServerDisconnect;
            networkManager.HandleServerError -= OnServerError;
            networkManager.HandleServerReady -= OnServerReady;
        }
    }
}
