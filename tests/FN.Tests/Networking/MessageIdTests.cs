using System.Linq;
using DORDANOR.Networking.Core;
using Xunit;
using ShooterSends = DORDANOR.Networking.Server.ServerMessages;
using ViewerSends = DORDANOR.Networking.Client.ServerMessages;

namespace FN.Tests.Networking
{
    public class MessageIdTests
    {
        // The clients name the ids otherwise than the server (FNMsgType); paired by meaning, each
        // id a client sends is the one the server registers, and each id it listens on the one the server sends.
        [Fact]
        public void ClientIdsAreTheServersFNMsgTypeIds()
        {
            var pairs = new (string name, short client, short server)[]
            {
                ("VIEWER_CONNECTED", (short)MessageIdEncoding.VIEWER_CONNECTED, FNMsgType.TO_SERVER_ADD_VIEWER_CLIENT),
                ("ADD_SESSION", (short)MessageIdEncoding.ADD_SESSION, FNMsgType.TO_SERVER_ADD_SESSION),
                ("ASSIGN_MIGRATION_PRIORITY", (short)MessageIdEncoding.ASSIGN_MIGRATION_PRIORITY, FNMsgType.TO_VIEWER_CLIENT_ASSIGN_MIGRATION_PRIORITY),
                ("SESSION_ADDED", (short)MessageIdEncoding.SESSION_ADDED, FNMsgType.TO_VIEWER_CLIENT_ADD_SESSION),
                ("REMOVE_SESSION", (short)MessageIdEncoding.REMOVE_SESSION, FNMsgType.TO_VIEWER_CLIENT_REMOVE_SESSION),
                ("DEVICE_CALLMODE_CHANGED", (short)MessageIdEncoding.DEVICE_CALLMODE_CHANGED, FNMsgType.TO_VIEWER_CLIENT_DeviceCommunicationModeChanged),
                ("DEVICE_STATUS_CHANGED", (short)MessageIdEncoding.DEVICE_STATUS_CHANGED, FNMsgType.TO_VIEWER_CLIENT_DeviceStatusChanged),
                ("METADATA_CHANGED", (short)MessageIdEncoding.METADATA_CHANGED, FNMsgType.TO_VIEWER_CLIENT_MetadataChanged),
                ("SESSION_RESTARTED", (short)MessageIdEncoding.SESSION_RESTARTED, FNMsgType.TO_VIEWER_CLIENT_Restart),
                ("SHOOTER_BODY_POSITION_CHANGED", (short)MessageIdEncoding.SHOOTER_BODY_POSITION_CHANGED, FNMsgType.TO_VIEWER_CLIENT_ShooterBodyPositionChanged),
                ("SHOOTER_SKILL_LEVEL_CHANGED", (short)MessageIdEncoding.SHOOTER_SKILL_LEVEL_CHANGED, FNMsgType.TO_VIEWER_CLIENT_ShooterSkillLevelChanged),
                ("SHOT_ADDED", (short)MessageIdEncoding.SHOT_ADDED, FNMsgType.TO_VIEWER_CLIENT_ShotAdded),
                ("SHOT_REMOVED", (short)MessageIdEncoding.SHOT_REMOVED, FNMsgType.TO_VIEWER_CLIENT_ShotRemoved),
                ("SHOT_COMMENT_ADDED", (short)MessageIdEncoding.SHOT_COMMENT_ADDED, FNMsgType.TO_VIEWER_CLIENT_ShotCommentAdded),
                ("SHOT_COMMENT_REMOVED", (short)MessageIdEncoding.SHOT_COMMENT_REMOVED, FNMsgType.TO_VIEWER_CLIENT_ShotCommentRemoved),
                ("SOFTWARE_ZEROING_MODE_CHANGED", (short)MessageIdEncoding.SOFTWARE_ZEROING_MODE_CHANGED, FNMsgType.TO_VIEWER_CLIENT_SoftwareZeroModeChanged),
                ("VIEWER_SHOT_COMMENT_ADDED", (short)MessageIdEncoding.VIEWER_SHOT_COMMENT_ADDED, FNMsgType.TO_SHOOTER_CLIENT_ShotCommentAdded),
                ("VIEWER_SHOT_COMMENT_REMOVED", (short)MessageIdEncoding.VIEWER_SHOT_COMMENT_REMOVED, FNMsgType.TO_SHOOTER_CLIENT_ShotCommentRemoved),
                ("VIEWER_COUNT_CHANGED", (short)MessageIdEncoding.VIEWER_COUNT_CHANGED, FNMsgType.TO_SHOOTER_CLIENT_ViewerCountChanged),
                ("REQUEST_SESSIONS", (short)MessageIdEncoding.REQUEST_SESSIONS, FNMsgType.TO_SHOOTER_CLIENT_RequestSessions),
                ("Server.DeviceCommunicationModeChanged", ShooterSends.DeviceCommunicationModeChanged, FNMsgType.TO_SERVER_DeviceCommunicationModeChanged),
                ("Server.DeviceStatusChanged", ShooterSends.DeviceStatusChanged, FNMsgType.TO_SERVER_DeviceStatusChanged),
                ("Server.MetadataChanged", ShooterSends.MetadataChanged, FNMsgType.TO_SERVER_MetadataChanged),
                ("Server.Restart", ShooterSends.Restart, FNMsgType.TO_SERVER_Restart),
                ("Server.ShooterBodyPositionChanged", ShooterSends.ShooterBodyPositionChanged, FNMsgType.TO_SERVER_ShooterBodyPositionChanged),
                ("Server.ShooterSkillLevelsChanged", ShooterSends.ShooterSkillLevelsChanged, FNMsgType.TO_SERVER_ShooterSkillLevelChanged),
                ("Server.AddShot", ShooterSends.AddShot, FNMsgType.TO_SERVER_ShotAdded),
                ("Server.RemoveShot", ShooterSends.RemoveShot, FNMsgType.TO_SERVER_ShotRemoved),
                ("Server.AddShotComment", ShooterSends.AddShotComment, FNMsgType.TO_SERVER_ShotCommentAdded),
                ("Server.RemoveShotComment", ShooterSends.RemoveShotComment, FNMsgType.TO_SERVER_ShotCommentRemoved),
                ("Server.SoftwareZeroModeChanged", ShooterSends.SoftwareZeroModeChanged, FNMsgType.TO_SERVER_SoftwareZeroModeChanged),
                ("Client.AddShotComment", ViewerSends.AddShotComment, FNMsgType.TO_SERVER_FROM_VIEWER_ShotCommentAdded),
                ("Client.RemoveShotComment", ViewerSends.RemoveShotComment, FNMsgType.TO_SERVER_FROM_VIEWER_ShotCommentRemoved),
            };

            Assert.Empty(pairs.Where(p => p.client != p.server).Select(p => p.name));
        }
    }
}
