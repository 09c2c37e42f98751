/*
 * Writes the KML content of a KMZ download for an image service: a Document holding a single
 * Placemark centred on the service's geographic extent. The placemark's description is an HTML
 * block built as a string and wrapped in CDATA. It holds a 150-by-150 exportImage thumbnail, the
 * extent, a Google Earth link when KML is allowed, service properties, and links to the REST,
 * SOAP, WMS and WCS interfaces. The URLs are composed from the handler's services path with either
 * the service name or the encoded REST URI.
 */
namespace ESRI.ArcGIS.REST.ImageServer
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Xml;
    using ESRI.ArcGIS.ADF.ArcGISServer;

    internal class ImageServerKmzFormatter : KmzFormatter
    {
        /// <summary>
        /// Kept with its concrete type for the image-service properties; the base class receives
        /// the same object.
        /// </summary>
        private ImageServerRequestHandler handler;

        public ImageServerKmzFormatter(ImageServerRequestHandler handler, String filename)
            : base(handler, filename)
        {
            this.handler = handler;
        }

        protected override void WriteKmlContent(System.Xml.XmlTextWriter writer)
        {
            // Used as both the document name and the placemark name.
            string docName = String.Format(GetString("Rest_KmlServiceNameAndType"), handler.ServiceName, "ImageServer");
            string mapUrl = String.Format("{0}/{1}/{2}", handler.ServicesApplicationPath, handler.ServiceName, "ImageServer");
            // The whole attribute list is carried inside the element-name string passed to
            // WriteElementString below.
            string atomLink = String.Format("atom:link type=\"text/html\" href=\"{0}\" rel=\"alternate\"", mapUrl);

            writer.WriteStartElement("Document");
            writer.WriteElementString("name", docName);
            writer.WriteElementString(atomLink, null);

            writer.WriteStartElement("Placemark");
            writer.WriteElementString("name", docName);

            writer.WriteStartElement("Snippet");
            // The service description is escaped and then wrapped in CDATA.
            writer.WriteCData(XmlEscape(handler.ServiceDescription));
            writer.WriteEndElement(); // Snippet

            writer.WriteStartElement("description");
            // GetDescription returns HTML, and CDATA keeps its markup from being read as KML
            // elements.
            writer.WriteCData(GetDescription());
            writer.WriteEndElement(); // Description

            // The look-at position and the point both use the centre of the geographic extent; for
            // example, XMin -120, XMax -100, YMin 30 and YMax 50 give longitude -110 and latitude
            // 40.
            EnvelopeN ext = handler.ImageServiceRestInfo.GeogExtent;
            double centerX = (ext.XMin + ext.XMax) / 2.0;
            double centerY = (ext.YMin + ext.YMax) / 2.0;

            writer.WriteStartElement("LookAt");
            // ToString uses the invariant culture, so a period is always written as the decimal separator.
            writer.WriteElementString("longitude", centerX.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("latitude", centerY.ToString(CultureInfo.InvariantCulture));
            // A fixed viewing distance of 2,500,000 metres (KML range), the same for every service
            // whatever the size of its extent.
            writer.WriteElementString("range", "2500000");
            writer.WriteEndElement(); // LookAt

            PointN point = new PointN();
            point.X = centerX;
            point.Y = centerY;

            // The placemark's geometry is the same centre point used for LookAt.
            WritePoint(writer, point);

            writer.WriteEndElement(); // Placemark

            writer.WriteEndElement(); // Document
        }

        private string GetDescription()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();

            // handler.Extent, not the geographic extent used for LookAt, feeds both the thumbnail
            // bbox and the extent table.
            EnvelopeN ext = handler.Extent;
            string appUrl = String.Format("{0}/{1}/{2}", handler.ServicesApplicationPath, handler.ServiceName, "ImageServer");
            // The invariant culture keeps periods as decimal marks, so commas only separate the
            // four values, e.g. "-120.5,30,-100,50".
            string bbox = String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", ext.XMin, ext.YMin, ext.XMax, ext.YMax);
            // imageSR=4326 asks for the thumbnail in WGS 84 geographic coordinates, and f=image
            // asks for the image itself rather than a description of it.
            string imgUrl = String.Format("{0}/{1}?bbox={2}&imageSR=4326&size=150,150&f={3}", appUrl, "exportImage", bbox, "image");

            sb.AppendLine("<table>");
            sb.AppendLine("<tr valign=\"top\">");
            sb.AppendLine("<td>");
            sb.AppendLine(String.Format("<img src=\"{0}\"/>", imgUrl));
            sb.AppendLine(String.Format("<br/><a href=\"{0}\">{1}</a></td>", appUrl, GetString("Rest_FootprintMore")));
            sb.AppendLine("</td>");
            sb.AppendLine("<td>");
            AppendExtentLoc(ext, sb, "Rest_ExtentLabel");
            sb.AppendLine("</td>");
            sb.AppendLine("</tr>");
            sb.AppendLine("</table>");
            sb.AppendLine("<br/>");

            sb.AppendLine(String.Format("<b>{0}</b>", GetString("Rest_ViewInLabel")));
            // Adds nothing when the service does not allow KML.
            AppendViewInOptions(sb);

            AppendPropertyLoc("Rest_ServiceDescription", sb, handler.ServiceDescription);
            AppendPropertyLoc("Rest_Name", sb, handler.ServiceName);
            AppendPropertyLoc("Rest_Description", sb, handler.Description);
            AppendPropertyLoc("Rest_CopyrightText", sb, handler.CopyrightText);

            AppendSupportedInterfaces(sb);

            return sb.ToString();
        }

        /// <summary>
        /// The REST link is always written; the SOAP, WMS and WCS links are written only when a
        /// SOAP URL is set.
        /// </summary>
        private void AppendSupportedInterfaces(StringBuilder sb)
        {
            sb.AppendLine(String.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            sb.AppendLine(String.Format("&nbsp;&nbsp;<a href=\"{0}/{1}?f=json&pretty=true\">{2}</a>", handler.ServicesApplicationPath, handler.RawRestUriEncoded, GetString("Rest_REST")));

            if (!String.IsNullOrEmpty(handler.SoapUrl))
            {
                String wmsLink = null;
                String wcsLink = null;
                // Extensions are scanned for the exact names "WMSServer" and "WCSServer"; a
                // repeated name only rebuilds the same link, so each link appears at most once.
                foreach (String interfaceName in handler.ImageServiceRestInfo.Extensions)
                {
                    if (interfaceName == "WMSServer")
                    {
                        wmsLink = String.Format("{0}/{1}/{2}?request=GetCapabilities&service=WMS", handler.SoapUrl, handler.RawRestUriEncoded, "WMSServer");
                    }
                    else if (interfaceName == "WCSServer")
                    {
                        wcsLink = String.Format("{0}/{1}/{2}?request=GetCapabilities&service=WCS", handler.SoapUrl, handler.RawRestUriEncoded, "WCSServer");
                    }
                }
                // The links are written in a fixed order: SOAP, then WMS, then WCS.
                sb.AppendLine(String.Format("&nbsp;&nbsp;<a href=\"{0}/{1}?wsdl\">{2}</a>", handler.SoapUrl, handler.RawRestUriEncoded, GetString("Rest_SOAP")));
                if (wmsLink != null) { sb.AppendLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", wmsLink, GetString("Rest_WMS"))); }
                if (wcsLink != null) { sb.AppendLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", wcsLink, GetString("Rest_WCS"))); }
            }

            sb.AppendLine("<br/>");
        }

        private void AppendViewInOptions(StringBuilder sb)
        {
            // When KML is not allowed, nothing is written, not even the line breaks.
            if (handler.ImageServiceRestInfo.AllowKml)
            {
                String link = null;
                // Gives a link ending in "/kml/image.kmz" under the encoded REST URI.
                link = String.Format("{0}/{1}/kml/{2}", handler.ServicesApplicationPath, handler.RawRestUriEncoded, "image.kmz");
                sb.AppendLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", link, GetString("Rest_GoogleEarth")));
                sb.AppendLine("<br/><br/>");
            }
        }

        #region overridden methods of formatter
        protected override void WriteBreadcrumbs()
        {
            // Uses the image-service breadcrumb trail.
            BreadcrumbWriter.WriteImageServerBreadcrumbs(handler);
        }
        #endregion
    }
}
