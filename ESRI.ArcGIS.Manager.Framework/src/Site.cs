using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// A web application of the GIS server's instance (rest, services, tokens, Security, ...).
    /// </summary>
    public interface ISite
    {
        /// <summary>
        /// The application's folder name in the instance, e.g. "rest".
        /// </summary>
        string ID { get; }

        /// <summary>
        /// The name the application goes by; on a writable copy of the services application it
        /// names the folder or service that permissions are set on.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The machine that hosts the application.
        /// </summary>
        string Host { get; }

        /// <summary>
        /// The application's folder, ending with a separator.
        /// </summary>
        string PhysicalPath { get; }

        /// <summary>
        /// The application's virtual path, ending with "/", e.g. "/ArcGIS/rest/".
        /// </summary>
        string VirtualPath { get; }
    }

    [Serializable]
    public class Site : ISite
    {
        public Site(string id, string host, string physicalPath, string virtualPath)
        {
            ID = id;
            Name = id;
            Host = host;
            PhysicalPath = physicalPath;
            VirtualPath = virtualPath;
        }

        public string ID { get; private set; }

        public string Name { get; set; }

        public string Host { get; private set; }

        public string PhysicalPath { get; private set; }

        public string VirtualPath { get; private set; }
    }

    /// <summary>
    /// The web applications of the instance: the folders beside the Manager's own that hold a web.config.
    /// </summary>
    public static class SiteConfiguration
    {
        public static Site[] GetSites()
        {
            string instance = AGSInstanceUtil.InstancePhysicalPath;
            if (!Directory.Exists(instance))
                return new Site[0];
            return Directory.GetDirectories(instance)
                .Where(dir => File.Exists(Path.Combine(dir, "web.config")))
                .Select(dir => AGSInstanceUtil.GetWebApplication(Path.GetFileName(dir)))
                .OrderBy(site => site.ID, StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        /// <summary>
        /// The application with this id (case-insensitive), null if the instance has none.
        /// </summary>
        public static Site FindExistingSiteByID(string siteID)
        {
            return GetSites().FirstOrDefault(site => string.Equals(site.ID, siteID, StringComparison.OrdinalIgnoreCase));
        }
    }
}
