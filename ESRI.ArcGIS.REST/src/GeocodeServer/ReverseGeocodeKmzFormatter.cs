/*
 * Writes a reverse-geocode result as a single KML placemark. The name is built from the non-point
 * property values of handler.Results joined with ", ". The description is an HTML table of every
 * property except the geometry one. The PointN property, if present, becomes the placemark's
 * point. ReadProperties runs first because the geometry index it returns tells GetDescription what
 * to skip and WriteKmlContent what to draw. When the handler has errors or no results, Init swaps
 * the KML output for an HTML exception.
 */
namespace ESRI.ArcGIS.REST.GeocodeServer
{
  using System.Collections.Generic;
  using System.Xml;
  using System.Text;
  using ESRI.ArcGIS.ADF.ArcGISServer;
  using System.Net;

  internal class ReverseGeocodeKmzFormatter : KmzFormatter
  {
    private ReverseGeocodeRequestHandler handler;

    public ReverseGeocodeKmzFormatter(ReverseGeocodeRequestHandler handler, string filename)
      : base(handler, filename)
    {
      this.handler = handler;
      emptyBodyIfErrors = false; // We want to write the exception in HTML format
    }

    public override void Init()
    {
      base.Init();
      // There is an error in the input, so we'll switch to an HTML exception
      if (handler.Errors.Count > 0 || handler.Results == null)
      {
        // The exception carries a generic localized message and status 500. It replaces the KML
        // output, which the constructor's emptyBodyIfErrors setting allows to be written.
        RestException = new RestException(GetString("Rest_CanNotPerformOperation"), null, HttpStatusCode.InternalServerError);
      }
    }

    protected override void WriteKmlContent(XmlTextWriter writer)
    {
      StringBuilder sbName = new StringBuilder();
      // For properties [Street, City, Location(PointN)], the name becomes "Street value, City
      // value" and the index is 2. If several properties are points, the last one's index wins and
      // no point value goes into the name.
      int geomIndex = ReadProperties(sbName);
      writer.WriteStartElement("Placemark");
      writer.WriteElementString("name", XmlEscape(sbName.ToString()));
      writer.WriteElementString("Snippet", "");
      writer.WriteStartElement("description");
      // The HTML table goes into CDATA so its tags are not escaped as XML text.
      writer.WriteCData(GetDescription(geomIndex));
      writer.WriteEndElement();
      // With no point property (-1), the placemark is written without geometry.
      if (geomIndex != -1)
      {
        WritePoint(writer, handler.Results.PropertyArray[geomIndex].Value as PointN);
      }
      writer.WriteEndElement();
    }

    private string GetDescription(int geomIndex)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<table>");
      PropertySet results = handler.Results;
      if (results != null && results.PropertyArray != null)
      {
        PropertySetProperty[] props = results.PropertyArray;
        for (int i = 0; i < props.Length; i++)
        {
          // The geometry property is left out, so the table holds only the descriptive values.
          if (i != geomIndex)
          {
            PropertySetProperty prop = props[i];
            sb.AppendLine(string.Format("  <tr><td>{0}</td><td>{1}</td></tr>", prop.Key, prop.Value.ToString()));
          }
        }
      }
      sb.Append("</table>");
      return sb.ToString();
    }

    private int ReadProperties(StringBuilder sbName)
    {
      int index = -1;

      PropertySet results = handler.Results;
      if (results != null && results.PropertyArray != null)
      {
        PropertySetProperty[] props = results.PropertyArray;
        bool first = true;
        for (int i = 0; i < props.Length; i++)
        {
          PropertySetProperty prop = props[i];
          if (prop.Value is PointN)
          {
            index = i;
            continue;
          }
          if (!first)
            sbName.Append(", ");
          sbName.Append(prop.Value.ToString());
          first = false;
        }
      }

      return index;
    }

    /// <summary>
    /// names and indices are parallel lists, and each pair gets its own one-row table holding the
    /// record value at that index.
    /// </summary>
    private string GetCData(Record record, List<string> names, List<int> indices)
    {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < names.Count; i++)
      {
        sb.AppendLine("<table>");
        sb.AppendLine(string.Format("<tr><td>{0}</td><td>{1}", names[i], record.Values[indices[i]]));
        sb.AppendLine("</table>");
      }
      return sb.ToString();
    }

    protected override void WriteBreadcrumbs()
    {
      // The breadcrumbs are those of the geocode server, built from the handler.
      BreadcrumbWriter.WriteGeocodeServerBreadcrumbs(handler);
    }
  }
}
