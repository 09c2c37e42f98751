using System;
using System.IO;
using System.Xml.Linq;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// The REST web app at /rest: a copy of the shipped web root instance/rest (web.config,
    /// rest.config, css) on a copy of the GIS server stand-in's seed site.
    /// </summary>
    public static class RestHost
    {
        public static WebHost Create(bool requireToken = false, bool securityEnabled = false)
        {
            string site = WebHost.CopyFromRepository("site");
            XDocument siteXml = XDocument.Load(Path.Combine(site, "site.xml"));
            siteXml.Root.SetAttributeValue("securityEnabled", securityEnabled ? "true" : "false");
            siteXml.Save(Path.Combine(site, "site.xml"));

            string webRoot = WebHost.CopyFromRepository(Path.Combine("instance", "rest"));
            string webConfig = Path.Combine(webRoot, "web.config");
            File.WriteAllText(webConfig, File.ReadAllText(webConfig)
                .Replace("key=\"RequireToken\" value=\"false\"", "key=\"RequireToken\" value=\"" + (requireToken ? "true" : "false") + "\""));

            return WebHost.Create("/rest", webRoot, site);
        }
    }
}
