/*
 * Writes KML for an exported image as one GroundOverlay. Its icon links to the exported image URL,
 * and its LatLonBox comes from the extent of the image description. The image spatial reference is
 * assigned before ImageResult and GeoImageDescription are read, so the bounds come out in degrees.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Xml;
using System.Globalization;

namespace ESRI.ArcGIS.REST.ImageServer
{
  internal class ExportImageKmzFormatter : KmzFormatter
  {
    private ExportImageRequestHandler handler;

    public ExportImageKmzFormatter(ExportImageRequestHandler handler, string filename)
      : base(handler, filename)
    {
      this.handler = handler;
    }

    protected override void WriteKmlContent(System.Xml.XmlTextWriter writer)
    {
      // convert bbox to WGS84
      handler.ImageSR = RequestHandlerUtils.GetSpatialReference("imageSR", "4326", handler, false);

      // Without an image result, nothing is written inside the document.
      if (handler.ImageResult != null)
      {
        EnvelopeN bbox = (EnvelopeN)handler.GeoImageDescription.Extent;

        writer.WriteStartElement("GroundOverlay");
        writer.WriteStartElement("Icon");
        writer.WriteElementString("href", handler.ImageResult.ImageURL);
        writer.WriteEndElement();
        writer.WriteStartElement("LatLonBox");
        // The invariant culture keeps a decimal point in the coordinates whatever the server's
        // locale is.
        writer.WriteElementString("north", bbox.YMax.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("south", bbox.YMin.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("east", bbox.XMax.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("west", bbox.XMin.ToString(CultureInfo.InvariantCulture));
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteImageServerBreadcrumbs(handler);
    }
  }
}
