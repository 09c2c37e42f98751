/*
 * Produces the JSON response for an attachment delete request. Init runs the delete only when the
 * handler allows it and the request is not a GET. WriteJsonResponse then either turns any recorded
 * error into a 400 or writes the handler's delete results as one object. Init has to run first,
 * because it fills the errors and results that WriteJsonResponse reads.
 */
using System.Net;

using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.REST;
using ESRI.ArcGIS.REST.FeatureServer;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class DeleteAttachmentsJsonFormatter : JsonFormatter
    {
        private DeleteAttachmentsRequestHandler handler;

        public DeleteAttachmentsJsonFormatter(DeleteAttachmentsRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();
            if (handler.CanExecute())
            {
                if (handler.Context.Request.HttpMethod == "GET")
                {
                    // The GET rejection is recorded, not thrown, so it reaches the client as the
                    // generic 400 that WriteJsonResponse raises.
                    handler.Errors.Add("'GET' method not supported.");
                    return;
                }

                handler.ExecuteRequest();
            }
        }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count > 0)
            {
                throw new RestException(
                     GetString("Rest_CanNotDeleteAttachments"), null, HttpStatusCode.BadRequest);
            }
            else
            {
                using (JsonWriter json = GetJsonWriter())
                {
                    json.StartObject();
                    // The delete results are written under the key deleteAttachmentResults by the
                    // shared edit-results writer.
                    AddFeaturesJsonFormatter.WriteEditResults(
                        json, handler.deleteAttachmentResults, "deleteAttachmentResults");                   
                    json.EndObject();
                }
            }
        }
    }
}
