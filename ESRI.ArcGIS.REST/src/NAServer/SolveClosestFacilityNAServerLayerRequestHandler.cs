/*
 * Handles a closest facility solve request against one network analysis layer. It registers the
 * query parameters the request accepts, with defaults for the return flags. It answers
 * default-value lookups from the layer's closest facility parameters. Before a solve, it parses
 * the request into those same parameters. CanExecuteSolve allows a solve only when there are no
 * errors and both facilities and incidents are available. Problems are added to Errors rather than
 * thrown, and GetFormatter picks an HTML or JSON formatter.
 */
#region Using Statements
using System;
using System.Web;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Script.Serialization;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST;

using RestProperty = System.Collections.Generic.KeyValuePair<string, object>;

#endregion

namespace ESRI.ArcGIS.REST.NAServer
{
    internal class SolveClosestFacilityNAServerLayerRequestHandler : SolveNAServerLayerRequestHandler
    {
        /// <summary>
        /// The same object as solverParams, typed for closest facility; it is null when
        /// solverParams is of another type.
        /// </summary>
        NAServerClosestFacilityParams cfParams;

        public SolveClosestFacilityNAServerLayerRequestHandler(HttpContext context, string folder, string naServiceName, string layerName)
            : base(context, folder, naServiceName, layerName)
        {
            cfParams = solverParams as NAServerClosestFacilityParams;

            // The layer type is checked only when the base constructor recorded no errors, so an
            // earlier error is not followed by this one.
            if (Errors.Count == 0 && LayerType != esriNAServerLayerType.esriNAServerClosestFacilityLayer)
                Errors.Add(GetString("Rest_SolveOperationNotSupported"));

            // all methods should append any error to the Errors collection
        }

        // overriden inherited members

        public override string HelpPage
        {
            get { return RestConfig.Help.NAService.NASolveClosestFacility; }
        }

        protected override void InitStringParams()
        {
            // Locations and barriers have no default; when one is empty in the request,
            // SetSolverParams leaves the layer's stored value in place.
            parms.Add("facilities", new ParmInfo("facilities"));
            parms.Add("incidents", new ParmInfo("incidents"));
            parms.Add("barriers", new ParmInfo("barriers"));
            parms.Add("polylineBarriers", new ParmInfo("polylineBarriers"));
            parms.Add("polygonBarriers", new ParmInfo("polygonBarriers"));

            // The optional flags default to strings that bool.Parse reads in SetSolverParams:
            // returnDirections and returnCFRoutes default to true, and the other return flags to
            // false.
            parms.Add("returnDirections", new ParmInfo("returnDirections", parmType.optional, "true"));
            parms.Add("directionsLanguage", new ParmInfo("directionsLanguage"));
            parms.Add("directionsStyleName", new ParmInfo("directionsStyleName"));
            parms.Add("directionsTimeAttributeName", new ParmInfo("directionsTimeAttributeName"));
            parms.Add("directionsLengthUnits", new ParmInfo("directionsLengthUnits"));

            parms.Add("returnCFRoutes", new ParmInfo("returnCFRoutes", parmType.optional, "true"));
            parms.Add("returnFacilities", new ParmInfo("returnFacilities", parmType.optional, "false"));
            parms.Add("returnIncidents", new ParmInfo("returnIncidents", parmType.optional, "false"));
            parms.Add("returnBarriers", new ParmInfo("returnBarriers", parmType.optional, "false"));
            parms.Add("returnPolygonBarriers", new ParmInfo("returnPolygonBarriers", parmType.optional, "false"));
            parms.Add("returnPolylineBarriers", new ParmInfo("returnPolylineBarriers", parmType.optional, "false"));

            parms.Add("outputLines", new ParmInfo("outputLines"));
            parms.Add("defaultCutoff", new ParmInfo("defaultCutoff"));
            parms.Add("defaultTargetFacilityCount", new ParmInfo("defaultTargetFacilityCount"));
            parms.Add("travelDirection", new ParmInfo("travelDirection"));

            // The base call then adds the parameters it registers after these closest facility
            // ones.
            base.InitStringParams();
        }

