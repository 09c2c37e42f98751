/*
 * Handles the Lengths geometry operation. ProcessQueryParameter sends sr, polylines, lengthUnit
 * and geodesic to setter methods, which parse the values and add any problems to Errors.
 * GetFormatter picks an HTML or JSON formatter, and that formatter reads Results. Results calls
 * the geometry server proxy at most once, choosing geodesic or planar length computation, and
 * caches the array of lengths.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
  class LengthsGeometryRequestHandler : GeometryServerRequestHandler
  {
    private SpatialReference sr;
    private string inGeometryString = "";
    /// <summary>
    /// Set by JsonToPolylines; it stays null if polylines was empty or failed to parse.
    /// </summary>
    private ESRI.ArcGIS.ADF.ArcGISServer.PolylineN[] inGeometry;
    /// <summary>
    /// Cache filled by Results; once it is non-null, the proxy is not called again.
    /// </summary>
    private double[] lengths;
    private string inSRString = "";
    
    private LinearUnit lengthUnit;
    private bool isGeodesic;
    

    public LengthsGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
      : base(context, folder, geometryServiceName)
    {
      OperationName = "Lengths";
    }

    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new LengthsGeometryHtmlFormatter(this);
        case "json":
          return new LengthsGeometryJsonFormatter(this);
      }
      // Unknown formats get an HTML formatter that carries the invalid-format exception.
      return new LengthsGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
    }

    public override ResponseCacheMode ResponseCacheMode
    {
      get { return ResponseCacheMode.DYNAMIC; }
    }

    public override string HelpPage
    {
      get
      {
        return this.RestConfig.Help.GeometryService.Lengths;
      }
    }

    /// <summary>
    /// unit of the length 
    /// </summary>
    public LinearUnit LengthUnit
    {
        get { return this.lengthUnit; }
    }
    /// <summary>
    /// Indicate whether to perform geodesic length or not
    /// </summary>
    public bool IsGeodesic
    {
        get { return isGeodesic; }
    }
    public string SpatialReferenceString
    {
      get { return inSRString; }
    }
    public string InGeometryString
    {
      get { return inGeometryString; }
    }

    /// <summary>
    /// sr, lengthUnit and geodesic are matched case-insensitively; unmatched names go to the base
    /// handler.
    /// </summary>
    protected override void ProcessQueryParameter(string name, string value) {
      if (String.Compare(name, "sr", true) == 0)
      {
        SetSpatialReference(value);
        return;
  
      }
      else if (name == "polylines")
      {
        SetInGeometries(value);
        return;

      }
      else if (String.Compare(name, "lengthUnit", true) == 0)
      {
        SetLengthUnit(value);
        return;

      }
      else if (String.Compare(name, "geodesic", true) == 0)
      {
        SetGeodesicOption(value);
        return;
      }
      base.ProcessQueryParameter(name, value);
    }

    /// <summary>
    /// sets the input polylines from the given string value (from JSON)
    /// </summary>
    /// <param name="value"></param>
    private void SetInGeometries(string value)
    {
      if (String.IsNullOrEmpty(value))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "polylines"));
        return;
      }
      // Stored only after the empty check, so an empty value leaves InGeometryString as "".
      inGeometryString = value;
      try
      {
        inGeometry = (ESRI.ArcGIS.ADF.ArcGISServer.PolylineN[])RestUtils.JsonToPolylines(value);
      }
      catch (Exception e)
      {
        // The exception's own message is recorded, not a localized Rest_ resource string.
        Errors.Add(e.Message);
      }
    }

    /// <summary>
    /// sets the length unit to be used in computation
    /// </summary>
    /// <param name="value"></param>
    private void SetLengthUnit(string value)
    {
        if (!String.IsNullOrEmpty(value))
        {
            int lengthUnitWkid;
            // The TryParse result is not checked, so non-numeric text gives WKID 0, still marked
            // as specified; an empty value leaves lengthUnit null.
            int.TryParse(value, out lengthUnitWkid);

            this.lengthUnit = new LinearUnit();
            this.lengthUnit.WKID = lengthUnitWkid;
            this.lengthUnit.WKIDSpecified = true;
        }
    }

    /// <summary>
    /// indicate whether to perform geodesic length computation
    /// </summary>
    /// <param name="value"></param>
    private void SetGeodesicOption(string value)
    {
        if (!String.IsNullOrEmpty(value))
        {
            // A value that does not parse adds an error, and TryParse leaves isGeodesic false.
            if (!bool.TryParse(value, out isGeodesic))
                Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "geodesic"));
        }
    }

    /// <summary>
    /// sets the spatial reference for the output geometries
    /// </summary>
    /// <param name="value"></param>
    private void SetSpatialReference(string value)
    {
      // The raw text is kept even when empty, so SpatialReferenceString always echoes the input.
      inSRString = value;
      if (String.IsNullOrEmpty(value))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "sr"));
        return;
      }
      try
      {
        int wkid;
        // An integer string is read as a WKID, and anything else as spatial reference JSON; an
        // exception from either path becomes Rest_ParamInvalid.
        if (int.TryParse(inSRString, out wkid))
          sr = RestUtils.WKIDToSpatialReference(wkid);
        else
          sr = RestUtils.JsonStringToSpatialReference(inSRString);

      }
      catch
      {
        Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "sr"));
      }
    }

    /// <summary>
    /// returns the computed lengths for the input polylines
    /// </summary>
    public double[] Results
    {
        get
        {
            // Runs only when both the polylines and sr parsed, and only until a result is cached.
            if ((lengths == null) && (inGeometry != null) && (sr != null))
            {
                try
                {
                    //call geometry service to compute lengths (geodesic or planar)
                    
                    using (ESRI.ArcGIS.ADF.ArcGISServer.GeometryServerProxy proxy = this.GetProxy())
                    {
                        // Both branches pass lengthUnit, which is null when no lengthUnit
                        // parameter was supplied.
                        if (this.isGeodesic)
                            this.lengths = proxy.GetLengthsGeodesic(sr, inGeometry, lengthUnit);
                        else
                            this.lengths = proxy.GetLengths2(sr, inGeometry, this.lengthUnit);
                    }
                }
                catch (MatchingETagException ex)
                {
                    // MatchingETagException escapes the getter, while all other exceptions become
                    // messages in Errors.
                    throw ex;
                }
                catch (Exception e)
                {
                    this.Errors.Add(e.Message);
                }
            }
            // Null if an input was missing or the proxy call failed.
            return lengths;
        }
    }
  }
}
