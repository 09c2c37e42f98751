/*
 * Renders the HTML page that lists every layer and standalone table of a map service. The
 * constructor wraps each per-layer and per-table request handler in its own MapLayerHtmlFormatter,
 * copies the outer Pretty setting to it and disables its gzip. WriteBody then writes a heading for
 * each layer followed by that formatter's properties, a tables section when tables exist, and a
 * link to the JSON form of this resource. Title and Header are looked up once and cached. The
 * relationship and link helpers build anchors from the handler's URL and layer name data.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST;
#endregion

namespace ESRI.ArcGIS.REST.MapServer
{
    #region LayersHtmlFormatter
    // This class was changed to use the MapLayerHtmlFormatter for everything so the output between map server and map server layers
    // would be more consistent.
    internal class LayersHtmlFormatter : HtmlFormatter
    {
        LayersRequestHandler handler;
        /// <summary>
        /// Created only when the handler has layer handlers; WriteBody iterates it, so it relies on
        /// LayerHandlers being non-null whenever there are no errors.
        /// </summary>
        List<MapLayerHtmlFormatter> layerFormatters;
        List<MapLayerHtmlFormatter> tableFormatters;
        string header, title;
        /// <summary>
        /// True only when TableHandlers was non-null; it guards the tables section because
        /// tableFormatters stays null otherwise.
        /// </summary>
        bool hasTables;

        public LayersHtmlFormatter(LayersRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // Initialize layer formatters
            if (handler.LayerHandlers != null)
            {
                // MapLayerInfos.Length only sets the initial capacity; the list holds one
                // formatter per entry in LayerHandlers.
                layerFormatters = new List<MapLayerHtmlFormatter>(handler.MapLayerInfos.Length);
                foreach (MapLayerRequestHandler mlhndlr in handler.LayerHandlers)
                {
                    // Each sub-handler takes the outer Pretty setting, so the nested output is
                    // formatted the same way as this page.
                    mlhndlr.Pretty = handler.Pretty;
                    MapLayerHtmlFormatter mlh = new MapLayerHtmlFormatter(mlhndlr);
                    mlh.allowGzip = false;   // turn off Gzip since we are wrapping multiple formatters
                    layerFormatters.Add(mlh);
                }
            }
            // Initialize table formatters
            if (handler.TableHandlers != null)
            {
                hasTables = true;
                tableFormatters = new List<MapLayerHtmlFormatter>(handler.StandaloneTableInfos.Length);
                foreach (MapLayerRequestHandler mlhndlr in handler.TableHandlers)
                {
                    mlhndlr.Pretty = handler.Pretty;
                    MapLayerHtmlFormatter mlh = new MapLayerHtmlFormatter(mlhndlr);
                    mlh.allowGzip = false;   // turn off Gzip since we are wrapping multiple formatters
                    tableFormatters.Add(mlh);
                }
            }
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
        }

        protected override string Title
        {
            get
            {
                // The resource string is resolved once and cached; if the lookup throws, the error
                // string is cached instead.
                if (title == null)
                {
                    try
                    {
                        title = GetString("Rest_AllLayers");
                    }
                    catch { title = GetString("Rest_Error"); }
                }

                return title;
            }
        }

        protected override string Header
        {
            get
            {
                // Uses the same lazy caching as Title, with its own fallback resource name.
                if (header == null)
                {
                    try
                    {
                        header = GetString("Rest_LayersLabel");
                    }
                    catch { header = GetString("Rets_Error"); }
                }

                return header;
            }
        }

        protected override void WriteBody()
        {
            // Any recorded error skips the whole body, including the supported-interfaces link.
            if (Errors.Count > 0)
                return;

            // Write out each layer's properties as we do currently
            MapLayerRequestHandler handlr;
            foreach (MapLayerHtmlFormatter mlh in layerFormatters)
            {
                handlr = mlh.Handler as MapLayerRequestHandler;
                // Each layer gets a heading built from its MapLayerInfo; its own formatter then
                // writes the property listing into this page.
                WriteLayerTitle(handlr.MapLayerInfo);
                mlh.WriteProperties();
            }

            // Write out each table's properties
            MapLayerRequestHandler tableHandlr;
            if (hasTables)
            {
                // The tables heading is written once, before all the table sections.
                WriteTableHeader();
                foreach (MapLayerHtmlFormatter mlh in tableFormatters)
                {
                    tableHandlr = mlh.Handler as MapLayerRequestHandler;
                    // Table headings use StandAloneTableInfo rather than MapLayerInfo.
                    WriteTableTitle(tableHandlr.StandAloneTableInfo);
                    mlh.WriteProperties();
                }
            }

            WriteSupportedInterfaces();


        }

        private void WriteSupportedInterfaces()
        {
            WriteLine(String.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            // The link points at this resource with f=json&pretty=true, built from ServicesPath
            // and the encoded REST path.
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
                                handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
        }

        private void WriteTableHeader()
        {
            WriteLine("<div class='restHeader'>");
            Write(String.Format(GetString("Rest_BoldH2String"), GetString("Rest_TablesLabel")));
            WriteBreakingLine();
            WriteLine("</div>");
        }

        #region Writing Information per Layer
        private void WriteLayerTitle(MapLayerInfo mli)
        {
            // The resource is a format string filled with the layer name and the layer ID.
            string str = String.Format(GetString("Rest_LayerAndIDValues"), mli.Name, mli.LayerID);
            // Make layer title stand out.
            WriteBreakingLine();
            Write(String.Format(GetString("Rest_BoldH3String"), str));
            WriteBreakingLine();
        }

        private void WriteTableTitle(StandaloneTableInfo sti)
        {

            string str = String.Format(GetString("Rest_TableAndIDValues"), sti.Name, sti.ID);
            // Make table title stand out.
            WriteBreakingLine();
            Write(String.Format(GetString("Rest_BoldH3String"), str));
            WriteBreakingLine();
        }

        /// <summary>
        /// The label and the list tags are written even when relationships is null, giving an empty
        /// list.
        /// </summary>
        private void WriteRelationshipsPropertyLoc(RelateInfo[] relationships)
        {
            // show relationships even if the layer has relationships but the related layers do not have this layer as a related layer.

            Write("<b>");
            Write(GetString("Rest_RelationshipsLabel"));
            WriteLine("</b>");
            WriteLine("<ul>");
            if (relationships != null)
            {
                var layerdict = handler.LayerIdsAndNames;
                // Trimming trailing slashes and digits removes a trailing layer ID, so
                // "…/MapServer/5" becomes "…/MapServer" and the related ID can be appended.
                char[] trimchar = new char[] { '/', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
                string uri = handler.RawRestUriEncoded.TrimEnd(trimchar);

                foreach (RelateInfo ri in relationships)
                {
                    Write("<li>");
                    Write(String.Format("{0} ({1}) <i> -- Related To: </i>", ri.Name, ri.RelationshipID));
                    // The link text is the related layer's name, looked up by RelatedTableID in
                    // LayerIdsAndNames.
                    Write(String.Format("<a href=\"{0}/{1}/{2}\">{3}</a> ", handler.ServicesPath, uri, ri.RelatedTableID, layerdict[ri.RelatedTableID]));
                    Write(String.Format(GetString("Rest_ParentheticInfo"), ri.RelatedTableID));
                    WriteLine("</li>");
                }
            }
            WriteLine("</ul>");
        }

        #endregion

        /// <summary>
        /// Builds one anchor per layer by replacing the last segment of the raw URL with the layer
        /// ID, so ".../MapServer/layers" with ID 2 gives ".../MapServer/2".
        /// </summary>
        private List<string> GetSublayerLinksList(List<MapLayerInfo> mlis)
        {
            List<string> links = new List<string>();

            string mapLayerUrl = handler.RawUrl;
            // Keeps everything up to and including the last '/'; when there is no '/', LastIndexOf
            // returns -1 and the prefix is empty. The prefix is HTML-encoded before it goes into
            // href.
            string mapLayerUrlTrim = HttpUtility.HtmlEncode(mapLayerUrl.Substring(0, mapLayerUrl.LastIndexOf('/') + 1));
            foreach (MapLayerInfo mli in mlis)
            {
                links.Add(String.Format("<a href=\"{0}{1}\">{2}</a>", mapLayerUrlTrim, mli.LayerID, mli.Name));
            }
            return links;
        }

        private string GetParentLayerLink(MapLayerInfo mli)
        {
            string mapLayerUrl = handler.RawUrl;
            string mapLayerUrlTrim = HttpUtility.HtmlEncode(mapLayerUrl.Substring(0, mapLayerUrl.LastIndexOf('/') + 1));
            // Uses the same prefix rule as GetSublayerLinksList, for a single layer.
            mapLayerUrlTrim = mapLayerUrlTrim + mli.LayerID;
            return string.Format("<a href=\"{0}\">{1}</a>", mapLayerUrlTrim, mli.Name);
        }
    }
    #endregion
}
