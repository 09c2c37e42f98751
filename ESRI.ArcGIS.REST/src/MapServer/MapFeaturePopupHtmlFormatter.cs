/*
 * Renders an HTML page about a map feature's HTML popup. Init executes the request, and afterwards
 * Title, Header and WriteBody choose their output by whether Errors is empty. So Init must run
 * before any of them. The body is either a 404 code line, or the popup type with content that
 * depends on the type, followed by a link to the JSON form of the same resource.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapFeaturePopupHtmlFormatter : MapLayerHtmlFormatter
    {
        private MapFeaturePopupRequestHandler handler;
        private string header;
        private string title;

        public MapFeaturePopupHtmlFormatter(MapFeaturePopupRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapHtmlPopupBreadcrumbs(handler);
        }

        public override void Init()
        {
            base.Init();
            // The request runs after base.Init, so the Errors checks below see its outcome.
            handler.ExecuteRequest();
        }

        protected override string Title
        {
            get
            {
                // The title is computed on first read and cached, so errors added later do not
                // change it.
                if (title == null)
                {
                    if (handler.Errors.Count == 0)
                    {
                        title = string.Format(GetString("Rest_HtmlPopupInformation"));
                    }
                    else
                    {
                        title = string.Format(GetString("Rest_ErrorHtmlPopupNotFound"));
                    }
                }

                return title;
            }
        }

        protected override String Header
        {
            get
            {
                // This is cached like Title and uses the same two texts.
                if (header == null)
                {
                    if (handler.Errors.Count == 0)
                    {
                        header = string.Format(GetString("Rest_HtmlPopupInformation"));
                    }
                    else
                    {
                        header = string.Format(GetString("Rest_ErrorHtmlPopupNotFound"));
                    }
                }
                return header;
            }
        }

        protected override void WriteBody()
        {
            if (handler.Errors.Count > 0)
            {
                Write("<b>");
                // The code shown is always 404, whatever error was recorded.
                Write(string.Format(GetString("Rest_CodeLabel"), 404));
                WriteLine("</b>");
                WriteBreakingLine();
                WriteBreakingLine();
            }
            else
            {
                
                WriteProperty(string.Format(GetString("Rest_HtmlPopupType")), handler.HTMLPopupType.ToString());

                // Only the HTML-text and URL popup types add content; any other type shows only
                // its type line.
                switch (handler.HTMLPopupType)
                {
                    case esriServerHTMLPopupType.esriServerHTMLPopupTypeAsHTMLText:

                                // The frame's "?f=html" is relative, so it loads the current
                                // resource with only its query replaced.
                                WriteLine(@"<iframe src=""?f=html""></iframe>
                            <frameset>
                            <noframes>
                            <p>
                            <i>This document is designed to be viewed using the frames feature. If you are seeing this message, you are using a non-frame-capable web client.</i><br/><br/> Link to the <a href=""?f=html"" target=""_blank"">Non-frame version</a>. <br/><br/>
                            </p> </noframes>
                            </frameset> ");

                        break;
                    case esriServerHTMLPopupType.esriServerHTMLPopupTypeAsURL:

                        // The popup URL is put into both the href and the link text, escaped
                        // for HTML.
                        WriteProperty(GetString("Rest_ContentUrl"), string.Format("<a href=\"{0}\">{0}</a>", System.Security.SecurityElement.Escape(this.handler.PopupString)));

                        break;
                }
                
                WriteLine("<br/>");
                WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel"))); 

                      // Example: ServicesPath "S" and RawRestUriEncoded "R" give the link
                      // "S/R?f=json&pretty=true".
                      WriteLine(string.Format(@"&nbsp;&nbsp;<a target=""_blank"" href=""{0}/{1}?f=json&pretty=true"">{2}</a>", this.handler.ServicesPath, this.handler.RawRestUriEncoded, GetString("Rest_REST"))); 
                Write("<br/><br/>");           
            }
        }
    }
}
