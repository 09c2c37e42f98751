/*
 * Writes the simplify operation's result as JSON. When the handler collected no errors, it emits
 * an object holding a geometries array; otherwise it raises the first error as an HTTP 500
 * RestException.
 */
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.DataSources.AGS;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    internal class SimplifyGeometryJsonFormatter : JsonFormatter
    {
        private SimplifyGeometryRequestHandler handler;

        public SimplifyGeometryJsonFormatter(SimplifyGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                Geometry[] simplifiedGeom = handler.OutGeometry;
                using (JsonWriter w = GetJsonWriter())
                {
                    w.StartObjectIndented();
                    // A null result still produces an empty JSON object rather than an error.
                    if (simplifiedGeom != null)
                    {
                        w.WriteGeometryArrayProperty("geometries", handler.OutGeometry, handler.GeometryType, true);
                    }
                    w.EndObjectIndented();
                }
            }
            else  // fault
            {
                // Only the first collected error is reported; any further entries in Errors are
                // not included.
                throw new RestException(handler.Errors[0], null, System.Net.HttpStatusCode.InternalServerError);
            }         
        }
    }
}
