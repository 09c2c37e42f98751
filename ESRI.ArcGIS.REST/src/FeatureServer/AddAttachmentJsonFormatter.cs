/*
 * Runs an add-attachment request during Init and writes its edit result as JSON. A RestException
 * thrown while executing is stored in a field instead of leaving Init, and WriteJsonResponse
 * rethrows it later, so Init must run first.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class AddAttachmentJsonFormatter : JsonFormatter
    {
        private AddAttachmentRequestHandler handler;
        private RestException restException;

        public AddAttachmentJsonFormatter(AddAttachmentRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();
            try
            {
                if (handler.CanExecute())
                {
                    handler.ExecuteRequest();
                }
            }
            catch (RestException ex)
            {
                restException = ex;
            }
        }

        protected override void WriteJsonResponse()
        {
            // When the handler already holds errors, the stored exception is rethrown as is; with
            // no stored exception, nothing is written.
            if (handler.Errors.Count > 0)
            {
                if (restException != null) { throw restException; }
                return;
            }

            if (restException != null)
            {
                // Otherwise the exception's message is recorded in Errors before it is rethrown,
                // so both paths leave at least one error recorded.
                handler.Errors.Add(restException.Message);
                throw restException;
            }

            using (JsonWriter jsonWriter = GetJsonWriter())
            {
                jsonWriter.StartObject();
                AddFeaturesJsonFormatter.WriteEditResults(jsonWriter, handler.addAttachmentResults, "addAttachmentResult", false);
                jsonWriter.EndObject();
            }
        }
    }
}
