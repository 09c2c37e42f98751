/*
 * Writes relation results as JSON, writes an empty object when there are none, and throws an
 * InternalServerError RestException with the first recorded error if any exist.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    internal class RelationGeometryJsonFormatter : JsonFormatter
    {
        private RelationGeometryRequestHandler handler;

        public RelationGeometryJsonFormatter(RelationGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            // Reading OutRelation runs the operation: an error it records is reported, no result writes {}.
            ESRI.ArcGIS.ADF.ArcGISServer.RelationResult[] results = handler.Errors.Count == 0 ? handler.OutRelation : null;
            // Errors is checked again after the read above, so an error raised while the relation
            // was being computed is reported.
            if (handler.Errors.Count == 0)
            {
                using (JsonWriter json = GetJsonWriter())
                {
                    // WriteRelationResults writes the whole JSON document.
                    if (results != null)
                        json.WriteRelationResults(results);
                    else
                    {
                        // With no results, the response is still valid JSON, "{}".
                        json.StartObjectIndented();
                        json.EndObjectIndented();
                    }
                }
            }
            else
            {
                // Only the first error reaches the message.
                throw new RestException(handler.Errors[0], null, System.Net.HttpStatusCode.InternalServerError);
            }
        }
    }
}
