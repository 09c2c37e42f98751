/*
 * Builds a KML NetworkLink that sends a KML client back to the map service's KmlServer endpoint.
 * The initial camera is centred on the map's geographic initial extent, and the client is asked to
 * append its current view to each refresh request. The XML goes through the writer supplied by
 * KmzFormatter, and breadcrumbs follow the map server trail.
 */
using System.Globalization;
using System.Xml;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.MapServer
{
    class GenerateKmlKmzFormatter : KmzFormatter
    {
        private GenerateKmlRequestHandler handler;

        public GenerateKmlKmzFormatter(GenerateKmlRequestHandler handler, string filename)
            : base(handler, filename)
        {
            this.handler = handler;
        }

        protected override void WriteKmlContent(XmlTextWriter writer)
        {
            // Example: SoapUrl "S" and service "World" give "S/World/MapServer/KmlServer".
            string serviceParts = string.Format("{0}/{1}/{2}/{3}", handler.SoapUrl, handler.MapServiceName, "MapServer", "KmlServer");

            EnvelopeN nEnvelope = handler.MapInfo.GeogInitialExtent;
            double lng = (nEnvelope.XMin + nEnvelope.XMax) / 2.0;
            double lat = (nEnvelope.YMin + nEnvelope.YMax) / 2.0;
            // The range grows with the extent's width, so a width of 10 gives a range of 650000.
            double alt = (nEnvelope.XMax - nEnvelope.XMin) * 65000.0; // a guestimate.  doesnt seem to be a bidirectional function for this yet.

            // The bracketed tokens are KML viewFormat placeholders that the client fills with its
            // current view. They follow the original query string after an ampersand, so every
            // refresh keeps the caller's parameters.
            string viewFormat = handler.QueryString + '&'
                + "BBOX=" + "[bboxWest],[bboxSouth],[bboxEast],[bboxNorth]" + ';'
                + "CAMERA=" + "[lookatLon],[lookatLat],[lookatRange],[lookatTilt],[lookatHeading]" + ';'
                + "VIEW=" + "[horizFov],[vertFov],[horizPixels],[vertPixels],[terrainEnabled]";

            writer.WriteStartElement("NetworkLink");
            writer.WriteElementString("open", "1"); // Open
            writer.WriteElementString("name", XmlEscape(handler.DocName)); // name
            writer.WriteStartElement("LookAt");
            writer.WriteElementString("longitude", lng.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("latitude", lat.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("range", alt.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement(); // Lookat

            writer.WriteElementString("Snippet", XmlEscape(handler.MapServiceInfo.ServiceDescription));
            writer.WriteStartElement("Url");
                writer.WriteElementString("viewRefreshMode", handler.ViewRefreshMode);
                // Only onStop mode writes a refresh time, here 2 seconds after the view stops
                // moving.
                if (handler.ViewRefreshMode == "onStop")
                {
                    writer.WriteElementString("viewRefreshTime", "2");
                }
                writer.WriteElementString("href", serviceParts);
                writer.WriteStartElement("viewFormat");
                // CDATA keeps the ampersands and brackets of viewFormat from being escaped.
                writer.WriteCData(viewFormat);
                writer.WriteEndElement(); // viewFormat
            writer.WriteEndElement(); // Url
            writer.WriteEndElement(); // NetworkLink
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
        }
    }
}
