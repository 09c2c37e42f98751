using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A service offered through an OGC interface (WMS, WFS, WCS), as the OGC page lists it.
    /// </summary>
    [Serializable]
    public class OGCServiceInfo
    {
        public OGCServiceInfo(string serviceName, string serviceType, string ogcType)
        {
            ServiceName = serviceName;
            ServiceType = serviceType;
            OGCType = ogcType;
        }

        public string ServiceName { get; private set; }

        /// <summary>
        /// The service type in lower case, as the services URL spells it.
        /// </summary>
        public string ServiceType { get; private set; }

        public string OGCType { get; private set; }
    }
}
