using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;
using System.Xml.Linq;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// The help pages of the Manager's help topics, read from ~/App_Data/HelpTopicMappings.xml:
    /// &lt;HelpTopics&gt;&lt;Topic id="Help_local_cache_directories" page="cache_directories.htm" /&gt;&lt;/HelpTopics&gt;.
    /// None when the file is missing.
    /// </summary>
    public static class HelpTopicMappings
    {
        public const string MappingFile = "~/App_Data/HelpTopicMappings.xml";

        public static Dictionary<string, string> Instance
        {
            get
            {
                Dictionary<string, string> topics = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string path = HostingEnvironment.MapPath(MappingFile);
                if (path == null || !File.Exists(path))
                    return topics;
                foreach (XElement topic in XElement.Load(path).Elements("Topic"))
                    topics[(string)topic.Attribute("id")] = (string)topic.Attribute("page") ?? string.Empty;
                return topics;
            }
        }
    }
}
