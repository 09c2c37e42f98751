/*
 * Fetches the network description and solver parameters of a network analysis layer from a map
 * service, once, in the constructor, and holds them for later reads.
 */
namespace ESRI.ArcGIS.REST.NAServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using ESRI.ArcGIS.ADF.Connection.AGS;
    using ESRI.ArcGIS.Server;

    internal class NAServiceLayerInfo
    {
        private NAServerNetworkDescription description;
        private NAServerSolverParams solverParams;

        public NAServiceLayerInfo(string host, string serviceName, string layerName, ADF.Identity identity, string userInfo)
        {
            // The connection and the proxy are both disposed before the constructor returns; only
            // the two fetched objects are kept.
            using (AGSServerConnection agsConnection = new AGSServerConnection(host, identity, userInfo, true, true))
            {
                IServerContext serverContext = agsConnection.ServerObjectManager.CreateServerContext(serviceName, "MapServer");
                using (NAServerDcomProxy proxy = new NAServerDcomProxy(serverContext, true))
                {
                    description = proxy.GetNetworkDescription(layerName);
                    solverParams = proxy.GetSolverParameters2(layerName, null, false);
                }
            }
        }

        public NAServerNetworkDescription Description { get { return description; } }

        public NAServerSolverParams SolverParams { get { return solverParams; } }
    }
}
