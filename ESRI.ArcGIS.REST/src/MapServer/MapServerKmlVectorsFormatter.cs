/*
 * Writes KML for a single NetworkLink that points the client at the map service's KmlServer
 * endpoint under the SOAP URL. The initial geographic extent sets the LookAt camera. The full
 * geographic extent and the handler's Lod pixel limits set the Region that controls when the link
 * is active. The client fills in the bbox tokens and calls the link on request.
 */
using System;
using System.Globalization;
using ESRI.ArcGIS.REST.MapServer.KML;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapServerKmlVectorsFormatter : KmzFormatter
    {
        MapServerKmlVectorsRequestHandler handler;

        public MapServerKmlVectorsFormatter(MapServerKmlVectorsRequestHandler handler, string filename)
            : base(handler, filename)
        {
            this.handler = handler;
        }

        protected override void WriteKmlContent(System.Xml.XmlTextWriter writer)
        {
            //Link SoapUrl and bbox
            string link = String.Format("{0}/{1}/{2}/{3}", handler.SoapUrl, handler.MapServiceName, "MapServer", "KmlServer");
			// The bracketed bbox tokens are filled in by the KML client on each refresh. The
			// original query string is appended; the writer escapes its ampersands inside
			// the element.
			string parameters = "Composite=False" + "&" +
				"bbox=[bboxWest],[bboxSouth],[bboxEast],[bboxNorth]" + "&" +
				Context.Request.QueryString.ToString();

			// Network Link Region
			EnvelopeN geogInitExt = handler.MapInfo.GeogInitialExtent;
			EnvelopeN geogFullExt = handler.MapInfo.GeogFullExtent;

			writer.WriteStartElement("NetworkLink");
			writer.WriteElementString("open", "1");
			writer.WriteElementString("name", handler.MapServiceName);
			writer.WriteStartElement("LookAt");
            // The camera centres on the midpoint of the initial extent. Its range is the extent
            // width in degrees times 65000, so an extent 10 degrees wide gives a range of 650000.
            writer.WriteElementString("longitude", ((geogInitExt.XMin + geogInitExt.XMax) / 2).ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("latitude", ((geogInitExt.YMin + geogInitExt.YMax) / 2).ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("range", ((geogInitExt.XMax - geogInitExt.XMin) * 65000).ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();
			writer.WriteStartElement("Region");
			writer.WriteStartElement("LatLonAltBox");
			// The link loads only while this full-extent box is in view at a projected size
			// between the minimum and maximum Lod pixels.
			writer.WriteElementString("north", geogFullExt.YMax.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("south", geogFullExt.YMin.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("east", geogFullExt.XMax.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("west", geogFullExt.XMin.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();
			writer.WriteStartElement("Lod");
			writer.WriteElementString("minLodPixels", handler.MinLodPixels.ToString());
			writer.WriteElementString("maxLodPixels", handler.MaxLodPixels.ToString());
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteStartElement("Url");
			// With onRequest, the client fetches the link only when asked, not on camera movement.
			writer.WriteElementString("viewRefreshMode", "onRequest");
            writer.WriteElementString("href", link);
            // viewFormat holds the query string the client appends to href, with its bbox
            // placeholders replaced by the current view.
            writer.WriteElementString("viewFormat", parameters);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
        }
    }
}
