/*
 * Handles a solve request against a route layer of a network analysis service. The constructor
 * takes the base's solver parameters as route parameters and records an error if the layer is not
 * a route layer. InitStringParams registers the route query parameters before the base ones, and
 * GetServerDefaultValue reports the service's own route settings as defaults. SetSolverParams runs
 * after the base and copies each non-empty request parameter onto routeParams, leaving the server
 * values in place otherwise. Any parse failure stops the copying, is logged, and becomes a
 * Rest_ParamInvalid error naming the parameter being read. CanExecuteSolve allows the solve only
 * with no errors and with stops from either the request or the service.
 */
using System;
using System.Web;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Server;
namespace ESRI.ArcGIS.REST.NAServer
{
    /// <summary>
    /// Summary description for SolveRouteNAServerLayerRequestHandler
    /// </summary>
    internal class SolveRouteNAServerLayerRequestHandler : SolveNAServerLayerRequestHandler
    {
        /// <summary>
        /// Null when the base's solverParams are not route parameters; the error checks in
        /// CanExecuteSolve and SetSolverParams return before it is dereferenced in that case.
        /// </summary>
        NAServerRouteParams routeParams;
        public SolveRouteNAServerLayerRequestHandler(HttpContext context, string folder, string naServiceName, string layerName)
            : base(context, folder, naServiceName, layerName)
        {
            this.routeParams = this.solverParams as NAServerRouteParams;
            // The layer type is checked only when the base added no errors, so an earlier base
            // error stays the first reported one.
            if (this.Errors.Count == 0 && this.LayerType != esriNAServerLayerType.esriNAServerRouteLayer)
            {
                this.Errors.Add(GetString("Rest_SolveOperationNotSupported"));
            }
        }
        protected override void InitStringParams()
        {
            // Stops are optional here because CanExecuteSolve also accepts stops already set on
            // the service.
            parms.Add("stops", new ParmInfo("stops", parmType.optional));
            parms.Add("barriers", new ParmInfo("barriers"));
            parms.Add("polylineBarriers", new ParmInfo("polylineBarriers"));
            parms.Add("polygonBarriers", new ParmInfo("polygonBarriers"));
            // The flags registered with literal "true" or "false" values are the ones
            // SetSolverParams hands straight to bool.Parse without an emptiness check.
            parms.Add("returnDirections", new ParmInfo("returnDirections", parmType.optional, "true"));
            parms.Add("directionsLanguage", new ParmInfo("directionsLanguage"));
            parms.Add("directionsStyleName", new ParmInfo("directionsStyleName"));
            parms.Add("directionsTimeAttributeName", new ParmInfo("directionsTimeAttributeName"));
            parms.Add("directionsLengthUnits", new ParmInfo("directionsLengthUnits"));
            parms.Add("returnRoutes", new ParmInfo("returnRoutes", parmType.optional, "true"));
            parms.Add("returnStops", new ParmInfo("returnStops", parmType.optional, "false"));
            parms.Add("returnBarriers", new ParmInfo("returnBarriers", parmType.optional, "false"));
            parms.Add("returnPolygonBarriers", new ParmInfo("returnPolygonBarriers", parmType.optional, "false"));
            parms.Add("returnPolylineBarriers", new ParmInfo("returnPolylineBarriers", parmType.optional, "false"));
            parms.Add("outputLines", new ParmInfo("outputLines"));
            parms.Add("findBestSequence", new ParmInfo("findBestSequence"));
            parms.Add("preserveFirstStop", new ParmInfo("preserveFirstStop"));
            parms.Add("preserveLastStop", new ParmInfo("preserveLastStop"));
            parms.Add("useTimeWindows", new ParmInfo("useTimeWindows"));
            parms.Add("startTime", new ParmInfo("startTime"));
            // Route-specific parameters are added before the base class registers its shared ones.
            base.InitStringParams();
        }
        /// <summary>
        /// Names are matched case-insensitively (ignoreCase true), so "FindBestSequence" and
        /// "findbestsequence" give the same value. Boolean settings come back through
        /// bool.ToString, for example "True", and names not handled here fall through to the base.
        /// </summary>
        protected override string GetServerDefaultValue(string name)
        {
            NAServerRouteParams routeParams = this.solverParams as NAServerRouteParams;
            // Guards against parameters of another solver type before the route properties are
            // read.
            if (routeParams == null) return base.GetServerDefaultValue(name); // another layer type
            if (string.Compare(name, "directionsLanguage", true) == 0)
            {
                return routeParams.DirectionsLanguage;
            }
            else if (string.Compare(name, "directionsStyleName", true) == 0)
            {
                return routeParams.DirectionsStyleName;
            }
            else if (string.Compare(name, "directionsTimeAttributeName", true) == 0)
            {
                return routeParams.DirectionsTimeAttributeName;
            }
            else if (string.Compare(name, "directionsLengthUnits", true) == 0)
            {
                // An enum's ToString gives the member name, the same form that Enum.Parse in
                // SetSolverParams accepts.
                return routeParams.DirectionsLengthUnits.ToString();
            }
            else if (string.Compare(name, "outputLines", true) == 0)
            {
                // Reading this default changes the shared parameters too: TrueShapeWithMeasure is
                // replaced on routeParams itself, not only in the returned string.
                if (routeParams.OutputLines == esriNAOutputLineType.esriNAOutputLineTrueShapeWithMeasure)
                {   // OutputLines default value is actually trueshape.
                    routeParams.OutputLines = esriNAOutputLineType.esriNAOutputLineTrueShape;
                }
                return routeParams.OutputLines.ToString();
            }
            else if (string.Compare(name, "findBestSequence", true) == 0)
            {
                return routeParams.FindBestSequence.ToString();
            }
            else if (string.Compare(name, "preserveFirstStop", true) == 0)
            {
                return routeParams.PreserveFirstStop.ToString();
            }
            else if (string.Compare(name, "preserveLastStop", true) == 0)
            {
                return routeParams.PreserveLastStop.ToString();
            }
            else if (string.Compare(name, "useTimeWindows", true) == 0)
            {
                return routeParams.UseTimeWindows.ToString();
            }
            return base.GetServerDefaultValue(name);
        }
        public override string HelpPage
        {
            get
            {
                return this.RestConfig.Help.NAService.NASolve;                
            }
        }
        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new SolveRouteNAServerLayerHtmlFormatter(this);
                case "json":
                    return new SolveRouteNAServerLayerJsonFormatter(this);
                default:
                    SolveRouteNAServerLayerHtmlFormatter formatter = new SolveRouteNAServerLayerHtmlFormatter(this);
                    formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
                    return formatter;
            }
        }
        /// <summary>
        /// Returns false when errors exist or when neither the request nor the service's route
        /// parameters provide stops.
        /// </summary>
        internal override bool CanExecuteSolve()
        {
            if (this.Errors.Count > 0) return false;
            string stops = this.GetParm("stops");
            if (string.IsNullOrEmpty(stops) && routeParams.Stops == null)
            {
                return false;
            }
            return true;
        }
        protected override void SetSolverParams()
        {
            base.SetSolverParams();
            // The base may already have recorded an error while setting shared parameters; in that
            // case nothing route-specific is applied.
            if (this.Errors.Count > 0) return;
            // Each GetParm call assigns parmName inline, so the catch names the parameter being
            // read when it failed. For example, returnStops=yes makes bool.Parse throw while
            // parmName is "returnStops", and that name goes into the error.
            string parmName = "Unknown Parameter";
            try
            {
                // Full directions stay off; the returnDirections query flag controls compact
                // directions instead, which the formatters write.
                routeParams.ReturnDirections = false; // we don't need them.
                routeParams.ReturnCompactDirections = bool.Parse(GetParm(parmName = "returnDirections"));

                routeParams.ReturnRoutes = bool.Parse(GetParm(parmName = "returnRoutes"));
                routeParams.ReturnStops = bool.Parse(GetParm(parmName = "returnStops"));
                routeParams.ReturnBarriers = bool.Parse(GetParm(parmName = "returnBarriers"));
                // These flags are only ever switched on: a false request value leaves the
                // service's setting and its Specified flag untouched.
                if (bool.Parse(GetParm(parmName = "returnPolygonBarriers")))
                {
                    routeParams.ReturnPolygonBarriers = true;
                    routeParams.ReturnPolygonBarriersSpecified = true;
                }
                if (bool.Parse(GetParm(parmName = "returnPolylineBarriers")))
                {
                    routeParams.ReturnPolylineBarriers = true;
                    routeParams.ReturnPolylineBarriersSpecified = true;
                }

                string stopsParam = GetParm(parmName = "stops");
                if (!string.IsNullOrEmpty(stopsParam))
                {
                    // Stops are parsed with true and the route's date type aliases, while each
                    // barrier kind below is parsed with false and no aliases.
                    routeParams.Stops = GetLocations(stopsParam, true, getDateTypeAliases(routeParams));
                }
                string barriersParam = GetParm(parmName = "barriers");
                if (!string.IsNullOrEmpty(barriersParam))
                {
                    routeParams.Barriers = GetLocations(barriersParam, false);
                }
                string polylineBarriersParam = GetParm(parmName = "polylineBarriers");
                if (!string.IsNullOrEmpty(polylineBarriersParam))
                {
                    routeParams.PolylineBarriers = GetLocations(polylineBarriersParam, false);
                }
                string polygonBarriersParam = GetParm(parmName = "polygonBarriers");
                if (!string.IsNullOrEmpty(polygonBarriersParam))
                {
                    routeParams.PolygonBarriers = GetLocations(polygonBarriersParam, false);
                }
                string directionsLanguageParam = GetParm(parmName = "directionsLanguage");
                if (!string.IsNullOrEmpty(directionsLanguageParam))
                {
                    routeParams.DirectionsLanguage = directionsLanguageParam;
                }
                string directionsStyleNameParam = GetParm(parmName = "directionsStyleName");
                if (!string.IsNullOrEmpty(directionsStyleNameParam))
                {
                    routeParams.DirectionsStyleName = directionsStyleNameParam;
                }
                string outputLinesParam = GetParm(parmName = "outputLines");
                if (!string.IsNullOrEmpty(outputLinesParam))
                {
                    // Enum.Parse is case-insensitive here and also accepts numeric strings.
                    // TrueShapeWithMeasure is turned into TrueShape, the same as in
                    // GetServerDefaultValue.
                    esriNAOutputLineType output_line = (esriNAOutputLineType)Enum.Parse(typeof(esriNAOutputLineType),
                        outputLinesParam, true);
                    if (output_line == esriNAOutputLineType.esriNAOutputLineTrueShapeWithMeasure)
                    {
                        output_line = esriNAOutputLineType.esriNAOutputLineTrueShape;
                    }
                    routeParams.OutputLines = output_line;
                }
                else
                {   // OutputLines default value is actually trueshape.
                    // Unlike the other parameters, an empty outputLines overrides the service
                    // value with TrueShape rather than keeping it.
                    routeParams.OutputLines = esriNAOutputLineType.esriNAOutputLineTrueShape;
                }
                string findBestSequenceParam = GetParm(parmName = "findBestSequence");
                if (!string.IsNullOrEmpty(findBestSequenceParam))
                {
                    // bool.Parse accepts "true" or "false" in any case and throws FormatException
                    // on anything else, which the catch turns into a parameter error.
                    routeParams.FindBestSequence = bool.Parse(findBestSequenceParam);
                }
                string preserveFirstStopParam = GetParm(parmName = "preserveFirstStop");
                if (!string.IsNullOrEmpty(preserveFirstStopParam))
                {
                    routeParams.PreserveFirstStop = bool.Parse(preserveFirstStopParam);
                }
                string preserveLastStopParam = GetParm(parmName = "preserveLastStop");
                if (!string.IsNullOrEmpty(preserveLastStopParam))
                {
                    routeParams.PreserveLastStop = bool.Parse(preserveLastStopParam);
                }
                string useTimeWindowsParam = GetParm(parmName = "useTimeWindows");
                if (!string.IsNullOrEmpty(useTimeWindowsParam))
                {
                    routeParams.UseTimeWindows = bool.Parse(useTimeWindowsParam);
                }
                string startTimeParam = GetParm(parmName = "startTime");
                if (!string.IsNullOrEmpty(startTimeParam))
                {
                    // "none" in any case turns the start time off and sets StartTime to
                    // ToDateTimeUTC(0.0). Any other value must parse as a double; otherwise
                    // double.Parse throws and the error names startTime.
                    if (string.Compare(startTimeParam, "none", true) != 0)
                    {
                        double startTime = double.Parse(startTimeParam);
                        routeParams.StartTime = RestUtils.ToDateTimeUTC(startTime);
                        routeParams.UseStartTime = true;
                    }
                    else
                    {
                        routeParams.StartTime = RestUtils.ToDateTimeUTC(0.0);
                        routeParams.UseStartTime = false;
                    }
                }
                string directionsTimeAttributeNameParam = GetParm(parmName = "directionsTimeAttributeName");
                if (!string.IsNullOrEmpty(directionsTimeAttributeNameParam))
                {
                    routeParams.DirectionsTimeAttributeName = directionsTimeAttributeNameParam;
                }
                string directionsLengthUnitsParam = GetParm(parmName = "directionsLengthUnits");
                if (!string.IsNullOrEmpty(directionsLengthUnitsParam))
                {
                    // Unlike outputLines, this Enum.Parse call is case-sensitive, so the member
                    // name must match its exact casing.
                    routeParams.DirectionsLengthUnits = (esriNetworkAttributeUnits)Enum.Parse(typeof(esriNetworkAttributeUnits),
                        directionsLengthUnitsParam);
                }
            }
            catch (Exception e)
            {
                // After the first bad parameter, the later ones in the try block are not applied;
                // the full stack trace is logged and the client gets only the parameter name.
                this.Logger.Append("Error processing query parameter for route solve: " + parmName + "\r\n" + e.StackTrace, LogPriority.ERROR, e);
                this.Errors.Add(string.Format(GetString("Rest_ParamInvalid"), parmName));
            }
        }
    }
}
