/*
 * Gives readable names to the ids of the messages a shooter's session sends to the server. Each
 * constant is a compile-time copy of the matching FNMsgType.TO_SERVER_ value, so either name can
 * be used to send or match an id.
 */
using DORDANOR.Networking.Core;

namespace DORDANOR.Networking.Server
{
    /// <summary>
    /// Ids of the messages a shooter's session sends to the server (FNMsgType.TO_SERVER_*).
    /// </summary>
    public class ServerMessages
    {
        public const short DeviceCommunicationModeChanged = FNMsgType.TO_SERVER_DeviceCommunicationModeChanged;
        public const short DeviceStatusChanged = FNMsgType.TO_SERVER_DeviceStatusChanged;
        public const short MetadataChanged = FNMsgType.TO_SERVER_MetadataChanged;
        public const short Restart = FNMsgType.TO_SERVER_Restart;
        public const short ShooterBodyPositionChanged = FNMsgType.TO_SERVER_ShooterBodyPositionChanged;
        /// <summary>
        /// The plural name here maps to a singular FNMsgType name, so searching for one spelling
        /// will not find the other.
        /// </summary>
        public const short ShooterSkillLevelsChanged = FNMsgType.TO_SERVER_ShooterSkillLevelChanged;
        /// <summary>
        /// From here the verb comes first (AddShot for ShotAdded), so these names no longer match
        /// FNMsgType word for word.
        /// </summary>
        public const short AddShot = FNMsgType.TO_SERVER_ShotAdded;
        public const short RemoveShot = FNMsgType.TO_SERVER_ShotRemoved;
        public const short AddShotComment = FNMsgType.TO_SERVER_ShotCommentAdded;
        public const short RemoveShotComment = FNMsgType.TO_SERVER_ShotCommentRemoved;
        public const short SoftwareZeroModeChanged = FNMsgType.TO_SERVER_SoftwareZeroModeChanged;
    }
}
