/*
 * Renders the HTML page for the label-points operation. The page shows an input form echoing the
 * spatial reference and polygon JSON the handler received, followed by the computed label points.
 * Reading handler.OutLabelPoints is what triggers the server call, so results appear only when
 * both inputs parsed. Because emptyBodyIfErrors is false, the form stays visible even when errors
 * were recorded.
 */
using System;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    internal class LabelPointsGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        LabelPointsGeometryRequestHandler handler;

        public LabelPointsGeometryHtmlFormatter (LabelPointsGeometryRequestHandler handler) : base(handler) 
        {
            this.handler = handler;
            // Keeps the body rendered when errors exist, so the user can see and correct the
            // submitted values.
            this.emptyBodyIfErrors = false;
        }

        protected override string Header
        {
            get { return String.Format(GetString("Rest_LabelPointsHeader"), handler.GeometryServiceName); }
        }

        protected override void WriteBody()
        {
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");

            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
            // The sr value goes through EscapeFormat. The polygon JSON is HTML-encoded so quotes,
            // brackets and angle brackets survive inside the textarea.
            WriteLine(String.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", 
                RestUtils.EscapeFormat(handler.SpatialReferenceString)));
            WriteLine("</tr>");
            
            WriteLine("<tr valign=\"top\">");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_PolygonsLabel")));
            Write(String.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "polygons"));
            Write(HttpUtility.HtmlEncode(handler.InPolygonString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            // The first option has no value attribute, so it submits its text as the format; the
            // second submits "pjson".
            WriteLine(String.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>", GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");

            WriteLine(String.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_ComputeLabelPoints")));
            WriteLine("</table>");
            WriteLine("</form>");

            // The first read of this property runs the geometry service request. Null means the
            // inputs were missing or invalid, or the request failed, so no result section is
            // written.
            Point[] labelPoints = handler.OutLabelPoints;

            if (labelPoints != null)
            {
                WriteBreakingLine();
                // For example, three points produce a count line and then a table of three blocks,
                // each followed by a row with a horizontal rule.
                WriteBreakingLine(String.Format(GetString("Rest_NumLabelPoints"), labelPoints.Length));

                if (labelPoints.Length > 0)
                {
                    WriteBreakingLine();
                    WriteLine("<table>");

                    foreach (Point result in labelPoints)
                    {
                        WriteLine("<tr valign=\"top\">");
                        WriteLine("<td>");

                        // Each point is cast to PointN to read its X and Y coordinates.
                        WriteBreakingLine(String.Format(GetString("Rest_XValue"), (result as PointN).X));
                        WriteBreakingLine(String.Format(GetString("Rest_YValue"), (result as PointN).Y));

                        WriteLine("</td>");
                        WriteLine("</tr>");
                        WriteLine("<tr>");
                        WriteLine("<td>");
                        WriteLine("<hr/>");
                        WriteLine("</td>");
                        WriteLine("</tr>");
                    }

                    WriteLine("</table>");
                }
                else
                    WritePropertyLoc("Rest_LabelPointsLabel", String.Format("&nbsp;<i>{0}</i>", GetString("Rest_None")));
            }
        }
    }
}
