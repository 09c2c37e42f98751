/*
 * Produces the KML body for a map export as a single GroundOverlay. Its icon is the exported image
 * URL and its LatLonBox is the image extent. Nothing is written when the handler has no map image.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Globalization;
using System.Xml;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace ESRI.ArcGIS.REST.MapServer 
{
  /// <summary>
  /// Extends the map response formatter and provides an implementation for
  /// Keyhole Markup Language (*.KML) output.
  /// </summary>
  internal class ExportMapKmzFormatter : KmzFormatter
  {
    private ExportMapRequestHandler handler; 
    public ExportMapKmzFormatter(ExportMapRequestHandler handler, string filename)
      : base(handler, filename)
    {
      this.handler = handler;
    }

    protected override void WriteKmlContent(XmlTextWriter writer)
    {
      WriteMap(writer);
    }

    internal void WriteMap(XmlTextWriter writer)
    {
      // 4326 is the WGS 84 geographic code. It is set before MapImage is read so the extent comes
      // back in the longitude and latitude that KML expects.
      handler.SetImageSpatialReference(4326.ToString());
      if (handler.MapImage != null)
      {
        // Get the map image extent transformed to image SR above
        EnvelopeN env = handler.MapImage.Extent as EnvelopeN;

        writer.WriteStartElement("GroundOverlay");

        writer.WriteStartElement("Icon");
        writer.WriteElementString("href", handler.MapImage.ImageURL);
        writer.WriteEndElement();

        writer.WriteStartElement("LatLonBox");
        // Invariant culture keeps a dot as the decimal separator whatever the server's locale.
        // YMax and YMin map to north and south, and XMax and XMin to east and west.
        writer.WriteElementString("north", env.YMax.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("south", env.YMin.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("east", env.XMax.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("west", env.XMin.ToString(CultureInfo.InvariantCulture));
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
    }
  }
}
