using System.Net;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    class ProjectGeometryJsonFormatter : JsonFormatter
    {
        private ProjectGeometryRequestHandler handler;

        public ProjectGeometryJsonFormatter(ProjectGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Writes the projected geometries. A handler error becomes an HTTP 500 carrying the first
        /// error message.
        /// </summary>
        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                // project throws an exception on error, so we should always have a 
                // populuated handler.OutGeometry array.
                Geometry[] outGeometries = handler.OutGeometry;

                // we need to differentiate whether they are extents or geometries so hitting result[0] is not specific enough.
                // Instead we look at the handler.GeometryType
                using (JsonWriter json = GetJsonWriter())
                {
                    json.StartObjectIndented();

                    // If there is no output, the result is an empty object rather than an empty
                    // array.
                    if (outGeometries != null)
                    {
                        if (handler.GeometryType != null)
                        {
                            // use the geometry type method to write the object geometry
                            // to write a polygon ring so we specify whether to close rings
                            json.WriteGeometryArrayProperty("geometries", handler.OutGeometry, handler.GeometryType.Value, true);
                        }
                        else
                        {
                            // geometry type is not defined as an input param, assume extents
                            json.WriteExtentArrayProperty("geometries", outGeometries);
                        }
                    }
                    json.EndObjectIndented();
                }
            }
            else
            {
                // return a web exception with the first message
                throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
            }

        }
    }
}
