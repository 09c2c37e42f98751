/*
 * Renders the HTML form for a geometry difference, pre-filled with the handler's raw sr,
 * geometries and geometry inputs, followed by any results. The results part appears only when
 * handler.Results is non-null. It prints the count, then draws each geometry according to the
 * handler's geometry type.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
  internal class DifferenceGeometryHtmlFormatter : GeometryServerHtmlFormatter
  {
    private DifferenceGeometryRequestHandler handler;

    public DifferenceGeometryHtmlFormatter(DifferenceGeometryRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
      emptyBodyIfErrors = false;
    }

    protected override string Header
    {
      get
      {
        return string.Format(GetString("Rest_DifferenceHeader"), handler.GeometryServiceName);
      }
    }

    protected override void WriteBody()
    {
      WriteLine("<form>");
      WriteLine("<table style=\"border:1px solid #000000;\">");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
      // The sr value goes through EscapeFormat for the attribute, while textarea contents below
      // are HTML-encoded.
      WriteLine(string.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>",
        RestUtils.EscapeFormat(handler.SpatialReferenceString)));
      WriteLine("</tr>");

      WriteLine("<tr valign=\"top\">");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_InputGeometriesLabel")));

      Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", 
        "geometries"));
      Write(System.Web.HttpUtility.HtmlEncode(handler.InGeometriesString));
      WriteLine("</textarea></td>");
      WriteLine("</tr>");
      WriteLine("<tr>");

      WriteLine("<tr valign=\"top\">");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_DifferenceGeometryLabel")));

      Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">",
        "geometry"));
      Write(System.Web.HttpUtility.HtmlEncode(handler.InGeometry2String));
      WriteLine("</textarea></td>");
      WriteLine("</tr>");

      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
      // The HTML option has no value attribute, so the browser submits its displayed text as f;
      // the JSON option submits "pjson".
      WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>",
        GetString("Rest_HTML"), GetString("Rest_JSON")));
      WriteLine("</tr>");

      WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>",
        GetString("Rest_Difference")));
      WriteLine("</table>");
      WriteLine("</form>");

      Geometry[] results = handler.Results;
      if (results != null)
      {
        WriteBreakingLine(string.Format("&nbsp;(<i># Differing geometries: {0}</i>)<br/>",
          results.Length));

        esriGeometryType? geomType = handler.GeometryType;
        // A null geometry type means every result is drawn as an envelope. Only polyline and
        // polygon have branches, so other types print just the count line.
        if (geomType == null)
        {
          foreach (Geometry g in results)
          {
            // An "as" cast gives null for a geometry of another class, and that null is passed to
            // the writer.
            WriteEnvelope(g as EnvelopeN, false);
          }
        }
        else
        {
          switch (geomType)
          {
            case esriGeometryType.esriGeometryPolyline:
              foreach (Geometry g in results)
              {
                WritePolyline(g as PolylineN);
              }
              break;
            case esriGeometryType.esriGeometryPolygon:
              foreach (Geometry g in results)
              {
                WritePolygon(g as PolygonN);
              }
              break;
          }
        }
      }
    }
  }
}
