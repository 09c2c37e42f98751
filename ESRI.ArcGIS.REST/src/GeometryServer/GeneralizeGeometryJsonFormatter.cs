/*
 * Writes the JSON reply to a generalize request as an indented object with a "geometries" array,
 * or throws a RestException carrying the handler's first error.
 */
using System.Net;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    class GeneralizeGeometryJsonFormatter : JsonFormatter
    {
        private GeneralizeGeometryRequestHandler handler;

        public GeneralizeGeometryJsonFormatter(GeneralizeGeometryRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {

            //write the json response
            if (handler.Errors.Count == 0)
            {
                // Reading Results is what calls the geometry service. A failure during this call
                // adds to Errors after the check above, leaves results null, and produces an empty
                // object.
                Geometry[] results = handler.Results;
                using (JsonWriter json = GetJsonWriter())
                {
                    json.StartObjectIndented();
                    if (results != null)
                    {
                        // When the handler parsed no geometry type, the results are written as
                        // extents.
                        if (handler.GeometryType != null)
                            json.WriteGeometryArrayProperty("geometries", results, handler.GeometryType.Value, true);
                        else // no geometry type: extents, as project writes them
                            json.WriteExtentArrayProperty("geometries", results);

                    }
                    json.EndObjectIndented();
                }
            }
            else
            {
                // Only the first recorded error is reported, always with status 500.
                throw new RestException(handler.Errors[0], null, HttpStatusCode.InternalServerError);
            }
        }
    }
}
