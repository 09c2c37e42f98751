/*
 * Keeps the offered data sources in an XML file: each call reloads it from disk, with no cache. A
 * missing file reads as an empty root element. Lookups match by name and, when asked, by
 * definition and encoded identity. Adding appends an element and saves the whole file.
 */
using System;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Linq;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Web.DataSources;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// The data sources the Manager offers, kept in ~/App_Data/ServerConnectionInfo.xml:
    /// &lt;ServerConnectionInfo&gt;&lt;DataSource name="..." definition="..." identity="(encoded identity)" /&gt;&lt;/ServerConnectionInfo&gt;.
    /// </summary>
    public static class ServerConnectionInfoConfiguration
    {
        public const string ConfigurationFile = "~/App_Data/ServerConnectionInfo.xml";

        private static string Path
        {
            get { return HostingEnvironment.MapPath(ConfigurationFile); }
        }

        private static XElement Load()
        {
            string path = Path;
            // Without a file, lookups return false, and the first AddNewDataSource creates the
            // file when it saves.
            return System.IO.File.Exists(path) ? XElement.Load(path) : new XElement("ServerConnectionInfo");
        }

        /// <summary>
        /// True when a data source of this name (case-insensitive) is there, and, with
        /// matchIdentity, with the same definition and identity.
        /// </summary>
        public static bool CheckDataSourceExsitst(DataSourceInfo dsInfo, bool matchIdentity)
        {
            // Identities are compared through Encode, so a null identity matches an empty identity
            // attribute.
            return Load().Elements("DataSource").Any(ds =>
                string.Equals((string)ds.Attribute("name"), dsInfo.Name, StringComparison.OrdinalIgnoreCase) &&
                (!matchIdentity || ((string)ds.Attribute("definition") == dsInfo.DataSourceDefinition &&
                                    (string)ds.Attribute("identity") == Encode(dsInfo.Identity))));
        }

        public static void AddNewDataSource(DataSourceInfo dsInfo)
        {
            XElement config = Load();
            // Appends without looking for an existing name, so the same name can be stored twice
            // unless the caller checks first; a null name or definition is stored as "".
            config.Add(new XElement("DataSource", new XAttribute("name", dsInfo.Name ?? string.Empty),
                new XAttribute("definition", dsInfo.DataSourceDefinition ?? string.Empty),
                new XAttribute("identity", Encode(dsInfo.Identity))));
            config.Save(Path);
        }

        private static string Encode(Identity identity)
        {
            // The stored identity is the identity's ToString text.
            return identity == null ? string.Empty : identity.ToString();
        }
    }
}
