/*
 * Serializes the Reshape result. With no errors, the handler's single Result geometry is written
 * under "geometry", and a null result yields an empty object. Otherwise the first recorded error
 * is thrown as an HTTP 500 RestException.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Net;

namespace ESRI.ArcGIS.REST.GeometryServer
{
  class ReshapeGeometryJsonFormatter : JsonFormatter
  {
    private ReshapeGeometryRequestHandler handler;

    public ReshapeGeometryJsonFormatter(ReshapeGeometryRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteJsonResponse()
    {
      if (handler.Errors.Count == 0)
      {
        ESRI.ArcGIS.ADF.ArcGISServer.Geometry geometry = handler.Result;

        using (JsonWriter json = GetJsonWriter())
        {
          json.StartObjectIndented();
          if (geometry != null)
              json.WriteGeometry("geometry", geometry, false, true);
          json.EndObjectIndented();
        }
      }
      else
      {
        // Any further errors after the first are not reported.
        throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
      }
    }
  }
}
