using System;
using System.IO;
using System.Linq;
using System.Web;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// Finds the web applications of the GIS server's instance. The instance is the folder that
    /// holds the Manager's application beside the others (&lt;instance&gt;/Manager, &lt;instance&gt;/rest,
    /// &lt;instance&gt;/services, &lt;instance&gt;/tokens, &lt;instance&gt;/Security, ...), mounted under one
    /// virtual path (/ArcGIS/Manager, /ArcGIS/rest, ...).
    /// </summary>
    public static class AGSInstanceUtil
    {
        private const string SecurityDirectory = "Security";
        private const string ServicesDirectory = "services";
        private const string RestDirectory = "rest";
        private const string TokensDirectory = "tokens";
        private const string KMLDirectory = "kml";
        private const string ExplorerDirectory = "Explorer";

        /// <summary>
        /// The instance folder: the parent of the Manager application's folder.
        /// </summary>
        public static string InstancePhysicalPath
        {
            get { return Path.GetDirectoryName(HttpRuntime.AppDomainAppPath.TrimEnd(Path.DirectorySeparatorChar, '/')); }
        }

        /// <summary>
        /// The instance's virtual path: the parent of the Manager's ("/ArcGIS" for "/ArcGIS/Manager").
        /// </summary>
        public static string InstanceVirtualPath
        {
            get
            {
                string path = HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/');
                return path.Substring(0, path.LastIndexOf('/') + 1).TrimEnd('/');
            }
        }

        /// <summary>
        /// The instance's application in this folder; a folder found in another case is taken as it is.
        /// </summary>
        public static Site GetWebApplication(string directory)
        {
            string instance = InstancePhysicalPath;
            if (Directory.Exists(instance))
            {
                string found = Directory.GetDirectories(instance).Select(Path.GetFileName)
                    .FirstOrDefault(name => string.Equals(name, directory, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                    directory = found;
            }
            return new Site(directory, Environment.MachineName,
                Path.Combine(instance, directory) + Path.DirectorySeparatorChar,
                InstanceVirtualPath + "/" + directory + "/");
        }

        public static ISite GetWebApplicationForSecurityDirectory()
        {
            return GetWebApplication(SecurityDirectory);
        }

        public static ISite GetWebApplicationForServicesDirectory()
        {
            return GetWebApplication(ServicesDirectory);
        }

        public static ISite GetWebApplicationForRestDirectory()
        {
            return GetWebApplication(RestDirectory);
        }

        public static ISite GetWebApplicationForTokensDirectory()
        {
            return GetWebApplication(TokensDirectory);
        }

        /// <summary>
        /// A copy of the services application whose Name the caller may set (to a folder or service).
        /// </summary>
        public static ISite GetClonedWritableSiteObjectForServicesDirectory()
        {
            return GetWebApplication(ServicesDirectory);
        }

        public static string GetSecurityPhysicalPath()
        {
            return GetWebApplication(SecurityDirectory).PhysicalPath;
        }

        public static string GetSecurityVirtualPath()
        {
            return GetWebApplication(SecurityDirectory).VirtualPath;
        }

        public static string GetTokensVirtualPath()
        {
            return GetWebApplication(TokensDirectory).VirtualPath;
        }

        public static string GetKMLPhysicalPath()
        {
            return GetWebApplication(KMLDirectory).PhysicalPath;
        }

        public static string GetKMLVirtualPath()
        {
            return GetWebApplication(KMLDirectory).VirtualPath;
        }

        public static string GetExplorerPhysicalPath()
        {
            return GetWebApplication(ExplorerDirectory).PhysicalPath;
        }

        public static string GetExplorerVirtualPath()
        {
            return GetWebApplication(ExplorerDirectory).VirtualPath;
        }

        /// <summary>
        /// The URL of the services application as the current request reaches this host, e.g.
        /// "http://host:8080/ArcGIS/services/".
        /// </summary>
        public static string GetServicesRoot()
        {
            Uri url = HttpContext.Current.Request.Url;
            return url.GetLeftPart(UriPartial.Authority) + GetWebApplication(ServicesDirectory).VirtualPath;
        }
    }
}
