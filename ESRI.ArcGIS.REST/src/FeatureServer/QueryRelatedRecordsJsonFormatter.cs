/*
 * Returns the JSON result of a related-records query. Init runs the base setup and then makes the
 * handler execute the query. WriteJsonResponse then rejects the request if the query produced
 * errors or no data, and otherwise streams the bytes out, prettified if requested.
 */
using System.Net;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class QueryRelatedRecordsJsonFormatter : JsonFormatter
    {
        QueryRelatedRecordsRequestHandler handler;

        public QueryRelatedRecordsJsonFormatter(QueryRelatedRecordsRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            
        }

       
        public override void Init()
        {
            base.Init();
            handler.ExecuteQuery();
        }

        protected override void WriteJsonResponse()
        {
            // Both failure cases produce the same BadRequest message.
            if (handler.Errors.Count > 0)
                throw new RestException(GetString("Rest_CanNotPerformQuery"), null, HttpStatusCode.BadRequest);
            if (handler.responseData == null)
                throw new RestException(GetString("Rest_CanNotPerformQuery"), null, HttpStatusCode.BadRequest);

            Context.Response.ContentType = "text/plain";
            if (handler.Pretty)
            {
                // The bytes are decoded as UTF-8, indented by handler.Indent, and re-encoded
                // before writing.
                string page = JsonWriter.PrettifyJson(0, handler.Indent, System.Text.Encoding.UTF8.GetString(handler.responseData));
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(page);
                Context.Response.OutputStream.Write(buffer, 0, buffer.Length);
            }
            else
            {
                Context.Response.OutputStream.Write(handler.responseData, 0, handler.responseData.Length);
            }
        }
    }
}
