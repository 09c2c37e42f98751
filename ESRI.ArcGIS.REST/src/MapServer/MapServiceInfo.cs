/*
 * Gathers, once at construction, what the REST layer needs to describe one map service. It opens a
 * server connection, creates a MapServer context and reads the default map name, document info,
 * extension list, REST-capable custom extensions, description and web capabilities. It then builds
 * a MapInfo and the KML flag. Most lookups sit in their own try/catch, so a failing step leaves
 * its field at its default (an empty list or a null string) and later steps still run. After that,
 * the getters only serve the stored values, except WebEnabled, which opens its own connection on
 * first use and caches the answer.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Connection;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.ADF.Connection.Local;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapServiceInfo
    {
        public MapServiceInfo(string host, string serviceName, Identity identity, string userInfo)
        {
            this.host = host;
            this.serviceName = serviceName;
            this.identity = identity;
            this.userInfo = userInfo;
            extensions = new List<string>();
            mapServerCustomExtensions = new List<string>();
            capabilities = new List<string>();
            // The connection and proxy are disposed when the constructor ends, so every server
            // query made with them must happen inside these using blocks. MapInfo receives the
            // live proxy and connection and is built before they close.
            using (AGSServerConnection conn = new AGSServerConnection(host, identity, userInfo, true))
            {
                Server.IServerContext sc = conn.ServerObjectManager.CreateServerContext(serviceName, "MapServer");
                using (MapServerDcomProxy msProxy = new MapServerDcomProxy(sc, true))
                {
                    try
                    {
                        defaultMapName = msProxy.GetDefaultMapName();
                    }
                    catch { }
                    try
                    {
                        documentInfo = msProxy.GetDocumentInfo();
                    }
                    catch { }
                    // These checks ensure DocumentInfo and its PropertyArray are not null, so
                    // callers can enumerate properties even when GetDocumentInfo failed.
                    if (documentInfo == null)
                            documentInfo = new PropertySet();
                    if (documentInfo.PropertyArray == null)
                            documentInfo.PropertyArray = new PropertySetProperty[0];
                    try
                    {
                        StringCollection strColl = conn.GetExtensionsForServerObject(serviceName, "MapServer");
                        foreach (string extension in strColl)
                        {
                            extensions.Add(extension);
                        }
                    }
                    catch { }
                    try 
                    {
                        Server.IServerObjectAdmin2 soa = conn.ServerObjectAdmin as Server.IServerObjectAdmin2;
                        Server.IServerObjectConfiguration3 config = soa.GetConfiguration(serviceName, "MapServer") as ESRI.ArcGIS.Server.IServerObjectConfiguration3;
                        Server.IEnumServerObjectExtensionType enumSOET = soa.GetExtensionTypes("MapServer");
                        Server.IServerObjectExtensionType3 soet;
                        Object valObj;
                        bool val;
                        // Walks the MapServer extension types until Next returns null or an item
                        // that is not an IServerObjectExtensionType3; the as cast then yields null
                        // and ends the loop.
                        do
                        {
                            soet = enumSOET.Next() as Server.IServerObjectExtensionType3;
                            if (soet != null)
                            {
                                try
                                {
                                    // Only types whose SupportsREST property parses as a boolean
                                    // are recorded in CustomSOEAvailability. Missing or
                                    // unparseable values are skipped, and a name already in the
                                    // dictionary makes Add throw, which the inner catch swallows.
                                    valObj = soet.Info.GetProperty("SupportsREST");
                                    if ((valObj != null) && (Boolean.TryParse(valObj.ToString(), out val)))
                                    {
                                        customSOEAvailability.Add(soet.Name, val);
                                        bool soeEnabled = config.get_ExtensionEnabled(soet.Name);
                                        // An extension enters CustomExtensions only when it
                                        // supports REST, is enabled in this service's
                                        // configuration, and the service is web-enabled. Because
                                        // && short-circuits, WebEnabled is read only for enabled
                                        // extensions, and it caches its answer after the first
                                        // read.
                                        if (val == true)
                                        {
                                            if (soeEnabled && WebEnabled)
                                                mapServerCustomExtensions.Add(soet.Name);
                                        }
                                    }
                                }
                                catch{ }
                            }
                        }
                        while (soet != null);
                    }
                    catch { }
                    try
                    {
                        Server.IServerObjectConfigurationInfo2 config = (Server.IServerObjectConfigurationInfo2)conn.ServerObjectManager.GetConfigurationInfo(serviceName, "MapServer");
                        description = config.Description;
                        // WebCapabilities is a comma-separated string such as "Map,Query,Data".
                        // Split keeps any whitespace, so the Supports*Capability checks match only
                        // entries written exactly as "Map", "Query" or "Data".
                        string strCapabilities = config.Info.GetProperty("WebCapabilities") as string;
                        if (!String.IsNullOrEmpty(strCapabilities))
                        {
                            capabilities.AddRange(strCapabilities.Split(','));
                            capabilitiesStr = strCapabilities;
                        }
                    }
                    catch { }
                    this.mapInfo = new MapInfo(msProxy, conn, serviceName, defaultMapName);
                    // allowKml starts as true in its initializer; this line replaces that value
                    // with what RestUtils reports for this connection.
                    allowKml = RestUtils.IsAnonymousTokenAccessAllowed(conn);
                } 
            }
        }
        public string ServiceDescription
        {
            get { return description; }
        }
        public string DefaultMapName
        {
            get { return defaultMapName; }
        }
        public PropertySet DocumentInfo
        {
            get { return documentInfo; }
        }
        public List<string> Extensions
        {
            get { return extensions; }
        }
        public List<string> CustomExtensions
        {
            get { return mapServerCustomExtensions; }
        }
        public List<string> Capabilities
        {
            get { return capabilities; }
        }
        public string CapabilitiesString
        {
            get { return capabilitiesStr; }
        }
        public Dictionary<string, bool?> CustomSOEAvailability
        {
            get { return customSOEAvailability; }
        }
        public MapInfo MapInfo
        {
            get { return mapInfo; }
        }
        /// <summary>
        /// These are case-sensitive exact matches against the split WebCapabilities entries. All
        /// three are false when the property was missing or empty.
        /// </summary>
        public bool SupportsMapCapability
        {
            get { return capabilities.Contains("Map"); }
        }
        public bool SupportsQueryCapability
        {
            get { return capabilities.Contains("Query"); }
        }
        public bool SupportsDataCapability
        {
            get { return capabilities.Contains("Data"); }
        }

        public bool AllowKml
        {
            get { return allowKml;}
        }

        /// <summary>
        /// Read lazily: the first call opens a separate connection and parses the WebEnabled
        /// property. If the property is missing or any step inside the try fails, false is stored
        /// and an error is logged. The nullable field then keeps later calls from reconnecting.
        /// </summary>
        public bool WebEnabled
        {
            get 
            {
                if (this.webEnabled != null)
                    return (bool)webEnabled;
                using (AGSServerConnection conn = new AGSServerConnection(host, identity, userInfo, true))
                {
                    Server.IServerObjectManager2 som = conn.ServerObjectManager as Server.IServerObjectManager2;
                    Server.IServerObjectAdmin2 soa = conn.ServerObjectAdmin as Server.IServerObjectAdmin2;
                    Server.IServerObjectConfigurationInfo2 config = som.GetConfigurationInfo(serviceName, "MapServer") as Server.IServerObjectConfigurationInfo2;
                    bool wenabled = false;
                    try
                    {
                        Boolean.TryParse(config.Info.GetProperty("WebEnabled").ToString(), out wenabled);
                        webEnabled = wenabled;
                    }
                    catch
                    {
                        webEnabled = false;
                        Logger.Append(string.Format("\"WebEnabled\" property is not available for {0} {1}", config.TypeName, config.Name), LogPriority.ERROR);
                    }
                    return (bool)this.webEnabled;
                }
            }
        }

        private string defaultMapName;
        private PropertySet documentInfo;
        private List<string> extensions;
        private List<string> mapServerCustomExtensions;
        private List<string> capabilities;
        private string capabilitiesStr;
        private string description;
        private MapInfo mapInfo;
        private bool allowKml = true;
        private string host;
        private string serviceName;
        private ESRI.ArcGIS.ADF.Identity identity;
        private string userInfo;
        /// <summary>
        /// Maps an extension type name to whether its SupportsREST property was true. The
        /// constructor stores only true or false here.
        /// </summary>
        private Dictionary<string, bool?> customSOEAvailability = new Dictionary<string, bool?>();
        private bool? webEnabled = null;
    }
}
