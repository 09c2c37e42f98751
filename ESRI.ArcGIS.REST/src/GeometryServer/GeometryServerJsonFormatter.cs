/*
 * Writes the JSON responses of the geometry service: its service description, the lengths computed
 * for a request, and trimmed or extended geometries. Each formatter keeps the typed handler given
 * to its constructor, reads values from it, and writes one JSON object through the writer from
 * GetJsonWriter. The two operation formatters check the handler's Errors first and write nothing
 * when any are present.
 */
using System.Net;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    internal class GeometryServerJsonFormatter : JsonFormatter
    {
        /// <summary>
        /// Kept with its specific type so members such as ServiceDescription can be read without
        /// casting.
        /// </summary>
        private GeometryServerRequestHandler handler;

        public GeometryServerJsonFormatter(GeometryServerRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            using (JsonWriter output = GetJsonWriter())
            {
                output.StartObject();
                // The service description is the only property of the written object.
                output.WritePropertyIndented("serviceDescription", handler.ServiceDescription);
                output.EndObjectIndented();
            }
        }
    }

    internal class LengthsGeometryJsonFormatter : JsonFormatter
    {
        private LengthsGeometryRequestHandler handler;

        public LengthsGeometryJsonFormatter(LengthsGeometryRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Any handler error becomes a 500 carrying only the first error. With no errors and null
        /// results, an empty object is written.
        /// </summary>
        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                // Read once into a local so the null check and the write see the same array.
                double[] results = handler.Results;

                using (JsonWriter output = GetJsonWriter())
                {
                    output.StartObjectIndented();
                    if (results != null)
                        output.WriteArrayProperty("lengths", results, false);
                    output.EndObjectIndented();
                }
            }
            else
                throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
        }
    }

    internal class TrimExtendGeometryJsonFormatter : JsonFormatter
    {
        private TrimExtendGeometryRequestHandler handler;

        public TrimExtendGeometryJsonFormatter(TrimExtendGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// All result geometries are written as polylines; the error handling follows the lengths
        /// formatter.
        /// </summary>
        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                Geometry[] results = handler.Results;

                using (JsonWriter output = GetJsonWriter())
                {
                    output.StartObjectIndented();
                    if (results != null)
                        output.WriteGeometryArrayProperty("geometries", results, esriGeometryType.esriGeometryPolyline, false);
                    output.EndObjectIndented();
                }
            }
            else
                throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
        }
    }
}
