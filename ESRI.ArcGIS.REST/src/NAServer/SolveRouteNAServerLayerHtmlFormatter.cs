/*
 * Builds the HTML page for a route solve on top of the shared solve formatter. WriteForm emits a
 * GET form posting to the current path, with one row per route-solve parameter, each pre-filled
 * from the handler's current values. WriteSolveResults treats the results as route results and
 * writes directions, then the routes, stops and three kinds of barrier record sets in a fixed
 * order, then the solver messages.
 */
using System;

namespace ESRI.ArcGIS.REST.NAServer
{
  internal class SolveRouteNAServerLayerHtmlFormatter : SolveNAServerLayerHtmlFormatter
  {
    /// <summary>
    /// Kept with the route-specific handler type; the base class holds the same object under its
    /// own type.
    /// </summary>
    private SolveRouteNAServerLayerRequestHandler handler;

    public SolveRouteNAServerLayerHtmlFormatter(SolveRouteNAServerLayerRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
      emptyBodyIfErrors = false;
    }

    protected override void WriteSolveResults(ADF.ArcGISServer.NAServerSolverResults results)
    {
      // This check duplicates the one in WriteBody, so nothing is written here if errors are
      // present even when called from elsewhere.
      if (Errors.Count != 0)
      {
        return;
      }

      if (results == null)
      {
        WriteNoResultsFound();
        return;
      }

      // Results must be NAServerRouteResults; any other result type makes this cast throw.
      ADF.ArcGISServer.NAServerRouteResults res = (ADF.ArcGISServer.NAServerRouteResults)results;

      WriteDirections(res.CompactDirections);
      // Each labeled set that is null is skipped entirely, so only the returned sections appear,
      // each under its own rule and heading.
      WriteRecordSet(res.Routes, "Rest_Routes");
      WriteRecordSet(res.Stops, "Rest_Stops");
      WriteRecordSet(res.Barriers, "Rest_Barriers");
      WriteRecordSet(res.PolylineBarriers, "Rest_PolylineBarriers");
      WriteRecordSet(res.PolygonBarriers, "Rest_PolygonBarriers");
      WriteMessages(res.SolveMessages);
    }

