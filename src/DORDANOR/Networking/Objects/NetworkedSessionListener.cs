/*
 * Mirrors local changes to one Session onto the server. It subscribes to eleven session events,
 * and while the NetworkClient is connected it turns each event into a message tagged with the
 * session GUID. Each message is sent under the matching server message id. Events raised while
 * disconnected are dropped, not buffered. Subscriptions start in the constructor, move to a new
 * session in UpdateSession, and are removed in the finalizer.
 */
using UnityEngine.Networking;

using Assets.Source.GameObjects;
using NetworkingMessages = DORDANOR.Networking.Messages;

namespace DORDANOR.Networking.Objects
{
    public class NetworkedSessionListener
    {
        private NetworkClient networkClient;
        /// <summary>
        /// This is the session whose events are forwarded. Its GUID tags every outgoing message.
        /// </summary>
        private Session session;

        public Session Session { get { return session; } }

        /// <summary>
        /// Subscribing here means events fire into the network as soon as the object exists, even
        /// before the client connects. The guard in each handler then discards them.
        /// </summary>
        public NetworkedSessionListener(NetworkClient networkClient, Session session)
        {
            this.networkClient = networkClient;
            this.session = session;

            AddSessionListeners();
        }

        ~NetworkedSessionListener()
        {
            RemoveSessionListeners();
        }

        /// <summary>
        /// Unsubscribing from the old session before the swap stops it from still sending under the
        /// new one. Reversing the order would leave the old subscriptions in place.
        /// </summary>
        public void UpdateSession(Session session)
        {
            RemoveSessionListeners();
            this.session = session;
            AddSessionListeners();
        }

        /// <summary>
        /// This list and the one in RemoveSessionListeners must stay identical. An event added here
        /// but not removed there stays subscribed after UpdateSession.
        /// </summary>
        private void AddSessionListeners()
        {
            session.OnDeviceCommunicationModeChanged += OnDeviceCommunicationModeChanged;
            session.OnDeviceStatusChanged += OnDeviceStatusChanged;
            session.OnMetadataChanged += OnMetadataChanged;
            session.OnRestart += OnRestart;
            session.OnShooterBodyPositionChanged += OnShooterBodyPositionChanged;
            session.OnShooterSkillLevelChanged += OnShooterSkillLevelChanged;
            session.OnShotAdded += OnShotAdded;
            session.OnShotRemoved += OnShotRemoved;
            session.OnShotCommentAdded += OnShotCommentAdded;
            session.OnShotCommentRemoved += OnShotCommentRemoved;
            session.OnSoftwareZeroModeChanged += OnSoftwareZeroModeChanged;
        }

        private void RemoveSessionListeners()
        {
            session.OnDeviceCommunicationModeChanged -= OnDeviceCommunicationModeChanged;
            session.OnDeviceStatusChanged -= OnDeviceStatusChanged;
            session.OnMetadataChanged -= OnMetadataChanged;
            session.OnRestart -= OnRestart;
            session.OnShooterBodyPositionChanged -= OnShooterBodyPositionChanged;
            session.OnShooterSkillLevelChanged -= OnShooterSkillLevelChanged;
            session.OnShotAdded -= OnShotAdded;
            session.OnShotRemoved -= OnShotRemoved;
            session.OnShotCommentAdded -= OnShotCommentAdded;
            session.OnShotCommentRemoved -= OnShotCommentRemoved;
            session.OnSoftwareZeroModeChanged -= OnSoftwareZeroModeChanged;
        }

        private void OnDeviceCommunicationModeChanged(bool isCommunicatingWithDevice)
        {
            // Each handler starts with the same guard. With no client or no live connection, the
            // change is lost rather than queued.
            if (networkClient == null || !networkClient.isConnected)
                return;

            NetworkingMessages.SessionBoolMessage message = new NetworkingMessages.SessionBoolMessage();
            message.sessionUUID = session.GUID;
            message.value = isCommunicatingWithDevice;
            networkClient.Send(Server.ServerMessages.DeviceCommunicationModeChanged, message);
        }

        private void OnDeviceStatusChanged(Device device, Device.Connection connection)
        {
            if (networkClient == null || !networkClient.isConnected)
                return;

            NetworkingMessages.SessionIntMessage message = new NetworkingMessages.SessionIntMessage();
            message.sessionUUID = session.GUID;
            // The enum goes out as its integer value, so the receiver must cast back using the
            // same enum numbering.
            message.value = (int)connection;
            networkClient.Send(Server.ServerMessages.DeviceStatusChanged, message);
        }

