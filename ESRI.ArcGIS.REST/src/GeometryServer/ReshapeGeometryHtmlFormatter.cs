/*
 * Renders the reshape operation's HTML page. It writes a form pre-filled with the handler's raw
 * sr, target and reshaper strings, plus a format selector and a submit button. Only then does it
 * read handler.Result. A non-null result is drawn as an envelope, polyline or polygon, chosen from
 * the handler's GeometryType.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using System.Web;
    using ESRI.ArcGIS.ADF.ArcGISServer;

    class ReshapeGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        private ReshapeGeometryRequestHandler handler;

        public ReshapeGeometryHtmlFormatter(ReshapeGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            emptyBodyIfErrors = false;
        }

        protected override string Header
        {
            get
            {
                return string.Format(GetString("Rest_ReshapeHeader"), handler.GeometryServiceName);
            }
        }

        protected override void WriteBody()
        {
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
            // The sr value is escaped with RestUtils.EscapeFormat for the attribute. The textarea
            // contents below are HTML-encoded with HttpUtility.HtmlEncode.
            WriteLine(string.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.SpatialReferenceString)));
            WriteLine("</tr>");

            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_TargetLabel")));
            Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "target"));
            Write(HttpUtility.HtmlEncode(handler.TargetString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");

            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_ReshaperLabel")));
            Write(string.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "reshaper"));
            Write(HttpUtility.HtmlEncode(handler.ReshaperString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            // The first option has no value attribute, so the browser submits its text as f. The
            // JSON option submits pjson.
            WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>", GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");
            WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_Reshape")));
            WriteLine("</table>");
            WriteLine("</form>");

            Geometry outputGeometry = handler.Result;

            if (outputGeometry != null)
            {
                // A null GeometryType means an envelope result, so the output is cast to
                // EnvelopeN. Polylines and polygons are cast to their concrete types, and any
                // other type is not drawn.
                if (handler.GeometryType == null)
                {
                    WriteEnvelope((EnvelopeN)outputGeometry, false);
                }
                else
                {
                    switch (handler.GeometryType.Value)
                    {
                        case esriGeometryType.esriGeometryPolyline:
                            WritePolyline((PolylineN)outputGeometry);
                            break;
                        case esriGeometryType.esriGeometryPolygon:
                            WritePolygon((PolygonN)outputGeometry);
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
