// Stand-in for the globe COM types (ESRI.ArcGIS.GlobeCore): the globe server and its layers.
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

    /// <summary>
    /// A layer of a globe service: the service's name as its data source and the layer's name.
    /// </summary>
    [Serializable]
    public class GlobeServerLayer : IGlobeServerLayer, ESRI.ArcGIS.Carto.ILayer, ESRI.ArcGIS.Carto.IDataLayer
    {
        public ESRI.ArcGIS.esriSystem.IName DataSourceName { get; set; }

        public string Name { get; set; }

        public void ServerConnect(IAGSServerObjectName serverObjectName, IGlobeServer globeServer, string layerName, int layerID)
        {
            DataSourceName = serverObjectName as ESRI.ArcGIS.esriSystem.IName;
            Name = layerName;
        }
    }
}
