/*
 * Renders the HTML page that lists a feature's attachments. Init runs the handler's request, and
 * Title, Header and WriteBody then read the handler's errors, attachment infos and feature id. The
 * title and header are each computed on first access and cached in fields. When the handler holds
 * errors or no attachments, the body shows only a 404 code label. Otherwise it lists each
 * attachment with a link, id, content type and size, followed by a link to the JSON form of the
 * same resource.
 */
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    class MapAttachmentsHtmlFormatter : MapFeatureHtmlFormatter
    {
        /// <summary>
        /// Typed copy of the handler also passed to the base constructor, so attachment-only
        /// members such as attInfos can be read without casting.
        /// </summary>
        internal MapAttachmentsRequestHandler handler;
        private string header;
        private string title;

        public MapAttachmentsHtmlFormatter(MapAttachmentsRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapAttachmentsBreadcrumbs(handler);
        }

        public override void Init()
        {
            base.Init();
            // base.Init runs first. The request must then have executed before Title, Header or
            // WriteBody read attInfos and Errors.
            handler.ExecuteRequest();
        }

        protected override string Title
        {
            get
            {
                if (title != null)
                {
                    return title;
                }
                // The found wording needs both no errors and at least one attachment. Otherwise
                // the feature id is shown in the not-found wording.
                if (handler.Errors.Count == 0 &&
                    handler.attInfos.Length > 0)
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
            get
            {
                if (header != null)
                {
                    return header;
                }
                // Same rule as Title, cached separately in the header field.
                if (handler.Errors.Count == 0 &&
                    handler.attInfos.Length > 0)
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
            if (handler.Errors.Count > 0 ||
                    handler.attInfos.Length == 0)
            {
                Write("<b>");
                // The 404 appears only as label text; this method does not set a response status.
                Write(string.Format(GetString("Rest_CodeLabel"), 404));
                WriteLine("</b>");
                WriteBreakingLine();
                WriteBreakingLine();
                return;
            }
            AttachmentInfo[] infos = handler.attInfos;
            
            Write("<i>");
            Write(string.Format(GetString("Rest_AttachmentsValue"), infos.Length));
            WriteBreakingLine("</i><br/>");
            foreach (AttachmentInfo info in infos)
            {
                Write("<ul>");
                // Each link is the current URL plus the attachment id, so a page at
                // ".../features/5/attachments" links to ".../features/5/attachments/12". The URL
                // and file name are HTML-encoded, and the numeric id is written as is.
                WriteBreakingLine(string.Format("<a href=\"{0}/{1}\">{2}</a>",
                    HttpUtility.HtmlEncode(handler.RawUrl), info.AttachmentID, HttpUtility.HtmlEncode(info.Name)));
                WritePropertyLocNoBoldNoBr("Rest_ID", info.AttachmentID.ToString());
                WritePropertyLocNoBoldNoBr("Rest_ContentType", info.ContentType);
                WritePropertyLocNoBoldNoBr("Rest_Size", info.Size.ToString());
                Write("<hr/>");
                Write("</ul>");
            }
            Write("<br/><br/>");
            WriteLine("<b>" + GetString("Rest_SupportedInterfacesLabel") + " </b>");

            // Points to the same REST resource with f=json&pretty=true, opened in a new window.
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
                handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));

            Write("<br/><br/>");
        }
    }
}
