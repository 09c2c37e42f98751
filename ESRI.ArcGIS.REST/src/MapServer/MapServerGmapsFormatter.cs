using System.Web;
using System.Globalization;
using System.ServiceModel.Syndication;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Nas.REST;
using ESRI.ArcGIS.ADF.Nas.REST.MapServer;
using ESRI.ArcGIS.ADF.Nas.REST.CachedMapServer;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GlobeCore;

#if !ARCGIS_9_3
using ESRI.ArcGIS.ADF.CachedMapServer;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.Web.Display.Drawing;
using ESRI.ArcGIS.ADF.Web.Display.Renderer;
using ESRI.ArcGIS.ADF.MapServer.Serialization.Json;
using ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer;
using ESRI.ArcGIS.ADF.Web.DataSources.Graphics;
#else
#endif

namespace ESRI.ArcGIS.REST.MapServer
{
  internal class MapServerGmapsFormatter : JsApiFormatter
  {
    private MapServerRequestHandler handler;

    public MapServerGmapsFormatter(MapServerRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override string Title
    {
      get
      {
        return string.Format(GetString("Rest_ArcGISGmapsJsAPIMapService"), handler.MapServiceName);
      }
    }

    protected override void WriteHead()
    {
      base.WriteHead();

      EnvelopeN gi = handler.MapInfo.GeogInitialExtent;
      EnvelopeN gf = handler.MapInfo.GeogFullExtent;

      LODInfo lod = RestUtils.GetClosestLodInfo(handler.MapInfo.Extent, handler.MapInfo.TileCacheInfo);
      int zoom = lod == null ? 0 : lod.LevelID < 0 ? 0 : lod.LevelID;
      lod = RestUtils.GetClosestLodInfo(handler.MapInfo.InitialExtent, handler.MapInfo.TileCacheInfo);
      int minResolution = lod == null ? 0 : lod.LevelID > 2 ? lod.LevelID - 2 : 0;

      WriteLine(string.Format("<script type=\"text/javascript\" src=\"{0}&amp;key={1}\" language=\"javascript\"></script>", handler.RestAppConfig.RestConfig.JsApi.GMaps, handler.RestAppConfig.RestConfig.JsApi.GMapsKey));
      WriteLine(string.Format("<script type=\"text/javascript\" src=\"{0}\"></script>", handler.RestConfig.JsApi.GMapsExtender));
      WriteLine("<script type=\"text/javascript\">");
      WriteLine("var map;");
      WriteLine("var arcgisgmap;");
      WriteLine("function init() {");
      WriteLine("  map = new GMap2(document.getElementById(\"map\"));");
      WriteLine("  arcgisgmap = new esri.arcgis.gmaps.MapExtension(map);");
      WriteLine(string.Format("  new esri.arcgis.gmaps.TiledMapServiceLayer(\"{0}/{1}\", {{opacity: 0.7, minResolution:{2}, maxResolution: 19}}, addTiledMap);",
          handler.ServicesApplicationPath, WriteToken(handler.RawRestUriEncoded), minResolution));
      WriteLine("}");
      WriteLine("function addTiledMap(gTileLayer) {");
      WriteLine(string.Format(CultureInfo.InvariantCulture, "  var centerat = new GLatLng({0}, {1});", (gi.YMin + gi.YMax) / (double)2, (gi.XMin + gi.XMax) / (double)2));
      WriteLine("  var tilelayers = [G_SATELLITE_MAP.getTileLayers()[0], gTileLayer];");
      WriteLine(string.Format("  var gMapType = new GMapType(tilelayers, new GMercatorProjection(20), \"{0}\", {{errorMessage:\"{1}\"}});",
        GetString("Rest_GMapsMapType"), GetString("Rest_GMapsError")));
      WriteLine("  map.addMapType(gMapType);");
      WriteLine("  map.removeMapType(G_NORMAL_MAP);");
      WriteLine("  map.removeMapType(G_HYBRID_MAP);");
      WriteLine("  map.removeMapType(G_SATELLITE_MAP);");
      WriteLine("  map.addMapType(G_NORMAL_MAP);");
      WriteLine("  map.addControl(new GLargeMapControl());");
      WriteLine("  map.addControl(new GMapTypeControl());");
      WriteLine(string.Format("  map.setCenter(centerat, {0});", zoom));
      WriteLine("}");
      WriteLine("</script>");
    }

    protected override void WriteBodyStartTag()
    {
      WriteLine("<body onload=\"init();\">");
    }

    protected override void WriteBody()
    {
      WriteLine("<div id=\"map\" style=\"position:relative;width:800px;height:600px;border:1px solid #000;\"></div>");
    }

    protected override void WriteHelpSection()
    {
      WriteLine(string.Format(GetString("Rest_ArcGISGmapsJsAPILayerHelpLink"), handler.RestConfig.JsApi.ArcGISGMapsSDK));
    }
  }
}
