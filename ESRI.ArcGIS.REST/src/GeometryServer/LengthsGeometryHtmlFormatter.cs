/*
 * Renders the HTML page for the lengths operation. The page is a form for the spatial reference,
 * input polylines, length unit, geodesic flag and output format, followed by the computed lengths.
 * Every field is filled back from the handler, so a submitted form redisplays its inputs. Results
 * appear only when the handler's Results array is non-null.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;

    internal class LengthsGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        private LengthsGeometryRequestHandler handler;

        public LengthsGeometryHtmlFormatter(LengthsGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            this.emptyBodyIfErrors = false;
        }

        protected override string Header
        {
            get
            {
                return string.Format(GetString("Rest_LengthsHeader"), handler.GeometryServiceName);
            }
        }

        protected override void WriteBody()
        {
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");

            //
            // Spatial reference
            //
            WriteLine( "<tr>" );
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_SpatialRefWKIDLabel")));
            WriteLine(string.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.SpatialReferenceString)));
            WriteLine("</tr>");

            //
            // In Polylines
            //
            WriteLine( "<tr valign=\"top\">" );
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_PolylinesLabel")));
            Write(String.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "polylines"));
            // The polyline text is HTML-encoded so it stays inside the textarea.
            Write(System.Web.HttpUtility.HtmlEncode(handler.InGeometryString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");

            //
            // Length Unit
            //
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_LengthUnitLabel")));
            // A set length unit is shown by its WKID; when none is set, the box is left empty.
            WriteLine(string.Format("<td><input type=\"text\" name=\"lengthUnit\" value=\"{0}\" /></td>", handler.LengthUnit != null ? ((Unit)handler.LengthUnit).WKID.ToString() : ""));
            WriteLine("</tr>");

            //
            // Geodesic
            //
            WriteLine("<tr>");
            Write("<td>"); Write(GetString("Rest_GeodesicLabel")); WriteLine("</td>");
            WriteLine("<td>");
            // Both radio buttons test the same flag in opposite ways, so exactly one of them is
            // checked.
            Write(string.Format("<input type=\"radio\" name=\"geodesic\" value=\"true\"{0}/>", handler.IsGeodesic ? " checked='true'" : ""));
            Write(GetString("Rest_Yes"));
            WriteLine("&nbsp;");
            Write(string.Format("<input type=\"radio\" name=\"geodesic\" value=\"false\"{0}/>", !handler.IsGeodesic ? " checked='true'" : ""));
            Write(GetString("Rest_No"));
            WriteLine("</td>");
            WriteLine("</tr>");

            //
            // Format
            //
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            // The HTML option carries no value attribute, so its displayed text is what gets
            // submitted as f.
            WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option>"
                            +  " <option value=\"pjson\">{1}</option>"
                            +  " </select></td>", GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");

            WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_ComputeLengths")));
            WriteLine("</table>");
            WriteLine("</form>");

            double[] dResults = handler.Results;

            // Null results mean nothing was computed and nothing is written. An empty array prints
            // the localized None marker. A filled array, e.g. {12.5, 3.0}, is listed under the
            // Rest_Lengths label.
            if (dResults != null)
            {
                WriteBreakingLine();
                if (dResults.Length > 0)
                {
                    WriteArrayPropertyLoc("Rest_Lengths", dResults);
                }
                else
                {
                    WritePropertyLoc("Rest_Lengths", string.Format("&nbsp;<i>{0}</i>", GetString("Rest_None")));
                }
            }
        }
    }
}
