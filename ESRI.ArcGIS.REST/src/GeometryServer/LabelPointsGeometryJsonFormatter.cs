/*
 * Writes the label-point results as JSON, writes an empty object when there are none, and throws
 * an InternalServerError RestException with the first recorded error if any exist.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System.Net;

    internal class LabelPointsGeometryJsonFormatter : JsonFormatter
    {
        private LabelPointsGeometryRequestHandler handler;

        public LabelPointsGeometryJsonFormatter(LabelPointsGeometryRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        
        protected override void WriteJsonResponse()
        {
            // Reading OutLabelPoints runs the operation: an error it records is reported, no result writes {}.
            Point[] results = handler.Errors.Count == 0 ? handler.OutLabelPoints : null;
            // Errors is checked again after the read above, so an error added while the label
            // points were being computed is also reported.
            if (handler.Errors.Count == 0)
            {
                using (JsonWriter json = GetJsonWriter())
                {
                    // WriteLabelPointsResults writes the whole JSON document itself.
                    if (results != null)
                        json.WriteLabelPointsResults(results);
                    else
                    {
                        // With no results, the response is still a valid empty object.
                        json.StartObjectIndented();
                        json.EndObjectIndented();
                    }
                }
            }
            else
            {
                // The status is 500 whether the error came from a parameter or from the operation.
                throw new RestException(handler.Errors[0], null, System.Net.HttpStatusCode.InternalServerError);
            }
        }
    }
}
