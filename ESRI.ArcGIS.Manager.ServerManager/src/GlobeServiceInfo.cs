using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A globe service; the globe document is its FilePath property.
    /// </summary>
    [Serializable]
    public class GlobeServiceInfo : ServiceInfo, IGlobeServiceInfo
    {
        public GlobeServiceInfo()
            : base("GlobeServer")
        {
        }

        public string FilePath
        {
            get { return getProperty("FilePath"); }
            set { setProperty("FilePath", value); }
        }

        public override bool HasExtensions
        {
            get { return true; }
        }
    }
}
