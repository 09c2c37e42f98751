/*
 * Renders the HTML page for the auto-complete geometry operation. The page shows a form that
 * echoes the submitted spatial reference, polygons and completion polylines, followed by any
 * resulting polygons. The form is written even when errors exist, and the results come from the
 * handler's Results property at the moment the body is written.
 */
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST;
using ESRI.ArcGIS.REST.GeometryServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    internal class AutoCompleteGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        AutoCompleteGeometryRequestHandler handler;

        public AutoCompleteGeometryHtmlFormatter(AutoCompleteGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // Clearing this flag keeps the body, and with it the input form, even when errors are
            // present.
            this.emptyBodyIfErrors = false;
        }

        protected override string Header
        {
            get { return string.Format(GetString("Rest_AutoCompleteHeader"), handler.GeometryServiceName); }
        }

        protected override void WriteBody()
        {
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
            // Submitted values are echoed back: the spatial reference through EscapeFormat and the
            // geometry texts HTML-encoded.
            WriteLine(string.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.SpatialReferenceString)));
            WriteLine("</tr>");
            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_PolygonsLabel")));
            Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "polygons"));
            Write(HttpUtility.HtmlEncode(handler.InPolygonsString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");
            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_CompletionLinesLabel")));
            Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "polylines"));
            Write(HttpUtility.HtmlEncode(handler.InCompletionLinesString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            // The HTML option has no value attribute, so browsers submit its displayed text for f;
            // the JSON option submits pjson.
            WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>", GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");
            WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_AutoComplete")));
            WriteLine("</table>");
            WriteLine("</form>");

            Geometry[] geoms = handler.Results;
            if (geoms != null)
            {
                // A null Results writes no results section, while an empty array writes a count of
                // 0.
                WriteBreakingLine(string.Format("&nbsp;(<i># AutoComplete geometries: {0}</i>)<br/>", geoms.Length));
                PolygonN pn;
                foreach (Geometry geom in geoms)
                {
                    // Every result is cast to PolygonN, so a result of any other geometry type
                    // makes the cast throw.
                    pn = (PolygonN)geom;
                    WritePolygon(pn);
                }
            }
        }
    }
}
