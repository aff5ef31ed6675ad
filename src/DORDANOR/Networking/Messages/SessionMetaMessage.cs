/*
 * Carries a session's UUID, name, shooter name and weapon name as a UNET message; FNServer reads
 * it for MetadataChanged and relays it to viewers.
 */
using UnityEngine.Networking;

namespace DORDANOR.Networking.Messages
{
    public class SessionMetaMessage : MessageBase
    {
        public string sessionUUID;
        public string sessionName;
        public string shooterName;
        public string weaponName;

        /// <summary>
        /// The parameterless constructor lets ReadMessage create an instance before Deserialize
        /// fills it.
        /// </summary>
        public SessionMetaMessage() { }

        public SessionMetaMessage(string sessionUUID, string sessionName, string shooterName, string weaponName)
        {
            this.sessionUUID = sessionUUID;
            this.sessionName = sessionName;
            this.shooterName = shooterName;
            this.weaponName = weaponName;
        }

        public override void Serialize(NetworkWriter writer)
        {
            // Deserialize reads the strings back in this same order, so both methods must change
            // together.
            writer.Write(sessionUUID);
            writer.Write(sessionName);
            writer.Write(shooterName);
            writer.Write(weaponName);
        }

        public override void Deserialize(NetworkReader reader)
        {
            sessionUUID = reader.ReadString();
            sessionName = reader.ReadString();
            shooterName = reader.ReadString();
            weaponName = reader.ReadString();
        }
    }
}
