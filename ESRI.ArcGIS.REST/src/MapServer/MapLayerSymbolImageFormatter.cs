using System;
using System.Web;
using System.ServiceModel.Syndication;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Nas.REST;
using ESRI.ArcGIS.ADF.Nas.REST.GeocodeServer;
using ESRI.ArcGIS.ADF.Nas.REST.MapServer;
using ESRI.ArcGIS.ADF.Nas.REST.CachedMapServer;
using ESRI.ArcGIS.ADF.Web.Geometry;
using ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GlobeCore;

#if !ARCGIS_9_3
using ESRI.ArcGIS.ADF.CachedMapServer;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.MapServer.Serialization.Json;
using ESRI.ArcGIS.ADF.Web.DataSources.Graphics;
using ESRI.ArcGIS.ADF.Web.Display.Symbol;
using ESRI.ArcGIS.ADF.Web.Display.Drawing;
using ESRI.ArcGIS.ADF.Web.Display.Renderer;
#else
using ESRI.ArcGIS.ADF.Web.DataSources.Graphics;
using ESRI.ArcGIS.ADF.Web.Display.Symbol;
using ESRI.ArcGIS.ADF.Web.Display.Drawing;
using ESRI.ArcGIS.ADF.ArcMap.Serialization;
using ESRI.ArcGIS.ADF.MapServer.Serialization.Json;
using ESRI.ArcGIS.ADF.Web.Display.Renderer;
#endif

namespace ESRI.ArcGIS.REST.MapServer
{
  internal class MapLayerSymbolImageFormatter : ResponseFormatter
  {
    private MapLayerSymbolImagesRequestHandler handler;

    public MapLayerSymbolImageFormatter(MapLayerSymbolImagesRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }
   
    protected override void WriteResponse()
    {
      if (handler.Errors.Count > 0)
      {
        handler.Context.Response.Clear();
        handler.Context.Response.StatusCode = 404;
        handler.Context.Response.StatusDescription = handler.Errors[0];
        return;
      }

      Context.Response.AddHeader("Cache-Control", "max-age=2147483647");
      Context.Response.AddHeader("Content-Type", "image/png");
      Context.Response.OutputStream.Write(handler.ImageData, 0, handler.ImageData.Length);
    }
  }
}
