/*
 * Renders the closest-facility solve page as HTML. WriteSolveResults prints each section of a
 * closest-facility result, and WriteForm builds the input form that resubmits to the same path.
 * Errors suppress the results entirely, and a null result produces a "no results" notice. Form
 * controls are prefilled from the handler's current parameters: selects compare GetParm values
 * through WriteSelected, and the format select compares handler.Format. The layout comes from
 * helpers inherited from the base formatter.
 */
namespace ESRI.ArcGIS.REST.NAServer
{
#region Using Directives
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Geometry;
#endregion
    internal class SolveClosestFacilityNAServerLayerHtmlFormatter : SolveNAServerLayerHtmlFormatter
    {
        private SolveClosestFacilityNAServerLayerRequestHandler handler = null;

        public SolveClosestFacilityNAServerLayerHtmlFormatter(SolveClosestFacilityNAServerLayerRequestHandler handler) 
            : base(handler) 
        {
            this.handler = handler;
        }

        #region ResponseFormatter Members

        protected override void WriteSolveResults(NAServerSolverResults results)
        {
            // Errors suppress every results section, including the "no results" notice.
            if (Errors.Count != 0)
            {
                return;
            }

            if (results == null)
            {
                WriteNoResultsFound();
                return;
            }

            // The cast throws InvalidCastException if the solver returned a different result type.
            NAServerClosestFacilityResults closestFacilityResults = (NAServerClosestFacilityResults)results;

            // Sections print in a fixed order: directions, routes, incidents, facilities, the
            // three barrier kinds, and solve messages last.
            WriteDirections(closestFacilityResults.CompactDirections);
            // Each record set is paired with the localized key for its heading.
            WriteRecordSet(closestFacilityResults.CFRoutes, "Rest_CFRoutes");
            WriteRecordSet(closestFacilityResults.Incidents, "Rest_Incidents");
            WriteRecordSet(closestFacilityResults.Facilities, "Rest_Facilities");
            WriteRecordSet(closestFacilityResults.Barriers, "Rest_Barriers");
            WriteRecordSet(closestFacilityResults.PolylineBarriers, "Rest_PolylineBarriers");
            WriteRecordSet(closestFacilityResults.PolygonBarriers, "Rest_PolygonBarriers");
            WriteMessages(closestFacilityResults.SolveMessages);
        }

