/*
 * Renders the HTML page for the geometry service's relation operation. The page is a GET form with
 * the spatial reference, two geometry lists, a relation drop-down built from
 * handler.SupportedRelations, and a relation parameter. Below the form, WriteResults prints a
 * table of index pairs when the handler has a relation result.
 */
using System;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    class RelationGeometryHtmlFormatter : GeometryServerHtmlFormatter
    {
        private RelationGeometryRequestHandler handler;

        public RelationGeometryHtmlFormatter(RelationGeometryRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // Cleared before rendering, so the base formatter's errors check reads false rather
            // than its default.
            emptyBodyIfErrors = false;
        }

        protected override string Header
        {
            get
            {
                return string.Format(GetString("Rest_RelationHeader"), handler.GeometryServiceName);
            }
        }

        protected override void WriteBody()
        {
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_SpatialRefWKIDLabel")));
            // The spatial reference goes through RestUtils.EscapeFormat, while the geometry lists
            // below are HTML-encoded.
            WriteLine(string.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.SpatialReferenceString)));
            WriteLine("</tr>");

            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_Geometries1Label")));
            Write("<td><textarea name=\"geometries1\" rows=\"10\" cols=\"50\">");
            Write(HttpUtility.HtmlEncode(handler.InGeometry1String));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");

            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_Geometries2Label")));
            Write("<td><textarea name=\"geometries2\" rows=\"10\" cols=\"50\">");
            Write(HttpUtility.HtmlEncode(handler.InGeometry2String));
            WriteLine("</textarea></td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            Write("<td>"); Write(GetString("Rest_RelationLabel")); WriteLine("</td>");
            WriteLine("<td>");
            WriteLine(string.Format("<select name=\"{0}\">", "relation"));

            bool selected;
            bool first = true;
                // Each option's value is the enum member name, and its visible text is the
                // dictionary value for that member.
                foreach (esriGeometryRelationEnum d in handler.SupportedRelations.Keys)
                {
                    string dStr = Enum.GetName(typeof(esriGeometryRelationEnum), d);

                // The requested relation is matched to the enum name ignoring letter case. When no
                // relation was requested, the first option is selected, and the first flag stops
                // this from happening again. A non-empty value that matches no name leaves no
                // option marked.
                selected = string.Compare(handler.InGeometryRelationString, dStr, true) == 0;
                if (first && string.IsNullOrEmpty(handler.InGeometryRelationString))
                {
                    first = false;
                    selected = true;
                }
                WriteLine(string.Format("<option value=\"{0}\"{2}>{1}</option>", dStr, handler.SupportedRelations[d], selected ? " selected='true'" : ""));
                
            }

            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_RelationParamLabel")));
            // The relation parameter is echoed back HTML-encoded.
            WriteLine(string.Format("<td><input type=\"text\" name=\"relationParam\" value=\"{0}\" /></td>", HttpUtility.HtmlEncode(handler.InRelationParamString)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>", GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");

            WriteLine(string.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_ComputeRelation")));

            WriteLine("</table>");
            WriteLine("</form>");

            // The results are written after the closing form tag, so they appear under the form.
            WriteResults();
        }

        protected void WriteResults()
        {
            // A null OutRelation means nothing was computed, so nothing is written. An empty array
            // prints a count of 0 and no table.
            ESRI.ArcGIS.ADF.ArcGISServer.RelationResult[] resArr = handler.OutRelation;
            if (resArr == null)
                return;

            WriteBreakingLine();

            if (resArr.Length > 0)
            {
                WriteBreakingLine(string.Format(GetString("Rest_NumberRelations"), resArr.Length));
                WriteBreakingLine();

                WriteLine("<table>");
                WriteLine("<tr>");
                WriteLine("<td>");
                WriteLine("Geometry1 Index");
                WriteLine("</td>");
                WriteLine("<td>");
                WriteLine("Geometry2 Index");
                WriteLine("</td>");
                WriteLine("</tr>");
                // Each row holds a leftIndex and a rightIndex. leftIndex is written under the
                // Geometry1 column and rightIndex under the Geometry2 column.
                foreach (RelationResult res in resArr)
                {
                    WriteLine("<tr>");
                    WriteLine("<td>");
                    WriteLine(res.leftIndex.ToString());
                    WriteLine("</td>");
                    WriteLine("<td>");
                    WriteLine(res.rightIndex.ToString());
                    WriteLine("</td>");
                    WriteLine("</tr>");
                }
                WriteLine("</table>");
            }
            else
            {
                WriteBreakingLine(string.Format(GetString("Rest_NumberRelations"), resArr.Length));
            }

        }
        
    }
}
