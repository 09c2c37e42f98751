// Stand-in for the SDK's configuration of the SOAP services web application
// (ESRI.ArcGIS.ADF.Manager.Configuration): the GIS servers it connects to and the account it
// connects with, kept as ServicesConfig.xml in the instance's services folder:
//   <ServicesConfig><GISServer host="localhost" identity="encoded identity" /></ServicesConfig>
// Without the file, the configuration names this machine's GIS server with no account.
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

        private ServicesConfig(List<GISServerConfig> servers)
        {
            GISServers = servers;
        }

        public List<GISServerConfig> GISServers { get; private set; }

        /// <summary>
        /// The services application's folder beside this web application's.
        /// </summary>
        private static string FilePath
        {
            get
            {
                string instance = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, '/'));
                return Path.Combine(Path.Combine(instance, "services"), "ServicesConfig.xml");
            }
        }

        public static ServicesConfig Current
        {
            get
            {
                if (current == null)
                {
                    List<GISServerConfig> servers = File.Exists(FilePath)
                        ? XElement.Load(FilePath).Elements("GISServer").Select(s => new GISServerConfig((string)s.Attribute("host"), (string)s.Attribute("identity"))).ToList()
                        : new List<GISServerConfig> { new GISServerConfig("localhost", null) };
                    current = new ServicesConfig(servers);
                }
                return current;
            }
        }

        public static void SaveCurrentConfig()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            new XElement("ServicesConfig", Current.GISServers.Select(s => new XElement("GISServer",
                new XAttribute("host", s.Host ?? string.Empty), new XAttribute("identity", s.Identity.EncodedString ?? string.Empty)))).Save(FilePath);
        }
    }

    public class GISServerConfig
    {
        public GISServerConfig(string host, string encodedIdentity)
        {
            Host = host;
            Identity = new IdentityConfig { EncodedString = encodedIdentity };
        }

        public string Host { get; set; }

        public IdentityConfig Identity { get; private set; }
    }

    /// <summary>
    /// An account in its encoded form (Identity.ToString()).
    /// </summary>
    public class IdentityConfig
    {
        public string EncodedString { get; set; }
    }
}
