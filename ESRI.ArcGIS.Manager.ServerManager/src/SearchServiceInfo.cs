using System;
using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A search service; its index directory is the IndexDir property. Its data sources and
    /// indexing options are not in its configuration: the page sends them with the service, and
    /// the running service registers them (UpdateServiceWhileRunning).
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

        /// <summary>
        /// The data source paths to register; null when the page sent none (nothing changes).
        /// </summary>
        public List<string> DataSources { get; set; }

        /// <summary>
        /// The indexing options to apply (the default schedule until the page sends them).
        /// </summary>
        public IndexingOptions IndexingOptions { get; set; }

        public override string Source
        {
            get { return Properties["IndexDir"]; }
        }

        public override void SetPublishDefault()
        {
            base.SetPublishDefault();
            IndexDir = "::use_first";
        }

        public override void GetFromJSONStringDictionary(Dictionary<string, object> dict, IExtensionManager extManager)
        {
            base.GetFromJSONStringDictionary(dict, extManager);

            object value;
            if (dict.TryGetValue("DataSources", out value) && value is object[])
                DataSources = ((object[])value).Select(Convert.ToString).ToList();
            if (dict.TryGetValue("IndexingOptions", out value) && value is Dictionary<string, object>)
                IndexingOptions = new System.Web.Script.Serialization.JavaScriptSerializer().ConvertToType<IndexingOptions>(value);
        }

        public override string GetAsJSONString()
        {
            System.Web.Script.Serialization.JavaScriptSerializer serializer =
                new System.Web.Script.Serialization.JavaScriptSerializer();

            return string.Format("{{\"DataSources\":{0},\"IndexingOptions\":{1},{2}}}",
                serializer.Serialize(DataSources), serializer.Serialize(IndexingOptions ?? new IndexingOptions()), SerializeAsJSON());
        }

        public override void UpdateServiceWhileRunning()
        {
            if (DataSources != null)
                ServerManagerFactory.GetSearchServicesDataSourceManager().UpdateRegisteredDataSources(Name, DataSources, IndexingOptions);
        }
    }
}
