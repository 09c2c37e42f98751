/*
 * Writes a feature's attachment list as JSON: an attachmentInfos array of objects, each with id,
 * contentType, size and name. The handler's request runs in Init, so its errors and attachment
 * list are ready by the time the response is written.
 */
using System.Net;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapAttachmentsJsonFormatter : JsonFormatter
    {
        MapAttachmentsRequestHandler handler;

        public MapAttachmentsJsonFormatter(MapAttachmentsRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();
            handler.ExecuteRequest();
        }

        protected override void WriteJsonResponse()
        {
            // Errors or a missing list both become a 400 feature-not-found response, while an
            // empty list produces an empty array.
            if (handler.Errors.Count > 0 || handler.attInfos == null)
            {
                throw new RestException(GetString("Rest_CanNotFindFeature"), null, HttpStatusCode.BadRequest);
            }

            using (JsonWriter writer = GetJsonWriter())
            {
                writer.StartObject();

                writer.StartPropertyIndented("attachmentInfos");

                // The flag separates the first element, opened with StartObjectIndented, from
                // later ones opened with StartAppendObjectIndented. Inside each object, id is
                // written first and the remaining properties are appended.
                bool firstAttachment = true;
                writer.StartArray();
                foreach (AttachmentInfo attInfo in handler.attInfos)
                {
                    if (firstAttachment)
                    {
                        writer.StartObjectIndented();
                    }
                    else
                    {
                        writer.StartAppendObjectIndented();
                    }

                    firstAttachment = false;

                    writer.WritePropertyIndented("id", attInfo.AttachmentID);
                    writer.AppendPropertyIndented("contentType", attInfo.ContentType);
                    writer.AppendPropertyIndented("size", attInfo.Size);
                    writer.AppendPropertyIndented("name", attInfo.Name);
                    writer.EndObjectIndented();
                }
                writer.EndArrayIndented();
                writer.EndObjectIndented();
            }
        }
    }
}
