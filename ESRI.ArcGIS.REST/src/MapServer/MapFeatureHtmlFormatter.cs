/*
 * Renders the HTML page for a single feature of a map layer. Init runs the handler's query, and
 * Title and Header pick found or not-found wording from the handler's errors and returned records,
 * caching the text on first access. WriteBody either shows a 404 label or hands the records to the
 * shared MapLayerHtmlFormatter.WriteRecords with the parent URL. It then adds a JSON link and
 * links to the attachments and htmlPopup child resources when the layer offers them.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    class MapFeatureHtmlFormatter : MapLayerHtmlFormatter
    {
        /// <summary>
        /// Typed copy of the handler also given to the base, so feature-specific members such as
        /// result and featureID can be read directly.
        /// </summary>
        private MapFeatureRequestHandler handler;
        private string header;
        private string title;

        public MapFeatureHtmlFormatter(MapFeatureRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapFeatureBreadcrumbs(handler);
        }

        public override void Init()
        {
            base.Init();
            // The query must have run before Title, Header or WriteBody read handler.result.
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
                // A feature counts as found only with no errors and a non-null, non-empty record
                // array. The same test drives Header below.
                if (handler.Errors.Count == 0 &&
                    handler.result.recordSet.Records != null &&
                    handler.result.recordSet.Records.Length > 0)
                {
                    title = string.Format(GetString("Rest_Feature"), handler.featureID);
                } else {
                   title = string.Format(GetString("Rest_ErrorFeatureNotFound"), handler.featureID);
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
                if (handler.Errors.Count == 0 &&
                    handler.result.recordSet.Records != null &&
                    handler.result.recordSet.Records.Length>0)
                {
                    header = string.Format(GetString("Rest_Feature"), handler.featureID);
                } else {
                    header = string.Format(GetString("Rest_ErrorFeatureNotFound"), handler.featureID);
                }
                return header;
            }
        }

        protected override void WriteBody()
        {
            // The body falls back to the 404 label on errors, on a missing result, or when there
            // are no records.
            if (handler.Errors.Count > 0 ||
                    handler.result == null ||
                    handler.result.recordSet.Records == null ||
                    handler.result.recordSet.Records.Length == 0)
            {
                Write("<b>");
                Write(string.Format(GetString("Rest_CodeLabel"), 404));
                WriteLine("</b>");
                WriteBreakingLine();
                WriteBreakingLine();
                return;
            }

            // Dropping the last path segment gives the layer URL:
            // "/rest/services/M/MapServer/0/12" becomes "/rest/services/M/MapServer/0".
            // WriteRecords then appends "/" and the id, so the id link rebuilds ".../0/12".
            string parentResourceUrl = HttpUtility.HtmlEncode(handler.RawUrl.Substring(0, handler.RawUrl.LastIndexOf('/')));
            MapLayerHtmlFormatter.WriteRecords(this, parentResourceUrl, handler.result);

            Write("<br/><br/>");

            WriteLine("<b>" + GetString("Rest_SupportedInterfacesLabel") + " </b>");

            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
                handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));

            Write("<br/><br/>");

            // The child-resources section is written only when there is at least one child link to
            // show.
            if (handler.HasAttachments || handler.HTMLPopupType != esriServerHTMLPopupType.esriServerHTMLPopupTypeNone)
            {
                WriteLine("<b>" + GetString("Rest_ChildResourcesLabel") + " </b>");

                string parentRawUrl = HttpUtility.HtmlEncode(handler.RawUrl);
                // The trailing slash lets the resource names be appended directly, so ".../0/12"
                // becomes ".../0/12/attachments".
                if(!parentRawUrl.EndsWith("/")){ parentRawUrl+="/";}
                if (handler.HasAttachments)
                {
                    WriteLine(string.Format("&nbsp;&nbsp;<a href=\"{0}{1}\">{2}</a>",
                        parentRawUrl, "attachments", GetString("Rest_AtttachmentInfos")));
                }

                if (handler.HTMLPopupType != esriServerHTMLPopupType.esriServerHTMLPopupTypeNone)
                {
                    WriteLine(string.Format("&nbsp;&nbsp;<a href=\"{0}{1}\">{2}</a>",
                        parentRawUrl, "htmlPopup", GetString("Rest_HtmlPopup")));
                }
                Write("<br/><br/>");
            }
        }
    }
}
