namespace ESRI.ArcGIS.REST.GeometryServer
{
    /// <summary>
    /// Writes relation results as JSON. Any parameter error is reported as a 500 with the first
    /// message.
    /// </summary>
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
            if (handler.Errors.Count == 0)
            {
                using (JsonWriter json = GetJsonWriter())
                {
                    // Reading OutRelation triggers the server call here, after the error check.
                    json.WriteRelationResults(handler.OutRelation);
                }
            }
            else
            {
                throw new RestException(handler.Errors[0], null, System.Net.HttpStatusCode.InternalServerError);
            }
        }
    }
}
