using DORDANOR.Networking.Core;

namespace DORDANOR.Networking.Client
{
    /// <summary>
    /// Ids of the comment edits a viewer client sends to the server for the shooter
    /// (FNMsgType.TO_SERVER_FROM_VIEWER_*); they differ from the shooter's own comment ids.
    /// </summary>
    public class ServerMessages
    {
        public const short AddShotComment = FNMsgType.TO_SERVER_FROM_VIEWER_ShotCommentAdded;
        public const short RemoveShotComment = FNMsgType.TO_SERVER_FROM_VIEWER_ShotCommentRemoved;
    }
}
