/*
 * Handles geometry-service Buffer requests. ProcessQueryParameter sends each query parameter to a
 * setter that parses geometries, spatial references, unit, union flag or distances. The setters
 * record problems in Errors instead of throwing. OutGeometry calls the proxy's Buffer lazily, once
 * geometries, an input spatial reference and at least one distance are present, and caches the
 * result. The formatter chosen by GetFormatter reads the raw string properties to echo the input
 * and OutGeometry to show the output.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
  using System;
  using System.Collections.Generic;
  using ESRI.ArcGIS.ADF.ArcGISServer;
  using System.Globalization;

  internal class BufferGeometryRequestHandler : GeometryServerRequestHandler
  {
    private SpatialReference inSR;
    private string inSRStr;
    private SpatialReference outSR;
    private string outSRStr;
    private SpatialReference bufferSR;
    private string bufferSRStr;
    private List<double> distances = new List<double>();
    private string distancesStr;
    /// <summary>
    /// Null means no unit parameter was given; GetUnit then passes a null unit to the proxy.
    /// </summary>
    private int? unitWKID = null;
    private string unitWKIDStr;
    private bool unionResults;
    private string inGeometryStr;

    private Geometry[] inGeometry;
    private Geometry[] outGeometry;
    private esriGeometryType geomType;

    public BufferGeometryRequestHandler(System.Web.HttpContext context, string folder, string geometryServiceName)
      : base(context, folder, geometryServiceName)
    {
      OperationName = "Buffer";
    }

    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case RestUtils.HTML_FORMAT:
          return new BufferGeometryHtmlFormatter(this);

        case RestUtils.JSON_FORMAT:
          return new BufferGeometryJsonFormatter(this);

        default:
          // An unknown format still gets the HTML formatter, carrying an invalid-format exception
          // as its error.
          return new BufferGeometryHtmlFormatter(this)
          {
            RestException = RequestHandlerUtils.GetInvalidFormatException()
          };
      }
    }

    public override ResponseCacheMode ResponseCacheMode
    {
      get
      {
        return ResponseCacheMode.DYNAMIC;
      }
    }

    public override string HelpPage
    {
      get
      {
        return RestConfig.Help.GeometryService.Buffer;
      }
    }

    public string InSRString
    {
      get
      {
        return inSRStr;
      }
    }

    public string OutSRString
    {
      get
      {
        return outSRStr;
      }
    }

    public string BufferSRString
    {
      get
      {
        return bufferSRStr;
      }
    }

    public string UnitWKIDString
    {
      get
      {
        return unitWKIDStr;
      }
    }

    public int? UnitWKID
    {
      get
      {
        return unitWKID;
      }
    }
    
    public string InGeometryString
    {
      get
      {
        return inGeometryStr;
      }
    }

    public string DistancesString
    {
      get
      {
        return distancesStr;
      }
    }

    public List<double> Distances
    {
      get
      {
        return distances;
      }
    }

    public bool UnionResults
    {
      get
      {
        return unionResults;
      }
    }

    public Geometry[] OutGeometry
    {
      get
      {
        // The result is cached only when the call succeeds. After a failure outGeometry stays
        // null, so each later read retries and adds the error messages again. Missing inputs just
        // return null without an error here.
        if (outGeometry == null && inGeometry != null && inSR != null && distances.Count > 0)
        {
          try
          {
            using (GeometryServerProxy proxy = GetProxy())
            {
              // GetUnit may record an error and return null; the buffer call still goes ahead with
              // that null unit.
              Unit unit = GetUnit(proxy);

              outGeometry = proxy.Buffer(inSR, bufferSR, outSR, distances.ToArray(), unit, unionResults, inGeometry);
            }
          }
          catch (MatchingETagException ex)
          {
            // ETag-match exceptions are passed up unchanged instead of being turned into error
            // messages like every other failure.
            throw ex;
          }
          catch (Exception ex)
          {
            string err = GetString("Rest_BufferGeomError");
            Errors.Add(err);
            Errors.Add(ex.Message);
            Logger.Error(err, ex);
          }
        }
        return outGeometry;
      }
    }

    protected override void ProcessQueryParameter(string name, string value)
    {
      if (string.Compare(name, RestUtils.GEOMETRIES_PARAM, true) == 0)
      {
        SetInGeometries(value);
      }
      else if (string.Compare(name, RestUtils.IN_SR_PARAM, true) == 0)
      {
        SetInSpatialReference(value);
      }
      else if (string.Compare(name, RestUtils.OUT_SR_PARAM, true) == 0)
      {
        SetOutSpatialReference(value);
      }
      else if (string.Compare(name, RestUtils.BUFFER_SR_PARAM, true) == 0)
      {
        SetBufferSpatialReference(value);
      }
      else if (string.Compare(name, RestUtils.UNIT_PARAM, true) == 0)
      {
        SetUnitSR(value);
      }
      else if (string.Compare(name, RestUtils.UNION_RESULTS_PARAM, true) == 0)
      {
        // bool.TryParse accepts "true" or "false" in any case; on failure unionResults is left
        // false and an error is recorded.
        if (!bool.TryParse(value, out unionResults))
          Errors.Add(string.Format(GetString("Rest_ParamInvalid"), RestUtils.UNION_RESULTS_PARAM));
      }
      else if (string.Compare(name, RestUtils.DISTANCES_PARAM, true) == 0)
      {
        SetDistances(value);
      }
      else
      {
        base.ProcessQueryParameter(name, value);
      }
    }

    private void SetInGeometries(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), RestUtils.GEOMETRIES_PARAM));
        return;
      }
      inGeometryStr = value;
      try
      {
        // Input starting with the JSON marker is parsed as JSON geometries, which also sets
        // geomType. Anything else is read as a flat list of x,y pairs with invariant-culture
        // numbers. "1.5,2,3,4" gives points (1.5,2) and (3,4). With an odd count the last value is
        // dropped, so "1,2,3" gives one point.
        if (value.StartsWith(RestUtils.JSON_START))
        {
          inGeometry = RestUtils.JsonToGeometries(value, out geomType);
        }
        else
        {
          try
          {
            geomType = esriGeometryType.esriGeometryPoint;
            string[] geomStrs = value.Split(new char[]{','});
            int numGeoms = geomStrs.Length / 2;
            inGeometry = new PointN[numGeoms];
            PointN ptN;
            for (int i = 0, t = 0; i < numGeoms; i++)
            {
              ptN = new PointN();
              ptN.X = double.Parse(geomStrs[t++], CultureInfo.InvariantCulture);
              ptN.Y = double.Parse(geomStrs[t++], CultureInfo.InvariantCulture);
              inGeometry[i] = ptN;
            }
          }
          catch
          {
            Errors.Add(string.Format(GetString("Rest_ParamInvalid"), RestUtils.GEOMETRIES_PARAM));
          }
        }
      }
      catch (Exception ex)
      {
        // Failures in the JSON path reach this outer catch and are reported with the raw exception
        // message, not the localized invalid-parameter text.
        Errors.Add(ex.Message);
      }
    }

    private void SetInSpatialReference(string value)
    {
      // The raw string is kept even when empty so the formatter can echo it. This reference is
      // required: empty input records a not-specified error, an integer is taken as a WKID,
      // anything else as JSON.
      inSRStr = value;
      if (string.IsNullOrEmpty(value))
      {
        Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), RestUtils.IN_SR_PARAM));
        return;
      }
      try
      {
        int wkid;
        if (int.TryParse(inSRStr, out wkid))
        {
          inSR = RestUtils.WKIDToSpatialReference(wkid);
        }
        else
        {
          inSR = RestUtils.JsonStringToSpatialReference(inSRStr);
        }
      }
      catch
      {
        Errors.Add(string.Format(GetString("Rest_ParamInvalid"), RestUtils.IN_SR_PARAM));
      }
    }

    private void SetOutSpatialReference(string value)
    {
      // The output reference is optional: empty input leaves outSR null with no error.
      outSRStr = value;
      if (!string.IsNullOrEmpty(value))
      {
        try
        {
          int wkid;
          if (int.TryParse(outSRStr, out wkid))
          {
            outSR = RestUtils.WKIDToSpatialReference(wkid);
          }
          else
          {
            outSR = RestUtils.JsonStringToSpatialReference(outSRStr);
          }
        }
        catch
        {
          Errors.Add(string.Format(GetString("Rest_ParamInvalid"), RestUtils.OUT_SR_PARAM));
        }
      }
    }

    private void SetBufferSpatialReference(string value)
    {
      // Like the output reference, the buffer reference is optional and stays null when not given.
      bufferSRStr = value;
      if (!string.IsNullOrEmpty(value))
      {
        try
        {
          int wkid;
          if (int.TryParse(bufferSRStr, out wkid))
          {
            bufferSR = RestUtils.WKIDToSpatialReference(wkid);
          }
          else
          {
            bufferSR = RestUtils.JsonStringToSpatialReference(bufferSRStr);
          }
        }
        catch
        {
          Errors.Add(string.Format(GetString("Rest_ParamInvalid"), RestUtils.BUFFER_SR_PARAM));
        }
      }
    }

    internal void SetUnitSR(string value)
    {
      if (!string.IsNullOrEmpty(value))
      {
        // The raw string is stored only for non-empty input; a non-integer records an error and
        // leaves unitWKID null.
        unitWKIDStr = value;
        int iValue = 0;
        if (!int.TryParse(value, out iValue))
        {
          Errors.Add(string.Format(GetString("Rest_ParamInvalid"), RestUtils.UNIT_PARAM));
        }
        else
        {
          unitWKID = iValue;
        }
      }
    }

    private void SetDistances(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), RestUtils.DISTANCES_PARAM));
        return;
      }
      distancesStr = value;
      // Distances are parsed with the invariant culture, like the point coordinates, so "." is
      // the decimal separator whatever the server locale.
      string[] distanceStrs = value.Split(new char[]{','});
      double x;
      foreach (string distanceStr in distanceStrs)
      {
        // "100,200.5" gives distances [100, 200.5]. The first entry that fails to parse records
        // one error and stops, keeping the distances already added.
        if (!double.TryParse(distanceStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x))
        {
          Errors.Add(string.Format(GetString("Rest_ParamInvalid"), RestUtils.DISTANCES_PARAM));
          return;
        }
        distances.Add(x);
      }
    }

    /// <summary>
    /// The unit kind is chosen by WKID range. 9000–9099 and 109000–109099 give a LinearUnit, and
    /// 9100–9199 an AngularUnit, each built locally without a service call. Any other value, such
    /// as 9200, is looked up through the proxy. A failed lookup records an invalid-unit error and
    /// returns null.
    /// </summary>
    private Unit GetUnit(GeometryServerProxy proxy)
    {
      Unit unit = null;
      if (unitWKID.HasValue)
      {
        int wkid = UnitWKID.Value;
        if (wkid >= 9000 && wkid < 9100 ||
            wkid >= 109000 && wkid < 109100)
        {
          unit = new LinearUnit();
          unit.WKID = wkid;
          unit.WKIDSpecified = true;
        }
        else if (wkid >= 9100 && wkid < 9200)
        {
          unit = new AngularUnit();
          unit.WKID = wkid;
          unit.WKIDSpecified = true;
        }
        else //Check with the service
        {
          try
          {
            unit = proxy.FindUnitsByWKID(null, wkid);
          }
          catch (MatchingETagException ex)
          {
            throw ex;
          }
          catch
          {
            Errors.Add(string.Format(GetString("Rest_ParamInvalid"), RestUtils.UNIT_PARAM));
          }
        }
      }
      return unit;
    }
  }
}
