/*
 * Gives client code its own names for the message ids, grouped by who sends and who receives each
 * message. Because the enum is backed by short, each FNMsgType value it takes must be a short
 * constant. A client reading or writing one of these names uses the same number as the server's
 * FNMsgType id.
 */
namespace DORDANOR.Networking.Core
{
    /// <summary>
    /// The clients' names for the message ids: what a client sends to the server and what it
    /// receives from it. Each value is the FNMsgType id the server uses for the same message.
    /// </summary>
    public enum MessageIdEncoding : short
    {
        #region CLIENT SENDS
        /// <summary>
        /// Both of these are sent by a client; VIEWER_CONNECTED uses the server's add-viewer-client
        /// id.
        /// </summary>
        VIEWER_CONNECTED = FNMsgType.TO_SERVER_ADD_VIEWER_CLIENT,
        ADD_SESSION = FNMsgType.TO_SERVER_ADD_SESSION,
        #endregion

        #region VIEWER CLIENT RECEIVES
        /// <summary>
        /// These are the messages the server sends to viewer clients, one name per TO_VIEWER_CLIENT
        /// id.
        /// </summary>
        ASSIGN_MIGRATION_PRIORITY = FNMsgType.TO_VIEWER_CLIENT_ASSIGN_MIGRATION_PRIORITY,
        SESSION_ADDED = FNMsgType.TO_VIEWER_CLIENT_ADD_SESSION,
        REMOVE_SESSION = FNMsgType.TO_VIEWER_CLIENT_REMOVE_SESSION,
        DEVICE_CALLMODE_CHANGED = FNMsgType.TO_VIEWER_CLIENT_DeviceCommunicationModeChanged,
        DEVICE_STATUS_CHANGED = FNMsgType.TO_VIEWER_CLIENT_DeviceStatusChanged,
        METADATA_CHANGED = FNMsgType.TO_VIEWER_CLIENT_MetadataChanged,
        SESSION_RESTARTED = FNMsgType.TO_VIEWER_CLIENT_Restart,
        SHOOTER_BODY_POSITION_CHANGED = FNMsgType.TO_VIEWER_CLIENT_ShooterBodyPositionChanged,
        SHOOTER_SKILL_LEVEL_CHANGED = FNMsgType.TO_VIEWER_CLIENT_ShooterSkillLevelChanged,
        SHOT_ADDED = FNMsgType.TO_VIEWER_CLIENT_ShotAdded,
        SHOT_REMOVED = FNMsgType.TO_VIEWER_CLIENT_ShotRemoved,
        SHOT_COMMENT_ADDED = FNMsgType.TO_VIEWER_CLIENT_ShotCommentAdded,
        SHOT_COMMENT_REMOVED = FNMsgType.TO_VIEWER_CLIENT_ShotCommentRemoved,
        SOFTWARE_ZEROING_MODE_CHANGED = FNMsgType.TO_VIEWER_CLIENT_SoftwareZeroModeChanged,
        #endregion

        #region SHOOTER CLIENT RECEIVES
        /// <summary>
        /// These are the messages the shooter client receives, including the comment edits a viewer
        /// sends through the server.
        /// </summary>
        VIEWER_SHOT_COMMENT_ADDED = FNMsgType.TO_SHOOTER_CLIENT_ShotCommentAdded,
        VIEWER_SHOT_COMMENT_REMOVED = FNMsgType.TO_SHOOTER_CLIENT_ShotCommentRemoved,
        VIEWER_COUNT_CHANGED = FNMsgType.TO_SHOOTER_CLIENT_ViewerCountChanged,
        REQUEST_SESSIONS = FNMsgType.TO_SHOOTER_CLIENT_RequestSessions,
        #endregion
    }
}
