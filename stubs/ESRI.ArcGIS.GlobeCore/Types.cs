// Stand-in for the globe COM types (ESRI.ArcGIS.GlobeCore).
using System;
using ESRI.ArcGIS.GISClient;

namespace ESRI.ArcGIS.GlobeCore
{
    public interface IGlobeServer
    {
    }

    public interface IGlobeServerLayer
    {
        void ServerConnect(IAGSServerObjectName serverObjectName, IGlobeServer globeServer, string layerName, int layerID);
    }
}
