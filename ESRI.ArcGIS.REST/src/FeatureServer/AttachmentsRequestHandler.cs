/*
 * Serves the attachment list of one feature. GetFormatter picks an HTML or JSON formatter, and any
 * other format still gets the HTML one, carrying a 400 exception that names the format.
 * ExecuteRequest asks the feature server proxy for the attachment infos of featureID in tableID
 * and stores them in attInfos. Failures other than a matching ETag are logged and recorded in
 * Errors, which is also what CanExecute checks.
 */
using System;

using System.Net;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.Logging;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    #region Request Handler
    internal class AttachmentsRequestHandler : FeatureRequestHandler
    {
        /// <summary>
        /// Filled by ExecuteRequest; left null when the query throws.
        /// </summary>
        internal AttachmentInfo[] attInfos;

        internal AttachmentsRequestHandler(HttpContext context, string folder, string mapServiceName, int layerID, int featureID)
            : base(context, folder, mapServiceName, layerID, featureID)
        {
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (this.Format)
            {
                case "html":
                    return new AttachmentsHtmlFormatter(this);
                case "json":
                    return new AttachmentsJsonFormatter(this);
            }
            return new AttachmentsHtmlFormatter(this){ RestException = new RestException(string.Format(GetString("Rest_UnsupportedFormat"), this.Format), null, HttpStatusCode.BadRequest)};
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.FeatureService.Attachments;
            }
        }

        public override bool CanExecute()
        {
            return (Errors.Count <= 0);
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                return ResponseCacheMode.DYNAMIC;
            }
        }

        protected internal override void ExecuteRequest()
        {
            try
            {
                using (FeatureServerProxy proxy = GetProxy())
                {
                    // The proxy takes an array of object IDs, so the single feature is wrapped in
                    // a one-element array.
                    int[] oids = new int[] { featureID };
                    attInfos = proxy.QueryAttachmentInfos(tableID, oids);
                }
            }
            catch (MatchingETagException even)
            {
                // A matching ETag is passed up rather than turned into an error, so it never lands
                // in Errors.
                throw even;
            }
            catch (Exception e)
            {
                string msg = string.Format(GetString("Rest_UnableToRetrieveFeature"), featureID);
                Logger.Error(msg, e);
                Errors.Add(msg);
            }
        }
    }
    #endregion
}
