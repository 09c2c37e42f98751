/*
 * Writes one KML NetworkLink that makes the viewer fetch the image service's exportImage endpoint
 * as KMZ each time the view stops moving. The handler's geographic extent sets both the starting
 * camera position and the Region box that limits when the link is active. The caller's query
 * string is appended to the link's query, so its own parameters are sent with every refresh.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Xml;
using System.Globalization;
using ESRI.ArcGIS.ADF.Web.DataSources.SOM;

namespace ESRI.ArcGIS.REST.ImageServer
{
    class ImageServerKmlFormatter :  KmzFormatter
    {
        ImageServerKmlRequestHandler handler;

        public ImageServerKmlFormatter(ImageServerKmlRequestHandler handler, string filename)
            : base(handler, filename)
        {
            this.handler = handler;
        }

        protected override void WriteKmlContent(XmlTextWriter writer)
        {
            string href = string.Format(
                    "{0}/{1}/{2}/exportImage",
                    handler.ServicesApplicationPath,
                    handler.ServiceName,
                    "ImageServer"
                    );
            // The bracketed tokens are KML viewFormat placeholders, which the viewer replaces with
            // the current view's bounds and pixel size; the bounds and the output image are both
            // fixed to WKID 4326.
            string query = string.Format(
                    "f=kmz&bboxSR=4326&imageSR=4326&bbox=[bboxWest],[bboxSouth],[bboxEast],[bboxNorth]&size=[horizPixels],[vertPixels]&{0}",
                    this.Context.Request.QueryString.ToString()
                    );

            EnvelopeN iExt = handler.ImageServiceRestInfo.GeogExtent;

            writer.WriteStartElement("NetworkLink");
            writer.WriteElementString("open", "1");

            writer.WriteElementString("name", handler.ServiceName);

            writer.WriteStartElement("LookAt");
            writer.WriteElementString("longitude", ((iExt.XMin + iExt.XMax) / 2.0).ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("latitude", ((iExt.YMin + iExt.YMax) / 2.0).ToString(CultureInfo.InvariantCulture));
            // Range is the extent's width in degrees times 65000; for example, an extent 2 degrees
            // wide gives a range of 130000.
            writer.WriteElementString("range", ((iExt.XMax - iExt.XMin) * 65000.0).ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("Region");

            writer.WriteStartElement("LatLonAltBox");
            writer.WriteElementString("north", iExt.YMax.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("south", iExt.YMin.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("east", iExt.XMax.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("west", iExt.XMin.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("Lod");
            // When the handler gives no values, the defaults are 128 and -1; in KML, a
            // maxLodPixels of -1 means there is no upper limit.
            writer.WriteElementString("minLodPixels", (handler.MinLodPixels.HasValue ? handler.MinLodPixels.Value : 128).ToString());
            writer.WriteElementString("maxLodPixels", (handler.MaxLodPixels.HasValue ? handler.MaxLodPixels.Value : -1).ToString());
            
            writer.WriteEndElement();

            writer.WriteEndElement();     


            writer.WriteStartElement("Url");

            // With onStop, the viewer refreshes the link 2 seconds after the camera stops moving.
            writer.WriteElementString("viewRefreshMode","onStop");
            writer.WriteElementString("viewRefreshTime","2");
            writer.WriteElementString("href", href);
            writer.WriteStartElement("viewFormat");
            // Written as CDATA so the ampersands in the query string go out as they are, with no
            // entity escaping.
            writer.WriteCData(query);
            writer.WriteEndElement();

            writer.WriteEndElement();     


            writer.WriteEndElement();     
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteImageServerBreadcrumbs(handler);
        }
    }
}
