/*
 * Renders the HTML page for the map service identify operation. The page shows a form pre-filled
 * with every identify parameter the handler parsed, and the identify results below it. Results are
 * fetched from handler.IdentifyResults only when the service supports query, no errors exist and
 * the request carried input: a POST, or a GET with a query string. A plain visit therefore shows
 * just the form. Each result lists its name, its layer, its attribute pairs and, if requested, its
 * geometry.
 */
using System;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class IdentifyMapHtmlFormatter : HtmlFormatter
    {
        IdentifyMapRequestHandler handler;

        public IdentifyMapHtmlFormatter(IdentifyMapRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // Keeps the body rendered when errors exist, so the form is still shown for
            // correction.
            this.emptyBodyIfErrors = false;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
        }

        protected override string Header
        {
            get { return String.Format(GetString("Rest_IdentifyMapName"), handler.MapServiceName); }
        }

        protected override void WriteBody()
        {
            // A service without query capability gets an empty body, with no form at all.
            if (!handler.MapServiceInfo.SupportsQueryCapability)
                return;

            WriteForm();

            if (Errors.Count == 0)
            {
                // A GET without a query string is treated as a first visit: only the form is
                // written and no identify call is made.
                if (handler.Context.Request.HttpMethod == "POST" ||
                    (handler.Context.Request.HttpMethod == "GET" && handler.Context.Request.QueryString.Count > 0))
                {
                    MapServerIdentifyResult[] results = handler.IdentifyResults;

                    WriteIdentifyResults(results);
                }
            }
       }

        private void WriteIdentifyResults(MapServerIdentifyResult[] results)
        {
            // Checked again after the results were fetched; while errors exist, nothing is written
            // here, not even the no-results message.
            if (Errors.Count == 0)
            {
                // A null array and an empty array both produce the same "no results" line.
                if (results == null || results.Length == 0)
                {
                    Write("<i>");
                    Write(GetString("Rest_NoResultsFound"));
                    WriteLine("</i>");
                    return;
                }
                
                
                // The count line comes first. For example, two results give "2" here and then two
                // blocks, each with a name, a layer line and attributes.
                Write("<i>");
                Write(String.Format(GetString("Rest_ResultsValue"), results.Length));
                WriteBreakingLine("</i><br/>");

                foreach (MapServerIdentifyResult result in results)
                {
                    // The name, layer name and attribute keys and values are HTML-encoded, because
                    // they come from service data.
                    WriteBreakingLine(String.Format("<i>{0}</i>", HttpUtility.HtmlEncode(result.Name)));

                    Write("&nbsp&nbsp&nbsp&nbsp;");

                    // The layer line shows the name looked up from result.LayerID in
                    // handler.MapLayerInfos, followed by the numeric ID.
                    WriteBreakingLine(String.Format(GetString("Rest_IdentityValue"),
                        GetString("Rest_Layer"),
                        HttpUtility.HtmlEncode(RestUtils.GetLayerNameFromID(handler.MapLayerInfos, result.LayerID)),
                        result.LayerID));
                    
                    if (result.Properties != null && result.Properties.PropertyArray != null)
                    {
                        foreach (PropertySetProperty prop in result.Properties.PropertyArray)
                        {
                            Write("&nbsp&nbsp&nbsp&nbsp;");
                            // Convert.ToString turns a null attribute value into an empty string
                            // before encoding.
                            WriteBreakingLine(String.Format(GetString("Rest_GenericValue"), HttpUtility.HtmlEncode(prop.Key), HttpUtility.HtmlEncode(Convert.ToString(prop.Value))));
                        }
                    }

                    // When geometry was not requested, a blank line separates one result from the
                    // next.
                    if (handler.ReturnGeometry)
                    {
                        WriteGeometry(result.Shape);
                    }
                    else 
                    {
                        WriteBreakingLine();
                    }
                }
            }
        }

        private void WriteForm()
        {
            // The form submits back to the same resource, built from ServicesPath and RawRestUri.
            WriteLine(String.Format("<form action=\"{0}/{1}\">", handler.ServicesPath, handler.RawRestUri));
            WriteLine("<table style=\"border:1px solid #000000;\">");
            WriteLine("<tr valign=\"top\">");
            Write("<td>");
			WriteLabelLoc("Rest_GeometryType");
            WriteLine("</td>");
            WriteLine("<td>");
            WriteLine("<select name=\"geometryType\">");
            // Envelope is preselected when the handler is using a bounding box. Each other option
            // is marked only when no bounding box is used and its type matches InGeometryType, so
            // at most one option is marked; with none marked, the browser shows the first option.
            WriteLine(String.Format("<option value=\"esriGeometryEnvelope\"{0}>{1}</option>", handler.UsingBBox ? " selected='true'" : "", GetString("Rest_Envelope")));
            WriteLine(String.Format("<option value=\"esriGeometryPoint\"{0}>{1}</option>", (!handler.UsingBBox && handler.InGeometryType == esriGeometryType.esriGeometryPoint) ? " selected='true'" : "", GetString("Rest_Point")));
            WriteLine(String.Format("<option value=\"esriGeometryPolyline\"{0}>{1}</option>", (!handler.UsingBBox && handler.InGeometryType == esriGeometryType.esriGeometryPolyline) ? " selected='true'" : "", GetString("Rest_Polyline")));
            WriteLine(String.Format("<option value=\"esriGeometryPolygon\"{0}>{1}</option>", (!handler.UsingBBox && handler.InGeometryType == esriGeometryType.esriGeometryPolygon) ? " selected='true'" : "", GetString("Rest_Polygon")));
            WriteLine(String.Format("<option value=\"esriGeometryMultipoint\"{0}>{1}</option>", (!handler.UsingBBox && handler.InGeometryType == esriGeometryType.esriGeometryMultipoint) ? " selected='true'" : "", GetString("Rest_Multipoint")));
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");
            WriteLine("<tr valign=\"top\">");

            Write("<td>");
            WriteLabelLoc("Rest_Geometry");
            WriteLine("</td>");
            Write("<td><textarea name=\"geometry\" rows=\"5\" cols=\"40\">");
            // The geometry text is HTML-encoded inside the textarea so its JSON is shown and
            // resubmitted unchanged.
            Write(HttpUtility.HtmlEncode(handler.InGeometryString));
            WriteLine("</textarea></td>");

            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
            // The spatial reference and layer definitions go through RestUtils.EscapeFormat; the
            // other text inputs use HtmlEncode.
            WriteLine(String.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.SpatialReferenceString)));
            WriteLine("</tr>");

            WriteLine("</tr>");

            WriteLine("<tr valign=\"top\">");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_LayersLabel")));
            WriteLine(String.Format("<td><input type=\"text\" name=\"layers\" value=\"{0}\"/></td>", HttpUtility.HtmlEncode(handler.LayersStr)));
            WriteLine("</tr>");
            
            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_TimeLabel"));
            WriteLine("</td>");
            WriteLine(String.Format("<td><input type=\"text\" name=\"time\" value=\"{0}\" size=\"50\" /></td>", HttpUtility.HtmlEncode(handler.InTime)));
            WriteLine("</tr>");

            // layerTimeOptions is rendered by the shared helper as a textarea of 8 rows and 50
            // columns.
            HtmlUtils.WriteTextArea(this, "Rest_LayerTimeOptionsLabel", "layerTimeOptions", handler.InTimeOptions, "8", "50");
            
            
            WriteLine("<tr valign=\"top\">");
            WriteLine("<td>");
            WriteLabelLoc("Rest_LayerDefs");
            WriteLine("</td>");
            WriteLine(String.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" size=\"75\"/></td>", "layerdefs", RestUtils.EscapeFormat(handler.InLayerDefs)));
            WriteLine("</tr>");

            WriteLine("<tr valign=\"top\">");
            Write("<td>");
			WriteLabelLoc("Rest_Tolerance");
            WriteLine("</td>");
            WriteLine(String.Format("<td><input type=\"text\" name=\"tolerance\" value=\"{0}\"/></td>", HttpUtility.HtmlEncode(handler.ToleranceStr)));
            WriteLine("</tr>");
            
            WriteLine("<tr valign=\"top\">");
            Write("<td>");
			WriteLabelLoc("Rest_MapExtent");
            WriteLine("</td>");
            WriteLine(String.Format("<td><input type=\"text\" name=\"mapExtent\" value=\"{0}\" size=\"50\" /></td>", HttpUtility.HtmlEncode(handler.MapExtentStr)));
            WriteLine("</tr>");

            WriteLine("<tr valign=\"top\">");
            Write("<td>");
			WriteLabelLoc("Rest_ImageDisplay");
            WriteLine("</td>");
            WriteLine(String.Format("<td><input type=\"text\" name=\"imageDisplay\" value=\"{0}\" /></td>", HttpUtility.HtmlEncode(handler.ImageDisplayStr)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_ReturnGeometryLabel"));
            WriteLine("</td>");
            WriteLine("<td>");
            // The radio pair mirrors handler.ReturnGeometry, so exactly one of the two buttons
            // starts checked.
            Write(String.Format("<input type=\"radio\" name=\"returnGeometry\" value=\"true\"{0}/>", handler.ReturnGeometry ? " checked='true'" : ""));
            Write(GetString("Rest_Yes"));
            WriteLine("&nbsp;");
            Write(String.Format("<input type=\"radio\" name=\"returnGeometry\" value=\"false\"{0}/>", !handler.ReturnGeometry ? " checked='true'" : ""));
            Write(GetString("Rest_No"));
            WriteLine("</td>");
            WriteLine("</tr>");


            // The maxAllowableOffset input is rendered by the shared helper with width 30.
            HtmlUtils.WriteTextInput(this, "Rest_MaxAllowableOffset", "maxAllowableOffset", handler.InMaxAllowableOffsetString, "30");

            WriteLine("<tr>");
            WriteLine(String.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            // The HTML option carries no value attribute, so it submits its text as the format;
            // the second option requests "pjson".
            WriteLine(String.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>", GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");
            WriteLine("<tr>");
            WriteLine("<td colspan=\"2\" align=\"left\">");
			WriteLine(String.Format("<input type=\"submit\" value=\"{0}\" />", GetString("Rest_IdentifyGET")));
			// The second button switches the form method to post before submitting. The same
			// fields then arrive in the request body and are handled by the POST branch of
			// WriteBody.
			WriteLine(String.Format("<input type=\"submit\" value=\"{0}\" onclick=\"this.form.method='post';\"/>", GetString("Rest_IdentifyPOST")));
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("</table>");
            WriteLine("</form>");
        }
    }
}
