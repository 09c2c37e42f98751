using System;
using System.Web;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Hands out the managers for the GIS server the user has logged on to (the session's
    /// "ArcGISServer"). Each call opens a fresh connection, so a manager sees the server as it is
    /// at that moment.
    /// </summary>
    public static class ServerManagerFactory
    {
        /// <summary>
        /// The host of the session's GIS server; NoSOMConnectionException before the logon.
        /// </summary>
        public static string GetSOMServerHost()
        {
            HttpContext context = HttpContext.Current;
            string host = context != null && context.Session != null ? context.Session["ArcGISServer"] as string : null;
            if (string.IsNullOrEmpty(host))
                throw new NoSOMConnectionException();
            return host;
        }

        /// <summary>
        /// A connection to the session's server; an unreachable one is NoSOMConnectionException.
        /// </summary>
        private static AGSServerConnection Connect()
        {
            string host = GetSOMServerHost();
            try
            {
                return new AGSServerConnection(host, null, true);
            }
            catch (System.Net.WebException ex)
            {
                throw new NoSOMConnectionException(ex.Message, ex);
            }
        }

        private static IServerObjectAdmin2 Admin(AGSServerConnection connection)
        {
            return (IServerObjectAdmin2)connection.ServerObjectAdmin;
        }

        private static IServerObjectManager2 Manager(AGSServerConnection connection)
        {
            return (IServerObjectManager2)connection.ServerObjectManager;
        }

        public static IArcGISServerManager GetArcGISServerManager()
        {
            AGSServerConnection connection = Connect();
            return new ArcGISServerManager(GetSOMServerHost(), Admin(connection), Manager(connection));
        }

        /// <summary>
        /// The server manager of a named GIS server, used to try a server before the logon; an
        /// unreachable server throws as the connection does.
        /// </summary>
        public static IArcGISServerManager GetArcGISServerManager(string arcGISServer)
        {
            AGSServerConnection connection = new AGSServerConnection(arcGISServer, null, true);
            return new ArcGISServerManager(arcGISServer, Admin(connection), Manager(connection));
        }

        public static IServicesManager GetServicesManager()
        {
            AGSServerConnection connection = Connect();
            return new ServicesManager(Admin(connection), Manager(connection));
        }

        public static IFolderManager GetFolderManager()
        {
            AGSServerConnection connection = Connect();
            return new FolderManager(Admin(connection), Manager(connection));
        }

        public static IExtensionManager GetExtensionManager()
        {
            AGSServerConnection connection = Connect();
            return new ExtensionManager(Admin(connection), Manager(connection));
        }

        public static IServerDirectoryManager GetServerDirectoryManager()
        {
            return new ServerDirectoryManager(Admin(Connect()));
        }

        public static IDirectoryManager GetDirectoryManager()
        {
            return new DirectoryManager(Admin(Connect()));
        }

        public static IHostMachinesManager GetHostMachinesManager()
        {
            return new HostMachinesManager(Admin(Connect()));
        }

        public static ILogRecordsManager GetLogRecordsManager()
        {
            return new LogRecordsManager(Admin(Connect()));
        }

        public static IImageServerManager GetImageServerManager()
        {
            return new ImageServerManager(Admin(Connect()));
        }

        public static IMapDocumentInfoProvider GetMapDocumentInfoProvider()
        {
            AGSServerConnection connection = Connect();
            return new MapDocumentInfoProvider(Admin(connection), Manager(connection));
        }

        public static ILayerInfoProvider GetLayerInfoProvider()
        {
            AGSServerConnection connection = Connect();
            return new LayerInfoProvider(Admin(connection), Manager(connection));
        }

        public static IMapServicesCacheManager GetMapServicesCacheManager()
        {
            AGSServerConnection connection = Connect();
            return new MapServicesCacheManager(Admin(connection), Manager(connection));
        }

        public static ISearchServicesDataSourceManager GetSearchServicesDataSourceManager()
        {
            AGSServerConnection connection = Connect();
            return new SearchServicesDataSourceManager(Admin(connection), Manager(connection));
        }

        /// <summary>
        /// The file extensions each service type publishes, from the service types the server
        /// offers.
        /// </summary>
        public static IServerObjectTypeFileExtensionsProvider GetFileExtensionProvider()
        {
            return new ServerObjectTypeFileExtensionsProvider(GetExtensionManager().GetServerObjectTypes());
        }
    }
}
