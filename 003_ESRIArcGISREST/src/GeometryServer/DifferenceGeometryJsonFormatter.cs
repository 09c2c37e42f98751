using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.DataSources.AGS;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    internal class DifferenceGeometryJsonFormatter : JsonFormatter
    {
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
                    if (geom != null)
                    {
                        // Reads GeometryType.Value, so a null geometry type throws here whenever
                        // results exist.
                        w.WriteGeometryArrayProperty("geometries", geom, handler.GeometryType.Value, true);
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
