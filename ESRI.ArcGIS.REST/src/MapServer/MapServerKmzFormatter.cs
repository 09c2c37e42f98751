/*
 * Produces the KML for a map service: one Placemark at the centre of the geographic initial
 * extent, with an HTML description that holds a thumbnail, document properties, view-in links,
 * layer names, the full extent and links to the service interfaces. WriteKmlContent writes the XML
 * skeleton and calls GetDescription. GetDescription then builds the HTML in a fixed order through
 * the Append helpers. Every link is derived from ServicesApplicationPath, RawRestUriEncoded or
 * SoapUrl on the shared handler.
 */
using System;
using System.Xml;
using System.Text;
using System.Globalization;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapServerKmzFormatter : KmzFormatter
    {
        private MapServerRequestHandler handler;

        public MapServerKmzFormatter(MapServerRequestHandler handler, string filename)
            : base(handler, filename)
        {
            this.handler = handler;
        }

        protected override void WriteKmlContent(XmlTextWriter writer)
        {
            MapServiceInfo serviceInfo = handler.MapServiceInfo;
            // The title comes from a localized format string filled with the service name and
            // "MapServer"; the same title names both the Document and the Placemark.
            string title = string.Format(GetString("Rest_KmlServiceNameAndType"), handler.MapServiceName, "MapServer");
            string url = string.Format("{0}/{1}/{2}", handler.ServicesApplicationPath, handler.MapServiceName, "MapServer");
            string link = String.Format("atom:link type=\"text/html\" href=\"{0}\" rel=\"alternate\"", url);

            writer.WriteStartElement("Document");
                writer.WriteElementString("name", title);
                    writer.WriteElementString(link, null);
                writer.WriteStartElement("Placemark");

                    writer.WriteElementString("name", title);

                    writer.WriteStartElement("Snippet");
                        writer.WriteCData(XmlEscape(serviceInfo.ServiceDescription));
                    writer.WriteEndElement(); //Snippet

                    writer.WriteStartElement("description");
                        // The HTML is wrapped in CDATA so its tags reach the KML client as text to
                        // render, not as KML child elements.
                        writer.WriteCData(GetDescription());
                    writer.WriteEndElement(); // description

                    EnvelopeN extent = handler.MapServiceInfo.MapInfo.GeogInitialExtent;
                    // This is the centre of the initial extent, so XMin -10 and XMax 30 give a
                    // longitude of 10.
                    double lng = (extent.XMin + extent.XMax) / 2;
                    double lat = (extent.YMin + extent.YMax) / 2;
                    writer.WriteStartElement("LookAt");
                        // ToString uses the invariant culture, so a period is always written as
                        // the decimal separator.
                        writer.WriteElementString("longitude", lng.ToString(CultureInfo.InvariantCulture));
                        writer.WriteElementString("latitude", lat.ToString(CultureInfo.InvariantCulture));
                        // The range here is fixed, unlike the NetworkLink formatter, which derives
                        // it from the extent width.
                        writer.WriteElementString("range", "2500000");
                    writer.WriteEndElement(); // Lookat

                    // A point at the same centre becomes the Placemark geometry through
                    // WritePoint, so the pin and the camera line up.
                    ESRI.ArcGIS.ADF.ArcGISServer.PointN pt = new ESRI.ArcGIS.ADF.ArcGISServer.PointN();
                    pt.X = lng;
                    pt.Y = lat;
                    WritePoint(writer, pt);

                writer.WriteEndElement(); // Placemark
            writer.WriteEndElement(); // Document
        }

        private string GetDescription()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(); // add a line break after the <description> tag so it will render the table properly

            // The thumbnail uses the map's current Extent, while the Placemark position uses the
            // geographic initial extent.
            EnvelopeN ext = handler.MapInfo.Extent;
            string footprintUrl = string.Format("{0}/{1}/{2}", handler.ServicesApplicationPath, handler.MapServiceName, "MapServer");
            // The invariant culture keeps periods as decimal separators, so the commas only
            // separate the four values, for example "-180,-90,180,90".
            string bbox = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", ext.XMin, ext.YMin, ext.XMax, ext.YMax);
            // With footprint "P/World/MapServer" and that bbox, the result is
            // "P/World/MapServer/export?bbox=-180,-90,180,90&imageSR=4326&size=150,150&f=image", a
            // 150 by 150 image.
            string exportUrl = string.Format("{0}/{1}?bbox={2}&imageSR=4326&size=150,150&f={3}", footprintUrl, "export", bbox, "image");

            sb.AppendLine("<table>");
            sb.AppendLine("<tr valign=\"top\">");

            sb.AppendLine("<td>");
            sb.AppendLine(string.Format("<img src=\"{0}\"/>", exportUrl));
            sb.AppendLine(string.Format("<br/><a href=\"{0}\">{1}</a></td>", footprintUrl, GetString("Rest_FootprintMore")));
            sb.AppendLine("</td>");

            sb.AppendLine("<td>");
            PropertySet doc = handler.MapServiceInfo.DocumentInfo;

            // Without document info the second cell stays empty. Otherwise each property is
            // written as a localized key and value, followed by a break.
            if (doc != null)
            {
                foreach (PropertySetProperty property in doc.PropertyArray)
                {
                    sb.Append(string.Format(GetString("Rest_GenericBoldDescription2"), property.Key, property.Value));
                    sb.AppendLine("<br />");
                }
            }

            sb.AppendLine("</td>");
            sb.AppendLine("</tr>");
            sb.AppendLine("</table>");
            
            // View-in links are added only when the service supports the map capability.
            if (handler.MapServiceInfo.SupportsMapCapability)
            {
                sb.AppendLine("<br/>");
                sb.AppendLine(string.Format("<b>{0}</b>", GetString("Rest_ViewInLabel")));
                AppendViewInOptions(sb);
            }
            // Each value is XML-escaped before it is appended under its localized label.
            AppendPropertyLoc("Rest_ServiceDescription", sb, XmlEscape(handler.MapServiceInfo.ServiceDescription));
            AppendPropertyLoc("Rest_Description", sb, XmlEscape(handler.MapInfo.Description));
            AppendPropertyLoc("Rest_CopyrightText", sb, XmlEscape(handler.MapInfo.CopyrightText));
            AppendLayers(sb);
            // Unlike the bbox, these numbers are formatted with the current culture.
            sb.AppendLine(string.Format("<b>{0} </b>[{1}, {2}] - [{3}, {4}]", GetString("Rest_FullExtentLabel"), ext.XMin, ext.YMin, ext.XMax, ext.YMax));   
            sb.Append("<br/>");
            sb.AppendLine("<br/>");

            AppendSupportedInterfaces(sb);

            return sb.ToString();
        }

        /// <summary>
        /// Appends the localized label and then the names from LayerNodes, separated by commas, for
        /// example "Roads, Parcels". With no nodes, only the label and the two breaks appear.
        /// </summary>
        private void AppendLayers(StringBuilder sb)
        {
            bool first = true;
            sb.Append(string.Format("<b>{0} </b>", GetString("Rest_LayersLabel")));

            foreach (LayerNode layerNode in handler.MapInfo.LayerNodes)
            {
                if (!first)
                {
                    sb.Append(", ");
                }

                sb.Append(layerNode.MapLayerInfo.Name);
                first = false;
            }
            sb.Append("<br />");
            sb.AppendLine("<br />");
        }

        /// <summary>
        /// The REST link is always written, but SOAP and OGC capability links appear only when
        /// SoapUrl is set.
        /// </summary>
        private void AppendSupportedInterfaces(StringBuilder sb)
        {
            sb.AppendLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
                sb.AppendLine(string.Format("&nbsp;&nbsp;<a href=\"{0}/{1}?f=json&pretty=true\">{2}</a>", handler.ServicesApplicationPath, handler.RawRestUriEncoded, GetString("Rest_REST")));

                if (!string.IsNullOrEmpty(handler.SoapUrl))
                {
                    string wms = null, wfs = null, wcs = null;
                    // Each recognised OGC server name among the extensions records one
                    // GetCapabilities URL. A repeated name overwrites the same URL, and other
                    // names are ignored.
                    foreach (string serviceName in handler.MapServiceInfo.Extensions)
                    {
                        if (serviceName == "WMSServer")
                        {
                            wms = string.Format("{0}/{1}/{2}?request=GetCapabilities&service=WMS", handler.SoapUrl, handler.RawRestUriEncoded, "WMSServer");
                        }
                        else if (serviceName == "WFSServer")
                        {
                            wfs = string.Format("{0}/{1}/{2}?request=GetCapabilities&service=WFS", handler.SoapUrl, handler.RawRestUriEncoded, "WFSServer");
                        }
                        else if (serviceName == "WCSServer")
                        {
                            wcs = string.Format("{0}/{1}/{2}?request=GetCapabilities&service=WCS", handler.SoapUrl, handler.RawRestUriEncoded, "WCSServer");
                        }
                    }
                    // The WSDL link comes first, followed by the WMS, WFS and WCS links, each only
                    // if its extension was found.
                    sb.AppendLine(string.Format("&nbsp;&nbsp;<a href=\"{0}/{1}?wsdl\">{2}</a>", handler.SoapUrl, handler.RawRestUriEncoded, GetString("Rest_SOAP")));
                    if (wms != null) sb.AppendLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", wms, GetString("Rest_WMS")));
                    if (wfs != null) sb.AppendLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", wfs, GetString("Rest_WFS")));
                    if (wcs != null) sb.AppendLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", wcs, GetString("Rest_WCS")));
                }
            sb.AppendLine("<br/>");
        }

        private void AppendViewInOptions(StringBuilder sb)
        {
            string url = null;
            if (!string.IsNullOrEmpty(handler.SoapUrl))
            {
                // The ArcMap lyr link is left out when security is enabled, while the nmf link is
                // written whenever SoapUrl is set.
                if (!handler.RestAppConfig.SecurityEnabled)
                {
                    url = string.Format("{0}/{1}?f={2}", handler.ServicesApplicationPath, handler.RawRestUriEncoded, "lyr");
                    sb.AppendLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", url,GetString("Rest_ArcMap")));
                }
                url = string.Format("{0}/{1}?f={2}", handler.ServicesApplicationPath, handler.RawRestUriEncoded, "nmf");
                sb.AppendLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", url,GetString("Rest_ArcGIS_Explorer")));
            }
            // The JavaScript API link appears only when a JsApi ArcGIS setting is configured, and
            // it opens in a new window.
            if (!string.IsNullOrEmpty(handler.RestConfig.JsApi.ArcGIS))
            {
                url = string.Format("{0}/{1}?f={2}", handler.ServicesApplicationPath, handler.RawRestUriEncoded, "jsapi");
                sb.AppendLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\" target=\"_blank\">{1}</a>", url,GetString("Rest_ArcGIS_JSAPI")));
            }
            // The Google Earth link is always written and points to mapImage.kmz under the
            // service's kml path.
            url = string.Format("{0}/{1}/kml/{2}", handler.ServicesApplicationPath, handler.RawRestUriEncoded, "mapImage.kmz");
            sb.AppendLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", url, GetString("Rest_GoogleEarth")));

            sb.AppendLine("<br/><br/>");
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
        }
    }
}
