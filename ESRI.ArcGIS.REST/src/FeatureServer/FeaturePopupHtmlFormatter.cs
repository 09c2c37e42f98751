/*
 * Renders the HTML page for a feature's HTML popup. Init runs the handler's request, so Title,
 * Header and WriteBody all read the handler's results or errors. The body shows either a 404 code
 * label, or the popup type followed by an iframe or a content link and a link to the JSON form of
 * the resource.
 */
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    class FeaturePopupHtmlFormatter : FeatureLayerHtmlFormatter
    {
        private FeaturePopupRequestHandler handler;
        private string header;
        private string title;

        public FeaturePopupHtmlFormatter(FeaturePopupRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteFeatureHtmlPopupBreadcrumbs(handler);
        }

        public override void Init()
        {
            // Base initialisation runs first, and the request runs next, so handler.Errors is
            // filled before Title, Header or WriteBody look at it.
            base.Init();
            this.handler.ExecuteRequest();
        }

        protected override string Title
        {
            get {
                // The title is computed once and then reused, so the error state is read only on
                // the first access.
                if (title != null)
                    return title;

                if (this.handler.Errors.Count == 0)
                {
                    title = string.Format(GetString("Rest_HtmlPopupInformation"));
                }
                else
                {
                    title = string.Format(GetString("Rest_ErrorHtmlPopupNotFound")); 
                }
                return title;
            }
        }

        protected override string Header
        {
            get {
                // Same caching as Title, and it picks the same two resource strings.
                if (header != null)
                {
                    return header;
                }

                if (this.handler.Errors.Count == 0)
                {
                    header = string.Format(GetString("Rest_HtmlPopupInformation"));
                }
                else
                {
                    header = string.Format(GetString("Rest_ErrorHtmlPopupNotFound")); 
                }
                return header;
            }
        }

        protected override void WriteBody()
        {
            if (this.handler.Errors.Count > 0)
            {
                Write("<b>");
                // The label always shows code 404, whatever errors the handler collected.
                Write(string.Format(GetString("Rest_CodeLabel"), 404));
                WriteLine("</b>");
                WriteBreakingLine();
                WriteBreakingLine();
            }
            else
            {
                WriteProperty(string.Format(GetString("Rest_HtmlPopupType")), handler.HTMLPopupType.ToString());
                switch (handler.HTMLPopupType)
                {
                    case esriServerHTMLPopupType.esriServerHTMLPopupTypeAsHTMLText:
                        // The iframe reloads the same resource with f=html, so the popup's HTML
                        // text is shown inside this page.
                        WriteLine(@"<iframe src=""?f=html""></iframe>
                            <frameset>
                            <noframes>
                            <p>
                            <i>This document is designed to be viewed using the frames feature. If you are seeing this message, you are using a non-frame-capable web client.</i><br/><br/> Link to the <a href=""?f=html"" target=""_blank"">Non-frame version</a>. <br/><br/>
                            </p> </noframes>
                            </frameset> ");
                        break;
                    // For a URL popup, the PopupString is shown as a link whose text and target
                    // are both the URL. Any other popup type writes only the type property.
                    case esriServerHTMLPopupType.esriServerHTMLPopupTypeAsURL:
                        WriteProperty(GetString("Rest_ContentUrl"), string.Format("<a href=\"{0}\">{0}</a>", handler.PopupString));
                        break;
                }

                WriteLine("<br/>");
                WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
                // The link is ServicesPath/RawRestUriEncoded with f=json&pretty=true, the pretty
                // JSON form of this resource.
                WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>", handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
            
                Write("<br/><br/>");
            }
        }
    }
}
