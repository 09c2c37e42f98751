/*
 * Handles the solve operation on a network analysis service-area layer. The constructor keeps the
 * service's solver parameters as service-area parameters and records an error for any other layer
 * type. InitStringParams registers the accepted request parameters, and GetServerDefaultValue
 * supplies the service defaults as text. SetSolverParams copies each parsed request value onto
 * saParams after the base class has applied its own. CanExecuteSolve then allows the solve only
 * when there are no errors and facilities come from the request or from the service.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Web;
using System.Security;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace ESRI.ArcGIS.REST.NAServer
{
  internal class SolveServiceAreaNAServerLayerRequestHandler : SolveNAServerLayerRequestHandler
  {
    /// <summary>
    /// The same object as solverParams, cast to the service-area type; SetSolverParams writes
    /// request values into it.
    /// </summary>
    private NAServerServiceAreaParams saParams;

    public SolveServiceAreaNAServerLayerRequestHandler(HttpContext context, string folder, string naServiceName, string layerName)
      : base(context, folder, naServiceName, layerName)
    {
      // The solver parameters are service-area params, or null for another layer type. Other
      // layer types record an error and CanExecuteSolve stays false.
      saParams = solverParams as NAServerServiceAreaParams;
      // Checked only when no earlier error was recorded, so a failure yields one message.
      if (Errors.Count == 0 && LayerType != esriNAServerLayerType.esriNAServerServiceAreaLayer)
      {
        this.Errors.Add(GetString("Rest_SolveOperationNotSupported"));
      }
    }

    public override string HelpPage
    {
      get
      {
        return this.RestConfig.Help.NAService.NASolveServiceArea;
      }
    }

    protected override void InitStringParams()
    {
      // When the request omits an entry that has no default, the service's own setting stays in
      // place, because SetSolverParams assigns only non-empty values.
      parms.Add("facilities", new ParmInfo("facilities"));
      parms.Add("barriers", new ParmInfo("barriers"));
      parms.Add("polylineBarriers", new ParmInfo("polylineBarriers"));
      parms.Add("polygonBarriers", new ParmInfo("polygonBarriers"));
      parms.Add("defaultBreaks", new ParmInfo("defaultBreaks"));
      parms.Add("excludeSourcesFromPolygons", new ParmInfo("excludeSourcesFromPolygons"));
      parms.Add("mergeSimilarPolygonRanges", new ParmInfo("mergeSimilarPolygonRanges"));
      parms.Add("outputLines", new ParmInfo("outputLines"));
      parms.Add("outputPolygons", new ParmInfo("outputPolygons"));
      parms.Add("overlapLines", new ParmInfo("overlapLines"));
      parms.Add("overlapPolygons", new ParmInfo("overlapPolygons"));
      parms.Add("splitLinesAtBreaks", new ParmInfo("splitLinesAtBreaks"));
      parms.Add("splitPolygonsAtBreaks", new ParmInfo("splitPolygonsAtBreaks"));
      parms.Add("travelDirection", new ParmInfo("travelDirection"));
      parms.Add("trimOuterPolygon", new ParmInfo("trimOuterPolygon"));
      parms.Add("trimPolygonDistance", new ParmInfo("trimPolygonDistance"));
      parms.Add("trimPolygonDistanceUnits", new ParmInfo("trimPolygonDistanceUnits"));
      // The four return flags are optional with a default of "false", and SetSolverParams parses
      // them unconditionally.
      parms.Add("returnFacilities", new ParmInfo("returnFacilities", parmType.optional, "false"));
      parms.Add("returnBarriers", new ParmInfo("returnBarriers", parmType.optional, "false"));
      parms.Add("returnPolygonBarriers", new ParmInfo("returnPolygonBarriers", parmType.optional, "false"));
      parms.Add("returnPolylineBarriers", new ParmInfo("returnPolylineBarriers", parmType.optional, "false"));

      // The base entries are added after the service-area ones.
      base.InitStringParams();
    }

    protected override string GetServerDefaultValue(string name)
    {
      // Null when the service's parameters are not service-area parameters, in which case every
      // name falls through to the base.
      NAServerServiceAreaParams sa = solverParams as NAServerServiceAreaParams;
      if (sa == null) return base.GetServerDefaultValue(name); // another layer type

      // Names match case-insensitively. Arrays are returned as CSV and other values through
      // ToString, so a bool default reads "True" or "False".
      if (string.Compare(name, "defaultBreaks", true) == 0)
        return RestUtils.ToCSV(sa.DefaultBreaks);

      if (string.Compare(name, "excludeSourcesFromPolygons", true) == 0)
        return RestUtils.ToCSV(sa.ExcludeSourcesFromPolygons);

      if (string.Compare(name, "mergeSimilarPolygonRanges", true) == 0)
        return sa.MergeSimilarPolygonRanges.ToString();

      if (string.Compare(name, "outputLines", true) == 0)
        return sa.OutputLines.ToString();

      if (string.Compare(name, "outputPolygons", true) == 0)
        return sa.OutputPolygons.ToString();

      if (string.Compare(name, "overlapLines", true) == 0)
        return sa.OverlapLines.ToString();

      if (string.Compare(name, "overlapPolygons", true) == 0)
        return sa.OverlapPolygons.ToString();

      if (string.Compare(name, "splitLinesAtBreaks", true) == 0)
        return sa.SplitLinesAtBreaks.ToString();

      if (string.Compare(name, "splitPolygonsAtBreaks", true) == 0)
        return sa.SplitPolygonsAtBreaks.ToString();

      if (string.Compare(name, "travelDirection", true) == 0)
        return sa.TravelDirection.ToString();

      if (string.Compare(name, "trimOuterPolygon", true) == 0)
        return sa.TrimOuterPolygon.ToString();

      if (string.Compare(name, "trimPolygonDistance", true) == 0)
        return sa.TrimPolygonDistance.ToString();

      if (string.Compare(name, "trimPolygonDistanceUnits", true) == 0)
        return sa.TrimPolygonDistanceUnits.ToString();

      // Names not listed here, such as facilities or the return flags, use the base default.
      return base.GetServerDefaultValue(name);

    }

    internal override bool CanExecuteSolve()
    {
      // Errors from construction or from SetSolverParams stop the solve.
      if (Errors.Count > 0)
        return false;

      // Facilities may come from the request or from the service's own parameters; with neither,
      // the solve is refused.
      if (string.IsNullOrEmpty(GetParm("facilities")) && saParams.Facilities == null)
        return false;

      return true;

    }

    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new SolveServiceAreaNAServerLayerHtmlFormatter(this);
        case "json":
          return new SolveServiceAreaNAServerLayerJsonFormatter(this);
        default:
          // Any other format, including an empty one, gets the HTML formatter carrying an
          // invalid-format exception.
          return new SolveServiceAreaNAServerLayerHtmlFormatter(this)
          {
            RestException = RequestHandlerUtils.GetInvalidFormatException()
          };
      }
    }

    protected override void SetSolverParams()
    {
      // The base runs first, and any error it records stops service-area parsing.
      base.SetSolverParams();

      if (Errors.Count > 0)
        return;

      // parm names the parameter being parsed at each step, so the catch can report which one
      // failed. Parsing stops at the first bad value, and values already assigned stay on
      // saParams.
      string parm = "Unknown Parameter";
      try
      {
        parm = "returnFacilities";
        // bool.Parse ignores case, so "TRUE" and "false" both parse. Any other text throws and is
        // reported as returnFacilities.
        saParams.ReturnFacilities = bool.Parse(GetParm(parm));

        parm = "returnBarriers";
        saParams.ReturnBarriers = bool.Parse(GetParm(parm));

        parm = "returnPolygonBarriers";
        // Polygon and polyline barrier returns are set only on true, together with their Specified
        // flags. false leaves both flags as the service had them.
        if (bool.Parse(GetParm(parm)))
        {
          saParams.ReturnPolygonBarriers = true;
          saParams.ReturnPolygonBarriersSpecified = true;
        }

        parm = "returnPolylineBarriers";
        if (bool.Parse(GetParm(parm)))
        {
          saParams.ReturnPolylineBarriers = true;
          saParams.ReturnPolylineBarriersSpecified = true;
        }

        parm = "facilities";
        string facilities = GetParm(parm);
        // Facilities pass true as the second GetLocations argument, and every barrier kind passes
        // false.
        if (!string.IsNullOrEmpty(facilities))
          saParams.Facilities = GetLocations(facilities, true);

        parm = "barriers";
        string barriers = GetParm(parm);
        if (!string.IsNullOrEmpty(barriers))
          saParams.Barriers = GetLocations(barriers, false);

        parm = "polylineBarriers";
        string polylineBarriers = GetParm(parm);
        if (!string.IsNullOrEmpty(polylineBarriers))
          saParams.PolylineBarriers = GetLocations(polylineBarriers, false);

        parm = "polygonBarriers";
        string polygonBarriers = GetParm(parm);
        if (!string.IsNullOrEmpty(polygonBarriers))
          saParams.PolygonBarriers = GetLocations(polygonBarriers, false);

        parm = "defaultBreaks";
        string definedBreaks = GetParm(parm);
        // Only a non-empty value replaces the service's default breaks.
        if (!string.IsNullOrEmpty(definedBreaks))
          saParams.DefaultBreaks = ToDoubleArray(definedBreaks);

        parm = "excludeSourcesFromPolygons";
        string excludeSourcesFromPolygons = GetParm(parm);
        if (!string.IsNullOrEmpty(excludeSourcesFromPolygons))
          saParams.ExcludeSourcesFromPolygons = ToStringArray(excludeSourcesFromPolygons);

        parm = "mergeSimilarPolygonRanges";
        string mergeSimilarPolygonRanges = GetParm(parm);
        if (!string.IsNullOrEmpty(mergeSimilarPolygonRanges))
          saParams.MergeSimilarPolygonRanges = bool.Parse(mergeSimilarPolygonRanges);

        parm = "outputLines";
        string outputLines = GetParm(parm);
        if (!string.IsNullOrEmpty(outputLines))
        {
          // Enum.Parse here ignores case, so a member name in any case, or a numeric string, is
          // accepted.
          saParams.OutputLines = (esriNAOutputLineType)Enum.Parse(typeof(esriNAOutputLineType), outputLines, true);
          // Any line type other than esriNAOutputLineNone also turns on ReturnSALines. None leaves
          // that flag as it was rather than clearing it.
          if (saParams.OutputLines != esriNAOutputLineType.esriNAOutputLineNone)
            saParams.ReturnSALines = true;
        }

        parm = "outputPolygons";
        string outputPolygons = GetParm(parm);
        if (!string.IsNullOrEmpty(outputPolygons))
        {
          saParams.OutputPolygons = (esriNAOutputPolygonType)Enum.Parse(typeof(esriNAOutputPolygonType), outputPolygons, true);
          // The same rule applies to polygons: anything but esriNAOutputPolygonNone sets
          // ReturnSAPolygons.
          if (saParams.OutputPolygons != esriNAOutputPolygonType.esriNAOutputPolygonNone)
            saParams.ReturnSAPolygons = true;
        }

        parm = "overlapLines";
        string overlapLines = GetParm(parm);
        if (!string.IsNullOrEmpty(overlapLines))
          saParams.OverlapLines = bool.Parse(overlapLines);

        parm = "overlapPolygons";
        string overlapPolygons = GetParm(parm);
        if (!string.IsNullOrEmpty(overlapPolygons))
          saParams.OverlapPolygons = bool.Parse(overlapPolygons);

        parm = "splitLinesAtBreaks";
        string splitLinesAtBreaks = GetParm(parm);
        if (!string.IsNullOrEmpty(splitLinesAtBreaks))
          saParams.SplitLinesAtBreaks = bool.Parse(splitLinesAtBreaks);

        parm = "splitPolygonsAtBreaks";
        string splitPolygonAtBreaks = GetParm(parm);
        if (!string.IsNullOrEmpty(splitPolygonAtBreaks))
          saParams.SplitPolygonsAtBreaks = bool.Parse(splitPolygonAtBreaks);

        parm = "travelDirection";
        string travelDirection = GetParm(parm);
        if (!string.IsNullOrEmpty(travelDirection))
          saParams.TravelDirection = (esriNATravelDirection)Enum.Parse(typeof(esriNATravelDirection), travelDirection, true);

        parm = "trimOuterPolygon";
        string trimOuterPolygon = GetParm(parm);
        if (!string.IsNullOrEmpty(trimOuterPolygon))
          saParams.TrimOuterPolygon = bool.Parse(trimOuterPolygon);

        parm = "trimPolygonDistance";
        string trimPolygonDistance = GetParm(parm);
        // double.Parse uses the current culture, so the decimal separator follows the server's
        // locale.
        if (!string.IsNullOrEmpty(trimPolygonDistance))
          saParams.TrimPolygonDistance = double.Parse(trimPolygonDistance);

        parm = "trimPolygonDistanceUnits";
        string trimPolygonDistanceUnits = GetParm(parm);
        if (!string.IsNullOrEmpty(trimPolygonDistanceUnits))
          saParams.TrimPolygonDistanceUnits = (esriUnits)Enum.Parse(typeof(esriUnits), trimPolygonDistanceUnits, true);

      }
      catch (Exception exc)
      {
        // The log entry keeps the stack trace, while the client only sees the parameter name
        // through Rest_ParamInvalid.
        this.Logger.Append("Error processing query parameter for service area: " + parm + "\r\n" + exc.StackTrace, LogPriority.ERROR, exc);
        Errors.Add(string.Format(GetString("Rest_ParamInvalid"), parm));
      }
    }
  }
}
