// Stand-in for the SOAP proxies' entity-tag support (IETagSupport): a proxy derives from ETagSupport
// and passes each answer through Answer(...). The answer's tag is a hash of its content (a byte array
// as it is, another value in its serialized form), handed to the callback; a tag equal to the one to
// match throws MatchingETagException, so the REST app answers 304. Shared by every family's proxies.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public abstract class ETagSupport : IETagSupport
    {
        [NonSerialized]
        private ETagCallBackType callBack;

        [NonSerialized]
        private string etagToMatch;

        public void SetETagCallBack(ETagCallBackType callBack)
        {
            this.callBack = callBack;
        }

        public void SetETagToMatch(string etag)
        {
            etagToMatch = etag;
        }

        /// <summary>The tag of an answer: a quoted hash of its bytes or of its serialized form.</summary>
        public static string Tag(object answer)
        {
            byte[] data = answer as byte[];
            if (data == null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    if (answer != null)
                        new BinaryFormatter().Serialize(stream, answer);
                    data = stream.ToArray();
                }
            }
            using (SHA1 sha = SHA1.Create())
                return "\"" + BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant() + "\"";
        }

        /// <summary>
        /// Passes an answer on: its tag goes to the callback; a tag equal to the one to match throws
        /// MatchingETagException.
        /// </summary>
        protected T Answer<T>(T answer)
        {
            if (callBack == null && etagToMatch == null)
                return answer;
            string tag = Tag(answer);
            if (callBack != null)
                callBack(tag);
            if (etagToMatch != null && etagToMatch == tag)
                throw new MatchingETagException();
            return answer;
        }
    }
}
