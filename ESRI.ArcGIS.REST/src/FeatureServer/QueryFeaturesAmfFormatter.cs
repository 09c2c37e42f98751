using System.Net;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    /// <summary>
    /// QueryFeaturesAmfFormatter class is responsible for responding to
    /// Query Request (?f=amf) request on a feature layer and writing the AMF output
    /// to the response stream.
    /// </summary>
    internal class QueryFeaturesAmfFormatter : AmfFormatter
    {
        private QueryFeaturesRequestHandler handler;

        public QueryFeaturesAmfFormatter(QueryFeaturesRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();
            
            // The query runs during Init, before WriteAmfResponse checks its result.
            handler.ExecuteQuery();
        }
        
        /// <summary>
        /// Write the FeatureQuery results (if any) in AMF.
        /// </summary>
        /// <remarks>
        /// Any errors in the query or otherwise cause exceptions to be raised.
        /// </remarks>
        protected override void WriteAmfResponse()
        {
            // Any error or missing data becomes a 400 RestException instead of partial output.
            if (handler.Errors.Count > 0 || handler.responseData == null)
            {
                throw new RestException(GetString("Rest_CanNotPerformQuery"), null, HttpStatusCode.BadRequest);
            }

            // Just write the AMF bytes
            Context.Response.ContentType = "application/x-amf";
            // The handler's bytes are copied to the response as they are.
            Context.Response.OutputStream.Write(handler.responseData, 0, handler.responseData.Length);
        }
    }
}
