/*
 * Writes a map service legend as JSON: a layers array with one object per legend info. Each object
 * gives the layer id and name, the type and scale range from the matching layer info, and a legend
 * array of symbol classes. All non-null classes from all of a layer's legend groups are flattened
 * into that one array, each with its label, symbol URL, image bytes as Base64 and a fixed PNG
 * content type. Recorded errors or a null legend end in a 400 instead.
 */
using System;
using System.Net;

using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;

using ESRI.ArcGIS.REST.MapServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    class MapLegendJsonFormatter : JsonFormatter
    {
        MapLegendRequestHandler handler;

        public MapLegendJsonFormatter(MapLegendRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count > 0 || handler.MapInfo.LegendInfo == null)
            {
                throw new RestException((string)handler.Errors[0], null, HttpStatusCode.BadRequest);
            }

            MapServerLegendInfo[] mapLegendInfos = this.handler.MapInfo.LegendInfo;

            using (JsonWriter json = GetJsonWriter())
            {
                json.StartObject();               
                json.StartPropertyIndented("layers");
                json.StartArray();

                // The first layer object is opened with StartObjectIndented and each later one
                // with StartAppendObjectIndented.
                bool startArray = true;
                for (int i = 0; i < mapLegendInfos.Length; i++)
                {
                    if (startArray)
                    {
                        json.StartObjectIndented();
                        startArray = false;
                    }
                    else
                    {
                        json.StartAppendObjectIndented();
                    }

                    json.WritePropertyIndented("layerId", mapLegendInfos[i].LayerID);
                    json.AppendPropertyIndented("layerName", mapLegendInfos[i].Name);

                    // The type and the min and max scales come from the layer info found by
                    // matching the legend's LayerID, not from the legend entry itself.
                    MapLayerInfo mapLayerInfo = RestUtils.GetLayerInfoById(this.handler.MapLayerInfos, mapLegendInfos[i].LayerID);

                    json.AppendPropertyIndented("layerType", mapLayerInfo.LayerType);
                    json.AppendPropertyIndented("minScale", mapLayerInfo.MinScale);
                    json.AppendPropertyIndented("maxScale", mapLayerInfo.MaxScale);

                    json.StartAppendPropertyIndented("legend");
                    json.StartArray();

                    // This flag is reset for each layer, so every layer's legend array opens its
                    // first class with StartObjectIndented. For example, groups holding 0, 2 and 1
                    // non-null classes give one legend array of three entries.
                    bool startLegendArray = true;
                    foreach (MapServerLegendGroup legendGroup in mapLegendInfos[i].LegendGroups)
                    {
                        // Groups with a null class array, and null classes within a group, are
                        // skipped without changing which class counts as first.
                        if (legendGroup.LegendClasses != null)
                        {
                            for (int j = 0; j < legendGroup.LegendClasses.Length; j++)
                            {
                                MapServerLegendClass legendClass = legendGroup.LegendClasses[j];

                                if (legendClass != null)
                                {
                                    if (startLegendArray)
                                    {
                                        json.StartObjectIndented();
                                        startLegendArray = false;
                                    }
                                    else
                                    {
                                        json.StartAppendObjectIndented();
                                    }

                                    json.WritePropertyIndented("label", legendClass.Label);
                                    json.AppendPropertyIndented("url", legendClass.SymbolImage.ImageURL);
                                    // Convert the array of bytes into a Base64 encoded string
                                    string base64ImageData = Convert.ToBase64String(legendClass.SymbolImage.ImageData);
                                    json.AppendPropertyIndented("imageData", base64ImageData);
                                    json.AppendPropertyIndented("contentType", "image/png");

                                    json.EndObjectIndented();
                                }
                            }
                        }
                    }

                    // Closes this layer's legend array, then the layer object.
                    json.EndArrayIndented();
                    json.EndObjectIndented();
                }

                json.EndArray();
                json.EndObjectIndented();
            }
        }
    }
}
