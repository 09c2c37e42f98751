/*
 * Renders an HTML form for a generalize request, refilled with the request's spatial reference,
 * geometries, maximum deviation and deviation unit, then lists any returned geometries. Each
 * result is drawn according to the handler's geometry type: as an envelope when no type is set, as
 * a polyline or polygon when the type names those, and not at all otherwise.
 */
using System.Web;
using System.ServiceModel.Syndication;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Nas.REST;
using ESRI.ArcGIS.ADF.Nas.REST.GeocodeServer;
using ESRI.ArcGIS.ADF.Web.Geometry;
using ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer;
using ESRI.ArcGIS.ADF.Web.DataSources.Graphics;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.Web.Display.Symbol;
using ESRI.ArcGIS.ADF.Web.Display.Drawing;
using ESRI.ArcGIS.ADF.Web.Display.Renderer;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.UI.WebControls;
using ESRI.ArcGIS.ADF.Web.Common.Utility;


namespace ESRI.ArcGIS.REST.GeometryServer
{
  internal class GeneralizeGeometryHtmlFormatter : GeometryServerHtmlFormatter
  {
    private GeneralizeGeometryRequestHandler handler;
    public GeneralizeGeometryHtmlFormatter(GeneralizeGeometryRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
      // Cleared so that errors do not replace the body. JsApiFormatter, by contrast, writes only
      // the errors when this flag is set, so here the form stays available for correcting the
      // input.
      this.emptyBodyIfErrors = false;
    }

    protected override string Header
    {
      get
      {
        return string.Format(GetString("Rest_GeneralizeHeader"), handler.GeometryServiceName);
      }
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
      // The geometries are HTML-encoded so that markup in the input, such as a closing textarea
      // tag, cannot end the text area early.
      Write(HttpUtility.HtmlEncode(handler.InGeometriesString));
      WriteLine("</textarea></td>");
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_MaxDeviationLabel")));
      // An unset MaxDeviation leaves the box empty. Otherwise the value is printed with the
      // current culture, so 0.5 may appear as 0,5.
      WriteLine(string.Format("<td><input type=\"text\" name=\"maxDeviation\" value=\"{0}\" /></td>", handler.MaxDeviation.HasValue ? handler.MaxDeviation.Value.ToString() : ""));
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_DeviationUnitLabel")));
      // The unit is shown by its WKID number, or left empty when no unit was supplied.
      WriteLine(string.Format("<td><input type=\"text\" name=\"deviationUnit\" value=\"{0}\" /></td>", handler.DeviationUnit != null ? handler.DeviationUnit.WKID.ToString() : ""));
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
      // The HTML option has no value attribute, so submitting it sends its displayed text, while
      // the JSON option sends pjson.
      WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"{1}\">{2}</option> </select></td>", GetString("Rest_HTML"), "pjson", GetString("Rest_JSON")));
      WriteLine("</tr>");
      WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_Generalize")));
      WriteLine("</table>");
      WriteLine("</form>");
      ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] results = handler.Results;
      // Nothing follows the form when Results is null. An empty array prints a count of 0 and no
      // shapes.
      if (results != null)
      {
        WriteBreakingLine(string.Format("&nbsp;(<i># Generalized geometries: {0}</i>)<br/>", results.Length));

        if (!handler.GeometryType.HasValue)
        {
          // assume Envelope
          foreach (ESRI.ArcGIS.ADF.ArcGISServer.Geometry result in results)
          {
            // Every result is cast to EnvelopeN, and the method then returns before the switch.
            WriteEnvelope((EnvelopeN)result, false);
          }
          return;
        }
        switch (handler.GeometryType)
        {
          case ESRI.ArcGIS.ADF.ArcGISServer.esriGeometryType.esriGeometryPolyline:
            foreach (ESRI.ArcGIS.ADF.ArcGISServer.Geometry result in results)
            {
              WritePolyline((PolylineN)result);
            }
            break;
          case ESRI.ArcGIS.ADF.ArcGISServer.esriGeometryType.esriGeometryPolygon:
            foreach (ESRI.ArcGIS.ADF.ArcGISServer.Geometry result in results)
            {
              WritePolygon((PolygonN)result);
            }
            break;
          // Any other geometry type, points for example, gets the count line but no drawn
          // geometry.
          default:
            break;
        }
      }
    }
  }
}