        /// <summary>
        /// Matches names without regard to case and returns the layer's current setting as a
        /// string; names not handled here go to the base.
        /// </summary>
        protected override String GetServerDefaultValue(String name)
        {
            NAServerClosestFacilityParams nacfp = solverParams as NAServerClosestFacilityParams;
            // When the layer's parameters are not closest facility ones, every lookup goes to the
            // base.
            if (nacfp == null) return base.GetServerDefaultValue(name); // another layer type

            if (String.Compare(name, "directionsLanguage", true) == 0)
                return nacfp.DirectionsLanguage;
            if (String.Compare(name, "directionsStyleName", true) == 0)
                return nacfp.DirectionsStyleName;
            if (String.Compare(name, "directionsTimeAttributeName", true) == 0)
                return nacfp.DirectionsTimeAttributeName;
            if (String.Compare(name, "directionsLengthUnits", true) == 0)
                return nacfp.DirectionsLengthUnits.ToString();
            if (String.Compare(name, "outputLines", true) == 0)
            {
                // POLYLINE_WITH_MEASURES isn't an option so it doesn't make sense to try to retrieve this
                if (nacfp.OutputLines == esriNAOutputLineType.esriNAOutputLineTrueShapeWithMeasure)
                {
                    // This lookup changes nacfp itself, not only the returned string: a stored
                    // true shape with measure becomes true shape.
                    nacfp.OutputLines = esriNAOutputLineType.esriNAOutputLineTrueShape;
                }
                return nacfp.OutputLines.ToString();
            }

            if (String.Compare(name, "defaultCutoff", true) == 0)
            {
                // A missing cutoff is returned as an empty string rather than null.
                if (nacfp.DefaultCutoff != null)
                    return nacfp.DefaultCutoff.ToString();
                return String.Empty;
            }

            if (String.Compare(name, "defaultTargetFacilityCount", true) == 0)
                return nacfp.DefaultTargetFacilityCount.ToString();

            if (String.Compare(name, "travelDirection", true) == 0)
                return nacfp.TravelDirection.ToString();

            return base.GetServerDefaultValue(name);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the solve is refused when either set is
        /// missing from both the request and the layer; for example, facilities given but incidents
        /// empty with cfParams.Incidents null returns false.
        /// </summary>
        internal override bool CanExecuteSolve()
        {
            if (Errors.Count > 0)
                return false;

            // get the parameters that can not be null. If null don't execute the solve
            String facilities = GetParm("facilities");
            String incidents = GetParm("incidents");
            // if some of the required information are empty, don't execute the solve operation
            if (String.IsNullOrEmpty(facilities) && cfParams.Facilities == null || String.IsNullOrEmpty(incidents) && cfParams.Incidents == null)
                return false;
            return true;
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new SolveClosestFacilityNAServerLayerHtmlFormatter(this);

                case "json":
                    return new SolveClosestFacilityNAServerLayerJsonFormatter(this);
            }
            // format was invalid
            return new SolveClosestFacilityNAServerLayerHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
        }

