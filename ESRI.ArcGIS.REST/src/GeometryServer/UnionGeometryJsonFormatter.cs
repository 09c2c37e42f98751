/*
 * Writes the handler's single result geometry as a JSON object. If the handler has any errors, it
 * throws an InternalServerError RestException carrying the first error message instead.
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
using ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.Web.Display.Symbol;
using ESRI.ArcGIS.ADF.Web.Display.Drawing;
using ESRI.ArcGIS.ADF.Web.Display.Renderer;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.UI.WebControls;
using ESRI.ArcGIS.ADF.Web.Common.Utility;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GlobeCore;
using ESRI.ArcGIS.ADF.MapServer.Serialization.Json;

namespace ESRI.ArcGIS.REST.GeometryServer
{
  internal class UnionGeometryJsonFormatter : JsonFormatter
  {
    private UnionGeometryRequestHandler handler;

    public UnionGeometryJsonFormatter(UnionGeometryRequestHandler handler) : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteJsonResponse()
    {
      if (handler.Errors.Count == 0)
      {
        ESRI.ArcGIS.ADF.ArcGISServer.Geometry geom = handler.Result;
        using (var json = GetJsonWriter())
        {
          json.StartObjectIndented();
          // A null result still produces an empty object {} rather than an error.
          if (geom != null)
            json.WriteGeometry("geometry", geom, false, true);

          json.EndObjectIndented();
        }
      }
      else
      {
        // Only Errors[0] is reported, and any further messages are dropped.
        throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
      }
    }
  }
}
