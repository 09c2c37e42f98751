/*
 * Writes the JSON response of a map layer query. Init runs base initialization, then checks the
 * handler's results and records one failure message when a needed result is missing.
 * WriteJsonResponse throws a bad-request error if any errors exist. Otherwise it writes one of
 * three shapes: a count object, an ID list with its ID field, or the server's own JSON bytes
 * copied through, optionally re-indented.
 */
using System;
using System.Text;
using System.Net;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class QueryMapLayerJsonFormatter : JsonFormatter
    {
        private QueryMapLayerRequestHandler handler;

        public QueryMapLayerJsonFormatter(QueryMapLayerRequestHandler handler) : base(handler) 
        {
            this.handler = handler;
            
        }
        public override void Init()
        {
            base.Init();


            // A negative count means the count query failed. The checks run in order and stop at
            // the first failure, so Init adds at most one error. The full JSON result is also
            // checked in count-only and IDs-only mode.
            if (handler.ReturnCountOnly && handler.QueryCountOnly < 0)
            {
                handler.Errors.Add(String.Format(GetString("Rest_OperationFailed"), "Query"));
                return;
            }
            if (handler.ReturnIdsOnly && handler.QueryResultAsIDs == null)
            {
                handler.Errors.Add(String.Format(GetString("Rest_OperationFailed"), "Query"));
                return;
            }
            if (handler.QueryResult("json") == null)
            {
                handler.Errors.Add(String.Format(GetString("Rest_OperationFailed"), "Query"));
                return;
            }
         
        }
        protected override void WriteJsonResponse()
        {
            // Any error on the handler, whether from Init or earlier, turns into a 400 before
            // anything is written.
            if (handler.Errors.Count > 0)
            {
                throw new RestException(GetString("Rest_CanNotPerformQuery"), null, HttpStatusCode.BadRequest);
            }

            // Count-only takes precedence over IDs-only when both are requested.
            if (handler.ReturnCountOnly)
            {
                using (var writer = GetJsonWriter())
                {
                    writer.StartObject();
                    writer.WriteProperty("count", (double)handler.QueryCountOnly);
                    writer.EndObject();
                }
            }
            else if (handler.ReturnIdsOnly)
            {
                using (var writer = GetJsonWriter())
                {
                    writer.StartObject();
                    writer.WriteIdsResult(handler.QueryResultAsIDs,handler.IdField);
                    writer.EndObjectIndented();
                }
            }
            else
            {
                // This branch bypasses the JSON writer: it writes the server's bytes straight to
                // the response stream, with the content type set by hand.
                QueryResult qr = handler.QueryResult("json");
                //set mime type

                Context.Response.ContentType = "text/plain; charset=utf-8";
                //need to prettify the json string
                if (handler.Pretty)
                {
                    // Pretty output decodes the bytes as UTF-8, re-indents them from level 0 with
                    // the handler's indent, and encodes them back to UTF-8.
                    String json = JsonWriter.PrettifyJson(0, handler.Indent, Encoding.UTF8.GetString(qr.MimeData));
                    Byte[] data = Encoding.UTF8.GetBytes(json);

                    Context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else
                {
                    Context.Response.OutputStream.Write(qr.MimeData, 0, qr.MimeData.Length);
                }
            }
        }
    }
}
