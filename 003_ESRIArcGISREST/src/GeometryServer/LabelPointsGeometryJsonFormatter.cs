namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System.Net;

    /// <summary>
    /// Writes label point results as JSON. It reports only the first recorded error, as a 500.
    /// </summary>
    internal class LabelPointsGeometryJsonFormatter : JsonFormatter
    {
        private LabelPointsGeometryRequestHandler handler;

        public LabelPointsGeometryJsonFormatter(LabelPointsGeometryRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        
        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count == 0)
            {
                using (JsonWriter json = GetJsonWriter())
                {
                    // Reading OutLabelPoints is what runs the operation. Errors it adds at that
                    // point are not checked again before writing.
                    json.WriteLabelPointsResults(handler.OutLabelPoints);
                }
            }
            else
            {
                throw new RestException(handler.Errors[0], null, System.Net.HttpStatusCode.InternalServerError);
            }
        }
    }
}
