// Stand-in for the GIS server's server context: the context that CreateServerContext hands out for
// one started service of the stand-in's site (GISServerSite). It carries the service and the folder
// that holds the service's data (services/<folder>/<name>.<type> beside site.xml); the SOAP proxy
// stand-ins (stubs/ESRI.ArcGIS.ADF.ArcGISServer) answer from that data. A context without a service
// (CreateServerContext("", "")) only creates objects.
using System;
using System.IO;
using System.Xml.Linq;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.Connection.AGS
{
    public class SiteServerContext : IServerContext
    {
        internal SiteServerContext(XElement service)
        {
            Service = service;
        }

        /// <summary>
        /// The service's element in site.xml, null for a context without a service.
        /// </summary>
        public XElement Service { get; }

        public string Name
        {
            get { return GISServerSite.Site.FullName(Service); }
        }

        public string TypeName
        {
            get { return (string)Service.Attribute("type"); }
        }

        /// <summary>
        /// The site folder (GIS_SITE_DIR).
        /// </summary>
        public string SiteDirectory
        {
            get { return GISServerSite.Site.Directory; }
        }

        /// <summary>
        /// The path of the service's data, without an extension: services/[folder/]name.type; a
        /// service type keeps there a folder or a file with an extension of its own.
        /// </summary>
        public string DataPath
        {
            get { return Path.Combine(SiteDirectory, "services", Name.Replace('/', Path.DirectorySeparatorChar) + "." + TypeName); }
        }

        /// <summary>
        /// The enabled extension of that type of the service, null if it has none or it is disabled.
        /// </summary>
        public XElement Extension(string type)
        {
            foreach (XElement extension in GISServerSite.Site.Extensions(Service))
                if (string.Equals((string)extension.Attribute("type"), type, StringComparison.OrdinalIgnoreCase))
                    return ((bool?)extension.Attribute("enabled") ?? false) ? extension : null;
            return null;
        }

        /// <summary>
        /// The service object that the proxies answer for; set by them.
        /// </summary>
        public IServerObject ServerObject { get; set; }

        /// <summary>
        /// Makes an object of the types the project names by their progIDs.
        /// </summary>
        public object CreateObject(string progID)
        {
            Func<object> factory;
            if (ObjectFactories.TryGetValue(progID, out factory))
                return factory();
            throw new ArgumentException("The object " + progID + " can't be created.");
        }

        /// <summary>
        /// The progIDs that CreateObject knows, with a factory each.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, Func<object>> ObjectFactories =
            new System.Collections.Generic.Dictionary<string, Func<object>>(StringComparer.OrdinalIgnoreCase) { { "esriCarto.MapDocument", () => new SiteMapDocument() }, { "esriDataSourcesRaster.MosaicDefinition", () => new SiteMosaicDefinition() } };

        public void ReleaseContext()
        {
        }

        /// <summary>
        /// The context of a service through a connection to the host, as the SOAP proxies' Create
        /// opens it: the host must be the site's server, the identity an account of it, and the
        /// user info's principals must be allowed the service.
        /// </summary>
        public static SiteServerContext Open(string host, string name, string typeName, Identity identity, string userInfo)
        {
            return (SiteServerContext)new AGSServerConnection(host, identity, userInfo, true).ServerObjectManager.CreateServerContext(name, typeName);
        }
    }
}
