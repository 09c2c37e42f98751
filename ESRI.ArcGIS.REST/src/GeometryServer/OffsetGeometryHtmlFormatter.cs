/*
 * Renders the HTML page for the offset operation. The form is pre-filled with the request's
 * spatial reference, geometries, offset distance and unit, offset style, bevel ratio and simplify
 * choice. When handler.Results is non-null, the page then lists the count of output geometries and
 * draws each one according to the input geometry type. A null GeometryType is handled as
 * envelopes.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
  internal class OffsetGeometryHtmlFormatter : GeometryServerHtmlFormatter
  {
    private OffsetGeometryRequestHandler handler;

    public OffsetGeometryHtmlFormatter(OffsetGeometryRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
      emptyBodyIfErrors = false;
    }

    protected override string Header
    {
      get { return string.Format(GetString("Rest_OffsetHeader"), handler.GeometryServiceName); }
    }

    protected override void WriteBody()
    {
      WriteLine("<form>");
      WriteLine("<table style=\"border:1px solid #000000;\">");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
      WriteLine(string.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.SpatialReferenceString)));
      WriteLine("</tr>");
      WriteLine("<tr valign=\"top\">");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_GeometriesLabel")));
      Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "geometries"));
      Write(System.Web.HttpUtility.HtmlEncode(handler.InGeometriesString));
      WriteLine("</textarea></td>");
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_OffsetDistanceLabel")));
      WriteLine(string.Format("<td><input type=\"text\" name=\"offsetDistance\" value=\"{0}\" /></td>",
          (handler.OffsetDistance == null) ? "" : handler.OffsetDistance.Value.ToString()));
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_OffsetUnitLabel")));
      WriteLine(string.Format("<td><input type=\"text\" name=\"offsetUnit\" value=\"{0}\" /></td>",
          (handler.OffsetUnit == null) ? "" : handler.OffsetUnit.WKID.ToString()));
      WriteLine("</tr>");
      // The three offset styles are listed in a combo, and the request's current offsetHow text is
      // passed along with them.
      string[] offsetHows = { "esriGeometryOffsetMitered", "esriGeometryOffsetBevelled", "esriGeometryOffsetRounded" };
      HtmlUtils.WriteCombo(this, "Rest_OffsetHowLabel", "offsetHow",
          offsetHows, offsetHows, handler.InOffsetHowString);
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_BevelRatioLabel")));
      // The bevel ratio text is HTML-encoded before being placed in the attribute.
      WriteLine(string.Format("<td><input type=\"text\" name=\"bevelRatio\" value=\"{0}\" /></td>", System.Web.HttpUtility.HtmlEncode(handler.InBevelRatioString)));
      WriteLine("</tr>");
      WriteLine("<tr>");
      Write("<td>");
      Write(GetString("Rest_SimplifyResultLabel"));
      WriteLine("</td>");
      WriteLine("<td>");
      // Exactly one of the two radios is checked, matching the handler's SimplifyResult flag.
      Write(string.Format("<input type=\"radio\" name=\"simplifyResult\" value=\"true\"{0}/>",
          (handler.SimplifyResult) ? " checked='true'" : ""));
      Write(GetString("Rest_Yes"));
      WriteLine("&nbsp;");
      Write(string.Format("<input type=\"radio\" name=\"simplifyResult\" value=\"false\"{0}/>",
          (!handler.SimplifyResult) ? " checked='true'" : ""));
      Write(GetString("Rest_No"));
      WriteLine("</td>");
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
      WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>",
          GetString("Rest_HTML"), GetString("Rest_JSON")));
      WriteLine("</tr>");
      WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_Offset")));
      WriteLine("</table>");
      WriteLine("</form>");

      Geometry[] results = handler.Results;
      if (results != null)
      {
        WriteBreakingLine(string.Format("&nbsp;(<i># Offset geometries: {0}</i>)<br/>", results.Length));
        if(handler.GeometryType == null)  // Envelope
        {
          // Each element is cast to EnvelopeN by the foreach, so a non-envelope element would
          // throw InvalidCastException.
          foreach (EnvelopeN result in results)
            WriteEnvelope(result, false);
        }
        else
        {
          switch (handler.GeometryType.Value)
          {
            // Points add nothing beyond the count line, and any type not listed in the switch is
            // skipped the same way.
            case esriGeometryType.esriGeometryPoint:
              break;
            case esriGeometryType.esriGeometryPolyline:
              foreach (PolylineN result in results)
                WritePolyline(result);
              break;
            case esriGeometryType.esriGeometryPolygon:
              foreach (PolygonN result in results)
                WritePolygon(result);
              break;
          }
        }
      }
    }
  }
}
