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
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "site", "site.xml")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));

            string site = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(dir, "site"), site);
            XDocument siteXml = XDocument.Load(Path.Combine(site, "site.xml"));
            siteXml.Root.SetAttributeValue("securityEnabled", securityEnabled ? "true" : "false");
            siteXml.Save(Path.Combine(site, "site.xml"));

            string webRoot = Path.Combine(Path.GetTempPath(), "webroot-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(dir, "instance", "rest"), webRoot);
            string webConfig = Path.Combine(webRoot, "web.config");
            File.WriteAllText(webConfig, File.ReadAllText(webConfig)
                .Replace("key=\"RequireToken\" value=\"false\"", "key=\"RequireToken\" value=\"" + (requireToken ? "true" : "false") + "\""));

            return WebHost.Create("/rest", webRoot, site);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string sub in Directory.GetDirectories(from))
                if (Path.GetFileName(sub) != "bin")
                    Copy(sub, Path.Combine(to, Path.GetFileName(sub)));
        }
    }
}
