/*
 * Renders the HTML page for a service-area solve on a network analysis layer. WriteSolveResults
 * writes each result record set under a localized heading, then the solve messages, or a
 * no-results notice when there is nothing to show. WriteForm builds a table-based form whose field
 * names are the request parameter names, so submitting it sends the same parameters a client
 * request would. Selects are pre-set from the current request's values, and the form can be sent
 * by GET or, through a second button, by POST.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.NAServer
{
  class SolveServiceAreaNAServerLayerHtmlFormatter : SolveNAServerLayerHtmlFormatter
  {
    private SolveServiceAreaNAServerLayerRequestHandler handler;

    public SolveServiceAreaNAServerLayerHtmlFormatter(SolveServiceAreaNAServerLayerRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteSolveResults(NAServerSolverResults results)
    {
      // When errors have been recorded, no results are written here.
      if (Errors.Count != 0) { return; }
      if (results == null)
      {
        WriteNoResultsFound();
        return;
      }
      // Write service area results. 
      NAServerServiceAreaResults serviceAreaResults = (NAServerServiceAreaResults)results;
      // The cast above throws InvalidCastException if the results are not service-area results.
      // Record sets are written in a fixed order: polygons, lines, facilities, the three barrier
      // kinds, and then the messages.
      WriteRecordSet(serviceAreaResults.SAPolygons, "Rest_SAPolygons");
      WriteRecordSet(serviceAreaResults.SALines, "Rest_SALines");
      WriteRecordSet(serviceAreaResults.Facilities, "Rest_Facilities");
      WriteRecordSet(serviceAreaResults.Barriers, "Rest_Barriers");
      WriteRecordSet(serviceAreaResults.PolylineBarriers, "Rest_PolylineBarriers");
      WriteRecordSet(serviceAreaResults.PolygonBarriers, "Rest_PolygonBarriers");
      WriteMessages(serviceAreaResults.SolveMessages);
    }

    protected override void WriteForm()
    {
      // The action is the current path without its query string, so the form submits back to this
      // resource carrying only the form's fields.
      string action = handler.Context.Request.Url.AbsolutePath;
      WriteLine(string.Format("<form action= \"{0}\">", action));
      WriteLine("<table style=\"border:1px solid #000000;\">");
      // Facilities
      WriteTextArea("Rest_Facilities", "facilities", "10", "50");
      // Barriers
      WriteTextArea("Rest_Barriers", "barriers", "10", "50");
      // PolylineBarriers
      WriteTextArea("Rest_PolylineBarriers", "polylineBarriers", "10", "50");
      // PolygonBarriers
      WriteTextArea("Rest_PolygonBarriers", "polygonBarriers", "10", "50");
      // Default breaks
      WriteTextInput("Rest_DefaultBreaks", "defaultBreaks", string.Empty);
      // Exclude sources from polygons
      WriteTextInput("Rest_ExcludeSourcesFromPolygons", "excludeSourcesFromPolygons", "50");
      // Merge similar polygon ranges
      WriteYesNoRadio("Rest_MergeSimilarPolygonRanges", "mergeSimilarPolygonRanges");
      // Overlap lines
      WriteYesNoRadio("Rest_OverlapLines", "overlapLines");
      //Overlap polygons
      WriteYesNoRadio("Rest_OverlapPolygons", "overlapPolygons");
      // Split lines at breaks
      WriteYesNoRadio("Rest_SplitLinesAtBreaks", "splitLinesAtBreaks");
      // Split polygons at breaks
      WriteYesNoRadio("Rest_SplitPolygonsAtBreaks", "splitPolygonsAtBreaks");
      // Trim outer polygon
      WriteYesNoRadio("Rest_TrimOuterPolygons", "trimOuterPolygon");
      // Trim polygon distance
      WriteTextInput("Rest_TrimPolygonDistance", "trimPolygonDistance", string.Empty);
      // The units select follows the trim distance input so the two read as one setting.
      WriteESRIUnitsComboBox(handler, "trimPolygonDistanceUnits", "Rest_TrimPolygonDistanceUnits");
      // Output spatial reference

      WriteTextInput("Rest_OutputSpatialRefWKIDLabel", "outSR", String.Empty);

      // The accumulate names input is sized like the other attribute-name list inputs.
      WriteTextInput("Rest_AccummulateAttributeNames", "accumulateAttributeNames", "50");

      // Impedance attribute name
      WriteTextInput("Rest_ImpedanceAttributeName", "impedanceAttributeName", string.Empty);
      // Restriction attribute name
      WriteTextInput("Rest_RestrictionAttributeNames", "restrictionAttributeNames", "50");

      // Attribute parameter values
      WriteTextArea("Rest_AttributeParameterValues", "attributeParameterValues", "10", "50");

      // Restrict U turns
      WriteRestrictUTurnsComboBox(handler, "restrictUTurns", "Rest_RestrictUTurns");
      // Return facilities
      WriteYesNoRadio("Rest_ReturnFacilities", "returnFacilities");
      // Return barriers
      WriteYesNoRadio("Rest_ReturnBarriers", "returnBarriers");
      // Return polyline barriers
      WriteYesNoRadio("Rest_ReturnPolylineBarriers", "returnPolylineBarriers");
      // Return polygon barriers
      WriteYesNoRadio("Rest_ReturnPolygonBarriers", "returnPolygonBarriers");
      // Output lines
      string name = "outputLines";
      // The request's current value is passed to WriteSelected for each option, so the choice the
      // user last submitted stays selected.
      string value = handler.GetParm(name);
      WriteLine("<tr>");
      WriteLine("<td>");
      WriteLabelLoc("Rest_OutputLines");
      WriteLine("</td>");
      WriteLine("<td>");
      WriteLine(string.Format("<select name=\"{0}\">", name));
      // WriteSelected's result is placed inside the option tag, after its value attribute, to mark
      // the option that matches the request value.
      WriteLine("<option value=\"esriNAOutputLineNone\"" + WriteSelected("esriNAOutputLineNone", value) + ">" + GetString("Rest_None") + "</option>");
      WriteLine("<option value=\"esriNAOutputLineTrueShape\"" + WriteSelected("esriNAOutputLineTrueShape", value) + ">" + GetString("Rest_TrueShape") + "</option>");
      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");
      // Ouput polygons
      name = "outputPolygons";
      // The same select pattern is used for the three polygon output options.
      value = handler.GetParm(name);
      WriteLine("<tr>");
      WriteLine("<td>");
      WriteLabelLoc("Rest_OutputPolygons");
      WriteLine("</td>");
      WriteLine("<td>");
      WriteLine(string.Format("<select name=\"{0}\">", name));
      WriteLine("<option value=\"esriNAOutputPolygonNone\"" + WriteSelected("esriNAOutputPolygonNone", value) + ">" + GetString("Rest_None") + "</option>");
      WriteLine("<option value=\"esriNAOutputPolygonSimplified\"" + WriteSelected("esriNAOutputPolygonSimplified", value) + ">" + GetString("Rest_Simplified") + "</option>");
      WriteLine("<option value=\"esriNAOutputPolygonDetailed\"" + WriteSelected("esriNAOutputPolygonDetailed", value) + ">" + GetString("Rest_Detailed") + "</option>");
      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");
      // Travel Direction
      name = "travelDirection";
      // Travel direction is pre-set from the request in the same way, with the two options from
      // and to the facility.
      value = handler.GetParm(name);
      WriteLine("<tr>");
      WriteLine("<td>");
      WriteLabelLoc("Rest_TravelDirection");
      WriteLine("</td>");
      WriteLine("<td>");
      WriteLine(string.Format("<select name=\"{0}\">", name));
      WriteLine("<option value=\"esriNATravelDirectionFromFacility\"" + WriteSelected("esriNATravelDirectionFromFacility", value) + ">" + GetString("Rest_FromFacility") + "</option>");
      WriteLine("<option value=\"esriNATravelDirectionToFacility\"" + WriteSelected("esriNATravelDirectionToFacility", value) + ">" + GetString("Rest_ToFacility") + "</option>");
      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");
      // Output geometry precision
      WriteTextInput("Rest_OutputGeometryPrecision", "outputGeometryPrecision", string.Empty);
      // The precision units select follows its numeric input, as with the trim distance.
      WriteESRIUnitsComboBox(handler, "outputGeometryPrecisionUnits", "Rest_OutputGeometryPrecisionUnits");
      // Output format
      name = "f";
      // The format select is named "f" and takes its current value from handler.Format rather than
      // from GetParm.
      value = handler.Format;
      WriteLine("<tr>");
      WriteLine("<td>");
      WriteLabelLoc("Rest_Format");
      WriteLine("</td>");
      WriteLine("<td>");
      WriteLine(string.Format("<select name=\"{0}\">", name));
      WriteLine("<option value=\"html\"" + WriteSelected("html", value) + ">" + GetString("Rest_HTML") + "</option>");
      WriteLine("<option value=\"pjson\"" + WriteSelected("json", value) + ">" + GetString("Rest_JSON") + "</option>");
      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");

      // Form buttons
      string labelGet = GetString("Rest_SolveServiceAreaGET");
      // Both button labels are localized strings.
      string labelPost = GetString("Rest_SolveServiceAreaPOST");
      WriteLine("<tr valign=\"top\"><td colspan=\"2\" align=\"left\">");
      WriteLine("<input type=\"submit\" value=\"" + labelGet + "\" />");
      // The second button switches the form's method to POST before submitting, so the fields go
      // in the request body. The first button uses the default GET, which puts the fields in the
      // query string.
      WriteLine("<input type=\"submit\" onclick=\"this.form.method = 'post';\" value=\"" + labelPost + "\" />");
      WriteLine("</td></tr>");

      // Closes the table and form opened at the start of this method.
      WriteLine("</table>");
      WriteLine("</form>");
    }
  }
}
