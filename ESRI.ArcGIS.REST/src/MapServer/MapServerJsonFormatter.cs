using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;
using System.Net;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapServerJsonFormatter : JsonFormatter
    {
        private MapServerRequestHandler handler;

        public MapServerJsonFormatter(MapServerRequestHandler handler)
            : base(handler)
        {
            JsonWriter.PrependString = CurrentVersionString;
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count > 0)
            {
                return;
            }

            using (JsonWriter json = GetJsonWriter())
            {
                try
                {
                    MapServiceInfo info = handler.MapServiceInfo;
                    MapInfo mapInfo = info.MapInfo;
                    json.StartObject();
                    json.WritePropertyIndented("serviceDescription", info.ServiceDescription);
                    json.AppendPropertyIndented("mapName", handler.MapName);
                    json.AppendPropertyIndented("description", mapInfo.Description);
                    json.AppendPropertyIndented("copyrightText", mapInfo.CopyrightText);
                    json.AppendMapLayerInfosProperty("layers", handler.LayerNodes);
                    json.AppendStandAloneTableInfosProperty("tables", handler.StandaloneTableInfos);
                    json.AppendSpatialReferenceProperty("spatialReference", mapInfo.SpatialReference);
                    json.AppendPropertyIndented("singleFusedMapCache", mapInfo.HasSingleFusedMapCache);
                    // singleFusedMapCache is written in every successful response, while tileInfo
                    // appears only when that flag is true.
                    if (mapInfo.HasSingleFusedMapCache) 
                    {
                        json.AppendTileCacheInfoProperty("tileInfo", mapInfo.TileCacheInfo, mapInfo.TileImageInfo);
                    }
                    json.AppendExtentProperty("initialExtent", mapInfo.InitialExtent);
                    json.AppendExtentProperty("fullExtent", mapInfo.FullExtent);

                    // timeInfo is omitted when the map has no full time extent.
                    if (mapInfo.MapServerInfo.FullTimeExtent != null)
                    {
                        json.AppendTimeExtentProperty("timeInfo", mapInfo.MapServerInfo.FullTimeExtent);
                    }

                    json.AppendPropertyIndented("units", mapInfo.Units);
                    // Image formats come from handler.MapInfo rather than from the local mapInfo
                    // taken from the service info.
                    json.AppendPropertyIndented("supportedImageFormatTypes", handler.MapInfo.ImageFormats);
                    json.AppendPropertySetProperty("documentInfo", info.DocumentInfo);
                    json.AppendPropertyIndented("capabilities", info.CapabilitiesString );
                    json.EndObjectIndented();
                }
                catch
                {
                    // A bare catch maps every failure here to a 404 that names the service and
                    // MapServer.
                    string msg = string.Format(
                        GetString("Rest_ServiceNotAvailable"),
                        handler.MapServiceName, "MapServer"
                    );
                    throw new RestException(msg, null, HttpStatusCode.NotFound);
                }
            }
        }
    }
}
