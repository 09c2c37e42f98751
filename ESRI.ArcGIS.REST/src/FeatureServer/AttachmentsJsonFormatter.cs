/*
 * Lists a feature's attachments as JSON. Init runs the handler's request, and WriteJsonResponse
 * writes an "attachmentInfos" array with the id, contentType, size and name of each entry in
 * handler.attInfos. Any handler error, or a null list, is reported as a 400 feature-not-found
 * error.
 */
using System.Net;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class AttachmentsJsonFormatter : JsonFormatter
    {
        private AttachmentsRequestHandler handler;

        #region constructor

        public AttachmentsJsonFormatter(AttachmentsRequestHandler handler) : base(handler) { this.handler = handler; }

        #endregion

        public override void Init()
        {
            base.Init();
            handler.ExecuteRequest();
        }

        protected override void WriteJsonResponse()
        {
            if (handler.Errors.Count > 0 || handler.attInfos == null)
            {
                throw new RestException(GetString("Rest_CanNotFindFeature"), null, HttpStatusCode.BadRequest);
            }

            using (JsonWriter jsonWriter = GetJsonWriter())
            {
                jsonWriter.StartObject();
                jsonWriter.StartPropertyIndented("attachmentInfos");

                // firstBracket picks StartObjectIndented for the first element and
                // StartAppendObjectIndented for each later one. An empty list produces an empty
                // array.
                bool firstBracket = true;
                jsonWriter.StartArray();
                foreach (AttachmentInfo attInfo in handler.attInfos)
                {
                    if (firstBracket)
                    { jsonWriter.StartObjectIndented(); }
                    else
                    { jsonWriter.StartAppendObjectIndented(); }
                    firstBracket = false;

                    // Inside each object the first property uses WriteProperty and the rest
                    // AppendProperty, the same first-versus-later pattern as the array elements.
                    jsonWriter.WritePropertyIndented("id", attInfo.AttachmentID);
                    jsonWriter.AppendPropertyIndented("contentType", attInfo.ContentType);
                    jsonWriter.AppendPropertyIndented("size", attInfo.Size);
                    jsonWriter.AppendPropertyIndented("name", attInfo.Name);

                    jsonWriter.EndObjectIndented();
                }

                jsonWriter.EndArrayIndented();
                jsonWriter.EndObjectIndented();
            }
        }

    }
}
