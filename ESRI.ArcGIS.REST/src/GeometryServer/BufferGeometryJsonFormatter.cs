/*
 * Writes the buffer output as a JSON object whose "geometries" property is always typed as
 * polygons. If the handler has recorded any error, nothing is written and an InternalServerError
 * RestException carrying the first error is thrown instead.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System.Net;

    internal class BufferGeometryJsonFormatter : JsonFormatter
    {
        private BufferGeometryRequestHandler handler;

        public BufferGeometryJsonFormatter(BufferGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        
        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] geometries = handler.OutGeometry;
                using (JsonWriter json = GetJsonWriter())
                {
                    json.StartObjectIndented();

                    // A null result still produces a valid, empty object "{}".
                    if (geometries != null)
                    {
                        json.WriteGeometryArrayProperty("geometries", handler.OutGeometry, esriGeometryType.esriGeometryPolygon, false);
                    }

                    json.EndObjectIndented();
                }
            }
            else
            {
                // Only the first recorded error reaches the exception message.
                throw new RestException(handler.Errors[0], null, System.Net.HttpStatusCode.InternalServerError);
            }
        }
    }
}
