namespace DORDANOR.Networking.Core
{
    /// <summary>
    /// The clients' names for the message ids: what a client sends to the server and what it
    /// receives from it. Each value is the FNMsgType id the server uses for the same message.
    /// </summary>
    public enum MessageIdEncoding : short
    {
        #region CLIENT SENDS
        VIEWER_CONNECTED = 1000,
        ADD_SESSION = 1001,
        #endregion

        #region VIEWER CLIENT RECEIVES
        ASSIGN_MIGRATION_PRIORITY = 5000,
        SESSION_ADDED = 5001,
        REMOVE_SESSION = 5002,
        DEVICE_CALLMODE_CHANGED = 5003,
        DEVICE_STATUS_CHANGED = 5004,
        METADATA_CHANGED = 5005,
        SESSION_RESTARTED = 5006,
        SHOOTER_BODY_POSITION_CHANGED = 5007,
        SHOOTER_SKILL_LEVEL_CHANGED = 5008,
        SHOT_ADDED = 5009,
        SHOT_REMOVED = 5010,
        SHOT_COMMENT_ADDED = 5011,
        SHOT_COMMENT_REMOVED = 5012,
        SOFTWARE_ZEROING_MODE_CHANGED = 5013,
        #endregion

        #region SHOOTER CLIENT RECEIVES
        VIEWER_SHOT_COMMENT_ADDED = 5015,
        VIEWER_SHOT_COMMENT_REMOVED = 5016,
        VIEWER_COUNT_CHANGED = 5017,
        REQUEST_SESSIONS = 5018,
        #endregion
    }
}
