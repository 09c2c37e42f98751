/*
 * Parses the query parameters of the geometry service Offset operation into typed fields and
 * reports bad input through Errors. It runs the operation lazily when Results is read.
 * ProcessQueryParameter sends each recognized name to its setter, and
 * AfterProcessingQueryParameters then resolves the bevel ratio, because that value depends on
 * offsetHow, which may arrive in any order. Results calls the geometry service proxy only once
 * geometries and a spatial reference have both parsed, and caches the returned geometries.
 * GetFormatter picks an HTML or JSON formatter from Format.
 */
using System;
using System.Globalization;
using System.Web;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.GeometryServer
{
  /// <summary>
  /// Handles requests for the Offset operation on a geometry service.
  /// </summary>
  internal class OffsetGeometryRequestHandler : GeometryServerRequestHandler
  {
    // QueryString fields
    private String inSRString = "", inGeometriesString = "", inOffsetHowString, inBevelRatioString;
    /// <summary>
    /// Stays null until sr parses, and Results runs nothing while it is null.
    /// </summary>
    private SpatialReference sr = null;
    /// <summary>
    /// Filled as an out value while the geometries JSON is parsed.
    /// </summary>
    private esriGeometryType? geomType = null;
    /// <summary>
    /// results caches the proxy output, and stays null after a failed call so that a later read
    /// tries again.
    /// </summary>
    private ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] inGeometries = null, results = null;
    /// <summary>
    /// Null until offsetDistance parses as a number.
    /// </summary>
    private double? offsetDistance = null;
    private LinearUnit offsetUnit = null;
    /// <summary>
    /// Stays -1 unless SetBevelRatio sets it, so a rounded offset passes -1.
    /// </summary>
    private double bevelRatio = -1;
    /// <summary>
    /// Mitered is used when offsetHow is absent.
    /// </summary>
    private esriGeometryOffsetEnum? offsetHow = esriGeometryOffsetEnum.esriGeometryOffsetMitered;
    private bool simplifyResult;

    public OffsetGeometryRequestHandler(HttpContext context, String folder, String geometryServiceName)
      : base(context, folder, geometryServiceName)
    {
      OperationName = "Offset";
    }

    /// <summary>
    /// Unknown formats still get the HTML formatter, carrying the invalid-format exception.
    /// </summary>
    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new OffsetGeometryHtmlFormatter(this);
        case "json":
          return new OffsetGeometryJsonFormatter(this);
        default:
          OffsetGeometryHtmlFormatter formatter = new OffsetGeometryHtmlFormatter(this);
          formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
          return formatter;
      }
    }

    public override ResponseCacheMode ResponseCacheMode
    {
      get
      {
        return ResponseCacheMode.DYNAMIC;
      }
    }

    public override String HelpPage
    {
      get
      {
        return RestConfig.Help.GeometryService.Offset;
      }
    }

    #region Public properties

    public String SpatialReferenceString
    {
      get
      {
        return inSRString;
      }
    }

    public double? OffsetDistance
    {
      get
      {
        return offsetDistance;
      }
    }

    public LinearUnit OffsetUnit
    {
      get
      {
        return offsetUnit;
      }
    }

    public esriGeometryType? GeometryType
    {
      get
      {
        return geomType;
      }
    }    

    public String InGeometriesString
    {
      get
      {
        return inGeometriesString;
      }
    }

    public String InOffsetHowString
    {
      get
      {
        return inOffsetHowString;
      }
    }

    public double BevelRatio
    {
      get
      {
        return bevelRatio;
      }
    }

    public String InBevelRatioString
    {
      get
      {
        return inBevelRatioString;
      }
    }

    public esriGeometryOffsetEnum? OffsetHow
    {
       get
       {
         return offsetHow;
       }
    }

    public bool SimplifyResult
    {
      get
      {
        return simplifyResult;
      }
    }

    #endregion

    #region Methods for parsing query parameters
    
    /// <summary>
    /// Names match case-insensitively. bevelRatio is only stored raw here and is interpreted after
    /// all parameters are read.
    /// </summary>
    protected override void ProcessQueryParameter(String name, String value)
    {
      if (String.Compare(name, "sr", true) == 0)
      {
        SetSpatialReference(value);
      }
      else if (String.Compare(name, "geometries", true) == 0)
      {
        SetInGeometries(value);
      }
      else if (String.Compare(name, "offsetDistance", true) == 0)
      {
        SetOffsetDistance(value);
      }
      else if (String.Compare(name, "offsetHow", true) == 0)
      {
        SetOffsetHow(value);
      }
      else if (String.Compare(name, "offsetUnit", true) == 0)
      {
        SetOffsetUnit(value);
      }
      else if (String.Compare(name, "bevelRatio", true) == 0)
      {
        inBevelRatioString = value;
      }
      else if (String.Compare(name, "simplifyResult", true) == 0)
      {
        SetSimplifyResult(value);
      }
      else
      {
        base.ProcessQueryParameter(name, value);
      }
    }
    
    /// <summary>
    /// Sets the sr parameter.
    /// </summary>
    /// <param name="value">The value, either spatial reference WKID (integer) or spatial reference well-known
    /// text string.</param>
    private void SetSpatialReference(String value)
    {
      // The raw text is kept even when invalid, so the page can show it again.
      inSRString = value;

      if (String.IsNullOrEmpty(value))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "sr"));
        return;
      }
      try
      {
        int wkid;
        // An integer such as "4326" is looked up as a WKID, and anything else is parsed as JSON,
        // such as {"wkid":4326}.
        if (Int32.TryParse(inSRString, out wkid))
        {
          sr = RestUtils.WKIDToSpatialReference(wkid);
        }
        else
        {
          sr = RestUtils.JsonStringToSpatialReference(inSRString);
        }
      }
      catch
      {
        Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "sr"));
      }
    }

    /// <summary>
    /// Sets the geometries parameter.
    /// </summary>
    /// <param name="value">The value.</param>
    private void SetInGeometries(String value)
    {
      // On empty input, inGeometriesString keeps its initial "", and an error is recorded.
      if (String.IsNullOrEmpty(value))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "geometries"));
        return;
      }
      inGeometriesString = value;
      try
      {
        inGeometries = RestUtils.JsonToGeometries2(value, true, out geomType);
      }
      catch (Exception)
      {
        Errors.Add(String.Format(GetString("Rest_InvalidParameterValue2"), "geometries"));
      }
    }

    /// <summary>
    /// Sets the offsetDistance parameter.
    /// </summary>
    /// <param name="value">The value.</param>
    private void SetOffsetDistance(String value)
    {
      if (String.IsNullOrEmpty(value))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "offsetDistance"));
        return;
      }

      double distance;
      // Invariant parsing with thousands separators turns "1,000.5" into 1000.5 and "1e3" into
      // 1000.
      if (!double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out distance))
      {
        Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "offsetDistance"));
        return;
      }
      offsetDistance = distance;
    }


    // bevelRatio depends on offsetHow, so it is set once every parameter has been read.
    protected override void AfterProcessingQueryParameters()
    {
      // The base handling runs first, and the bevel ratio is resolved only after every parameter,
      // including offsetHow, has been processed.
      base.AfterProcessingQueryParameters();
      SetBevelRatio(inBevelRatioString);
    }

    /// <summary>
    /// Sets the bevelRatio parameter.
    /// </summary>
    /// <param name="value">The value.</param>
    private void SetBevelRatio(String value)
    {
      // 1.1 is the ratio used for a bevelled offset when bevelRatio is omitted.
      double ratio = 1.1;  // default
      if (offsetHow == null)
        return;

      // Mitered forces 10 whatever the input, bevelled goes on to read the value, and any other
      // method leaves bevelRatio at -1.
      switch (offsetHow)
      {
        case esriGeometryOffsetEnum.esriGeometryOffsetMitered:
          bevelRatio = 10;
          return;
        case esriGeometryOffsetEnum.esriGeometryOffsetBevelled:
          break;
        default:
          return;
      }
      // only need the ratio if offsetHow == esriGeometryOffsetBevelled

      if (String.IsNullOrEmpty(value))
      {
        bevelRatio = ratio;
        return;
      }

      // Text that fails to parse adds an error and leaves bevelRatio unchanged.
      if (!double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ratio))
      {
        Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "bevelRatio"));
        return;
      }

      bevelRatio = ratio; 
    }

    /// <summary>
    /// Sets the offsetUnit parameter.
    /// </summary>
    /// <param name="value">The value.</param>
    private void SetOffsetUnit(String value)
    {
      // An empty value leaves offsetUnit null. Text that is not an integer still creates a unit,
      // with WKID 0, because TryParse writes 0 on failure.
      if (!String.IsNullOrEmpty(value))
      {
        int wkid;
        Int32.TryParse(value, out wkid);
        offsetUnit = new LinearUnit();
        offsetUnit.WKID = wkid;
        offsetUnit.WKIDSpecified = true;
      }
    }


    /// <summary>
    /// Sets the offsetHow parameter.
    /// </summary>
    /// <param name="value">The value.</param>
    private void SetOffsetHow(String value)
    {
      // Only the exact, case-sensitive enum names are accepted. An unknown name adds an error and
      // keeps the previous method, which is mitered by default.
      inOffsetHowString = value;

      if (!String.IsNullOrEmpty(value))
      {
        switch (value)
        {
          case "esriGeometryOffsetMitered":
            offsetHow = esriGeometryOffsetEnum.esriGeometryOffsetMitered;
            break;
          case "esriGeometryOffsetBevelled":
            offsetHow = esriGeometryOffsetEnum.esriGeometryOffsetBevelled;
            break;
          case "esriGeometryOffsetRounded":
            offsetHow = esriGeometryOffsetEnum.esriGeometryOffsetRounded;
            break;
          default:
            Errors.Add(String.Format(GetString("Rest_InvalidParameterValue2"), "offsetHow"));
            return;
        }
      }
    }

    /// <summary>
    /// Sets the simplifyResult parameter.
    /// </summary>
    /// <param name="value">The value.</param>
    private void SetSimplifyResult(String value)
    {
      bool flag;
      // bool.TryParse accepts "true" or "false" in any case. Empty or other text adds an error and
      // leaves the flag false.
      if (!bool.TryParse(value, out flag))
      {
        Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "simplifyResult"));
        return;
      }

      this.simplifyResult = flag;
    }

    #endregion
    
    public ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] Results
    {
      get
      {
        /* If the result isn't already set, process the request. */
        if (results == null && inGeometries != null && sr != null)
        {
          try
          {
            using (GeometryServerProxy proxy = this.GetProxy())
            {
              // If offsetDistance or offsetHow is null, the cast throws, and the message ends up
              // in Errors through the general catch below.
              results = proxy.Offset(sr, inGeometries, (double)offsetDistance, offsetUnit,
                                    (esriGeometryOffsetEnum)offsetHow, bevelRatio, simplifyResult);
            }
          }
          catch (MatchingETagException mEx)
          {
            // just rethrow it so the framework can generate correct response 304
            throw mEx;
          }
          catch (Exception ex)
          {
              // Failure messages go to Errors, and results stays null.
              Errors.Add (ex.Message);
          }
        }

        return results;
      }
    }
  }
}