        protected override void SetSolverParams()
        {
            // Base parameters are processed first, and any error there stops closest facility
            // parsing.
            base.SetSolverParams();

            // Verify that all needed parameters have been specified
            if (Errors.Count > 0)
                return;  // no need to continue. We just need to make sure all the handler's fields get initialized.

            // set up all other parameters that solver need prior to the solve
            String parm = "Unknown Parameter";
            try
            {
                // set up extra parameters for the closest facility
                cfParams.ReturnDirections = false;
                parm = "returnDirections";
                cfParams.ReturnCompactDirections = bool.Parse(GetParm(parm));

                parm = "returnIncidents";
                cfParams.ReturnIncidents = bool.Parse(GetParm(parm));

                parm = "returnCFRoutes";
                cfParams.ReturnCFRoutes = bool.Parse(GetParm(parm));

                parm = "returnFacilities";
                cfParams.ReturnFacilities = bool.Parse(GetParm(parm));

                parm = "returnBarriers";
                cfParams.ReturnBarriers = bool.Parse(GetParm(parm));

                parm = "returnPolygonBarriers";
                // Polygon and polyline barrier returns are set only when the flag is true,
                // together with their Specified flags; false leaves both fields untouched.
                if (bool.Parse(GetParm(parm)))
                {
                    cfParams.ReturnPolygonBarriers = true;
                    cfParams.ReturnPolygonBarriersSpecified = true;
                }

                parm = "returnPolylineBarriers";
                if (bool.Parse(GetParm(parm)))
                {
                    cfParams.ReturnPolylineBarriers = true;
                    cfParams.ReturnPolylineBarriersSpecified = true;
                }

                parm = "incidents";
                string incidents = GetParm(parm);
                if (!string.IsNullOrEmpty(incidents))
                {
                    // GetLocations receives true for incidents and facilities and false for every
                    // barrier kind.
                    cfParams.Incidents = GetLocations(incidents, true);
                }

                parm = "facilities";
                string targetFacilities = GetParm(parm);
                if (!string.IsNullOrEmpty(targetFacilities))
                {
                    cfParams.Facilities = GetLocations(targetFacilities, true);
                }

                parm = "barriers";
                String barriers = GetParm(parm);
                if (!String.IsNullOrEmpty(barriers))
                {
                    cfParams.Barriers = GetLocations(barriers, false);
                }

                parm = "polylineBarriers";
                String polylineBarriers = GetParm(parm);
                if (!String.IsNullOrEmpty(polylineBarriers))
                {
                    cfParams.PolylineBarriers = GetLocations(polylineBarriers, false);
                }

                parm = "polygonBarriers";
                String polygonBarriers = GetParm(parm);
                if (!String.IsNullOrEmpty(polygonBarriers))
                {
                    cfParams.PolygonBarriers = GetLocations(polygonBarriers, false);
                }

                parm = "directionsLanguage";
                String parmVal = GetParm(parm);
                if (!string.IsNullOrEmpty(parmVal))
                    cfParams.DirectionsLanguage = parmVal;

                parm = "directionsStyleName";
                string parmStyle = GetParm(parm);
                if (!string.IsNullOrEmpty(parmStyle))
                    cfParams.DirectionsStyleName = parmStyle;

                parm = "outputLines";
                string sOutLines = GetParm(parm);
                if (!String.IsNullOrEmpty(sOutLines))
                {
                    // Enum.Parse ignores case here; an unknown name throws, which the catch
                    // reports as an invalid outputLines.
                    esriNAOutputLineType outLines = (esriNAOutputLineType)Enum.Parse(typeof(esriNAOutputLineType), sOutLines, true);
                    // POLYLINE not supported for closest facility service
                    if (outLines == esriNAOutputLineType.esriNAOutputLineTrueShapeWithMeasure)
                    {
                        // True shape with measure is changed to true shape, matching
                        // GetServerDefaultValue.
                        outLines = esriNAOutputLineType.esriNAOutputLineTrueShape;
                    }
                    cfParams.OutputLines = outLines;
                }
                else
                {
                    // An empty outputLines sets true shape rather than keeping the layer's stored
                    // value.
                    cfParams.OutputLines = esriNAOutputLineType.esriNAOutputLineTrueShape;
                }

                parm = "defaultCutoff";
                string sCutoff = GetParm(parm);
                if (!string.IsNullOrEmpty(sCutoff))
                {
                    // A value that double.Parse cannot read throws and is reported as an invalid
                    // defaultCutoff.
                    cfParams.DefaultCutoff = double.Parse(sCutoff);
                }

                parm = "defaultTargetFacilityCount";
                string cutoff = GetParm(parm);
                if (!String.IsNullOrEmpty(cutoff))
                {
                    // Int32.Parse throws on non-integers or values outside the int range, and both
                    // cases are caught below.
                    cfParams.DefaultTargetFacilityCount = Int32.Parse(cutoff);
                }

                parm = "directionsLengthUnits";
                string sDirLengthUnits = GetParm(parm);
                if (!string.IsNullOrEmpty(sDirLengthUnits))
                {
                    cfParams.DirectionsLengthUnits = (esriNetworkAttributeUnits)Enum.Parse(typeof(esriNetworkAttributeUnits), sDirLengthUnits, true);
                }

                parm = "travelDirection";
                string travelDir = GetParm(parm);
                if (!String.IsNullOrEmpty(travelDir))
                {
                    cfParams.TravelDirection = (esriNATravelDirection)Enum.Parse(typeof(esriNATravelDirection), travelDir, true);
                }
            }
            catch (Exception ex)
            {
                // The first failure is logged with its stack trace and becomes a single error
                // naming that parameter; parameters after it in this sequence are not applied.
                Logger.Append("Error processing query parameter for closest facility: " + parm + "\r\n" + ex.StackTrace, LogPriority.ERROR, ex);
                Errors.Add(String.Format(GetString("Rest_ParamInvalid"), parm));
            }
        }
    }
}