        /// <summary>
        /// The event's own session parameter shadows the field, so its name and shooter are sent
        /// rather than the field's.
        /// </summary>
        private void OnMetadataChanged(Session session)
        {
            if (networkClient == null || !networkClient.isConnected)
                return;

            NetworkingMessages.SessionMetaMessage message = new NetworkingMessages.SessionMetaMessage();

            message.sessionUUID = session.GUID;
            message.sessionName = session.Name;
            // Only the first shooter's name and weapon are sent, and Shooters must hold at least
            // one entry here.
            message.shooterName = session.Shooters[0].Name;
            message.weaponName = session.Shooters[0].Weapon;
            networkClient.Send(Server.ServerMessages.MetadataChanged, message);
        }

        private void OnRestart()
        {
            if (networkClient == null || !networkClient.isConnected)
                return;

            // Only the GUID is filled in; json is left unset for a restart.
            NetworkingMessages.SessionMessage message = new NetworkingMessages.SessionMessage();
            message.sessionUUID = session.GUID;

            networkClient.Send(Server.ServerMessages.Restart, message);
        }

        private void OnShooterBodyPositionChanged(Shooter.BodyPositions bodyPosition)
        {
            if (networkClient == null || !networkClient.isConnected)
                return;

            NetworkingMessages.SessionIntMessage message = new NetworkingMessages.SessionIntMessage();
            message.sessionUUID = session.GUID;

            message.value = (int)bodyPosition;
            networkClient.Send(Server.ServerMessages.ShooterBodyPositionChanged, message);
        }

        private void OnShooterSkillLevelChanged(Shooter.SkillLevels skillLevels)
        {
            if (networkClient == null || !networkClient.isConnected)
                return;

            NetworkingMessages.SessionIntMessage message = new NetworkingMessages.SessionIntMessage();
            message.sessionUUID = session.GUID;

            message.value = (int)skillLevels;
            networkClient.Send(Server.ServerMessages.ShooterSkillLevelsChanged, message);
        }

        private void OnShotAdded(Shot shot)
        {
            if (networkClient == null || !networkClient.isConnected)
                return;

            NetworkingMessages.SessionMessage message = new NetworkingMessages.SessionMessage();
            message.sessionUUID = session.GUID;

            // The whole shot goes out as JSON text in the json field.
            message.json = shot.toJSON().toString();
            networkClient.Send(Server.ServerMessages.AddShot, message);
        }

        private void OnShotRemoved(Shot shot)
        {
            if (networkClient == null || !networkClient.isConnected)
                return;

            NetworkingMessages.SessionMessage message = new NetworkingMessages.SessionMessage();
            message.sessionUUID = session.GUID;

            // For removal only the shot id travels, placed in the json field rather than as JSON.
            message.json = shot.id;
            networkClient.Send(Server.ServerMessages.RemoveShot, message);
        }

        /// <summary>
        /// Unlike the viewer listener, this handler does not read fromNetwork, so it sends no
        /// matter where the comment came from.
        /// </summary>
        private void OnShotCommentAdded(Shot shot, Comment comment, bool fromNetwork = false)
        {
            if (networkClient == null || !networkClient.isConnected)
                return;

            NetworkingMessages.SessionCommentMessage message = new NetworkingMessages.SessionCommentMessage();

            message.sessionUUID = session.GUID;
            message.shotId = shot.id;
            message.comment = comment.toJSON().toString();
            networkClient.Send(Server.ServerMessages.AddShotComment, message);
        }

        private void OnShotCommentRemoved(Shot shot, Comment comment, bool fromNetwork = false)
        {
            if (networkClient == null || !networkClient.isConnected)
                return;

            NetworkingMessages.SessionCommentMessage message = new NetworkingMessages.SessionCommentMessage();

            message.sessionUUID = session.GUID;
            message.shotId = shot.id;
            // The full comment JSON is sent for removal as well, not just its id.
            message.comment = comment.toJSON().toString();
            networkClient.Send(Server.ServerMessages.RemoveShotComment, message);
        }

        private void OnSoftwareZeroModeChanged(bool isInSoftwareZero)
        {
            if (networkClient == null || !networkClient.isConnected)
                return;

            NetworkingMessages.SessionBoolMessage message = new NetworkingMessages.SessionBoolMessage();
            message.sessionUUID = session.GUID;
            message.value = isInSoftwareZero;
            // The flag travels as a SessionBoolMessage under its own server message id.
            networkClient.Send(Server.ServerMessages.SoftwareZeroModeChanged, message);
        }
    }
}
