/*
 * Writes the Offset operation's result as JSON. With no errors, it reads the handler's Results and
 * writes them under a "geometries" property, either as typed geometries or as extents. Otherwise
 * it throws the first error as an HTTP 500 RestException.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Net;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.REST.GeometryServer
{
  class OffsetGeometryJsonFormatter : JsonFormatter
  {
    private OffsetGeometryRequestHandler handler;

    public OffsetGeometryJsonFormatter(OffsetGeometryRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteJsonResponse()
    {
      if (handler.Errors.Count == 0)
      {
        ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] geometries = handler.Results;

        using (JsonWriter json = GetJsonWriter())
        {
          json.StartObjectIndented();
          // If Results is null, the output is just an empty JSON object.
          if (geometries != null)
          {
            if (handler.GeometryType != null)
              json.WriteGeometryArrayProperty("geometries", geometries, handler.GeometryType.Value /* esriGeometryType */, true);
            else // no geometry type: extents, as project writes them
              json.WriteExtentArrayProperty("geometries", geometries);
          }
          json.EndObjectIndented();
        }
      }
      else
      {
        // When there are several errors, only the first one is reported.
        throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
      }
    }

  }
}
