/*
 * Writes a mobile service's description as JSON: service description, map name, map description,
 * layers as id and name pairs, spatial reference, initial and full extents, and units. Nothing is
 * written when the handler already has errors. Any exception while reading the service info or
 * writing becomes a NotFound RestException naming the service as a MobileServer. This includes a
 * null map info or an extent that is not an EnvelopeN.
 */
using System.Web;
using System.Web.Script.Serialization;
using System.ServiceModel.Syndication;
using System.Net;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Nas.REST;
using ESRI.ArcGIS.ADF.Nas.REST.MapServer;
using ESRI.ArcGIS.ADF.Nas.REST.CachedMapServer;
using ESRI.ArcGIS.ADF.Nas.REST.MobileServer;
using ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.Web.Display.Symbol;
using ESRI.ArcGIS.ADF.Web.Display.Drawing;
using ESRI.ArcGIS.ADF.Web.Display.Renderer;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.UI.WebControls;
using ESRI.ArcGIS.ADF.Web.Common.Utility;
using ESRI.ArcGIS.ADF.Nas.REST.GPServer;

using ESRI.ArcGIS.ADF.MapServer.Serialization.Json;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GlobeCore;


namespace ESRI.ArcGIS.REST.MobileServer
{
  internal class MobileServerJsonFormatter : JsonFormatter
  {
     private MobileServerRequestHandler handler;

    public MobileServerJsonFormatter(MobileServerRequestHandler handler) : base( handler)
    {
      this.handler = handler;
    }

    protected override void WriteJsonResponse()
    {
      // Returns silently, writing no JSON and raising no exception.
      if (handler.Errors.Count > 0)
        return;

      using (var json = GetJsonWriter())
      {
        try
        {
          MobileServiceInfo serviceInfo = handler.ServiceInfo;
          MobileMapInfo mapInfo = serviceInfo.MapInfo;

          json.StartObject();

          json.WritePropertyIndented("serviceDescription", serviceInfo.ServiceDescription);
          json.AppendPropertyIndented("mapName", handler.MapName);
          json.AppendPropertyIndented("description", mapInfo.Description);
          WriteLayers(json, mapInfo.MobileLayerInfos, "layers");
          json.AppendSpatialReferenceProperty("spatialReference", mapInfo.SpatialReference);
          // The initial extent comes from mapInfo.Extent, and both extents must cast to EnvelopeN.
          json.AppendExtentProperty("initialExtent", (EnvelopeN)mapInfo.Extent);
          json.AppendExtentProperty("fullExtent", (EnvelopeN)mapInfo.FullExtent);
          json.AppendPropertyIndented("units", mapInfo.Units);

          json.EndObjectIndented();
        }
        catch
        {
          string Error = string.Format(GetString("Rest_ServiceNotAvailable"), handler.ServiceName, "MobileServer");
          throw new RestException(Error, null, HttpStatusCode.NotFound);
        }
      }
    }

    /// <summary>
    /// Writes the named property as an array with one object per layer. The first flag chooses
    /// StartObjectIndented for the first element and StartAppendObjectIndented for each later one,
    /// so three layers give one Start call followed by two StartAppend calls.
    /// </summary>
    private void WriteLayers(JsonWriter json, MobileLayerInfo[] layers, string arrayPropertyName)
    {
      json.StartAppendPropertyIndented(arrayPropertyName);
      bool first = true;

      json.StartArray();

      // A null layers array throws here, which WriteJsonResponse turns into the NotFound error. An
      // empty array produces an empty JSON array.
      foreach (MobileLayerInfo layer in layers)
      {
        if (first)
        {
          json.StartObjectIndented( );
          first = false;
        }
        else
        {
          json.StartAppendObjectIndented();
        }

        json.WritePropertyIndented("id", layer.LayerID);
        json.AppendPropertyIndented("name", layer.Name);

        json.EndObjectIndented();
      }

      json.EndArrayIndented();
    }
  }
}
