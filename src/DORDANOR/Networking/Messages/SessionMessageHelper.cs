using System.Collections.Generic;
using Assets.Source.GameObjects;

namespace DORDANOR.Networking.Messages
{
    public class SessionMessageHelper
    {
        public static List<SessionInitMessage> SplitSessionInitMessage(Session session, int receiver = -1)
        {
            List<SessionInitMessage> packages = new List<SessionInitMessage>();

            List<string> sessionJSONSize = DivideString(session.toJSON().toString(), 30000);

            for( int i = 0; i < sessionJSONSize.Count; i++) {
                SessionInitMessage package = new SessionInitMessage();
                package.sessionUUID = session.GUID;
                package.receiver = receiver;
                package.packageCount = sessionJSONSize.Count;
                package.packageIndex = i;
                package.json = sessionJSONSize[i];

                packages.Add(package);
            }

            return packages;
        }

        // chunkSize in characters (e.g. 30000)
        static List<string> DivideString(string str, int chunkSize) {
            List<string> chunks = new List<string>();
            int len = str.Length;
            for (int i = 0; i < len; i += chunkSize)
            {
                if (i + chunkSize > len)
                {
                    chunkSize = len - i;
                }
                chunks.Add(str.Substring(i, chunkSize));
            }
            return chunks;
        }
    }
}
