/*
 * Serves the attachment list of one feature. It reuses the feature handler's constructor, layer
 * and feature ID, but its ExecuteRequest only asks the map server proxy for that feature's
 * attachment infos. The result is stored in attInfos for the HTML or JSON attachments formatter.
 * Failures other than MatchingETagException are logged and recorded in Errors instead of being
 * thrown.
 */
namespace ESRI.ArcGIS.REST.MapServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;
    using System.Net;
    using System.Web;

    internal class MapAttachmentsRequestHandler : MapFeatureRequestHandler
    {
        /// <summary>
        /// Null until ExecuteRequest succeeds; holds the infos returned for the single requested
        /// feature ID.
        /// </summary>
        internal AttachmentInfo[] attInfos;

        internal MapAttachmentsRequestHandler(HttpContext context, string folder, string mapServiceName, int layerID, int featureID) :
            base(context, folder, mapServiceName, layerID, featureID) { }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new MapAttachmentsHtmlFormatter(this);
                case "json":
                    return new MapAttachmentsJsonFormatter(this);
                default:
                    // An unsupported format still gets the HTML formatter, carrying a BadRequest
                    // exception that names the rejected format.
                    return new MapAttachmentsHtmlFormatter(this) { RestException = new RestException(string.Format(GetString("Rest_UnsupportedFormat"), Format), null, HttpStatusCode.BadRequest) };

            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.MapService.Attachments; }
        }

        public override bool CanExecute()
        {
            // No validation to do to check/retrieve attachments.
            return (Errors.Count <= 0);
        }

        /// <summary>
        /// Overrides the feature query of the base handler, so only attachment infos are requested
        /// and the inherited result field is left unset.
        /// </summary>
        protected internal override void ExecuteRequest()
        {
            try
            {
                using (MapServerProxy proxy = GetProxy())
                {
                    // The proxy is disposed when the using block ends, whether or not the query
                    // throws.
                    attInfos = proxy.QueryAttachmentInfos(MapName, LayerID, new int[] { featureID });
                }
            }
            catch (MatchingETagException eEx)
            {
                // ETag matches are passed on to the caller rather than recorded as errors.
                throw eEx;
            }
            catch (Exception attEx)
            {
                // Any other failure is logged and added to Errors with the feature ID, so
                // CanExecute reports false afterwards and attInfos keeps its earlier value.
                string error = string.Format(GetString("Rest_UnableToRetrieveFeature"), featureID);
                Logger.Error(error, attEx);
                Errors.Add(error);
            }
        }
    }
}
