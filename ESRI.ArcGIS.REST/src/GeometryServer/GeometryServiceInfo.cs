/*
 * Connects to a server and opens a context for the named GeometryServer service. It then reads
 * that service's configured description, which the Description property returns.
 */
using System.Web;
using System.ServiceModel;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    internal class GeometryServiceInfo
    {
        string description;

        public GeometryServiceInfo(string host, string serviceName, Identity identity, string userInfo)
        {
            // Failures creating the connection or the server context are not caught here and reach
            // the caller.
            AGSServerConnection conn = new AGSServerConnection(host, identity, userInfo, true);

            IServerContext context = conn.ServerObjectManager.CreateServerContext(serviceName, "GeometryServer");
            using (GeometryServerDcomProxy proxy = new GeometryServerDcomProxy(context, true))
            {
                try
                {
                    // A failure reading the configuration is swallowed and leaves description
                    // null.
                    description = conn.ServerObjectManager.GetConfigurationInfo(serviceName, "GeometryServer").Description;
                }
                catch { }
            }
        }

        public string Description
        {
            get { return description; }
        }
    }
}
