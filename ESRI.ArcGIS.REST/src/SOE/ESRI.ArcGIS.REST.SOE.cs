/*
 * Writes responses for server object extension requests. A format of "schema", in any case, writes
 * handler.Schema prettified as UTF-8. A format of json, in any case, writes the handler's result
 * bytes as raw JSON and copies the handler's Content-Type. Any other format, or json when
 * CanExecute is false, writes nothing here.
 */
using System;
using System.Text;
namespace ESRI.ArcGIS.REST.SOE
{
    class SOERESTJsonFormatter : JsonFormatter
    {
        private SOERESTRequestHandler handler;
        public SOERESTJsonFormatter(SOERESTRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }
        protected override void WriteJsonResponse()
        {
            byte[] response;
            if (string.Compare(handler.Format, "schema", true) == 0)
            {
                response = Encoding.UTF8.GetBytes(JsonWriter.PrettifyJson(1, 1, handler.Schema));
                Context.Response.OutputStream.Write(response, 0, response.Length);
            }
            else if (string.Compare(handler.Format, Constants.FORMAT_JSON, true) == 0 && handler.CanExecute()) // handle json type
            {
                response = handler.Result;
                string contentType;
                using (JsonWriter jsonWriter = GetJsonWriter())
                {
                    jsonWriter.WriteRawJson(Encoding.UTF8.GetString(response));
                }
                // The "as" cast yields null when the stored value is not a string.
                contentType = handler.ResponseProperties["Content-Type"] as string;
                Context.Response.ContentType = contentType;
            }
        }
    }
}
