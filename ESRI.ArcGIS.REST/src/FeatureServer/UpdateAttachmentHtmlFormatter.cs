/*
 * Renders the HTML page for the update-attachment operation. Until handler.CanExecute allows it,
 * the page shows a multipart POST form prefilled with the attachment id entered so far. Once it
 * can execute, the page runs the request and writes the edit results, with links into the
 * feature's attachments collection.
 */
using System;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Web;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    class UpdateAttachmentHtmlFormatter : FeatureHtmlFormatter
    {
        private UpdateAttachmentRequestHandler handler;

        public UpdateAttachmentHtmlFormatter(UpdateAttachmentRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            // For f=help, the page sets a redirect to the help page instead of rendering. Base
            // Init is not called here.
            if (handler.Format == "help")
                handler.RedirectUrl = handler.HelpURLBase + handler.HelpPage;
        }

        protected override string Title
        {
            get
            {
                return string.Format(GetString("Rest_UpdateAttachmentTitle"), handler.featureID); 
            }
        }

        protected override string Header
        {
            get
            {
                return string.Format(GetString("Rest_UpdateAttachmentHeader"), handler.featureID);
            }
        }

        protected override void WriteBody()
        {
            if (handler.CanExecute())
                WriteResults();
            else
                WriteForm();
        }

        private void WriteForm()
        {
            WriteLine("<i>"); WriteLine(GetString("Rest_POSTOnly_Operation")); WriteLine("</i>");
            WriteBreakingLine();
            WriteBreakingLine();
            WriteBreakingLine();
            // The form posts back to the HTML-encoded current URL, and multipart encoding is
            // needed to carry the file input.
            string postUrl = string.Format("<form enctype='multipart/form-data' method='post' action=\"{0}\">", HttpUtility.HtmlEncode(handler.RawUrl));
            WriteLine(postUrl);
            WriteLine("<table class='formTable'>");

            // The text field is prefilled with the attachment id from the current request, so a
            // redisplayed form keeps it.
            WriteTextInput("Rest_AttachmentID", "attachmentId", this.handler.inAttachmentIdStr, null);

            WriteLine("<tr valign='top'>");
            WriteLine("<td>"); WriteLine(GetString("Rest_Attachment")); WriteLine("</td>");
            WriteLine("<td>");            
            WriteLine("<input type='file' name='attachment' />");
            WriteLine("</td>");
            WriteLine("</tr>");

            string requestFormat = handler.Format;
            WriteLine("<tr>");
            WriteLine("<td>"); WriteLabelLoc("Rest_Format"); WriteLine("</td>");
            WriteLine("<td>");
                WriteLine(string.Format("<select name=\"{0}\">", "f"));
                WriteLine("<option value='html'" + WriteSelected("html", requestFormat) + ">" + GetString("Rest_HTML") + "</option>");
                // The JSON option submits "pjson", but it is marked selected only when the request
                // format is "json".
                WriteLine("<option value='pjson'" + WriteSelected("json", requestFormat) + ">" + GetString("Rest_JSON") + "</option>");
                WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("<tr><td colspan='2' align='left'><input type='submit' value='" + GetString("Rest_UpdateAttachment") + "' /></td></tr>");
            WriteLine("</table>");
            WriteLine("</form>");
        }

        private void WriteResults()
        {
            //we need to execute the query first
            handler.ExecuteRequest();
            // With no results or any error, nothing more is written, not even the results label.
            if (handler.updateAttachmentResults == null || handler.Errors.Count > 0)
                return;

            WriteLine(GetString("Rest_UpdateAttachmentResultsLabel"));
            WriteBreakingLine();
            WriteBreakingLine();

            // The last path segment is dropped to reach the feature. For example,
            // ".../FeatureServer/0/5/updateAttachment" becomes ".../FeatureServer/0/5", and
            // results link to ".../0/5/attachments".
            string parentUrl = HttpUtility.HtmlEncode(handler.RawUrl.Substring(0, handler.RawUrl.LastIndexOf('/')));
            string attachmentUrl = parentUrl + "/attachments";
            AddFeaturesHtmlFormatter.WriteEditResults(this, handler.updateAttachmentResults, attachmentUrl);
         }
    }
}