        protected override void WriteForm()
        {
            // The form posts back to the current path without its query string, so the form's own
            // fields carry every parameter on resubmission.
            string path = handler.Context.Request.Url.AbsolutePath;
            WriteLine(String.Format("<form action= \"{0}\">", path));
            WriteLine("<table style=\"border:1px solid #000000;\">");

            // Stop and barrier inputs are text areas; the extra arguments are passed through to
            // the base helper unchanged.
            WriteTextArea("Rest_Incidents", "incidents", "10", "50");
            WriteTextArea("Rest_Facilities", "facilities", "10", "50");
            WriteTextArea("Rest_Barriers", "barriers", "10", "50");
            WriteTextArea("Rest_PolylineBarriers", "polylineBarriers", "10", "50");
            WriteTextArea("Rest_PolygonBarriers", "polygonBarriers", "10", "50");

            string name = "travelDirection";
            // The current value preselects the matching option through WriteSelected.
            string value = handler.GetParm(name);
            WriteLine("<tr>");
            WriteLine("<td>");
            WriteLabelLoc("Rest_TravelDirection");
            WriteLine("</td>");
            WriteLine("<td>");
            WriteLine(String.Format("<select name=\"{0}\">", name));
            // Option values are the solver's enumeration names, submitted unchanged as the
            // parameter value.
            WriteLine("<option value=\"esriNATravelDirectionFromFacility\"" + WriteSelected("esriNATravelDirectionFromFacility", value) + ">" + GetString("Rest_FromFacility") + "</option>");
            WriteLine("<option value=\"esriNATravelDirectionToFacility\"" + WriteSelected("esriNATravelDirectionToFacility", value) + ">" + GetString("Rest_ToFacility") + "</option>");
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteTextInput("Rest_DefaultCutoff", "defaultCutoff", "50");
            WriteTextInput("Rest_DefaultTargetFacilityCount", "defaultTargetFacilityCount", "50");
            // outSR is a plain text input, so any well-known ID can be typed.
            WriteTextInput("Rest_OutputSpatialRefWKIDLabel", "outSR", String.Empty);

            WriteTextInput("Rest_AccummulateAttributeNames", "accumulateAttributeNames", "50");
            WriteTextInput("Rest_ImpedanceAttributeName", "impedanceAttributeName", String.Empty);
            WriteTextInput("Rest_RestrictionAttributeNames", "restrictionAttributeNames", "50");
            WriteTextArea("Rest_AttributeParameterValues", "attributeParameterValues", "10", "50");
            // The U-turn choice uses a shared combo-box helper that is given the handler and the
            // parameter name.
            WriteRestrictUTurnsComboBox(handler, "restrictUTurns", "Rest_RestrictUTurns");
            // Each yes/no flag becomes a radio pair named after its request parameter.
            WriteYesNoRadio("Rest_UseHierarchy", "useHierarchy");
            WriteYesNoRadio("Rest_ReturnDirections", "returnDirections");
            WriteYesNoRadio("Rest_ReturnCFRoutes", "returnCFRoutes");
            WriteYesNoRadio("Rest_ReturnFacilities", "returnFacilities");
            WriteYesNoRadio("Rest_ReturnIncidents", "returnIncidents");
            WriteYesNoRadio("Rest_ReturnBarriers", "returnBarriers");
            WriteYesNoRadio("Rest_ReturnPolylineBarriers", "returnPolylineBarriers");
            WriteYesNoRadio("Rest_ReturnPolygonBarriers", "returnPolygonBarriers");
            WriteTextInput("Rest_DirectionsLanguage", "directionsLanguage", String.Empty);
            WriteTextInput("Rest_DirectionStyleName", "directionsStyleName", String.Empty);

            name = "outputLines";
            // name and value are reused for each hand-built select, so each block must set both
            // before writing its options.
            value = handler.GetParm(name);
            WriteLine("<tr>");
            WriteLine("<td>");
            WriteLabelLoc("Rest_OutputLines");
            WriteLine("</td>");
            WriteLine("<td>");
            WriteLine(String.Format("<select name=\"{0}\">", name));
            WriteLine("<option value=\"esriNAOutputLineNone\"" + WriteSelected("esriNAOutputLineNone", value) + ">" + GetString("Rest_None") + "</option>");
            WriteLine("<option value=\"esriNAOutputLineStraight\"" + WriteSelected("esriNAOutputLineStraight", value) + ">" + GetString("Rest_Straight") + "</option>");
            WriteLine("<option value=\"esriNAOutputLineTrueShape\"" + WriteSelected("esriNAOutputLineTrueShape", value) + ">" + GetString("Rest_TrueShape") + "</option>");
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteTextInput("Rest_OutputGeometryPrecision", "outputGeometryPrecision", String.Empty);
            // The precision units come from a shared units combo box rather than a hand-written
            // list.
            WriteESRIUnitsComboBox(handler, "outputGeometryPrecisionUnits", "Rest_OutputGeometryPrecisionUnits");
            WriteTextInput("Rest_DirectionsTimeAttributeName", "directionsTimeAttributeName", String.Empty);

            name = "directionsLengthUnits";
            // The length-unit list offers five fixed units, starting with the unknown unit.
            value = handler.GetParm(name);
            WriteLine("<tr>");
            WriteLine("<td>");
            WriteLabelLoc("Rest_DirectionsLengthUnits");
            WriteLine("</td>");
            WriteLine("<td>");
            WriteLine(String.Format("<select name=\"{0}\">", name));
            WriteLine("<option value=\"esriNAUUnknown\"" + WriteSelected("esriNAUUnknown", value) + "  >" + GetString("Rest_Unknown") + "</option>");
            WriteLine("<option value=\"esriNAUKilometers\"" + WriteSelected("esriNAUKilometers", value) + "  >" + GetString("Rest_Kilometers") + "</option>");
            WriteLine("<option value=\"esriNAUMeters\"" + WriteSelected("esriNAUMeters", value) + "  >" + GetString("Rest_Meters") + "</option>");
            WriteLine("<option value=\"esriNAUMiles\"" + WriteSelected("esriNAUMiles", value) + "  >" + GetString("Rest_Miles") + "</option>");
            WriteLine("<option value=\"esriNAUNauticalMiles\"" + WriteSelected("esriNAUNauticalMiles", value) + "  >" + GetString("Rest_NauticalMiles") + "</option>");
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            name = "f";
            // The format select reads handler.Format instead of GetParm.
            value = handler.Format;
            WriteLine("<tr>");
            WriteLine("<td>");
            WriteLabelLoc("Rest_Format");
            WriteLine("</td>");
            WriteLine("<td>");
            WriteLine(String.Format("<select name=\"{0}\">", name));
            // Only HTML and JSON are offered here; the JSON option submits "pjson".
            WriteLine("<option value=\"html\"" + WriteSelected("html", value) + ">" + GetString("Rest_HTML") + "</option>");
            WriteLine("<option value=\"pjson\"" + WriteSelected("json", value) + ">" + GetString("Rest_JSON") + "</option>");
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            string get = GetString("Rest_SolveClosestFacilityGET");
            string post = GetString("Rest_SolveClosestFacilityPOST");
            WriteLine("<tr valign=\"top\"><td colspan=\"2\" align=\"left\">");
            // The first button submits with the form's default GET method.
            WriteLine("<input type=\"submit\" value=\"" + get + "\" />");
            // The second button switches the form to POST in its onclick handler before the submit
            // happens.
            WriteLine("<input type=\"submit\" onclick=\"this.form.method = 'post';\" value=\"" + post + "\" />");
            WriteLine("</td></tr>");
                
            WriteLine("</table>");
            WriteLine("</form>");
        }

        #endregion
    }
}
