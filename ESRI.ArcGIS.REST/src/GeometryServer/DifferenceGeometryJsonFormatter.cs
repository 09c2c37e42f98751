/*
 * Writes the difference operation's result geometries as an indented JSON object, or throws a 500
 * error if the handler recorded any errors. The formatter reads Errors, Results and GeometryType
 * from its typed handler, and reads Results only after finding no errors.
 */
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.DataSources.AGS;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    internal class DifferenceGeometryJsonFormatter : JsonFormatter
    {
        /// <summary>
        /// Typed copy of the handler passed to the base constructor, giving access to the
        /// difference-specific Results and GeometryType.
        /// </summary>
        private DifferenceGeometryRequestHandler handler;

        public DifferenceGeometryJsonFormatter(DifferenceGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            // Only the first recorded error is reported, as a 500 error.
            if (handler.Errors.Count == 0)
            {
                Geometry[] geom = handler.Results;
                using (JsonWriter w = GetJsonWriter())
                {
                    w.StartObjectIndented();
                    // Null results still produce an empty JSON object rather than an error.
                    if (geom != null)
                    {
                        // GeometryType is nullable, and its Value is read only when it is set.
                        if (handler.GeometryType != null)
                            w.WriteGeometryArrayProperty("geometries", geom, handler.GeometryType.Value, true);
                        else // no geometry type: extents, as project writes them
                            w.WriteExtentArrayProperty("geometries", geom);
                    }
                    w.EndObjectIndented();
                }
            }
            else  // fault
            {
                throw new RestException(handler.Errors[0], null, System.Net.HttpStatusCode.InternalServerError);
            }
        }        
    }
}
