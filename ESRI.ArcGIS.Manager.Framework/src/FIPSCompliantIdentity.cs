using System;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// The identity (user, password, domain) the Manager connects to the GIS server with; its
    /// encoded string is the SDK identity's.
    /// </summary>
    [Serializable]
    public class FIPSCompliantIdentity : Identity
    {
        public FIPSCompliantIdentity(string userName, string password, string domain)
            : base(userName, password, domain)
        {
        }

        /// <summary>
        /// The identity of an encoded string (ToString); null for an empty one.
        /// </summary>
        public static new FIPSCompliantIdentity FromString(string encoded)
        {
            Identity identity = Identity.FromString(encoded);
            return identity == null ? null : new FIPSCompliantIdentity(identity.UserName, identity.Password, identity.Domain);
        }
    }
}
