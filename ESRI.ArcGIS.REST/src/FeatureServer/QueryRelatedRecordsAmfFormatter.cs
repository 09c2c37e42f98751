/*
 * Writes the result of a related-records query as AMF. Init runs the handler's query, and
 * WriteAmfResponse copies the handler's responseData bytes straight to the output with content
 * type application/x-amf.
 */
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.Logging;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class QueryRelatedRecordsAmfFormatter : AmfFormatter
    {
        private QueryRelatedRecordsRequestHandler handler;

        public QueryRelatedRecordsAmfFormatter(QueryRelatedRecordsRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();

            handler.ExecuteQuery();
        }

        protected override void WriteAmfResponse()
        {
            // Any recorded error, or no data from the query, ends as a 400 exception, and no bytes
            // are written.
            if (handler.Errors.Count > 0 || handler.responseData == null)
            {
                throw new RestException(GetString("Rest_CanNotPerformQuery"), null, System.Net.HttpStatusCode.BadRequest);
            }
            Context.Response.ContentType = "application/x-amf";
            Context.Response.OutputStream.Write(handler.responseData, 0, handler.responseData.Length);
        }
    }
}