    protected override void WriteForm()
    {
      string url = handler.Context.Request.Url.AbsolutePath;
      // The action is the path alone, so the current query string is dropped and the submitted
      // form fields become the new query. With no method attribute, the form submits as GET by
      // default.
      WriteLine(String.Format("<form action= \"{0}\">", url));
      WriteLine("<table style=\"border:1px solid #000000;\">");

      // Stops and the three barrier kinds use 10-row, 50-column text areas, since their values can
      // be long.
      WriteTextArea("Rest_Stops", "stops", "10", "50");
      WriteTextArea("Rest_Barriers", "barriers", "10", "50");
      WriteTextArea("Rest_PolylineBarriers", "polylineBarriers", "10", "50");
      WriteTextArea("Rest_PolygonBarriers", "polygonBarriers", "10", "50");
      WriteTextInput("Rest_OutputSpatialRefWKIDLabel", "outSR", String.Empty);
      WriteYesNoRadio("Rest_IgnoreInvalidLocations", "ignoreInvalidLocations");
      WriteTextInput("Rest_AccummulateAttributeNames", "accumulateAttributeNames", "50");
      WriteTextInput("Rest_ImpedanceAttributeName", "impedanceAttributeName", String.Empty);
      WriteTextInput("Rest_RestrictionAttributeNames", "restrictionAttributeNames", "50");
      WriteTextArea("Rest_AttributeParameterValues", "attributeParameterValues", "10", "50");
      WriteRestrictUTurnsComboBox(handler, "restrictUTurns", "Rest_RestrictUTurns");
      WriteYesNoRadio("Rest_UseHierarchy", "useHierarchy");
      WriteYesNoRadio("Rest_ReturnDirections", "returnDirections");
      WriteYesNoRadio("Rest_ReturnRoutes", "returnRoutes");
      WriteYesNoRadio("Rest_ReturnStops", "returnStops");
      WriteYesNoRadio("Rest_ReturnBarriers", "returnBarriers");
      WriteYesNoRadio("Rest_ReturnPolylineBarriers", "returnPolylineBarriers");
      WriteYesNoRadio("Rest_ReturnPolygonBarriers", "returnPolygonBarriers");
      WriteTextInput("Rest_DirectionsLanguage", "directionsLanguage", String.Empty);
      WriteTextInput("Rest_DirectionStyleName", "directionsStyleName", String.Empty);


      string controlName = "outputLines";
      string parmValue = handler.GetParm(controlName);

      // esriNAOutputLineTrueShapeWithMeasure has been removed from the enum in 10.
      if (String.IsNullOrEmpty(parmValue) || parmValue == "esriNAOutputLineTrueShapeWithMeasure")
      {
        // An empty value also defaults to true-shape output, so one option is always marked
        // selected.
        parmValue = "esriNAOutputLineTrueShape";
      }

      WriteLine("<tr>");
      WriteLine("<td>");
      WriteLabelLoc("Rest_OutputLines");
      WriteLine("</td>");
      WriteLine("<td>");

      WriteLine(String.Format("<select name=\"{0}\">", controlName));
      WriteLine("<option value=\"esriNAOutputLineNone\"" + WriteSelected("esriNAOutputLineNone", parmValue) + ">" + GetString("Rest_None") + "</option>");
      WriteLine("<option value=\"esriNAOutputLineStraight\"" + WriteSelected("esriNAOutputLineStraight", parmValue) + ">" + GetString("Rest_Straight") + "</option>");
      WriteLine("<option value=\"esriNAOutputLineTrueShape\"" + WriteSelected("esriNAOutputLineTrueShape", parmValue) + ">" + GetString("Rest_TrueShape") + "</option>");
      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");

      WriteYesNoRadio("Rest_FindBestSequence", "findBestSequence");
      WriteYesNoRadio("Rest_PreserveFirstStop", "preserveFirstStop");
      WriteYesNoRadio("Rest_PreserveLastStop", "preserveLastStop");
      WriteYesNoRadio("Rest_UseTimeWindows", "useTimeWindows");
      WriteTextInput("Rest_StartTime", "startTime", String.Empty);
      WriteTextInput("Rest_OutputGeometryPrecision", "outputGeometryPrecision", String.Empty);
      WriteESRIUnitsComboBox(handler, "outputGeometryPrecisionUnits", "Rest_OutputGeometryPrecisionUnits");
      WriteTextInput("Rest_DirectionsTimeAttributeName", "directionsTimeAttributeName", String.Empty);

      // Same select pattern as the shared units list, but with the network-analysis unit values.
      controlName = "directionsLengthUnits";
      parmValue = handler.GetParm(controlName);
      WriteLine("<tr>");
      WriteLine("<td>");
      WriteLabelLoc("Rest_DirectionsLengthUnits");
      WriteLine("</td>");
      WriteLine("<td>");
      WriteLine(String.Format("<select name=\"{0}\">", controlName));
      WriteLine("<option value=\"esriNAUUnknown\"" + WriteSelected("esriNAUUnknown", parmValue) + "  >" + GetString("Rest_Unknown") + "</option>");
      WriteLine("<option value=\"esriNAUKilometers\"" + WriteSelected("esriNAUKilometers", parmValue) + "  >" + GetString("Rest_Kilometers") + "</option>");
      WriteLine("<option value=\"esriNAUMeters\"" + WriteSelected("esriNAUMeters", parmValue) + "  >" + GetString("Rest_Meters") + "</option>");
      WriteLine("<option value=\"esriNAUMiles\"" + WriteSelected("esriNAUMiles", parmValue) + "  >" + GetString("Rest_Miles") + "</option>");
      WriteLine("<option value=\"esriNAUNauticalMiles\"" + WriteSelected("esriNAUNauticalMiles", parmValue) + "  >" + GetString("Rest_NauticalMiles") + "</option>");
      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");

      controlName = "f";
      // The format comes from the handler's Format property, not from GetParm.
      parmValue = handler.Format;
      WriteLine("<tr>");
      WriteLine("<td>");
      WriteLabelLoc("Rest_Format");
      WriteLine("</td>");
      WriteLine("<td>");
      WriteLine(String.Format("<select name=\"{0}\">", controlName));
      WriteLine("<option value=\"html\"" + WriteSelected("html", parmValue) + ">" + GetString("Rest_HTML") + "</option>");
      // The JSON option submits "pjson" but is marked selected when the current format matches
      // "json".
      WriteLine("<option value=\"pjson\"" + WriteSelected("json", parmValue) + ">" + GetString("Rest_JSON") + "</option>");
      WriteLine("</select>");
      WriteLine("</td>");
      WriteLine("</tr>");


      string solveGET = GetString("Rest_SolveRouteGET");
      string solvePOST = GetString("Rest_SolveRoutePOST");

      WriteLine("<tr valign=\"top\"><td colspan=\"2\" align=\"left\">");
      WriteLine("<input type=\"submit\" value=\"" + solveGET + "\" />");
      // The script switches the form to POST before it submits, so this button sends a POST, which
      // WriteBody also treats as a solve request. The first button keeps the default GET.
      WriteLine("<input type=\"submit\" onclick=\"this.form.method = 'post';\" value=\"" + solvePOST + "\" />");
      WriteLine("</td></tr>");

      WriteLine("</table>");
      WriteLine("</form>");
    }
  }
}
