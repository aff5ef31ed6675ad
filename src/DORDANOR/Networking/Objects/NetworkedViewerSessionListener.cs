/*
 * Sends a viewer's comment additions and removals on a session to the server, ignoring changes
 * flagged as coming from the network so they are not echoed back. While IsShooterConnected is
 * false, each outgoing message is queued instead of sent. Merge marks the shooter connected again
 * and replays the queue into the local session, not onto the network. In that replay a queued add
 * is applied only when the shot lacks a comment with that UUID, and a queued remove only when it
 * has one.
 */
using System.Collections.Generic;

using UnityEngine.Networking;

using DORDANOR.Networking.Objects;
using Assets.Source.GameObjects;
using NetworkingMessages = DORDANOR.Networking.Messages;

namespace DORDANOR.Networking.Objects
{
    /// <summary>
    /// Pairs a message id with its payload, so Merge can tell a queued add from a queued remove.
    /// </summary>
    public class SavedSessionCommentMessage
    {
        private short serverMessage;
        private NetworkingMessages.SessionCommentMessage sessionCommentMessage;

        public short ServerMessage => serverMessage;
        public NetworkingMessages.SessionCommentMessage SessionCommentMessage => sessionCommentMessage;

        public SavedSessionCommentMessage(short serverMessage, NetworkingMessages.SessionCommentMessage sessionCommentMessage)
        {
            this.serverMessage = serverMessage;
            this.sessionCommentMessage = sessionCommentMessage;
        }
    }

    public class NetworkedViewerSessionListener
    {
        private NetworkClient networkClient;
        private Session session;
        /// <summary>
        /// Starts true, so messages go straight out until something sets IsShooterConnected to
        /// false.
        /// </summary>
        private bool isShooterConnected = true;
        /// <summary>
        /// Items are kept in arrival order until Merge drains them.
        /// </summary>
        private Queue<SavedSessionCommentMessage> savedSessionCommentMessages = new Queue<SavedSessionCommentMessage>();

        public Session Session => session;
        public bool IsShooterConnected { get { return isShooterConnected; } set { isShooterConnected = value; } }

        public NetworkedViewerSessionListener(NetworkClient networkClient, Session session)
        {
            this.networkClient = networkClient;
            this.session = session;

            AddSessionListeners();
        }

        ~NetworkedViewerSessionListener()
        {
            RemoveSessionListeners();
            savedSessionCommentMessages.Clear();
        }

        private void AddSessionListeners()
        {
            session.OnShotCommentAdded += OnShotCommentAdded;
            session.OnShotCommentRemoved += OnShotCommentRemoved;
        }

        private void RemoveSessionListeners()
        {
            session.OnShotCommentAdded -= OnShotCommentAdded;
            session.OnShotCommentRemoved -= OnShotCommentRemoved;
        }

        public void Update(Session session)
        {
            RemoveSessionListeners();
            this.session = session;
            AddSessionListeners();
        }

        public void Merge()
        {
            isShooterConnected = true;

            // The queue drains first in, first out. An add followed by a remove of the same
            // comment replays in that order and ends with the comment absent.
            while(savedSessionCommentMessages.Count != 0)
            {
                var savedSessionCommentMessage = savedSessionCommentMessages.Dequeue();
                string shotId = savedSessionCommentMessage.SessionCommentMessage.shotId;
                // The comment is rebuilt from its JSON so its UUID can be compared with the
                // comments already on the shot.
                var comment = Comment.FromJSON(savedSessionCommentMessage.SessionCommentMessage.comment);

                // Only the first shooter's shots are searched. A queued item whose shotId matches
                // no shot is dequeued and dropped.
                var shots = session.Shooters[0].Shots;
                foreach (var shot in shots)
                {
                    if(shot.id == shotId)
                    {
                        var comments = shot.Comments;
                        bool commentExists = false;
                        foreach (var shotComment in comments)
                        {
                            if(shotComment.UUID == comment.UUID)
                            {
                                commentExists = true;

                                // A remove applies only to a comment already present. It passes
                                // false as the last argument, which matches the handlers'
                                // fromNetwork parameter.
                                if (savedSessionCommentMessage.ServerMessage == Client.ServerMessages.RemoveShotComment)
                                {
                                    session.RemoveShotComment(shot, shotComment, false);
                                }

                                break;
                            }
                        }

                        // An add is skipped when the UUID is already on the shot, so replaying an
                        // add twice yields one comment.
                        if (savedSessionCommentMessage.ServerMessage == Client.ServerMessages.AddShotComment && !commentExists)
                        {
                            session.AddShotComment(shot, comment, false);
                        }
                        break;
                    }
                }
            }
        }

        private void OnShotCommentAdded(Shot shot, Comment comment, bool fromNetwork = false)
        {
            // fromNetwork marks changes that arrived over the network. Returning here keeps them
            // from being sent back out.
            if (networkClient == null || !networkClient.isConnected || fromNetwork)
                return;

            NetworkingMessages.SessionCommentMessage message = new NetworkingMessages.SessionCommentMessage();

            message.sessionUUID = session.GUID;
            message.shotId = shot.id;
            message.comment = comment.toJSON().toString();

            // While the shooter is disconnected, the message is stored with its id and sent
            // nowhere until Merge runs.
            if (isShooterConnected)
            {
                networkClient.Send(Client.ServerMessages.AddShotComment, message);
            }
            else
            {
                savedSessionCommentMessages.Enqueue(new SavedSessionCommentMessage(Client.ServerMessages.AddShotComment, message));
            }
        }

        private void OnShotCommentRemoved(Shot shot, Comment comment, bool fromNetwork = false)
        {
            if (networkClient == null || !networkClient.isConnected || fromNetwork)
                return;

            NetworkingMessages.SessionCommentMessage message = new NetworkingMessages.SessionCommentMessage();

            message.sessionUUID = session.GUID;
            message.shotId = shot.id;
            message.comment = comment.toJSON().toString();

            if (isShooterConnected)
            {
                networkClient.Send(Client.ServerMessages.RemoveShotComment, message);
            } 
            else
            {
                savedSessionCommentMessages.Enqueue(new SavedSessionCommentMessage(Client.ServerMessages.RemoveShotComment, message));
            }
        }
    }
}
