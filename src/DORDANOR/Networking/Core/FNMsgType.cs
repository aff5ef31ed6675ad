/*
 * Defines the short message ids that the server, shooter clients and viewer clients use to tag
 * custom UNET messages, grouped by who receives them. Both ends look up handlers by these numbers
 * alone, so a sender and a receiver built with different values would misroute messages.
 */
using UnityEngine.Networking;

namespace DORDANOR.Networking.Core
{
    public class FNMsgType
    {
        #region SERVER RECEIVES
        /// <summary>
        /// Ids the server receives; FNServer relays most of them to viewers under the 50xx id with
        /// the same last two digits, e.g. ShotAdded 1009 goes out as 5009.
        /// </summary>
        public const short TO_SERVER_ADD_VIEWER_CLIENT = 1000;
        public const short TO_SERVER_ADD_SESSION = 1001;
        public const short TO_SERVER_REMOVE_SESSION = 1002;
        public const short TO_SERVER_DeviceCommunicationModeChanged = 1003;
        public const short TO_SERVER_DeviceStatusChanged = 1004;
        public const short TO_SERVER_MetadataChanged = 1005;
        public const short TO_SERVER_Restart = 1006;
        public const short TO_SERVER_ShooterBodyPositionChanged = 1007;
        public const short TO_SERVER_ShooterSkillLevelChanged = 1008;
        public const short TO_SERVER_ShotAdded = 1009;
        public const short TO_SERVER_ShotRemoved = 1010;
        public const short TO_SERVER_ShotCommentAdded = 1011;
        public const short TO_SERVER_ShotCommentRemoved = 1012;
        public const short TO_SERVER_SoftwareZeroModeChanged = 1013;
        /// <summary>
        /// Comment changes made on a viewer; FNServer forwards these to shooters as 5015 and 5016
        /// instead of to viewers.
        /// </summary>
        public const short TO_SERVER_FROM_VIEWER_ShotCommentAdded = 1015;
        public const short TO_SERVER_FROM_VIEWER_ShotCommentRemoved = 1016;
        #endregion

        #region VIEWER CLIENT RECEIVES
        /// <summary>
        /// The server sends this id with an IntegerMessage of 1 or 0 to every viewer whenever the
        /// viewer list changes.
        /// </summary>
        public const short TO_VIEWER_CLIENT_ASSIGN_MIGRATION_PRIORITY = 5000;
        public const short TO_VIEWER_CLIENT_ADD_SESSION = 5001;
        public const short TO_VIEWER_CLIENT_REMOVE_SESSION = 5002;
        public const short TO_VIEWER_CLIENT_DeviceCommunicationModeChanged = 5003;
        public const short TO_VIEWER_CLIENT_DeviceStatusChanged = 5004;
        public const short TO_VIEWER_CLIENT_MetadataChanged = 5005;
        public const short TO_VIEWER_CLIENT_Restart = 5006;
        public const short TO_VIEWER_CLIENT_ShooterBodyPositionChanged = 5007;
        public const short TO_VIEWER_CLIENT_ShooterSkillLevelChanged = 5008;
        public const short TO_VIEWER_CLIENT_ShotAdded = 5009;
        public const short TO_VIEWER_CLIENT_ShotRemoved = 5010;
        public const short TO_VIEWER_CLIENT_ShotCommentAdded = 5011;
        public const short TO_VIEWER_CLIENT_ShotCommentRemoved = 5012;
        public const short TO_VIEWER_CLIENT_SoftwareZeroModeChanged = 5013;
        #endregion

        #region SHOOTER CLIENT RECEIVES
        public const short TO_SHOOTER_CLIENT_ShotCommentAdded = 5015;
        public const short TO_SHOOTER_CLIENT_ShotCommentRemoved = 5016;
        public const short TO_SHOOTER_CLIENT_ViewerCountChanged = 5017;
        public const short TO_SHOOTER_CLIENT_RequestSessions = 5018;
        #endregion
    }
}
