/*
 * Renders the HTML page for the areas-and-lengths operation. The page has a form pre-filled with
 * the request's spatial reference, polygons, length unit WKID, area unit and format choice. When
 * handler.Results is non-null, the page also shows the computed values. Results is a Pair holding
 * areas in First and lengths in Second, each read as a double array.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
  internal class AreasAndLengthsGeometryHtmlFormatter : GeometryServerHtmlFormatter
  {
    private AreasAndLengthsGeometryRequestHandler handler;

    public AreasAndLengthsGeometryHtmlFormatter(AreasAndLengthsGeometryRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
      emptyBodyIfErrors = false;
    }

    protected override string Header
    {
      get { return string.Format(GetString("Rest_AreasAndLengthsHeader"), handler.GeometryServiceName); }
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
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_PolygonsLabel")));
      Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">",
        "polygons"));
      // The polygons JSON is HTML-encoded so characters such as < or & cannot end the textarea
      // early.
      Write(System.Web.HttpUtility.HtmlEncode(handler.InGeometryString));
      WriteLine("</textarea></td>");
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_LengthUnitLabel")));
      WriteLine(string.Format("<td><input type=\"text\" name=\"lengthUnit\" value=\"{0}\" /></td>", 
        (handler.LengthUnit == null? "" : handler.LengthUnit.WKID.ToString())));
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_AreaUnitLabel")));
      WriteLine(string.Format("<td><input type=\"text\" name=\"areaUnit\" value=\"{0}\" /></td>",
        RestUtils.EscapeFormat(handler.InAreaUnitString)));
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
      // The first option has no value attribute, so it submits its label text; the second submits
      // "pjson".
      WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>",
          GetString("Rest_HTML"), GetString("Rest_JSON")));
      WriteLine("</tr>");
      WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_ComputeAreasAndLengths")));
      WriteLine("</table>");
      WriteLine("</form>");

      System.Web.UI.Pair results = handler.Results;
      if (results != null)
      {
        WriteBreakingLine();
        if (results.First != null)
        {
          // The "as" cast yields null if First holds anything other than a double array.
          WriteArrayPropertyNoBrLoc("Rest_Areas", (results.First as double[]));
        }
        else
        {
          // Areas with no data show an italic localized "None" instead of an array.
          WritePropertyNoBrLoc("Rest_Areas", string.Format("&nbsp;<i>{0}</i>", GetString("Rest_None")));
        }

        if (results.First != null)
        {
          // Lengths are read from the pair's Second element.
          WriteArrayPropertyLoc("Rest_Lengths", (results.Second as double[]));
        }
        else
        {
          WritePropertyLoc("Rest_Lengths", string.Format("&nbsp;<i>{0}</i>", GetString("Rest_None")));
        }
      }
    }
  }
}
