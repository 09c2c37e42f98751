// Stand-in for the globe server object (GlobeCore's IGlobeServer) that the server context of a
// globe service holds as its ServerObject; the globe layers of a layer file connect to it.
using ESRI.ArcGIS.GlobeCore;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.Connection.AGS
{
    internal class SiteGlobeServer : IGlobeServer, IServerObject
    {
    }
}
