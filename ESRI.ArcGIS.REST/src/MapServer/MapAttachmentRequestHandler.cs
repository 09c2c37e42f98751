/*
 * Fetches one attachment of one feature in a map-service layer and leaves the data for
 * MapAttachmentFormatter to send. On a MIME-only map the constructor records an error with code
 * 415, which makes CanExecute return false. ExecuteRequest asks the proxy for the single
 * attachment id. Any failure other than an ETag match becomes an error with code 404.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    class MapAttachmentRequestHandler : MapAttachmentsRequestHandler
    {
		internal AttachmentData[] attData;
		internal int attachmentID;
		
        internal MapAttachmentRequestHandler(HttpContext context, string folder, string mapServiceName, int layerID, int featureID, int attachmentID)
            : base(context, folder, mapServiceName, layerID, featureID)
        {
            this.attachmentID = attachmentID;

            if (MapServiceInfo.MapInfo.MimeOnly)
            {
                Errors.Add(RestUtils.GetString("Rest_MIMEOnlyNotSupported"));
                Errors.ErrorCode = 415; // unsupported media type
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            return new MapAttachmentFormatter(this);
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.MapService.Attachment; }
        }

        public override bool CanExecute()
        {
            return Errors.Count <= 0;
        }

		protected internal override void ExecuteRequest()
		{
			// lastETag is also cleared after the fetch, so neither side of the comparison carries
			// a value.
			etagToMatch = null; //turn off conditional query
			
			
			try
			{
	            using (MapServerProxy proxy = GetProxy())
		        {
					// Asks for one id by URL, which the formatter downloads.
					attData = proxy.QueryAttachmentData(this.MapName, LayerID, new int[]{attachmentID}, esriTransportType.esriTransportTypeUrl);
					lastETag = null;
				}
			}
			catch (MatchingETagException eTag)
			{
				// ETag matches pass through unchanged instead of becoming a 404 below.
				throw eTag;
			}
			catch (Exception ex)
			{
				// The message reports featureID, not attachmentID.
				String errMsg = String.Format(GetString("Rest_UnableToRetrieveFeature"), featureID);
				Logger.Error(errMsg, ex);
				Errors.Add(errMsg);
				Errors.ErrorCode = 404;
			}
		}

		public override ResponseCacheMode ResponseCacheMode
		{
			get
			{
				// Returned for every request, unlike ServerInfoRequestHandler's STATIC.
				return ResponseCacheMode.DYNAMIC;
			}
		}
    }
}
