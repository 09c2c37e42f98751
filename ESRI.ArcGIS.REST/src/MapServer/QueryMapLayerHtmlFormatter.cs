/*
 * Renders the HTML query page for one map layer. The page is a large form whose fields are filled
 * back from the handler's parsed request, followed by the query results in one of three shapes.
 * WriteBody builds the form, then calls WriteQueryResults only when no errors were recorded and
 * the request actually carried parameters. WriteQueryResults chooses count-only, IDs-only or full
 * records from the handler's flags, in that order of precedence. WriteIds turns object IDs into
 * links under the layer URL computed there.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class QueryMapLayerHtmlFormatter : MapLayerHtmlFormatter
    {
        private QueryMapLayerRequestHandler handler;

        public QueryMapLayerHtmlFormatter(QueryMapLayerRequestHandler handler) : base(handler)
        {
            this.handler = handler;
            // Clears the inherited flag; WriteBody checks Errors itself before calling
            // WriteQueryResults.
            this.emptyBodyIfErrors = false;
        }

        protected override string Title
        {
            get
            {
                return string.Format(GetString("Rest_QueryValue"), handler.LayerName);
            }
        }

        protected override void WriteBody()
        {
            // Layers of a service without the query capability get an empty body, with no form at
            // all.
            if (!handler.MapServiceInfo.SupportsQueryCapability)
                return;
            // The form targets the same REST resource, built from the services path and the raw
            // REST URI, so both submit buttons come back to this query handler.
            WriteLine(String.Format("<form action=\"{0}/{1}\">", handler.ServicesPath, handler.RawRestUri));

            // The outer table has two rows: the query parameters on top and the result options
            // below, each row holding its own bordered table.
            WriteLine("<table>");
            WriteLine("<tr><td>");
            WriteLine("<table style=\"border:1px solid #000000;\" width=\"100%\">");

            Write("<tr><td colspan=\"2\" align=\"left\"><b>");
            Write(string.Format(GetString("Rest_QueryValueLabel"), handler.LayerName));
            WriteLine("</b></td></tr>");

            // The text search box appears only when the layer has a display field.
            if (!String.IsNullOrEmpty(handler.DisplayField))
            {
                WriteLine("<tr>");
                // Formatting happens in two passes. The localized label is inserted first, and any
                // {0} placeholder inside it survives to be filled with the display field name by
                // the next Format call.
                string sTmp = string.Format("<td>{0} </td>", GetString("Rest_GenericLabel"));
                WriteLine(string.Format(sTmp, handler.DisplayField));
                WriteLine(string.Format("<td><input type=\"text\" name=\"text\" value=\"{0}\" /></td>", System.Web.HttpUtility.HtmlEncode(handler.Text)));
                WriteLine("</tr>");
            }

            // This nested table puts the geometry textarea on the left and, on the right, the
            // geometry type, input spatial reference, spatial relationship and relation parameter.
            WriteLine("<tr valign=\"top\">");
            WriteLine("<td colspan=\"2\">");
            WriteLine("<table style=\"border:1px solid #000000;\">");
            WriteLine("<tr valign=\"bottom\">");

            WriteLine("<td>");
            WriteLine("<table>");
            Write("<tr><td>");
            Write(GetString("Rest_FilterGeometryLabel"));
            WriteLine(" </td></tr>");
            Write("<tr><td><textarea name=\"geometry\" rows=\"5\" cols=\"40\">");
            Write(System.Web.HttpUtility.HtmlEncode(handler.InGeometryString));
            WriteLine("</textarea></td></tr>");
            WriteLine("</table>");
            WriteLine("</td>");

            WriteLine("<td>");
            WriteLine("<table>");

            WriteLine("<tr>");
            Write("<td>");
            WriteLabelLoc("Rest_GeometryType");
            WriteLine("</td>");
            WriteLine("<td>");
            WriteLine("<select name=\"geometryType\">");
            // Envelope is selected whenever the handler is using a bounding box. The other types
            // are selected only when no bounding box is in use and the input geometry type
            // matches. When nothing matches, no option carries selected.
            WriteLine(string.Format("<option value=\"esriGeometryEnvelope\"{0}>{1}</option>",
                                        handler.UsingBBox ? " selected='true'" : "",
                                        GetString("Rest_Envelope")));
            WriteLine(string.Format("<option value=\"esriGeometryPoint\"{0}>{1}</option>",
                                        (!handler.UsingBBox && handler.InGeometryType == esriGeometryType.esriGeometryPoint) ? " selected='true'" : "",
                                        GetString("Rest_Point")));
            WriteLine(string.Format("<option value=\"esriGeometryPolyline\"{0}>{1}</option>",
                                        (!handler.UsingBBox && handler.InGeometryType == esriGeometryType.esriGeometryPolyline) ? " selected='true'" : "",
                                        GetString("Rest_Polyline")));
            WriteLine(string.Format("<option value=\"esriGeometryPolygon\"{0}>{1}</option>",
                                        (!handler.UsingBBox && handler.InGeometryType == esriGeometryType.esriGeometryPolygon) ? " selected='true'" : "",
                                        GetString("Rest_Polygon")));
            WriteLine(string.Format("<option value=\"esriGeometryMultipoint\"{0}>{1}</option>",
                                        (!handler.UsingBBox && handler.InGeometryType == esriGeometryType.esriGeometryMultipoint) ? " selected='true'" : "",
                                        GetString("Rest_Multipoint")));
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_InSpatialRefWKIDLabel")));
            WriteLine(string.Format("<td><input type=\"text\" name=\"inSR\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.InSRString)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_SpatialRelationshipLabel"));
            WriteLine("</td>");
            WriteLine("<td>");
            WriteLine("<select name=\"spatialRel\">");
            // Each option is marked selected when it equals the handler's SpatialRel, so the
            // submitted relationship is redisplayed.
            WriteLine(string.Format("<option value=\"esriSpatialRelIntersects\"{0}>{1}</option>",
                                        handler.SpatialRel == esriSpatialRelEnum.esriSpatialRelIntersects ? " selected='true'" : "",
                                        GetString("Rest_Intersects")));
            WriteLine(string.Format("<option value=\"esriSpatialRelContains\"{0}>{1}</option>",
                                        handler.SpatialRel == esriSpatialRelEnum.esriSpatialRelContains ? " selected='true'" : "",
                                        GetString("Rest_SpatialRelContains")));
            WriteLine(string.Format("<option value=\"esriSpatialRelCrosses\"{0}>{1}</option>",
                                        handler.SpatialRel == esriSpatialRelEnum.esriSpatialRelCrosses ? " selected='true'" : "",
                                        GetString("Rest_Crosses")));
            WriteLine(string.Format("<option value=\"esriSpatialRelEnvelopeIntersects\"{0}>{1}</option>",
                                        handler.SpatialRel == esriSpatialRelEnum.esriSpatialRelEnvelopeIntersects ? " selected='true'" : "",
                                        GetString("Rest_EnvelopeIntersects")));
            WriteLine(string.Format("<option value=\"esriSpatialRelIndexIntersects\"{0}>{1}</option>",
                                        handler.SpatialRel == esriSpatialRelEnum.esriSpatialRelIndexIntersects ? " selected='true'" : "",
                                        GetString("Rest_IndexIntersects")));
            WriteLine(string.Format("<option value=\"esriSpatialRelOverlaps\"{0}>{1}</option>",
                                        handler.SpatialRel == esriSpatialRelEnum.esriSpatialRelOverlaps ? " selected='true'" : "",
                                        GetString("Rest_Overlaps")));
            WriteLine(string.Format("<option value=\"esriSpatialRelTouches\"{0}>{1}</option>",
                                        handler.SpatialRel == esriSpatialRelEnum.esriSpatialRelTouches ? " selected='true'" : "",
                                        GetString("Rest_Touches")));
            WriteLine(string.Format("<option value=\"esriSpatialRelWithin\"{0}>{1}</option>",
                                        handler.SpatialRel == esriSpatialRelEnum.esriSpatialRelWithin ? " selected='true'" : "",
                                        GetString("Rest_Within")));
            WriteLine(string.Format("<option value=\"esriSpatialRelRelation\"{0}>{1}</option>",
                                        handler.SpatialRel == esriSpatialRelEnum.esriSpatialRelRelation ? " selected='true'" : "",
                                        GetString("Rest_Relation")));
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_RelationLabel")));
            WriteLine(string.Format("<td><input type=\"text\" name=\"relationParam\" value=\"{0}\" /></td>",
                                      RestUtils.EscapeFormat(handler.InRelationParamString)));
            WriteLine("</tr>");

            WriteLine("</table>");
            WriteLine("</td>");
            WriteLine("</tr>");
            WriteLine("</table>");
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_ObjectIdsLabel"));
            WriteLine("</td>");
            // Object IDs and the where clause go through RestUtils.EscapeFormat like the other
            // echoed free-text fields of this form.
            WriteLine(string.Format("<td><input type=\"text\" name=\"objectIds\" value=\"{0}\" size=\"50\" /></td>", RestUtils.EscapeFormat(handler.InObjectIdsString)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_WhereLabel"));
            WriteLine("</td>");
            WriteLine(string.Format("<td><input type=\"text\" name=\"where\" value=\"{0}\" size=\"50\" /></td>",
                                    RestUtils.EscapeFormat(handler.Where)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_TimeLabel"));
            WriteLine("</td>");
            // Time and output fields are HTML-encoded instead, using HttpUtility.
            WriteLine(String.Format("<td><input type=\"text\" name=\"time\" value=\"{0}\" size=\"50\" /></td>", System.Web.HttpUtility.HtmlEncode(handler.InTime)));
            WriteLine("</tr>");

            WriteLine("<tr><td colspan=\"2\" align=\"left\">");
            // Both buttons submit the same form. The first uses the form's default GET; the second
            // switches the method to post in its click handler before the submit happens.
            WriteLine(String.Format("<input type=\"submit\" value=\"{0}\" />",
                                        GetString("Rest_QueryFeaturesGET")));
            WriteLine(string.Format("<input type=\"submit\" value=\"{0}\" onclick=\"this.form.method='post';\"/>",
                                        GetString("Rest_QueryFeaturesPOST")));
            WriteLine("</td></tr>");
            WriteLine("</table>");  // End Query page table
            WriteLine("</td></tr>");

            WriteLine("<tr><td>");
            WriteLine("<table style=\"border:1px solid #000000;\" width=\"100%\">");

            Write("<tr><td colspan=\"2\" align=\"left\"><b>");
            Write(GetString("Rest_ResultOptionsLabel"));
            WriteLine("</b></td></tr>");

            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_ReturnCountOnlyLabel"));
            WriteLine("</td>");
            WriteLine("<td>");
            // Each pair of radio buttons tests the same flag in opposite ways, so exactly one of
            // each pair is checked.
            Write(string.Format("<input type=\"radio\" name=\"returnCountOnly\" value=\"true\"{0}/>", handler.ReturnCountOnly ? " checked='true'" : ""));
            Write(GetString("Rest_Yes"));
            WriteLine("&nbsp;");
            Write(string.Format("<input type=\"radio\" name=\"returnCountOnly\" value=\"false\"{0}/>", !handler.ReturnCountOnly ? " checked='true'" : ""));
            Write(GetString("Rest_No"));
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_ReturnIdsOnlyLabel"));
            WriteLine("</td>");
            WriteLine("<td>");
            Write(string.Format("<input type=\"radio\" name=\"returnIdsOnly\" value=\"true\"{0}/>", handler.ReturnIdsOnly ? " checked='true'" : ""));
            Write(GetString("Rest_Yes"));
            WriteLine("&nbsp;");
            Write(string.Format("<input type=\"radio\" name=\"returnIdsOnly\" value=\"false\"{0}/>", !handler.ReturnIdsOnly ? " checked='true'" : ""));
            Write(GetString("Rest_No"));
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_ReturnGeometryLabel"));
            WriteLine("</td>");
            WriteLine("<td>");
            Write(string.Format("<input type=\"radio\" name=\"returnGeometry\" value=\"true\"{0}/>", handler.ReturnGeometry ? " checked='true'" : ""));
            Write(GetString("Rest_Yes"));
            WriteLine("&nbsp;");
            Write(string.Format("<input type=\"radio\" name=\"returnGeometry\" value=\"false\"{0}/>", !handler.ReturnGeometry ? " checked='true'" : ""));
            Write(GetString("Rest_No"));
            WriteLine("</td>");
            WriteLine("</tr>");
            // This row is written by the shared HtmlUtils helper, which is given the label key,
            // field name, current value and 30.
            HtmlUtils.WriteTextInput(this, "Rest_MaxAllowableOffset", "maxAllowableOffset", handler.InMaxAllowableOffsetString, "30");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_OutSpatialRefWKIDLabel")));
            WriteLine(string.Format("<td><input type=\"text\" name=\"outSR\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.OutSRString)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_ReturnFieldsCommaSeparated"));
            WriteLine(" </td>");
            WriteLine(string.Format("<td><input type=\"text\" name=\"outFields\" size=\"50\" value=\"{0}\" /></td>", System.Web.HttpUtility.HtmlEncode(handler.InReturnFields)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_FormatLabel"));
            WriteLine(" </td>");
            WriteLine("<td>");
            WriteLine("<select name=\"f\">");
            // The format list offers HTML, then KMZ only when the service allows KML, then JSON
            // sent as pjson, then AMF.
            WriteLine(String.Format("<option value=\"{0}\"{1}>{2}</option>", "html", handler.Format == "html" ? " selected='true'" : "", GetString("Rest_HTML")));
            if (handler.MapServiceInfo.AllowKml)
                WriteLine(String.Format("<option value=\"{0}\"{1}>{2}</option>", "kmz", handler.Format == "kmz" ? " selected='true'" : "", GetString("Rest_KMZ")));
            WriteLine(String.Format("<option value=\"{0}\"{1}>{2}</option>", "pjson", handler.Format == "json" ? " selected='true'" : "", GetString("Rest_JSON")));
            WriteLine(String.Format("<option value=\"{0}\"{1}>{2}</option>", "amf", handler.Format == "amf" ? " selected='true'" : "", GetString("Rest_AMF")));
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine("</table>");
            WriteLine("</td></tr>");
            WriteLine("</table>");
            WriteLine("</form>");
            // A plain GET with no query string shows only the form. A GET with parameters, or any
            // POST, also shows results, provided no errors were recorded.
            if (Errors.Count == 0)
            {
                if ((handler.Context.Request.HttpMethod == "GET" && handler.Context.Request.QueryString.Count > 0)
                    || (handler.Context.Request.HttpMethod == "POST"))
                    WriteQueryResults();
            }
        }

        private void WriteQueryResults()
        {
            // The layer URL is the raw URL cut at its last slash and HTML-encoded, e.g.
            // .../MapServer/0/query becomes .../MapServer/0. It is the base for the per-feature
            // links.
            string sLayerURL = System.Web.HttpUtility.HtmlEncode(handler.RawUrl.Substring(0, handler.RawUrl.LastIndexOf('/')));

            // Count-only takes precedence over IDs-only, which takes precedence over full records.
            if (handler.ReturnCountOnly)
            {
                // Write count of query results

                long lCount = handler.QueryCountOnly;
                // A count of zero prints the no-results message, a positive count prints the count
                // label, and a negative count writes nothing.
                if (lCount == 0)
                {
                    Write("<i>");
                    Write(GetString("Rest_NoResultsFound"));
                    WriteLine("</i>");
                }
                else if (lCount > 0)
                {
                    WriteBreakingLine(String.Format("{0} <i>{1}</i><br>", GetString("Rest_CountLabel"), lCount));
                }
            }
            else if (handler.ReturnIdsOnly)
            {
                // Write ID count and ID results

                if (handler.QueryResultAsIDs == null)
                    return;
                // A null ID result has already returned with nothing written, whereas an empty
                // array prints the no-results message.
                int[] objectIds = handler.QueryResultAsIDs;

                if ((objectIds == null) || (objectIds.Length == 0))
                {
                    Write("<i>");
                    Write(GetString("Rest_NoResultsFound"));
                    WriteLine("</i>");
                }
                else
                {
                    // The ID field name is written before the count and the links.
                    WriteBreakingLine(string.Format("Object ID Field Name: {0}<br>", handler.IdField));

                    Write("<i>");
                    // The localized results string takes the number of IDs as its {0}.
                    Write(string.Format(GetString("Rest_ResultsValue"), objectIds.Length));
                    WriteBreakingLine("</i><br/>");

                    WriteIds(objectIds, sLayerURL);
                }
            }
            else
            {
                RecordsResult records = handler.QueryResultAsRecords;
                // For SDE and Oracle spatial, let's give them the SHAPE.AREA, SHAPE.Length instead of AREA and LENGTH.
                System.Collections.Generic.Dictionary<string, string> mapFieldNames = new System.Collections.Generic.Dictionary<string, string>();

                // The map gets an entry only when the dotted field name is present, e.g. a layer
                // with Shape.area gets Shape_area mapped to Shape.area. The map is then handed to
                // WriteRecords together with the records.
                if (handler.FieldNames.Contains("Shape.area"))
                    mapFieldNames.Add("Shape_area", "Shape.area");
                if (handler.FieldNames.Contains("Shape.len"))
                    mapFieldNames.Add("Shape_Length", "Shape.len");


                // A null records result writes nothing; a record set with no records prints the
                // no-results message.
                if (records != null)
                {
                    Record[] aRecords = records.recordSet.Records;
                    if ((aRecords == null) || (aRecords.Length == 0))
                    {
                        Write("<i>");
                        Write(GetString("Rest_NoResultsFound"));
                        WriteLine("</i>");
                    }
                    else
                    {
                        Write("<i>");
                        Write(string.Format(GetString("Rest_ResultsValue"), aRecords.Length));
                        WriteBreakingLine("</i><br/>");

                        // The static writer from the base class renders the records, given the
                        // layer URL and the field-name map.
                        MapLayerHtmlFormatter.WriteRecords(this, sLayerURL, records, mapFieldNames);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one comma-separated line of links, each pointing at layerURL followed by a slash
        /// and the ID, with the ID as its text. For IDs 3 and 7, the line holds links to layerURL/3
        /// and layerURL/7, separated by a comma and a space.
        /// </summary>
        private void WriteIds(int[] ids, string layerURL)
        {
            System.Text.StringBuilder objectIdsStr = new System.Text.StringBuilder();

            for (int i = 0; i < ids.Length; i++)
            {
                // The separator goes before every ID except the first, so the line has no leading
                // or trailing comma.
                if (i > 0)
                    objectIdsStr.Append(", ");
                objectIdsStr.Append(string.Format("<a href=\"{0}/{1}\">{2}</a>", layerURL, ids[i], ids[i]));
            }

            // The object IDs label is written on its own line above the links.
            WriteLine(GetString("Rest_ObjectIdsLabel"));
            WriteLine(objectIdsStr.ToString());
        }
    }
}
