/*
 * Renders the HTML page for the geometry service's Distance operation. It writes a form prefilled
 * from the handler's current inputs: spatial reference, the two geometries, distance unit, a
 * geodesic yes/no choice and an output format. When the handler yields a distance, the value is
 * shown below the form.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
  internal class DistanceGeometryHtmlFormatter : GeometryServerHtmlFormatter
  {
    private DistanceGeometryRequestHandler handler;

    public DistanceGeometryHtmlFormatter(DistanceGeometryRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
      // Turns off the base formatter's emptyBodyIfErrors setting for this page.
      emptyBodyIfErrors = false;
    }

    protected override String Header
    {
      get
      {
        return String.Format(GetString("Rest_DistanceHeader"), handler.GeometryServiceName);
      }
    }

    protected override void WriteBody()
    {
      // The unit box stays empty when no unit was given, and otherwise shows the unit's WKID.
      String units = handler.DistanceUnit == null ? "" : handler.DistanceUnit.WKID.ToString();
      // The two strings are complementary, so exactly one of the geodesic radio buttons is written
      // as checked.
      String geodesic = (handler.Geodesic ? " checked='true'" : "");
      String cartesian = (!handler.Geodesic ? " checked='true'" : "");
      double? distance = handler.Distance;

      WriteLine("<form>");
      WriteLine("<table style=\"border:1px solid #000000;\">");
      WriteLine("<tr>");
      WriteLine(String.Format("<td>{0}</td>", GetString("Rest_SpatialRefWKIDLabel")));
      // The spatial reference text goes through RestUtils.EscapeFormat, while the geometry strings
      // below are HTML-encoded inside their textareas.
      WriteLine(String.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.SpatialReferenceString)));
      WriteLine("</tr>");
      WriteLine("<tr valign=\"top\">");
      WriteLine(String.Format("<td>{0}</td>", GetString("Rest_FromLabel")));
      Write(String.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "geometry1"));
      Write(HttpUtility.HtmlEncode(handler.InGeometry1String));
      WriteLine("</textarea></td>");
      WriteLine("</tr>");
      WriteLine("<tr valign=\"top\">");
      WriteLine(String.Format("<td>{0}</td>", GetString("Rest_ToLabel")));
      Write(String.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "geometry2"));
      Write(HttpUtility.HtmlEncode(handler.InGeometry2String));
      WriteLine("</textarea></td>");
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(String.Format("<td>{0}</td>", GetString("Rest_DistanceUnitLabel")));
      WriteLine(String.Format("<td><input type=\"text\" name=\"distanceUnit\" value=\"{0}\" /></td>", units));
      WriteLine("</tr>");
      WriteLine("<tr>");
      Write("<td>");
      Write(GetString("Rest_GeodesicLabel"));
      WriteLine("</td>");
      WriteLine("<td>");
      Write(String.Format("<input type=\"radio\" name=\"geodesic\" value=\"{0}\"{1}/>", "true", geodesic));
      Write(GetString("Rest_Yes"));
      WriteLine("&nbsp;");
      Write(String.Format("<input type=\"radio\" name=\"geodesic\" value=\"{0}\"{1}/>", "false", cartesian));
      Write(GetString("Rest_No"));
      WriteLine("</td>");
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(String.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
      // The first option has no value attribute, so the browser submits its displayed text. The
      // second option submits "pjson".
      WriteLine(String.Format("<td><select name=\"{0}\"><option>{1}</option> <option value=\"{2}\">{3}</option> </select></td>", "f", GetString("Rest_HTML"), "pjson", GetString("Rest_JSON")));
      WriteLine("</tr>");
      WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_ComputeDistance")));
      WriteLine("</table>");
      WriteLine("</form>");

      // The distance row appears only when the handler produced a value, shown in italics after a
      // non-breaking space.
      if (distance != null)
      {
        WritePropertyLoc("Rest_Distance", String.Format("&nbsp;<i>{0}</i>", distance));
      }
    }
  }
}
