namespace DORDANOR.Networking.Server
{
    /// <summary>
    /// Ids of the messages a shooter's session sends to the server (FNMsgType.TO_SERVER_*).
    /// </summary>
    public class ServerMessages
    {
        public const short DeviceCommunicationModeChanged = 1003;
        public const short DeviceStatusChanged = 1004;
        public const short MetadataChanged = 1005;
        public const short Restart = 1006;
        public const short ShooterBodyPositionChanged = 1007;
        public const short ShooterSkillLevelsChanged = 1008;
        public const short AddShot = 1009;
        public const short RemoveShot = 1010;
        public const short AddShotComment = 1011;
        public const short RemoveShotComment = 1012;
        public const short SoftwareZeroModeChanged = 1013;
    }
}
