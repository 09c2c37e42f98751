/*
 * Handles a request to update one attachment on a feature in an editable layer. The constructor
 * rejects non-editable services and records an error when the layer has no attachments.
 * ProcessQueryParameter takes the attachment id from the request, CanExecute loads the uploaded
 * attachment data once, and ExecuteRequest sends it through the feature-server proxy and keeps the
 * per-item results. Problems found after construction are added to Errors rather than thrown.
 * CanExecute must run before ExecuteRequest, because it is what fills inAttachments.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    class UpdateAttachmentRequestHandler : FeatureRequestHandler
    {
        /// <summary>
        /// -1 means no id was given, and CanExecute refuses to run while the value stays -1. An
        /// explicit attachmentId=-1 parses to the same value and is refused too.
        /// </summary>
        internal int inAttachmentId = -1;
        /// <summary>
        /// Keeps the text exactly as sent, for use in the error message.
        /// </summary>
        internal string inAttachmentIdStr = null;

        /// <summary>
        /// Makes GetAttachments read the upload only once, even when CanExecute is called more than
        /// once.
        /// </summary>
        private bool hasGottenAttachments = false;
        private AttachmentData[] inAttachments;
        internal EditResult[] updateAttachmentResults;

        internal UpdateAttachmentRequestHandler(HttpContext context, string folder, string featureServiceName, int tableID, int featureID)
            : base(context, folder, featureServiceName, tableID, featureID)
        {
            // Thrown, not added to Errors, so a read-only service fails in the constructor before
            // any parameter is processed.
            if (!FeatureServiceInfo.CanEdit)
            {
                throw RequestHandlerUtils.GetUnsupportedOperationException("Update attachment");
            }
            SuppressETag = true;

            // Only recorded: the handler is still built, and the non-empty Errors later makes
            // CanExecute return false.
            if (!HasAttachments)
            {
                Errors.Add("The layer doesn't have attachments.");
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
			switch (Format)
			{
				case Constants.FORMAT_HTML:
					return new UpdateAttachmentHtmlFormatter(this);
				case Constants.FORMAT_JSON:
					return new UpdateAttachmentJsonFormatter(this);
				default:
					// Any other format still gets the HTML formatter, carrying a 400 Bad Request
					// exception that names the format requested.
					return new UpdateAttachmentHtmlFormatter(this) { RestException = new RestException(string.Format(GetString("Rest_UnsupportedFormat"), Format), null, System.Net.HttpStatusCode.BadRequest) };
			}
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.FeatureService.UpdateAttachment; }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
			// Compared ignoring case, so "attachmentid" also matches. Other names go to the base
			// class.
			if (String.Compare(name, Constants.QS_ATTACHMENT_ID, true) == 0)
			{
				if (!String.IsNullOrEmpty(value))
                {
                    inAttachmentIdStr = value;
                    // int.Parse throws on text like "abc" or on a number beyond Int32 range. Such
                    // a value leaves this method as an exception rather than as an entry in
                    // Errors.
                    inAttachmentId = int.Parse(value);
                }
                else
                {
                    Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), Constants.QS_ATTACHMENT_ID));
                }
			}
			else
			{
				base.ProcessQueryParameter(name, value);
			}
        }

        private void GetAttachments()
        {
            if (!hasGottenAttachments)
            {
                // Passes inAttachmentId even while it is still -1, with the configured maximum
                // upload size as the limit.
                inAttachments = CreateAttachmentData(this.Context, this.featureID, inAttachmentId, RestConfig.MaxUploadSize);
            }

            // Reached only if CreateAttachmentData returned without throwing. A null result still
            // counts as done and is not retried.
            hasGottenAttachments = true;
        }

        public override bool CanExecute()
        {
            GetAttachments();

            // No errors, an id given and attachment data produced must all hold.
            return Errors.Count <= 0 && inAttachmentId != -1 && inAttachments != null;
        }

        protected internal override void ExecuteRequest()
        {
            try
            {
                using (FeatureServerProxy proxy = GetProxy())
                {
                    updateAttachmentResults = proxy.UpdateAttachments(tableID, inAttachments);
                }

                // Runs only after the proxy call returns. If the call throws, the catch runs
                // instead and this line is skipped.
                AddAttachmentRequestHandler.MakeAttachmentDataNull(inAttachments);
            }
            catch (Exception e)
            {
                // Names the id as the caller wrote it, with the feature and table ids. The
                // exception itself goes only to the log.
                String errMsg = string.Format(GetString("Rest_UnableToUpdateAttachment"), inAttachmentIdStr, featureID, tableID);
                Logger.Error(errMsg, e);
                Errors.Add(errMsg);
            }
        }
    }
}
