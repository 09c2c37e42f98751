using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A search service; its index directory is the IndexDir property.
    /// </summary>
    [Serializable]
    public class SearchServiceInfo : ServiceInfo, ISearchServiceInfo
    {
        public SearchServiceInfo()
            : base("SearchServer")
        {
        }

        public string IndexDir
        {
            get { return getProperty("IndexDir"); }
            set { setProperty("IndexDir", value); }
        }

        public override string Source
        {
            get { return Properties["IndexDir"]; }
        }

        public override void SetPublishDefault()
        {
            base.SetPublishDefault();
            IndexDir = "::use_first";
        }
    }
}
