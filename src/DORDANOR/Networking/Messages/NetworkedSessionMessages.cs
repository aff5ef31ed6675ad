/*
 * Defines five network message types that each carry a session identifier plus a payload. Each
 * Serialize writes its fields in a fixed order, and the matching Deserialize reads them back in
 * exactly that order. The two methods of a type must be changed together, because the stream
 * carries no field names.
 */
using UnityEngine.Networking;

namespace DORDANOR.Networking.Messages
{
    public class SessionBoolMessage : MessageBase
    {
        public string sessionUUID;
        public bool value;

        public override void Serialize(NetworkWriter writer)
        {
            // The identifier always goes first, so a reader can take the session before the
            // payload in every message type.
            writer.Write(sessionUUID);
            writer.Write(value);
        }

        public override void Deserialize(NetworkReader reader)
        {
            sessionUUID = reader.ReadString();
            value = reader.ReadBoolean();
        }
    }

    public class SessionCommentMessage : MessageBase
    {
        public string sessionUUID;
        public string shotId;
        public string comment;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(sessionUUID);
            writer.Write(shotId);
            writer.Write(comment);
        }

        public override void Deserialize(NetworkReader reader)
        {
            sessionUUID = reader.ReadString();
            shotId = reader.ReadString();
            comment = reader.ReadString();
        }
    }

    public class SessionInitMessage : MessageBase
    {
        public string sessionUUID;
        /// <summary>
        /// These three ints start at -1 and json starts as an empty string, so fields the sender
        /// never sets still go over the wire with those values.
        /// </summary>
        public int receiver = -1;
        public int packageIndex = -1;
        public int packageCount = -1;
        public string json = "";

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(sessionUUID);
            writer.Write(receiver);
            writer.Write(packageIndex);
            writer.Write(packageCount);
            writer.Write(json);
        }

        public override void Deserialize(NetworkReader reader)
        {
            // The reads mirror Serialize field for field. Swapping any two reads would shift every
            // later value, because the ints and the string have different wire formats.
            sessionUUID = reader.ReadString();
            receiver = reader.ReadInt32();
            packageIndex = reader.ReadInt32();
            packageCount = reader.ReadInt32();
            json = reader.ReadString();
        }
    }

    public class SessionIntMessage : MessageBase
    {
        public string sessionUUID;
        public int value;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(sessionUUID);
            writer.Write(value);
        }

        public override void Deserialize(NetworkReader reader)
        {
            sessionUUID = reader.ReadString();
            value = reader.ReadInt32();
        }
    }

    public class SessionMessage : MessageBase
    {
        public string sessionUUID;
        /// <summary>
        /// Senders also use json for a bare shot id when removing a shot. Restart leaves it unset.
        /// </summary>
        public string json;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(sessionUUID);
            writer.Write(json);
        }

        public override void Deserialize(NetworkReader reader)
        {
            sessionUUID = reader.ReadString();
            json = reader.ReadString();
        }
    }
}
