/*
 * Renders the HTML page for the geometry service's buffer operation. The page is a GET form whose
 * fields echo the handler's current input strings, followed by the buffered geometries when the
 * handler has produced any. The constructor clears emptyBodyIfErrors before any rendering.
 */
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    class BufferGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        private BufferGeometryRequestHandler handler;

        public BufferGeometryHtmlFormatter(BufferGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // Cleared here, so when the base formatter checks it, it reads false rather than its
            // default.
            emptyBodyIfErrors = false;
        }

        protected override string Header
        {
            get
            {
                return string.Format(GetString("Rest_BufferGeometriesHeader"), handler.GeometryServiceName);
            }
        }

        protected override void WriteBody()
        {
            // The form has no action or method, so it submits by GET to the current URL. The field
            // names match the request parameter names the handler reads.
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");

            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_GeometriesLabel")));
            // The geometry JSON is HTML-encoded to keep it inside the textarea. The spatial
            // reference fields go through RestUtils.EscapeFormat instead.
            WriteLine(string.Format("<td><textarea name=\"geometries\" rows=\"10\" cols=\"50\">{0}</textarea></td>", HttpUtility.HtmlEncode(handler.InGeometryString)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td><td><input type=\"text\" name=\"{1}\" value=\"{2}\" /></td>", GetString("Rest_InSpatialRefWKIDLabel"), "inSR", RestUtils.EscapeFormat(handler.InSRString)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td><td><input type=\"text\" name=\"{1}\" value=\"{2}\" /></td>", GetString("Rest_OutSpatialRefWKIDLabel"), "outSR", RestUtils.EscapeFormat(handler.OutSRString)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td><td><input type=\"text\" name=\"{1}\" value=\"{2}\" /></td>", GetString("Rest_BufferSpatialRefWKIDLabel"), "bufferSR", RestUtils.EscapeFormat(handler.BufferSRString)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td><td><input type=\"text\" name=\"{1}\" value=\"{2}\" /></td>", GetString("Rest_BufferDistanceLabel"), "distances", HttpUtility.HtmlEncode(handler.DistancesString)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td><td><input type=\"text\" name=\"{1}\" value=\"{2}\" /></td>", GetString("Rest_DistanceUnitSpatialRefWKIDLabel"), "unit", HttpUtility.HtmlEncode(handler.UnitWKIDString)));
            WriteLine("</tr>");

            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_UnionResultsLabel")));
            WriteLine("<td>");
            // Exactly one radio button is checked, chosen by handler.UnionResults: the true button
            // when it is set, the false button otherwise.
            WriteLine(string.Format("<input type=\"radio\" name=\"{0}\" value=\"true\" {1}/> {2} &nbsp;", "unionResults", handler.UnionResults ? "checked='true'" : "" , GetString("Rest_Yes")));
            WriteLine(string.Format("<input type=\"radio\" name=\"{0}\" value=\"false\" {1}/> {2}", "unionResults", handler.UnionResults ? "" : "checked='true'", GetString("Rest_No")));
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            // The HTML option has no value attribute, so the browser submits its localized text as
            // f. The JSON option submits "pjson".
            WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>", GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");

            WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_Buffer")));

            WriteLine("</table>");
            WriteLine("</form>");

            // A null OutGeometry means no buffer was computed, so only the form appears. For
            // example, three results print the count 3 and then three geometries.
            ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] geometries = handler.OutGeometry;
            if (geometries != null)
            {
                string format = string.Format("&nbsp;(<i>{0}</i>)<br/>", GetString("Rest_NumBufferedGeometies"));
                WriteBreakingLine(string.Format(format, geometries.Length));
                foreach (ESRI.ArcGIS.ADF.ArcGISServer.Geometry geometry in geometries)
                {
                    WriteGeometry(geometry);
                }
            }
        }

    }
}
