/*
 * Turns the outcome of a feature delete into a JSON reply. Init runs the delete on the handler
 * right after base setup, and WriteJsonResponse then reads the handler's errors and delete mode.
 * Any error becomes a bad-request exception. Otherwise a query-filter delete reports only success,
 * and a delete by key writes per-feature results.
 */
using System.Net;


namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class DeleteFeaturesJsonFormatter : JsonFormatter
    {
        DeleteFeaturesRequestHandler handler;

        public DeleteFeaturesJsonFormatter(DeleteFeaturesRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();
            // The delete runs here, before any output, so the handler's Errors and results are
            // filled when WriteJsonResponse runs.
            handler.ExecuteDelete();
        }

        protected override void WriteJsonResponse()
        {
            if (this.handler.Errors.Count > 0)
            {
                throw new RestException(GetString("Rest_CanNotDeleteFeatures"), null, HttpStatusCode.BadRequest);
            }

            using (JsonWriter w = GetJsonWriter())
            {
                w.StartObject();

                if (handler.DeleteType == DeleteFeaturesRequestHandler.FeatureServerDeleteType.byQueryFilter)
                {
                    w.WritePropertyIndented("success", true);
                }

                if ( handler.DeleteType == DeleteFeaturesRequestHandler.FeatureServerDeleteType.byPrimaryKey )
                {
                    AddFeaturesJsonFormatter.WriteEditResults(w, handler.deleteByIDResults, "deleteResults");
                }

                w.EndObject();
            }
        }
    }
}
