/*
 * Streams the result of a map layer query in the "amf" form. Init runs the query early, after base
 * initialization and only when no errors exist, and records an operation-failed error if it
 * returns null, so the failure is known before any output is written. WriteAmfResponse then
 * requests the same "amf" result again and copies its MimeData bytes to the response.
 */
using System;
using System.Net;
using System.Web;
using System.Runtime.Serialization.Json;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class QueryMapLayerAmfFormatter : AmfFormatter
    {
        QueryMapLayerRequestHandler handler;

        public QueryMapLayerAmfFormatter(QueryMapLayerRequestHandler handler) : base(handler) 
        { 
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
        }

        public override void Init()
        {
            base.Init();

            if (handler.Errors.Count > 0)
                return;

            QueryResult result = handler.QueryResult("amf");
            if (result == null)
                handler.Errors.Add(String.Format(GetString("Rest_OperationFailed"), "Query"));
        }

        protected override void WriteAmfResponse()
        {
            if (handler.Errors.Count == 0)
            {
                QueryResult results = handler.QueryResult("amf");

                // The content type is set to "application/x-amf", and the raw bytes are written
                // straight to the output stream with no further encoding.
                Context.Response.ContentType = "application/x-amf";
                Context.Response.OutputStream.Write(results.MimeData, 0, results.MimeData.Length);                
            }
            else
            {
                // When any error exists, a generic cannot-query message is raised with HTTP 400
                // instead of the recorded errors.
                throw new RestException(GetString("Rest_CanNotPerformQuery"), null, HttpStatusCode.BadRequest);
            }
        }
    }
}
