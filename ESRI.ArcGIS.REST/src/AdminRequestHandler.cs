/*
 * Renders the admin pages of the REST handler and records request errors. RestError gathers error
 * messages with an optional summary and status code, and it counts as failed when any of these is
 * set. AdminRequestHandler sets a redirect URL in its constructor when the admin pages must use
 * SSL and the request came over plain HTTP. Its formatter choice always yields an admin HTML
 * formatter; a format other than "html" gets one that carries an invalid-format exception.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Collections.Generic;
using System.Xml.Serialization;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.Security;

namespace ESRI.ArcGIS.REST
{
    /// <summary>
    /// Holds the errors for one request: a list of messages plus a single summary and code, which
    /// the next Add(summary, code, ...) call overwrites.
    /// </summary>
    class RestError
    {
        public List<string> Messages
        {
            get { return messages; }
            set { messages = value; }
        }

        public bool HasErrors
        {
            // A code of 400 or more counts as an error even when no message or summary was
            // recorded.
            get { return (messages.Count > 0 || !string.IsNullOrEmpty(ErrorSummary) || ErrorCode >= 400); }
        }

        public int Count
        {
            get
            {
                // The summary counts as one error only when the message list is empty, so Count is
                // 1 for a lone summary and still 2 for two messages plus a summary.
                int i = messages.Count;
                if (i == 0 && !string.IsNullOrEmpty(ErrorSummary))
                {
                    i++;
                }
                return i;
            }
        }

        public void Add(string message)
        {
            if (!string.IsNullOrEmpty(message))
                messages.Add(message);
        }

        public void Add(string message, int code)
        {
            Add(message, code, null);
        }

        /// <summary>
        /// With a detail message the summary is kept and the detail is listed. Without one, the
        /// summary moves into the list and ErrorSummary is cleared, so Add("Bad request", 400)
        /// leaves one message and an empty summary.
        /// </summary>
        public void Add(string summary, int code, string message)
        {
            this.ErrorCode = code;
            this.ErrorSummary = summary;
            if (!string.IsNullOrEmpty(message))
            {
                messages.Add(message);
            }
            else
            {
                this.ErrorSummary = string.Empty;
                messages.Add(summary);
            }
        }

        public string this[int index]
        {
            get { return messages[index]; }
            set { messages[index] = value; }
        }

        public void Clear()
        {
            this.ErrorCode = 0;
            messages.Clear();
            ErrorSummary = string.Empty;
        }

        #region Private data
        private List<string> messages = new List<string>();
        public int ErrorCode { get; set; }
        public string ErrorSummary { get; set; }
        #endregion
    }


    class AdminRequestHandler : RequestHandler
    {
        public AdminRequestHandler(HttpContext context)
            : base(context, null)
        {
            // Only plain-HTTP requests are redirected, so a request that already arrived over
            // https never loops back here.
            if (this.RestConfig.UseSslForLoginAndAdmin && context.Request.Url.Scheme != "https")
            {
                string host = RestUtils.GetHost(context);
                int colon = host.IndexOf(':');
                if (colon > 0)
                    host = host.Substring(0, colon);
                if (this.RestConfig.SslPort != 443)
                    host = string.Format("{0}:{1}", host, this.RestConfig.SslPort);
                RedirectUrl = string.Format("https://{0}{1}", host, context.Request.Url.PathAndQuery);
            }
        }

        public override bool CanExecute()
        {
            // The request goes ahead only when nothing has been added to Errors.
            return Errors.Count <= 0;
        }
        protected override ResponseFormatter GetFormatter()
        {
            if (Format == "html")
            {
                return new AdminHtmlFormatter(this);
            }
            // A non-html format still gets the admin HTML formatter, but it carries the
            // invalid-format exception so that the error is shown as HTML.
            return new AdminHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
        }
    }
}
