/*
 * Writes densify results as a JSON object with a "geometries" property. When the handler has a
 * geometry type, the geometries are written with that type; otherwise they are written as extents.
 * Any recorded error turns the response into an InternalServerError RestException that carries the
 * first error.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System.Net;

    internal class DensifyGeometryJsonFormatter : JsonFormatter
    {
        private DensifyGeometryRequestHandler handler;

        public DensifyGeometryJsonFormatter(DensifyGeometryRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                // Reading Results runs the proxy's Densify on first access and keeps the output in
                // the handler, so later reads reuse it.
                ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] geometries = handler.Results;
                using (JsonWriter json = GetJsonWriter())
                {
                    json.StartObjectIndented();

                    // If there is no result, the response is just "{}".
                    if (geometries != null)
                    {
                        if (handler.GeometryType != null)
                            json.WriteGeometryArrayProperty("geometries", geometries, handler.GeometryType.Value, true);
                        else // no geometry type: extents, as project writes them
                            json.WriteExtentArrayProperty("geometries", geometries);
                    }

                    json.EndObjectIndented();
                }
            }
            else
            {
                // Only the first entry of Errors is used as the message.
                throw new RestException(handler.Errors[0], null, System.Net.HttpStatusCode.InternalServerError);
            }
        }
    }
}
