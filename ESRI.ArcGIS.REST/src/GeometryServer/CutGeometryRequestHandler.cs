/*
 * Collects the sr, target and cutter query parameters for a cut, parses each into geometry
 * objects, and runs the cut lazily when Results is read. Parse failures go into Errors instead of
 * being thrown. The raw strings are kept for the formatters to echo back. Results calls the
 * geometry server proxy only after all three inputs have parsed. It stores the returned geometries
 * and the index array returned through the proxy's out parameter.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
  internal class CutGeometryRequestHandler : GeometryServerRequestHandler
  {
    // Incoming request
    private SpatialReference sr = null;
    private Geometry[] target = null;
    private PolylineN cutter = null;
    /// <summary>
    /// Filled through the out parameter of JsonToGeometries2 when target parses; null otherwise.
    /// </summary>
    private esriGeometryType? geomType = null;

    // Results
    private Geometry[] results;
    private int[] cutIndexResults;

    /// <summary>
    /// Raw parameter text, kept even when parsing fails and empty until the parameter arrives.
    /// </summary>
    private string inGeometryString = "";
    private string cutterString = "";
    private string inSRString = "";

    public CutGeometryRequestHandler(System.Web.HttpContext context, string folder,
      string geometryServiceName) : base(context, folder, geometryServiceName)
    {
      OperationName = "Cut";
    }

    protected override ResponseFormatter GetFormatter()
    {
      // "html" and "json" pick their formatters; any other format still gets the HTML formatter,
      // carrying an invalid-format exception.
      switch (Format)
      {
        case "html":
          return new CutGeometryHtmlFormatter(this);
        case "json":
          return new CutGeometryJsonFormatter(this);
      }

      return new CutGeometryHtmlFormatter(this)
      {
        RestException = RequestHandlerUtils.GetInvalidFormatException()
      };
    }

    public override ResponseCacheMode ResponseCacheMode
    {
      get { return ResponseCacheMode.DYNAMIC; }
    }

    public override string HelpPage
    {
      get { return RestConfig.Help.GeometryService.Cut; }
    }

    public string SpatialReferenceString
    {
      get { return inSRString; }
    }

    public int[] CutIndexResults
    {
      get { return cutIndexResults; }
    }

    public esriGeometryType? GeometryType
    {
      get { return geomType; }
    }

    public string InGeometryString
    {
      get { return inGeometryString; }
    }

    public string CutterString
    {
      get { return cutterString; }
    }

    protected override void ProcessQueryParameter(string name, string value)
    {
      // "sr" and "cutter" match in any letter case, but "target" matches only in lower case. Other
      // names go to the base handler.
      if (string.Compare(name, "sr", true) == 0)
      {
        SetSpatialReference(value);

        return;
      }

      if (name == "target")
      {
        SetInTarget(value);

        return;
      }

      if (string.Compare(name, "cutter", true) == 0)
      {
        SetCutter(value);

        return;
      }

      base.ProcessQueryParameter(name, value);
    }

    private void SetCutter(string value)
    {
      System.Web.Script.Serialization.JavaScriptSerializer deserializer =
        new System.Web.Script.Serialization.JavaScriptSerializer();
      try
      {
        cutterString = value;
        Dictionary<string, object> cutterJson =
          deserializer.DeserializeObject(cutterString) as Dictionary<string, object>;
        // Converted with whatever sr holds at this moment, so the result depends on whether sr was
        // processed first. If the conversion yields something other than a PolylineN, cutter stays
        // null with no error added, and Results then never calls the proxy.
        cutter = RestUtils.GetGeometry(cutterJson,
          esriGeometryType.esriGeometryPolyline, sr) as PolylineN;
      }
      catch (Exception)
      {
        Errors.Add(string.Format(GetString("Rest_InvalidParameterValue2"),
          "cutter"));
      }
    }

    private void SetInTarget(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "target"));
        return;
      }

      inGeometryString = value;
      try
      {
        target = RestUtils.JsonToGeometries2(value, true, out geomType);
      }
      catch (Exception)
      {
        Errors.Add(string.Format(GetString("Rest_InvalidParameterValue2"),
          "target"));
      }
    }

    private void SetSpatialReference(string value)
    {
      // Stored before the empty check, so even an empty or invalid value is echoed.
      inSRString = value;
      if (string.IsNullOrEmpty(value))
      {
        Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "sr"));
        return;
      }

      try
      {
        int wkid;
        // A value Int32.TryParse accepts, such as "3857", is taken as a WKID; anything else is
        // parsed as JSON.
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
        Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "sr"));
      }
    }

    public Geometry[] Results
    {
      get
      {
        // The proxy runs only when no result exists yet and sr, target and cutter all parsed. A
        // failure adds its message to Errors and leaves results null, so a later read tries the
        // call again.
        if (results == null && target != null && sr != null && cutter != null)
        {
          try
          {
            // The proxy is disposed whether Cut returns or throws.
            using (GeometryServerProxy proxy = GetProxy())
            {
              results = proxy.Cut(sr, target,
                cutter as Polyline, out cutIndexResults);
            }
          }
          catch (MatchingETagException ex)
          {
            throw ex;
          }
          catch (Exception e)
          {
            Errors.Add(e.Message);
          }
        }

        return results;
      }
    }
  }
}
