/*
 * Builds the HTML page for a densify request: a GET form prefilled from the handler's parsed
 * inputs, followed by the densified geometries when the handler yields any. The constructor keeps
 * a typed handler reference, Header fills the page title from the service name, and WriteBody
 * writes the form rows in a fixed order before reading the results and passing each geometry to
 * the writer for its type. Every value echoed into the form comes from the handler, so submitting
 * the form again sends the same parameters.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    /// <summary>
    /// Renders the densify form and lists the densified geometries beneath it.
    /// </summary>
    internal class DensifyGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        /// <summary>
        /// Kept with its concrete type so WriteBody can read densify-specific properties such as
        /// MaxSegmentLength, IsGeodesic, LengthUnit and GeometryType.
        /// </summary>
        DensifyGeometryRequestHandler handler;

        public DensifyGeometryHtmlFormatter (DensifyGeometryRequestHandler handler) : base(handler) 
        {
            this.handler = handler;
            // The form is rendered even when errors exist, so the input can be corrected.
            this.emptyBodyIfErrors = false;
        }

        protected override string Header
        {
            // The localized header string is a format pattern whose {0} receives the geometry
            // service name.
            get { return String.Format(GetString("Rest_DensifyHeader"), handler.GeometryServiceName); }
        }

        protected override void WriteBody()
        {
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");

            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
            WriteLine(String.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", 
                RestUtils.EscapeFormat(handler.SpatialReferenceString)));
            WriteLine("</tr>");
            
            WriteLine("<tr valign=\"top\">");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_GeometriesLabel")));
            // The opening tag, encoded content and closing tag are written with no WriteLine
            // between them, so nothing but the encoded geometries ends up inside the textarea.
            Write(String.Format("<td><textarea name=\"{0}\" rows=\"10\" cols=\"50\">", "geometries"));
            Write(HttpUtility.HtmlEncode(handler.InGeometriesString));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");

            // max segment length
            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_MaxSegmentLengthLabel")));
            // An unset MaxSegmentLength leaves the field blank; a set value such as 12.5 is
            // written with ToString in the current culture, so some cultures show it as 12,5.
            WriteLine(String.Format("<td><input type=\"text\" name=\"maxSegmentLength\" value=\"{0}\" /></td>",
                   handler.MaxSegmentLength.HasValue ? handler.MaxSegmentLength.Value.ToString() : ""));
            WriteLine("</tr>");

            // geodesic
            WriteLine("<tr>");
            Write("<td>");
			Write(GetString("Rest_GeodesicValue"));
            WriteLine("</td>");
            WriteLine("<td>");
            // The two radios use IsGeodesic and its negation, so exactly one is checked; with
            // IsGeodesic false, the false option is marked.
            Write(String.Format("<input type=\"radio\" name=\"geodesic\" value=\"true\"{0}/>", handler.IsGeodesic ? " checked='true'" : ""));
			Write(GetString("Rest_Yes"));
            WriteLine("&nbsp;");
            Write(String.Format("<input type=\"radio\" name=\"geodesic\" value=\"false\"{0}/>", !handler.IsGeodesic ? " checked='true'" : ""));
			Write(GetString("Rest_No"));
            WriteLine("</td>");
            WriteLine("</tr>");

            // length unit
            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_LengthUnitLabel")));
            // Only the unit's WKID is echoed, so a unit given as 9001 comes back as the number
            // 9001; a null LengthUnit leaves the field blank.
            WriteLine(String.Format("<td><input type=\"text\" name=\"lengthUnit\" value=\"{0}\" /></td>", 
				  handler.LengthUnit != null ? handler.LengthUnit.WKID.ToString() : ""));
            WriteLine("</tr>");		

            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            // The HTML option has no value attribute, so its localized display text is what gets
            // submitted as f, while the second option sends pjson.
            WriteLine(String.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>", GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");
            WriteLine(String.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_Densify")));
            WriteLine("</table>");
            WriteLine("</form>");

            // Reading Results triggers the densify operation; a null result means there is nothing
            // to list.
            Geometry[] geoms = handler.Results;
            if (geoms != null)
            {
                // The count is written before the per-type listing, so it appears even for
                // geometry types the switch does not handle.
                WriteBreakingLine(String.Format("&nbsp;(<i># Densified geometries: {0}</i>)<br/>", geoms.Length));

                // Each branch casts with as, so a geometry of an unexpected class reaches its
                // writer as null.
                switch (handler.GeometryType)
                {
                    // A null geometry type means the input was envelopes.
                    case null:
                        foreach (Geometry geom in geoms)
                            WriteEnvelope(geom as EnvelopeN, false);
                        break;
                    case esriGeometryType.esriGeometryPolyline:
                        foreach (Geometry geom in geoms)
                            WritePolyline(geom as PolylineN);
                        break;
                    case esriGeometryType.esriGeometryPolygon:
                        foreach (Geometry geom in geoms)
                            WritePolygon(geom as PolygonN);
                        break;
                    // Point geometries have no case here, so they print only the count.
                    case esriGeometryType.esriGeometryMultipoint:
                        foreach (Geometry geom in geoms)
                            WriteMultipoint(geom as MultipointN);
                        break;
                }
            }                       
        }
    }
}
