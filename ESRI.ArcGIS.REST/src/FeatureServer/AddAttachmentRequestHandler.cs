/*
 * Handles a request to add uploaded attachments to one feature of a feature service table. The
 * constructor throws if the service cannot be edited, and it records an error if the layer has no
 * attachments. CanExecute reads the upload from the request once and allows the request only when
 * there are no errors and data was produced. ExecuteRequest then sends the data through the
 * service proxy and stores the edit results for the formatters. A failure is logged and added to
 * Errors rather than thrown, so CanExecute must run first or inAttachments is still null when the
 * proxy is called.
 */
using System;
using System.Net;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    /// <summary>
    /// Summary description for AddAttachmentRequestHandler
    /// </summary>
    internal class AddAttachmentRequestHandler: FeatureRequestHandler
    {
        /// <summary>
        /// Guards GetAttachments so the request body is parsed at most once, even if CanExecute is
        /// called more than once.
        /// </summary>
        bool hasGottenAttachments;
        /// <summary>
        /// Stays null until GetAttachments runs, and also when CreateAttachmentData yields null;
        /// either way CanExecute returns false.
        /// </summary>
        AttachmentData[] inAttachments;
        /// <summary>
        /// Internal so the HTML and JSON formatters can read the results; null if ExecuteRequest
        /// failed or never ran.
        /// </summary>
        internal EditResult[] addAttachmentResults;

        internal AddAttachmentRequestHandler(HttpContext context, string folder, string featureServiceName, int tableID, int featureID)
            : base(context, folder, featureServiceName, tableID, featureID)
        {
            // RestModule computes and caches an ETag only when SuppressETag is false, so edit
            // responses never get an ETag or a 304 reply.
            this.SuppressETag = true;

            // An uneditable service aborts construction with an exception, while a layer without
            // attachments only records an error that CanExecute and the formatter report.
            if (!this.FeatureServiceInfo.CanEdit)
            {
                throw RequestHandlerUtils.GetUnsupportedOperationException("Add attachment");
            }
            if (!this.HasAttachments)
            {
                this.Errors.Add("The layer doesn't have attachments.");
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (this.Format)
            {
                case "html":
                    return new AddAttachmentHtmlFormatter(this);
                case "json":
                    return new AddAttachmentJsonFormatter(this);
                // Any other format falls back to the HTML formatter, which carries a 400 Bad
                // Request exception naming the requested format.
                default:
                    AddAttachmentHtmlFormatter formatter = new AddAttachmentHtmlFormatter(this);
                    formatter.RestException = new RestException(string.Format(GetString("Rest_UnsupportedFormat"), this.Format),
                        null, HttpStatusCode.BadRequest);
                    return formatter;
            }
        }
        public override string HelpPage
        {
            get
            {
                return this.RestConfig.Help.FeatureService.AddAttachment;
            }
        }

        private void GetAttachments()
        {
            if (!hasGottenAttachments)
            {
                // The service's configured MaxUploadSize is passed on as the upload limit for the
                // feature's attachment data.
                this.inAttachments = this.CreateAttachmentData(this.Context, this.featureID, null,
                        this.RestConfig.MaxUploadSize);
            }
            // Set outside the if, so a parse that returned null is not retried on later calls.
            hasGottenAttachments = true;
        }
        public override bool CanExecute()
        {
            this.GetAttachments();
            return this.Errors.Count <= 0 && this.inAttachments != null;
        }
        protected internal override void ExecuteRequest()
        {
            try
            {
                using (FeatureServerProxy proxy = GetProxy())
                {
                    this.addAttachmentResults = proxy.AddAttachments(this.tableID, this.inAttachments);
                }
                // Clearing runs only after a successful add; when the proxy throws, control jumps
                // to the catch and the data is left as it is.
                MakeAttachmentDataNull(this.inAttachments);
            }
            catch (Exception e)
            {
                // The message is formatted with the feature ID first and the table ID second, and
                // the same text is both logged and returned to the client.
                string message = string.Format(GetString("Rest_UnableToAddAttachment"), this.featureID, this.tableID);
                this.Logger.Error(message, e);
                this.Errors.Add(message);
            }
        }
        internal static void MakeAttachmentDataNull(AttachmentData[] attData)
        {
            if (attData != null)
            {
                // Only a one-element array has its info and bytes cleared; arrays with more
                // entries are left untouched.
                if (attData.Length == 1)
                {
                    attData[0].AttachmentInfo = null;
                    attData[0].Data = null;
                    attData = null;
                }
            }
        }
    }
}
