// Stand-in for the SDK's configuration of the SOAP services web application
// (ESRI.ArcGIS.ADF.Manager.Configuration): the GIS servers it connects to and the account it
// connects with, kept in the instance's services.config, the file the post-install program writes:
//   <Config><GISServers><GISServer><ServerNames><ServerName>host</ServerName></ServerNames>
//     <Identity><EncodedString>encoded identity</EncodedString></Identity></GISServer></GISServers></Config>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ESRI.ArcGIS.ADF.Manager.Configuration
{
    public class ServicesConfig
    {
        private static ServicesConfig current;

        private readonly XElement document;

        private ServicesConfig(XElement document)
        {
            this.document = document;
            GISServers = document.Elements("GISServers").Elements("GISServer").Select(s => new GISServerConfig(s)).ToList();
        }

        public List<GISServerConfig> GISServers { get; private set; }

        /// <summary>
        /// The instance folder's services.config, beside this web application's folder.
        /// </summary>
        private static string FilePath
        {
            get
            {
                string instance = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, '/'));
                return Path.Combine(instance, "services.config");
            }
        }

        public static ServicesConfig Current
        {
            get
            {
                if (current == null)
                    current = new ServicesConfig(XElement.Load(FilePath));
                return current;
            }
        }

        public static void SaveCurrentConfig()
        {
            foreach (GISServerConfig server in Current.GISServers)
                server.Store();
            Current.document.Save(FilePath);
        }
    }

    public class GISServerConfig
    {
        private readonly XElement element;

        internal GISServerConfig(XElement element)
        {
            this.element = element;
            Host = (string)element.Elements("ServerNames").Elements("ServerName").FirstOrDefault();
            Identity = new IdentityConfig { EncodedString = (string)element.Elements("Identity").Elements("EncodedString").FirstOrDefault() };
        }

        public string Host { get; set; }

        public IdentityConfig Identity { get; private set; }

        internal void Store()
        {
            XElement identity = element.Element("Identity");
            if (identity == null)
                element.Add(identity = new XElement("Identity"));
            identity.SetElementValue("EncodedString", Identity.EncodedString ?? string.Empty);
        }
    }

    /// <summary>
    /// An account in its encoded form (Identity.ToString()).
    /// </summary>
    public class IdentityConfig
    {
        public string EncodedString { get; set; }
    }
}
