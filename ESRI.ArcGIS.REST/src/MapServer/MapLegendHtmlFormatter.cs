/*
 * Renders a map service's legend as an HTML table: one row per layer, with its name and ID,
 * holding a nested table of symbol images and labels. Title and Header compute the same localized
 * caption once and cache it. WriteBody builds each layer's image base path from the services path,
 * the service name, "MapServer", the layer ID and "images", then joins that with each symbol's
 * image URL.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    class MapLegendHtmlFormatter : HtmlFormatter
    {
        private MapLegendRequestHandler handler;
        /// <summary>
        /// Cached after the first read, so the caption is computed once per formatter.
        /// </summary>
        private string title;
        private string header;

        public MapLegendHtmlFormatter(MapLegendRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapLegendBreadcrumbs(handler);
        }

        protected override string Title
        {
            get
            {
                if (this.title == null)
                {
                    try
                    {
                        this.title = GetString("Rest_Legend") + " (" + handler.MapServiceName + ")";
                    }
                    catch
                    {
                        // If building the caption throws, the localized error text is cached in
                        // its place.
                        this.title = GetString("Rest_Error");
                    }
                }
                return title;
            }
        }

        protected override string Header
        {
            get
            {
                if (this.header == null)
                {
                    try
                    {
                        this.header = GetString("Rest_Legend") + " (" + handler.MapServiceName + ")";
                    }
                    catch
                    {
                        this.header = GetString("Rest_Error");
                    }
                }
                return this.header;
            }
        }

        protected override void WriteBody()
        {
            // Any recorded error skips the whole legend table, including the interface links.
            if (this.Errors.Count > 0)
            {
                return;
            }
            WriteLine("<table class='formTable'>");
            
            MapServerLegendInfo[] layerInfos = handler.MapInfo.LegendInfo; 
            // The base path becomes servicesPath/MapServiceName/MapServer.
            string servicesurl = handler.GetServicesPath();
            servicesurl = RestUtils.CombineUri(servicesurl, handler.MapServiceName);
            servicesurl = RestUtils.CombineUri(servicesurl, "MapServer");
            foreach (MapServerLegendInfo layerinfo in layerInfos)
            {
                // For layer 3, the image base becomes
                // servicesPath/MapServiceName/MapServer/3/images.
                string relurl = RestUtils.CombineUri(servicesurl, layerinfo.LayerID.ToString());
                relurl = RestUtils.CombineUri(relurl, "images");
                WriteLine("<tr><td>");
                WriteLine(string.Format("<b>{0}</b> ({1})", RestUtils.EncodeHtml(layerinfo.Name), layerinfo.LayerID));
                WriteLine("<table>");
                foreach (MapServerLegendGroup group in layerinfo.LegendGroups)
                {
                    // A group with no legend classes gets a single "not available" row.
                    if (group.LegendClasses == null)
                    {
                        WriteLine("<tr valign=\"middle\"><td><i>"+ GetString("Rest_NotAvailable")+"</i></td></tr>");
                    }
                    else
                    {
                        foreach (MapServerLegendClass legendclass in group.LegendClasses)
                        {
                            // Null classes in a group are skipped and write no row.
                            if (legendclass == null)
                            {
                                continue;
                            }

                            string symbolimgstring;
                            string relsymbolimgurl = RestUtils.CombineUri(relurl, legendclass.SymbolImage.ImageURL);
                            // The empty check runs on the combined URL, not on ImageURL by itself.
                            if (!String.IsNullOrEmpty(relsymbolimgurl))
                            {
                                symbolimgstring = "<img src='" + relsymbolimgurl + "'/>";
                            }
                            else
                            {
                                symbolimgstring = string.Format("<i>{0}</i>", GetString("Rest_PictureUrlNotSpecified"));
                            }

                            WriteLine("<tr valign=\"middle\">");
                            WriteLine("<td>" + symbolimgstring + "</td>");
                            // Labels and layer names are HTML-encoded; the symbol image URL is
                            // written as is.
                            WriteLine("<td>" + RestUtils.EncodeHtml(legendclass.Label) + "</td>");
                            WriteLine("</tr>");
                        }
                    }
                }
                WriteLine("</table>");
            }
            WriteLine("</table>");
            WriteSupportedInterfaces();
        }

        /// <summary>
        /// Only the REST JSON link is offered for the legend page.
        /// </summary>
        private void WriteSupportedInterfaces()
        {
            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
                handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
            WriteBreakingLine("<br/>");
        }
    }
}
