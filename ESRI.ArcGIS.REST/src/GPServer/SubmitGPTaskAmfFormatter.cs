/*
 * Writes the result of a geoprocessing job submission as an AMF byte stream. Init validates the
 * request: it rethrows an ETag match at once but holds any other RestException until
 * WriteAmfResponse throws it. Otherwise the result must be a single GPDataFile of type "AMF", and
 * its embedded bytes are copied unchanged to the output with the application/x-amf content type.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GPServer
{
    class SubmitGPTaskAmfFormatter : AmfFormatter
    {
        private SubmitGPTaskRequestHandler handler;
        private RestException restException = null;

        public SubmitGPTaskAmfFormatter(SubmitGPTaskRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();
            try
            {
                handler.ValidateRequest();
            }
            catch (MatchingETagException eTag)
            {
                throw eTag;
            }
            catch (RestException ex)
            {
                restException = ex;
            }
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteGPServerBreadcrumbs(handler);
        }

        protected override void WriteAmfResponse()
        {
            // Tested in order, so each cast is reached only after the checks before it pass. A
            // result must exist, there must be no errors, there must be exactly one value, it must
            // be a GPDataFile with Data, and its DataType must equal "AMF" case-sensitively.
            if (restException != null)
            {
                throw restException;
            }
            else if (handler.ExecuteResult == null || handler.Errors.Count > 0 || handler.ExecuteResult.Values == null
                    || handler.ExecuteResult.Values.Length != 1 || !(handler.ExecuteResult.Values[0] is GPDataFile)
					|| ((GPDataFile)handler.ExecuteResult.Values[0]).Data == null || ((GPDataFile)handler.ExecuteResult.Values[0]).DataType != "AMF")
            {
                // Any failed check ends in a 400 whose message names the requested format.
                throw new RestException(String.Format(GetString("Rest_CanNotPerformQuery"), handler.Format), null, System.Net.HttpStatusCode.BadRequest);
            }
			
            GPDataFile value = (GPDataFile)handler.ExecuteResult.Values[0];
            Context.Response.ContentType = "application/x-amf";
            Context.Response.OutputStream.Write(value.Data.EmbeddedData, 0, value.Data.EmbeddedData.Length);
        }
    }
}
