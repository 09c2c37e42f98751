/*
 * Writes the handler's convex hull result as an indented JSON object with a "geometry" member. If
 * the handler recorded any errors, it throws the first one as a 500 RestException instead of
 * writing output.
 */
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Net;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
  /// <summary>
  /// JSON formatter for the convex hull of the specified geometries
  /// </summary>
  internal class ConvexHullGeometryJsonFormatter : JsonFormatter
  {
    private ConvexHullGeometryRequestHandler handler;

    public ConvexHullGeometryJsonFormatter(ConvexHullGeometryRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteJsonResponse()
    {
      if (handler.Errors.Count == 0)
      {
        Geometry result = handler.Result;
        using (JsonWriter jsonWriter = GetJsonWriter())
        {
          jsonWriter.StartObjectIndented();
          // A null result still gives an empty object rather than an error.
          if (result != null)
          {
            jsonWriter.WriteGeometry("geometry", result, false, true);
          }          
          jsonWriter.EndObjectIndented();
        }
      }
      else
      {
        // Only the first recorded error is reported; any others are dropped.
        throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
      }
    }
  }
}
