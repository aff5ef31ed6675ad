/*
 * Splits a session's JSON text into SessionInitMessage packages of at most 30000 UTF-8 bytes each,
 * tagged with the session GUID, the receiver (-1 by default, which FNServer broadcasts to all
 * viewers), the package count and its index.
 */
using System.Collections.Generic;
using Assets.Source.GameObjects;

namespace DORDANOR.Networking.Messages
{
    public class SessionMessageHelper
    {
        public static List<SessionInitMessage> SplitSessionInitMessage(Session session, int receiver = -1)
        {
            List<SessionInitMessage> packages = new List<SessionInitMessage>();

            List<string> sessionJSONChunks = DivideString(session.toJSON().toString(), 30000);

            for( int i = 0; i < sessionJSONChunks.Count; i++) {
                SessionInitMessage package = new SessionInitMessage();
                package.sessionUUID = session.GUID;
                package.receiver = receiver;
                package.packageCount = sessionJSONChunks.Count;
                package.packageIndex = i;
                package.json = sessionJSONChunks[i];

                packages.Add(package);
            }

            return packages;
        }

        // chunkSize in UTF-8 bytes (e.g. 30000)
        static List<string> DivideString(string str, int chunkSize) {
            // Sizes each character in UTF-8 and never cuts inside a surrogate pair; e.g. with
            // chunkSize 4, 'aé€' costs 1+2+3 bytes and splits into 'aé' and '€'. An empty string
            // yields no chunks.
            List<string> chunks = new List<string>();
            int len = str.Length;
            int start = 0;
            int bytes = 0;
            for (int i = 0; i < len; )
            {
                char c = str[i];
                int n = char.IsSurrogatePair(str, i) ? 2 : 1;
                int b = n == 2 ? 4 : (c < 0x80 ? 1 : (c < 0x800 ? 2 : 3));
                // The i > start test keeps a single oversized character whole instead of emitting
                // an empty chunk.
                if (bytes + b > chunkSize && i > start)
                {
                    chunks.Add(str.Substring(start, i - start));
                    start = i;
                    bytes = 0;
                }
                bytes += b;
                i += n;
            }
            if (start < len)
            {
                chunks.Add(str.Substring(start, len - start));
            }
            return chunks;
        }
    }
}
