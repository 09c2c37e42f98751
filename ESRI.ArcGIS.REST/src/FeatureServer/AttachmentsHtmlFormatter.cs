/*
 * Renders the HTML pages for a feature's attachments. One page lists the attachments already
 * stored on a feature; the other offers an upload form or shows the outcome of adding one. Each
 * formatter keeps its own typed handler and relies on it for the request work. The list page runs
 * the request in Init, before the title, header and body are built. The add page runs it only
 * while writing the body, and only when the handler reports it can execute.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.Utilities;
using ESRI.ArcGIS.Server.WebServices.Rest;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class AttachmentsHtmlFormatter : FeatureHtmlFormatter
    {
        /// <summary>
        /// Typed reference to the same handler passed to the base class, giving access to
        /// attachment members such as attInfos and featureID.
        /// </summary>
        internal AttachmentsRequestHandler handler;
        string header;
        string title;

        public AttachmentsHtmlFormatter(AttachmentsRequestHandler handler) : base(handler){
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteAttachmentsBreadcrumbs(handler);
        }
        /// <summary>
        /// The request must run here, before Title, Header and WriteBody are read, because all
        /// three depend on the handler's Errors and attInfos already being filled.
        /// </summary>
        public override void Init()
        {
            base.Init();
            handler.ExecuteRequest();
        }
        protected override string Title
        {
            // Built once and cached in title. An error from the request switches to the not-found
            // text; either text is formatted with the feature ID.
            get {
                if (title != null)
                    return title;
                if (handler.Errors.Count == 0)
                {
                    title = string.Format(GetString("Rest_Attachments"), handler.featureID);
                }
                else
                {
                    title = string.Format(GetString("Rest_AttachmentsNotFound"), handler.featureID);
                }
                return title;
            }
        }
        protected override string Header
        {
            get {
                if (header != null)
                    return header;
                if (handler.Errors.Count == 0)
                {
                    header = string.Format(GetString("Rest_Attachments"), handler.featureID);
                }
                else
                {
                    header = string.Format(GetString("Rest_AttachmentsNotFound"), handler.featureID);
                }
                return header;
            }
        }
        protected override void WriteBody()
        {
            AttachmentInfo[] attInfos = handler.attInfos;
            // A null list and an empty list give the same no-attachments message.
            if (attInfos == null || attInfos.Length == 0)
            {
                Write("<i>");
                WriteLine(GetString("Rest_FeatureHasNoAttachments"));
                Write("</i>");
            }
            else
            {
                Write("<i>");
                Write(string.Format(GetString("Rest_AttachmentsValue"), attInfos.Length));
                WriteBreakingLine("</i><br/>");
                foreach (AttachmentInfo info in attInfos)
                {
                    Write("<ul>");
                    // Each name links to the current URL plus the attachment ID, so a RawUrl
                    // ending in /attachments with ID 5 targets .../attachments/5. Both the URL and
                    // the name are HTML-encoded.
                    WriteBreakingLine(string.Format("<a href=\"{0}/{1}\">{2}</a>", HttpUtility.HtmlEncode(handler.RawUrl), info.AttachmentID, HttpUtility.HtmlEncode(info.Name)));
                    WritePropertyLocNoBoldNoBr("Rest_ID", info.AttachmentID.ToString());
                    WritePropertyLocNoBoldNoBr("Rest_ContentType", info.ContentType);
                    WritePropertyLocNoBoldNoBr("Rest_Size", info.Size.ToString());
                    Write("<hr/>");
                    Write("</ul>");
                }
            }
            Write("<br/><br/>");
            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            // Links to the same resource rendered as pretty-printed JSON.
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
                handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
            Write("<br/><br/>");
        }
    }

    internal class AddAttachmentHtmlFormatter : FeatureHtmlFormatter
    {
        AddAttachmentRequestHandler handler;

        public AddAttachmentHtmlFormatter(AddAttachmentRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Only the help format changes anything here: RedirectUrl becomes HelpURLBase directly
        /// followed by HelpPage, with no separator added.
        /// </summary>
        public override void Init()
        {
            if (handler.Format == "help")
            {
                handler.RedirectUrl = string.Format("{0}{1}", handler.HelpURLBase, handler.HelpPage);
            }
        }
        protected override string Title
        {
            get { return string.Format(GetString("Rest_AddAttachmentTitle"), handler.featureID); }
        }        
        protected override string Header
        {
            get { return string.Format(GetString("Rest_AddAttachmentHeader"), handler.featureID); }
        }
        protected override void WriteBody()
        {
            // When the handler cannot execute the request, the page falls back to the upload form.
            if (handler.CanExecute())
            {
                WriteResults();
            }
            else
            {
                WriteForm();
            }
        }

        private void WriteForm()
        {

            WriteLine("<i>");
            WriteLine(GetString("Rest_POSTOnly_Operation"));
            WriteLine("</i>");
            WriteBreakingLine();
            WriteBreakingLine();
            WriteBreakingLine();

            // The form posts multipart data back to the same URL, sending the file under the name
            // attachment and the chosen format under f.
            string form = string.Format("<form enctype='multipart/form-data' method='post' action=\"{0}\">", HttpUtility.HtmlEncode(handler.RawUrl));
            WriteLine(form);

            WriteLine("<table class='formTable'>");
            WriteLine("<tr valign='top'>");
            WriteLine("<td>");
            WriteLine(GetString("Rest_Attachment"));
            WriteLine("</td>");
            WriteLine("<td>");
            WriteLine("<input type='file' name='attachment' />");
            WriteLine("</td>");
            WriteLine("</tr>");

            string selectedFormat = handler.Format;
            WriteLine("<tr>");
            WriteLine("<td>");
            WriteLabelLoc("Rest_Format");
            WriteLine("</td>");
            WriteLine("<td>");
            WriteLine(string.Format("<select name=\"{0}\">", "f"));
            WriteLine("<option value='html'" + WriteSelected("html", selectedFormat) + ">" + GetString("Rest_HTML") + "</option>");
            // This option submits pjson, but it is marked selected by comparing the current format
            // with json.
            WriteLine("<option value='pjson'" + WriteSelected("json", selectedFormat) + ">" + GetString("Rest_JSON") + "</option>");
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");
            WriteLine("<tr><td colspan='2' align='left'><input type='submit' value='" + GetString("Rest_AddAttachment") + "' /></td></tr>");
            WriteLine("</table>");
            WriteLine("</form>");
        }

        private void WriteResults()
        {
            // The request runs only here, while the body is written. When it leaves errors or
            // produces no results, nothing further is written.
            handler.ExecuteRequest();

            if (handler.addAttachmentResults == null || handler.Errors.Count > 0)
            {
                return;
            }

            WriteLine(GetString("Rest_AddAttachmentResultsLabel"));
            WriteBreakingLine();
            WriteBreakingLine();

            // Drops the last path segment of the request URL: .../FeatureServer/0/12/addAttachment
            // becomes .../FeatureServer/0/12, and the results then link to
            // .../FeatureServer/0/12/attachments.
            string featureURL = HttpUtility.HtmlEncode(handler.RawUrl.Substring(0, handler.RawUrl.LastIndexOf('/')));
            string attachmentsURL = featureURL + "/attachments";
            AddFeaturesHtmlFormatter.WriteEditResults(this, handler.addAttachmentResults, attachmentsURL);
        }
    }
}
