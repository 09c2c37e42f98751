/*
 * A JSON formatter for RasterFileRequestHandler whose response-writing override is empty, so it
 * writes no JSON body of its own.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Geometry;


namespace ESRI.ArcGIS.REST.ImageServer
{
    class RasterFileJsonFormatter : JsonFormatter
    {
        private RasterFileRequestHandler handler;

        public RasterFileJsonFormatter(RasterFileRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
        }
    }
}
