/*
 * Renders the HTML description page of a map service. WriteBody walks the handler's MapServiceInfo
 * and MapInfo in a fixed order: viewer links, footprint link, description and map name, legend and
 * all-layers links, the nested layer tree, standalone tables, map metadata, tile cache details for
 * a map with a single fused cache, extents, optional time info, units, image formats and document
 * info. Interface links, operations and custom extensions come last. Links are built from the
 * handler's services path and encoded REST path. Errors recorded before rendering suppress the
 * body, and any exception while writing becomes a not-found RestException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.UI;
using ESRI.ArcGIS.ADF.ArcGISServer;


namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapServerHtmlFormatter : HtmlFormatter
    {
        MapServerRequestHandler handler;
        public MapServerHtmlFormatter(MapServerRequestHandler handler) : base(handler) 
        {
            this.handler = handler;

        }
        protected override string Header
        {
            get { return String.Format(GetString("Rest_ParenDescription"),handler.MapServiceName, "MapServer"); }
        }

        protected override void WriteBody()
        {
            // When errors are already recorded, the body is skipped so that only those errors
            // reach the page.
            if (Errors.Count > 0)
            {
                return;
            }

            try
            {
                MapServiceInfo info = handler.MapServiceInfo;
                MapInfo miMapInfo = info.MapInfo;

                // Viewer links are offered only when the service has the map capability; the KML
                // footprint link is gated on its own.
                if (handler.MapServiceInfo.SupportsMapCapability)
                    WriteViewInOptions();

                WriteViewFootprintOption();


                WritePropertyLoc("Rest_ServiceDescription", info.ServiceDescription);
                WritePropertyLoc("Rest_MapName", handler.MapName);
                WriteLegendLink();
                WriteAllLayersLink();
                
                // Map Layers
                WritePropertyLoc("Rest_Layers", "");
                WriteLine("<ul id='mapLayerList'>");
                // A null layer list still produces an empty ul element, so the page structure
                // stays the same.
                if (handler.LayerNodes != null)
                {
                    WriteLayers(handler.LayerNodes);
                }
                WriteLine("</ul>");

                // Tables
                WritePropertyLoc("Rest_Tables", "");
                WriteLine("<ul id='mapTableList'>");
                // Tables follow the same rule: with none, the list element is written empty.
                if (handler.StandaloneTableInfos != null)
                {
                    WriteTables(handler.StandaloneTableInfos);
                }
                WriteLine("</ul>");

                // Description
                WritePropertyLoc("Rest_Description", miMapInfo.Description);

                // Copyright Text
                WritePropertyLoc("Rest_CopyrightText", miMapInfo.CopyrightText);

                // Spatial Reference
                WritePropertyLoc("Rest_SpatialReference", SpatialReferenceToString(miMapInfo.SpatialReference));

                // Single Fused MapCache
                WritePropertyLoc("Rest_SingleFusedMapCache", miMapInfo.HasSingleFusedMapCache.ToString().ToLower());

                // Tile details are written only for cached maps and are nested inside their own
                // list.
                if (miMapInfo.HasSingleFusedMapCache)
                {
                    // TileInfo
                    WritePropertyLoc("Rest_TileInfo", "");
                    WriteLine("<ul id='tileCacheInfo'>");

                    // Height
                    WriteListItemPropertyLoc("Rest_Height", miMapInfo.TileCacheInfo.TileRows.ToString());

                    // Width
                    WriteListItemPropertyLoc("Rest_Width", miMapInfo.TileCacheInfo.TileCols.ToString());

                    // DPI
                    WriteListItemPropertyLoc("Rest_DPI", miMapInfo.TileCacheInfo.DPI.ToString());

                    // LOD Info

                    const String NUM_LEVELS_TEMPLATE = "<i>{0}</i>";

                    // The localized text is wrapped in italics first, and the result is then
                    // itself used as a format string whose placeholder receives the number of
                    // levels. With 20 LODs, for example, the count 20 ends up inside the italic
                    // text.
                    String numLevels = String.Format(NUM_LEVELS_TEMPLATE, GetString("Rest_NumLevels"));
                    WriteListItemPropertyLoc("Rest_LOD", String.Format(numLevels, miMapInfo.TileCacheInfo.LODInfos.Length.ToString()));


                    // The doubled braces survive this first Format, leaving a template with three
                    // placeholders. Each level fills them with its level ID and the two
                    // coordinates of one boundary tile.
                    String tileLinkTemplate = String.Format("{0}/{1}/tile/{{0}}/{{1}}/{{2}}", handler.ServicesPath, handler.RawRestUriEncoded);

                    WriteLine("<ul>");
                    foreach (LODInfo lodInfo in miMapInfo.TileCacheInfo.LODInfos)
                    {
                        WriteLine("<li>");

                        WriteLine(String.Format(GetString("Rest_LevelIDValue"), lodInfo.LevelID));

                        // Two coordinate pairs are computed from the full extent, the cache info
                        // and the level. Index 0 feeds the start tile link and index 1 feeds the
                        // end tile link.
                        int[][] startEndTiles = RestUtils.getBoundaryTileCoords(miMapInfo.FullExtent, miMapInfo.TileCacheInfo,lodInfo);

                        String startTileLink = String.Format(tileLinkTemplate, lodInfo.LevelID, startEndTiles[0][0], startEndTiles[0][1]);
                        String endTileLink = String.Format(tileLinkTemplate, lodInfo.LevelID, startEndTiles[1][0], startEndTiles[1][1]);
                        WriteLine(String.Format("[<a href=\"{0}\">{1}</a>,", startTileLink, GetString("Rest_StartTile")));
                        WriteLine(String.Format("<a href=\"{0}\">{1}</a>]", endTileLink, GetString("Rest_EndTile")));
                        WriteLine("<ul>");
                        WriteBreakingLine(String.Format(GetString("Rest_ResolutionValue"), lodInfo.Resolution));
                        WriteLine(String.Format(GetString("Rest_ScaleValue"), lodInfo.Scale));
                        WriteLine("</ul>");

                        WriteLine("</li>");
                    }
                    WriteLine("</ul>");

                    // Format
                    WriteLine(String.Format(GetString("Rest_FormatListItemValue"), miMapInfo.TileImageInfo.CacheTileFormat));

                    // Compression Quality
                    WriteLine(String.Format(GetString("Rest_CompQualListItemValue"), miMapInfo.TileImageInfo.CompressionQuality));

                    // Origin Property Items
                    WriteLine("<li>");
                    WriteLine(String.Format("<b>{0} </b>", GetString("Rest_OriginLabel")));
                    WriteLine("<ul>");

                    // The origin's spatial reference is optional, and its line is written only
                    // when present.
                    PointN origin = miMapInfo.TileOrigin;

                    WriteBreakingLine(String.Format(GetString("Rest_XValue"), origin.X));
                    WriteBreakingLine(String.Format(GetString("Rest_YValue"), origin.Y));
                    if (origin.SpatialReference != null)
                    {
                        WriteBreakingLine(String.Format(GetString("Rest_SpatialReferenceValue"), SpatialReferenceToString(origin.SpatialReference)));
                    }
                    WriteLine("</ul>");
                    WriteLine("</li>");


                    // Spatial Reference

                    Write("<li>");
                    WriteLine(String.Format(GetString("Rest_SpatialReferenceBoldValue"), SpatialReferenceToString(miMapInfo.TileCacheInfo.SpatialReference)));
                    WriteLine("</li>");

                    WriteLine("</ul>");
                }

                // Initial Extent
                WriteExtentPropertyLoc("Rest_InitialExtent", miMapInfo.InitialExtent);

                // Full Extent
                WriteExtentPropertyLoc("Rest_FullExtent", miMapInfo.FullExtent);

                // Time Info
                if (miMapInfo.MapServerInfo.FullTimeExtent != null)
                {
                    // Time info appears only for maps that have a full time extent.
                    WriteTimeInfoPropertyLoc("Rest_TimeInfo", miMapInfo.MapServerInfo.FullTimeExtent);
                }

                //Units
                WritePropertyLoc("Rest_Units", miMapInfo.Units);


                // SupportedImageFormats
                WriteSupportedImageFormats();

                // Document Info
                WritePropertyLoc("Rest_DocumentInfo", "");
                WriteLine("<ul id='documentInfoList'>");
                // Each document-info property becomes one list item showing the key and value in
                // bold.
                foreach (PropertySetProperty p in info.DocumentInfo.PropertyArray)
                {
                    Write("<li>");
                    Write(String.Format(GetString("Rest_GenericBoldDescription2"), p.Key, p.Value));
                    WriteLine("</li>");
                }
                WriteLine("</ul>");

                // Interface links, then operations, then extensions close the body.
                WriteSupportedInterfaces();
                WriteOperations();
                WriteSupportedExtensions();
            }
            catch
            {
                // Any exception from the sections above becomes a 404 naming the service; the
                // original details are not kept.
                string errorString = String.Format(GetString("Rest_ServiceNotAvailable"), handler.MapServiceName, "MapServer");
                throw new RestException(errorString, null, HttpStatusCode.NotFound);
            }
        }
        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
        }



        /// <summary>
        /// The REST link is always written. The SOAP link and the OGC capability links are written
        /// only when a SOAP URL is configured.
        /// </summary>
        private void WriteSupportedInterfaces()
        {
            WriteLine(String.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>", handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
            if (!String.IsNullOrEmpty(handler.SoapUrl))
            {
                // Each link stays null unless the matching extension name appears in the service's
                // extension list. Only non-null links are written, after the SOAP link.
                string wmsGetCapabilitiesLink = null;
                string wfsGetCapabilitiesLink = null;
                string wcsGetCapabilitiesLink = null;
                string mobileLink = null;
                    foreach (string extension in handler.MapServiceInfo.Extensions)
                    {
                        // Extension names are compared with exact, case-sensitive string equality.
                        if (extension == "WMSServer")
                        {
                            wmsGetCapabilitiesLink = String.Format("{0}/{1}/{2}?request=GetCapabilities&service=WMS", handler.SoapUrl, handler.RawRestUriEncoded, "WMSServer");
                        }
                        else if (extension == "WFSServer")
                        {
                            wfsGetCapabilitiesLink = String.Format("{0}/{1}/{2}?request=GetCapabilities&service=WFS", handler.SoapUrl, handler.RawRestUriEncoded, "WFSServer");
                        }
                        else if (extension == "WCSServer")
                        {
                            wcsGetCapabilitiesLink = String.Format("{0}/{1}/{2}?request=GetCapabilities&service=WCS", handler.SoapUrl, handler.RawRestUriEncoded, "WCSServer");
                        }
                        else if (extension == "MobileServer")
                        {
                            mobileLink = String.Format("{0}/{1}/{2}?wsdl", handler.SoapUrl, handler.RawRestUriEncoded, "MobileServer");
                        }
                    }
                    WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?wsdl\">{2}</a>", handler.SoapUrl, handler.RawRestUriEncoded, GetString("Rest_SOAP")));
                    if (wmsGetCapabilitiesLink != null)
                    {
                        WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}\">{1}</a>", wmsGetCapabilitiesLink, GetString("Rest_WMS")));
                    }
                    if (wfsGetCapabilitiesLink != null)
                    {
                        WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}\">{1}</a>", wfsGetCapabilitiesLink, GetString("Rest_WFS")));
                    }
                    if (wcsGetCapabilitiesLink != null)
                    {
                        WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}\">{1}</a>", wcsGetCapabilitiesLink, GetString("Rest_WCS")));
                    }
                    if (mobileLink != null)
                    {
                        WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}\">{1}</a>", mobileLink, GetString("Rest_Mobile")));
                    }
                
            }

            //wmts urls
            foreach (string extension in handler.MapServiceInfo.Extensions)
            {
                // WMTS links are tied to the WMS extension and do not depend on the SOAP URL. They
                // use the application path and the unencoded service name rather than the encoded
                // REST path. One link points to the RESTful capabilities document and one to a
                // key-value GetCapabilities request.
                if (extension == "WMSServer")
                {
                    WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}/{2}{3}\">{4}</a>", 
                            handler.ServicesApplicationPath, 
                            handler.MapServiceName, 
                            "WMTSServer", 
                            "/1.0.0/WMTSCapabilities.xml", 
                            GetString("Rest_WMTS_REST")));

                    WriteLine(String.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}/{2}{3}\">{4}</a>", 
                            handler.ServicesApplicationPath, 
                            handler.MapServiceName, 
                            "WMTSServer", 
                            "?request=GetCapabilities&service=WMTS&version=1.0.0", 
                            GetString("Rest_WMTS_KVP")));
                }
            }
            WriteBreakingLine("<br/>");
        }


        /// <summary>
        /// Writes one list item per standalone table, linking to services path, REST path and table
        /// ID, followed by the ID in localized parenthetical text.
        /// </summary>
        private void WriteTables(StandaloneTableInfo[] tableInfos)
        {
            foreach (StandaloneTableInfo curTableInfo in tableInfos)
            {
                Write(String.Format("<li><a href=\"{0}/{1}/{2}\">{3}</a> ", handler.ServicesPath,
                    handler.RawRestUriEncoded, curTableInfo.ID, curTableInfo.Name));
                Write(String.Format(GetString("Rest_ParentheticInfo"), curTableInfo.ID));
                WriteLine("</li>");
            }
        }

        /// <summary>
        /// Legend and all-layers are relative resources under the service path, and each link is
        /// followed by two line breaks.
        /// </summary>
        private void WriteLegendLink()
        {
            WriteLine(String.Format("<a href=\"{0}/{1}/{2}\">{3}</a> ", handler.ServicesPath, handler.RawRestUriEncoded, "legend", GetString("Rest_Legend")));
            WriteBreakingLine();
            WriteBreakingLine();
        }

        private void WriteAllLayersLink()
        {
            WriteLine(String.Format("<a href=\"{0}/{1}/{2}\">{3}</a> ", handler.ServicesPath, handler.RawRestUriEncoded, "layers", GetString("Rest_AllLayersAndTables")));
            WriteBreakingLine();
            WriteBreakingLine();
        }

        /// <summary>
        /// Writes the layer tree depth-first. Each node becomes a list item linking to its layer
        /// ID. A node with children gets a nested ul filled by a recursive call, so sublayers
        /// appear under their parent in list order.
        /// </summary>
        private void WriteLayers(List<LayerNode> nodes)
        {
            MapLayerInfo info;
            foreach (LayerNode node in nodes)
            {
                info = node.MapLayerInfo;

                Write(String.Format("<li><a href=\"{0}/{1}/{2}\">{3}</a> ", handler.ServicesPath, handler.RawRestUriEncoded, info.LayerID, info.Name));
                Write(String.Format(GetString("Rest_ParentheticInfo"), info.LayerID));
                WriteLine("</li>");
                
                if (node.Children.Count > 0)
                {
                    WriteLine("<ul>");
                    WriteLayers(node.Children);
                    WriteLine("</ul>");
                }
            }
        }




        /// <summary>
        /// Writes viewer links on one line under a bold label, with each viewer gated separately.
        /// ArcMap and ArcGIS Explorer need a SOAP URL, and Explorer and Google Earth also need KML
        /// to be allowed. The JavaScript, ArcGIS.com, Virtual Earth and Google Maps links need
        /// their configured URLs.
        /// </summary>
        private void WriteViewInOptions()
        {
            WriteLine(String.Format("<b>{0} </b>", GetString("Rest_ViewInLabel")));

            String link = null;
            if (!String.IsNullOrEmpty(handler.SoapUrl))
            {
                link = String.Format("{0}/{1}?f={2}", handler.ServicesPath, handler.RawRestUriEncoded, "lyr")+"&v=9.3";
                WriteLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", link, GetString("Rest_ArcMap")));

                if (handler.MapServiceInfo.AllowKml)
                {
                    link = String.Format("{0}/{1}?f={2}", handler.ServicesPath, handler.RawRestUriEncoded, "nmf");
                    WriteLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", link, GetString("Rest_ArcGIS_Explorer")));
                }
            }

            //if ArcGIS js URL provided arcgis is supported
            if (!String.IsNullOrEmpty(handler.RestConfig.JsApi.ArcGIS))
            {
                link = String.Format("{0}/{1}?f={2}", handler.ServicesPath, handler.RawRestUriEncoded, "jsapi");
                WriteLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\" target=\"_blank\">{1}</a>", link, GetString("Rest_ArcGIS_JSAPI")));
            }

            if (handler.MapServiceInfo.AllowKml)
            {
                link = String.Format("{0}/{1}/kml/{2}", handler.ServicesPath, handler.RawRestUriEncoded, "mapImage.kmz");
                WriteLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", link, GetString("Rest_GoogleEarth")));
            }

            // The ArcGIS.com link is considered when security is off, or when KML is allowed even
            // with security on.
            if (!handler.RestAppConfig.SecurityEnabled || handler.MapServiceInfo.AllowKml)
            {
                String mapParamName = String.Empty;
                // A cached map whose spatial reference WKID is none of the three listed is passed
                // as basemapUrl. Every other map, cached or not, is passed as url.
                if (handler.MapServiceInfo.MapInfo.HasSingleFusedMapCache && 
                    handler.MapServiceInfo.MapInfo.SpatialReference.WKID != 102100 && 
                    handler.MapServiceInfo.MapInfo.SpatialReference.WKID != 3857 &&
                    handler.MapServiceInfo.MapInfo.SpatialReference.WKID != 102113)
                {
                    mapParamName = "basemapUrl";
                }
                else 
                {
                    mapParamName = "url";
                }

                if (!String.IsNullOrEmpty(handler.RestConfig.JsApi.ArcGISDotCOM))
                {
                    // The service address is built from the application path and the raw,
                    // not-yet-encoded REST path. It is URL-encoded once here so it can travel as a
                    // single query parameter value.
                    String soapUrlParamString = String.Format("{0}/{1}", handler.ServicesApplicationPath, handler.RawRestUri);

                    soapUrlParamString = HttpUtility.UrlEncode(soapUrlParamString);
                    link = String.Format("{0}?{1}={2}&source={3}", handler.RestConfig.JsApi.ArcGISDotCOM,mapParamName,soapUrlParamString, 
                        HttpUtility.UrlEncode("sd"));
                    WriteLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\" target=\"_blank\">{1}</a>", link, GetString("Rest_ArcGISDotCOM")));
                }
            }

            //if this is extended by a virtual earth extension and virtual earth url provided give view in virtual earth option
            if (handler.MapInfo.SupportsVE && !String.IsNullOrEmpty(handler.RestConfig.JsApi.VE))
            {
                // The Virtual Earth and Google Maps links each also emit a small superscript
                // terms-of-use link whose target comes from configuration.
                link = String.Format("{0}/{1}?f={2}", handler.ServicesPath, handler.RawRestUriEncoded, "ve");
                WriteLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\" target=\"_blank\">{1}</a>", link, GetString("Rest_VirtualEarth")));
                WriteLine(String.Format("<sup style=\"font-size:80%\">(<a href=\"{0}\" target=\"_blank\">{1}</a>)</sup>", handler.RestConfig.JsApi.VETerms, GetString("Rest_TermsOfUse")));
            }

            //if this is extended by a google maps extension and the google maps url is provided give view in google maps option
            if (handler.MapInfo.SupportsGMaps && !String.IsNullOrEmpty(handler.RestConfig.JsApi.GMaps))
            {
                link = String.Format("{0}/{1}?f={2}", handler.ServicesPath, handler.RawRestUriEncoded, "gmaps");
                WriteLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\" target=\"_blank\">{1}</a>", link, GetString("Rest_GoogleMaps")));
                WriteLine(String.Format("<sup style=\"font-size:80%\">(<a href=\"{0}\" target=\"_blank\">{1}</a>)</sup>", handler.RestConfig.JsApi.GMapsTerms, GetString("Rest_TermsOfUse")));
            }
            WriteBreakingLine("<br/>");

        }

        /// <summary>
        /// The footprint link is written only when KML is allowed, as a kmz request on the service
        /// itself.
        /// </summary>
        private void WriteViewFootprintOption()
        {
            if (handler.MapServiceInfo.AllowKml)
            {
                WriteLine(String.Format("<b>{0} </b>", GetString("Rest_ViewFootprintInLabel")));

                String kmlLink = String.Format("{0}/{1}?f={2}", handler.ServicesPath, handler.RawRestUriEncoded, "kmz");
                WriteLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", kmlLink, GetString("Rest_GoogleEarth")));
                WriteBreakingLine("<br/>");
            }
        }

        /// <summary>
        /// Operations are collected only when the service reports at least one capability;
        /// otherwise an empty list goes to the base writer.
        /// </summary>
        private void WriteOperations()
        {
            List<Pair> ops = new List<Pair>();
            
            if (handler.MapServiceInfo.Capabilities.Count > 0)
            {
                if (handler.MapServiceInfo.SupportsMapCapability)
                {
                    EnvelopeN initExtent = handler.MapInfo.InitialExtent;
                    // Invariant culture keeps a period as the decimal separator, so the
                    // comma-separated bbox stays parseable. Under a culture that uses commas for
                    // decimals, an XMin of 1.5 would print as 1,5 and split into two values.
                    String parameters = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}?bbox={1},{2},{3},{4}", "export", initExtent.XMin, initExtent.YMin, initExtent.XMax, initExtent.YMax);
                    ops.Add(new Pair(parameters, GetString("Rest_ExportMap")));
                }

                // Identify and find are both gated on the query capability.
                if (handler.MapServiceInfo.SupportsQueryCapability)
                {
                    ops.Add(new Pair("identify", GetString("Rest_Identify")));
                }

                if (handler.MapServiceInfo.SupportsQueryCapability)
                {
                    ops.Add(new Pair("find", GetString("Rest_Find")));
                }

                // KML generation requires both KML to be allowed and a KmlServer entry among the
                // extensions.
                if (handler.MapServiceInfo.AllowKml && handler.MapServiceInfo.Extensions.Contains("KmlServer"))
                {
                    ops.Add(new Pair("generatekml", GetString("Rest_GenerateKml")));
                }
            }

            WriteSupportedOperations(ops);

        }

        private void WriteSupportedImageFormats()
        {
            WritePropertyLoc("Rest_SupportedImageFormats", handler.MapInfo.ImageFormats);
        }

        /// <summary>
        /// Nothing, not even the label, is written when the service has no custom extensions.
        /// </summary>
        private void WriteSupportedExtensions()
        {
            List<string> extensions = handler.MapServiceInfo.CustomExtensions;

            if (extensions.Count > 0)
            {
                WriteLine(String.Format("<b>{0} </b>", GetString("Rest_SupportedExtensionsLabel")));

                // The doubled braces leave placeholders for the relative path and the link text.
                // An extension named X, for example, yields a link to the service path plus
                // exts/X, labeled X.
                string formatString = String.Format("&nbsp;&nbsp;<a href=\"{0}/{1}/{{0}}\">{{1}}</a>", Handler.ServicesPath, Handler.RawRestUriEncoded);

                foreach (string extensionName in extensions)
                {
                    WriteLine(String.Format(formatString, "exts/" + extensionName, extensionName));
                }
            }
        }
    }
}
