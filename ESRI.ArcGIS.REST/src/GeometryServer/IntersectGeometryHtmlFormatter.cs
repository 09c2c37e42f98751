/*
 * Renders the HTML page for the geometry service's intersect operation. The page is a form that
 * echoes the handler's spatial reference and both geometry inputs, followed by the results when
 * the handler holds any. The constructor sets the inherited emptyBodyIfErrors flag to false.
 * Results are drawn either as envelopes or as general geometries, depending on whether the handler
 * reports a geometry type.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.Common;

namespace ESRI.ArcGIS.REST.GeometryServer
{
  /// <summary>
  /// Provides formatting for HTML message the <i>intersect</i> operation 
  /// under the GeometryServer REST web-service.
  /// </summary>
  internal class IntersectGeometryHtmlFormatter : GeometryServerHtmlFormatter
  {
    #region Constructor
    /// <summary>
    /// Kept with its concrete type so the intersect-specific inputs and Results can be read.
    /// </summary>
    private IntersectGeometryRequestHandler handler;

    /// <summary>
    /// Creates a new IntersectGeometryHtmlFormatter.
    /// </summary>
    /// <param name="handler">The IntersectGeometryRequestHandler handling the response.</param>
    public IntersectGeometryHtmlFormatter(IntersectGeometryRequestHandler handler) :
      base(handler)
    {
      this.handler = handler;
      emptyBodyIfErrors = false;
    }
    #endregion

    #region Member functions
    /// <summary>
    /// Gets the header of the operation HTML resource.
    /// </summary>
    protected override string Header
    {
      get
      {
        return string.Format(GetString("Rest_IntersectHeader"), handler.GeometryServiceName);
      }
    }

    /// <summary>
    /// Writes the body for a operation HTML resource.
    /// </summary>
    protected override void WriteBody()
    {
      // The form has no action or method, so submitting sends the fields with GET to the current
      // URL, refilling this page with the new result.
      WriteLine("<form>");
      WriteLine("<table style=\"border:1px solid #000000;\">");

      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>",
        GetString("Rest_SpatialRefLabel")));
      // The spatial reference is echoed through RestUtils.EscapeFormat, while the textarea
      // contents below go through HttpUtility.HtmlEncode.
      WriteLine(string.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>",
        RestUtils.EscapeFormat(handler.SpatialReferenceString)));
      WriteLine("</tr>");
      
      WriteLine("<tr valign=\"top\">");
      WriteLine(string.Format("<td>{0}</td>",
        GetString("Rest_InputGeometriesLabel")));
      // Write rather than WriteLine keeps the opening tag, content and closing tag on one line, so
      // no extra newline becomes part of the textarea's submitted text.
      Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">",
        "geometries"));
      Write(HttpUtility.HtmlEncode(handler.InGeometriesString));
      WriteLine("</textarea></td>");

      WriteLine("</tr>");
      WriteLine("<tr valign=\"top\">");
      WriteLine(string.Format("<td>{0}</td>",
        GetString("Rest_IntersectGeometryLabel")));
      Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">",
        "geometry"));
      Write(HttpUtility.HtmlEncode(handler.InGeometry2String));
      WriteLine("</textarea></td>");

      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td>",
        GetString("Rest_FormatLabel")));
      // The first option has no value attribute, so its localized HTML label text is what gets
      // submitted as f; the second submits pjson.
      WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>",
       GetString("Rest_HTML"), GetString("Rest_JSON")));
      WriteLine("</tr>");

      WriteLine(String.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>",
        GetString("Rest_Intersect")));
      WriteLine("</table>");
      WriteLine("</form>");

      ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] intersected = handler.Results;
      // A null Results array means no intersect was run, so only the form is shown; an empty array
      // still prints a count of 0.
      if (intersected != null)
      {
        WriteBreakingLine(string.Format("&nbsp;(<i># Intersecting geometries: {0}</i>)<br/>", intersected.Length));
        // With no geometry type from the handler, every result is cast to EnvelopeN, so each one
        // must be an envelope or the cast throws InvalidCastException.
        if (!handler.GeometryType.HasValue)
        {
          foreach (ESRI.ArcGIS.ADF.ArcGISServer.Geometry inter in intersected)
          {
            WriteEnvelope((EnvelopeN)inter, false);
          }
        } else
        {
          foreach (ESRI.ArcGIS.ADF.ArcGISServer.Geometry inter in intersected)
          {
            WriteGeometry(inter);
          }
        }
      }
    }
    #endregion
  }
}
