/*
 * Reads and writes the REST settings as one XML document, rest.config in the application root, and
 * keeps the loaded object in the ASP.NET runtime cache. GetCurrentConfig serves the cached object,
 * loading the file on a miss and tying the entry to the file so any change to the file evicts it.
 * SaveCurrentConfig writes that same object back through SaveRestConfig, which first upgrades
 * hosted script URLs when the file already exists. A static lock keeps loads and saves in this
 * process from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;


namespace ESRI.ArcGIS.REST
{
    [XmlRoot("Config")]
    public class RestConfig
    {
        private static object _lockobject = new Object();

        /// <summary>
        /// Returns null, not a default object, when the file is missing. DTDs are prohibited and no
        /// resolver is set, so a file containing a DTD makes deserialization throw instead of being
        /// processed.
        /// </summary>
        public static RestConfig LoadRestConfig(string fileName)
        {
            RestConfig restConfig = null;
            lock (_lockobject)
            {
                if (File.Exists(fileName))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(RestConfig));
                    using (StreamReader reader = new StreamReader(fileName))
                    {
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.DtdProcessing = DtdProcessing.Prohibit;
                        settings.XmlResolver = null;
                        using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                        {
                            restConfig = (RestConfig)serializer.Deserialize(xmlReader);
                        }
                    }
                }
            }
            return restConfig;
        }

        /// <summary>
        /// Changes the passed object before writing it: if the file exists, ServicePackUpdate
        /// rewrites its JsApi URLs, while a first save to a new path keeps them as given.
        /// StreamWriter truncates any existing file before the new XML is written.
        /// </summary>
        public static void SaveRestConfig(RestConfig config, string fileName)
        {
            lock (_lockobject)
            {
                if (File.Exists(fileName))
                {
                    ServicePackUpdate(config);
                }
                XmlSerializer serializer = new XmlSerializer(typeof(RestConfig));
                using (StreamWriter writer = new StreamWriter(fileName))
                {
                    serializer.Serialize(writer, config);
                }
            }
        }

        /// <summary>
        /// Callers share one cached instance under the key "RestConfig". The file dependency evicts
        /// it when rest.config changes, including a write by SaveRestConfig, and the next call then
        /// reloads from disk.
        /// </summary>
        public static RestConfig GetCurrentConfig(HttpContext context)
        {
            RestConfig config = HttpRuntime.Cache["RestConfig"] as RestConfig;
            if (config == null)
            {
                string fileName = GetFilename(context);
                config = LoadRestConfig(fileName);
                CacheDependency dependency = new CacheDependency(fileName);
                HttpRuntime.Cache.Insert("RestConfig", config, dependency);
            }
            return config;
        }

        /// <summary>
        /// Only the cached instance is written, so changes must be made on the object
        /// GetCurrentConfig returned. When nothing is cached, for example right after the file
        /// changed, nothing is saved.
        /// </summary>
        public static void SaveCurrentConfig(HttpContext context)
        {
            RestConfig config = HttpRuntime.Cache["RestConfig"] as RestConfig;
            if (config != null)
            {
                SaveRestConfig(config, GetFilename(context));
            }
        }

        /// <summary>
        /// Resolves the app-relative path against the current application's physical root, so loads
        /// and saves target the same file.
        /// </summary>
        internal static string GetFilename(HttpContext context)
        {
            return context.Server.MapPath("~/rest.config");
        }

        internal static void ServicePackUpdate(RestConfig config)
        { 
            UpdateJsAPIVersion(config);
        }

        /// <summary>
        /// A URL is upgraded only if it contains the arcGISOnline host string, so URLs on other
        /// hosts stay as configured. For the three script URLs, everything after the first ? is
        /// replaced by a fixed version. For example, a query of v=1.5 becomes v=2.0, and any other
        /// query parameters are dropped.
        /// </summary>
        internal static void UpdateJsAPIVersion(RestConfig config)
        {
            //assuming only Online URLs need to be updated
            if (config.JsApi.ArcGIS.Contains(config.JsApi.arcGISOnline))
            {
                //Update ArcGIS Js API to V2.0
                config.JsApi.ArcGIS = config.JsApi.ArcGIS.Remove(config.JsApi.ArcGIS.IndexOf("?") + 1);
                config.JsApi.ArcGIS += "v=2.0";
            }

            if (config.JsApi.VEExtender.Contains(config.JsApi.arcGISOnline))
            {
                //Update VE Extender to V1.2
                config.JsApi.VEExtender = config.JsApi.VEExtender.Remove(config.JsApi.VEExtender.IndexOf("?") + 1);
                config.JsApi.VEExtender += "v=1.2";
            }

            if (config.JsApi.GMapsExtender.Contains(config.JsApi.arcGISOnline))
            {
                //Update gMaps Extender to V1.2
                config.JsApi.GMapsExtender = config.JsApi.GMapsExtender.Remove(config.JsApi.GMapsExtender.IndexOf("?") + 1);
                config.JsApi.GMapsExtender += "v=1.2";
            }

            // The stylesheet URL carries its version as a path segment, so the regex replaces only
            // the first digits.digits segment; for example, /1.6/ becomes /2.0/.
            if (config.JsApi.ArcGISCSS.Contains(config.JsApi.arcGISOnline))
            {
                //Update ArcGIS Js API CSS Theme to V2.0
                config.JsApi.ArcGISCSS = new Regex(@"/\d+\.\d+/").Replace(config.JsApi.ArcGISCSS, "/2.0/", 1);
            }
        }

        private string currentVersion = "10.01";
        /// <summary>
        /// IsNullable = false makes a null value be omitted on save instead of written as a nil
        /// element, and a missing element leaves the initializer value.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public string CurrentVersion
        {
            get { return this.currentVersion; }
            set { this.currentVersion = value; }
        }

        /// <summary>
        /// No initializer here: GISServer, JsApi, Cache, Compression, Help and ServicesDirectory
        /// stay null unless the file has their elements, while CSS and Logging start as new
        /// instances.
        /// </summary>
        private GISServer gisServer;
        [XmlElement(IsNullable = false)]
        public GISServer GISServer
        {
            get { return this.gisServer; }
            set { this.gisServer = value; }
        }

        private JsApi jsApi;
        [XmlElement]
        public JsApi JsApi
        {
            get { return this.jsApi; }
            set { this.jsApi = value; }
        }

        private string servicesDirectoryHelpUrl = "";
        [XmlElement]
        public string ServicesDirectoryHelpUrl
        {
            get { return this.servicesDirectoryHelpUrl; }
            set { this.servicesDirectoryHelpUrl = value; }
        }

        private RestCache cache;
        [XmlElement(IsNullable = false)]
        public RestCache Cache
        {
            get { return this.cache; }
            set { this.cache = value; }
        }

        private Compression compression;
        [XmlElement]
        public Compression Compression
        {
            get { return this.compression; }
            set { this.compression = value; }
        }

        private ApiHelp help;
        [XmlElement("ApiHelp")]
        public ApiHelp Help
        {
            get { return this.help; }
            set { this.help = value; }
        }

        private RestCSS css = new RestCSS();
        [XmlElement]
        public RestCSS CSS
        {
            get { return this.css; }
            set { this.css = value; }
        }

        private RestLogging logging=new RestLogging();
        [XmlElement]
        public RestLogging Logging
        {
            get { return this.logging; }
            set { this.logging = value; }
        }

        private ServicesDirectory servicesDirectory;
        [XmlElement]
        public ServicesDirectory ServicesDirectory
        {
            get { return this.servicesDirectory; }
            set { this.servicesDirectory = value; }
        }

        //Impersonation
        private bool impersonate=true;
        [XmlElement]
        public bool Impersonate
        {
            get { return this.impersonate; }
            set { this.impersonate = value; }
        }

        private int usersServicesCacheLimit=5000;
        [XmlElement]
        public int UsersServicesCacheLimit
        {
            get { return this.usersServicesCacheLimit; }
            set { this.usersServicesCacheLimit = value; }
        }

        //SSL
        private int port = 80;
        private int sslPort = 443;
        /// <summary>
        /// The proxy ports default to the same 80 and 443 as Port and SslPort, so without proxy
        /// entries all four values match.
        /// </summary>
        private int reverseProxyPort = 80;
        private int reverseProxySslPort = 443;
        /// <summary>
        /// Each new RestConfig gets a fresh random 256-bit key, Base64-encoded to 44 characters.
        /// Deserialization overwrites it with the file's value, so only a file lacking the element
        /// yields a new key on each load, and a save then fixes that key in the file.
        /// </summary>
        private string adminCacheKey = Convert.ToBase64String((new RijndaelManaged()).Key);
        private bool useSslForLoginAndAdmin;
        [XmlElement]
        public int Port
        {
            get { return this.port; }
            set { this.port = value; }
        }
        [XmlElement]
        public int SslPort
        {
            get { return this.sslPort; }
            set { this.sslPort = value; }
        }
        [XmlElement]
        public int ReverseProxyPort
        {
            get { return this.reverseProxyPort; }
            set { this.reverseProxyPort = value; }
        }
        [XmlElement]
        public int ReverseProxySslPort
        {
            get { return this.reverseProxySslPort; }
            set { this.reverseProxySslPort = value; }
        }
        [XmlElement]
        public string AdminCacheKey
        {
            get { return this.adminCacheKey; }
            set { this.adminCacheKey = value; }
        }
        [XmlElement]
        public bool UseSslForLoginAndAdmin
        {
            get { return this.useSslForLoginAndAdmin; }
            set { this.useSslForLoginAndAdmin = value; }
        }

        //File upload size
        private long maxUploadSize=20480;
        [XmlElement]
        public long MaxUploadSize
        {
            get { return this.maxUploadSize; }
            set { this.maxUploadSize = value; }
        }
    }
}
