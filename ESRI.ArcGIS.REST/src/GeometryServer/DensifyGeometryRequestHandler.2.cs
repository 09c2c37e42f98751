/*
 * Handles the Densify geometry operation. ProcessQueryParameter parses sr, geometries,
 * maxSegmentLength, geodesic and lengthUnit into fields, and parse problems are added to Errors
 * instead of being thrown. GetFormatter picks an HTML or JSON formatter, and that formatter reads
 * Results. Results calls the geometry server proxy at most once per successful run and caches the
 * densified geometries. The isGeodesic flag chooses between the planar and the geodesic proxy
 * call, and only the geodesic call receives lengthUnit.
 */
using System;
using System.Globalization;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
  class DensifyGeometryRequestHandler : GeometryServerRequestHandler
  {
    private SpatialReference sr;
    /// <summary>
    /// Filled through the out parameter of JsonToGeometries2 while the geometries are parsed, so it
    /// stays null until a geometries value has been processed.
    /// </summary>
    private esriGeometryType? geomType = null;
    private string inGeometriesString = "";
    private Geometry[] inGeometries;
    
    private string inSRString = "";
    /// <summary>
    /// Stays null until a valid maxSegmentLength arrives; if it is still null, the (double) cast in
    /// Results throws InvalidOperationException, which the catch there turns into an entry in
    /// Errors.
    /// </summary>
    private double? maxSegmentLength = null;
    private bool isGeodesic;
    /// <summary>
    /// Null unless a non-empty lengthUnit parameter was given.
    /// </summary>
    private LinearUnit lengthUnit;

    /// <summary>
    /// Cache for Results; once it is non-null, the proxy is not called again.
    /// </summary>
    private Geometry[] results;
    
    

    public DensifyGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
      : base(context, folder, geometryServiceName)
    {
      OperationName = "Densify";
    }

    protected override ResponseFormatter GetFormatter()
    {
      // Any Format other than "html" or "json" falls through to an HTML formatter that carries the
      // invalid-format exception.
      switch (Format)
      {
        case "html":
          return new DensifyGeometryHtmlFormatter(this);
        case "json":
          return new DensifyGeometryJsonFormatter(this);
      }
      
      return new DensifyGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
    }
    
    #region Public Properties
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
        return this.RestConfig.Help.GeometryService.Densify;
      }
    }
    public string SpatialReferenceString
    {
      get { return inSRString; }
    }
    public double? MaxSegmentLength
    {
        get { return this.maxSegmentLength; }
    }
    public esriGeometryType? GeometryType
    {
      get { return geomType; }
    }
    public string InGeometriesString
    {
      get { return inGeometriesString; }
    }
    public bool IsGeodesic
    {
        get { return isGeodesic; }
    }
    public LinearUnit LengthUnit
    {
        get { return lengthUnit; }
    }
    #endregion Public Properties


    /// <summary>
    /// Parameter names are compared case-insensitively, so "SR" and "sr" both match; names not
    /// handled here go to the base handler.
    /// </summary>
    protected override void ProcessQueryParameter(string name, string value)
    {
      if (String.Compare(name, "sr", true) == 0)
      {
        SetSpatialReference(value);
        return;

      }
      else if (String.Compare(name, "geometries", true) == 0)
      {
        SetInGeometries(value);
        return;

      }

      else if (String.Compare(name, "maxSegmentLength", true) == 0)
      {
        SetMaxSegmentLength(value);
        return;
      }
      else if (string.Compare(name, "geodesic", true) == 0)
      {
          SetGeodesicOption(value);
          return;
      }
      else if (string.Compare(name, "lengthUnit", true) == 0)
      {
          SetLengthUnit(value);
          return;
      }
      base.ProcessQueryParameter(name, value);
    }

    /// <summary>
    /// sets the spatial reference for the input geometries and the output geometries
    /// </summary>
    /// <param name="value"></param>
    private void SetSpatialReference(string value)
    {
      // The raw text is stored before validation, so SpatialReferenceString echoes even an empty
      // or invalid value.
      inSRString = value;
      if (String.IsNullOrEmpty(value))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "sr"));
        return;
      }
      try
      {
        int wkid;
        // A bare integer such as "4326" is treated as a WKID, and anything else is parsed as
        // spatial reference JSON; an exception from either path becomes a Rest_ParamInvalid error
        // and leaves sr unset.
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
    /// parse input geometries from the given JSON string
    /// </summary>
    /// <param name="value"></param>
    private void SetInGeometries(string value)
    {
      if (String.IsNullOrEmpty(value))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "geometries"));
        return;
      }
      // Unlike sr, an empty value returns before this assignment, so InGeometriesString keeps its
      // "" default.
      inGeometriesString = value;
      try
      {
        inGeometries = (Geometry[])RestUtils.JsonToGeometries2(value, true, out geomType);
      }
      catch (Exception)
      {
        Errors.Add(string.Format(GetString("Rest_InvalidParameterValue"), "geometries"));
      }
    }

    /// <summary>
    /// sets the maximum allowed segment length in output geometries
    /// </summary>
    /// <param name="value"></param>
    private void SetMaxSegmentLength(string value)
    {
      if (String.IsNullOrEmpty(value))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "maxSegmentLength"));
        return;
      }

      double segLength;
      // Parsed with the invariant culture, so "." is the decimal separator whatever the server locale.
      if (!double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out segLength))
      {
        Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "maxSegmentLength"));
        return;
      }
      this.maxSegmentLength = segLength;
    }

    /// <summary>
    /// indicate whether to perform geodesic densification
    /// </summary>
    /// <param name="value"></param>
    private void SetGeodesicOption(string value)
    {
        // An empty value leaves isGeodesic at false; bool.TryParse accepts "true" or "false" in
        // any case, and any other text such as "yes" adds an error and sets isGeodesic to false.
        if (!String.IsNullOrEmpty(value))
        {
            if (!bool.TryParse(value, out isGeodesic))
                Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "geodesic"));
        }
    }

    /// <summary>
    /// sets the length unit to be used in densification (i.e only for geodesic densification)
    /// </summary>
    /// <param name="value"></param>
    private void SetLengthUnit(string value)
    {
        if (!String.IsNullOrEmpty(value))
        {
            int lengthUnitWkid;
            // The TryParse result is not checked, so a non-numeric value such as "meters" produces
            // WKID 0, which is still marked as specified.
            int.TryParse(value, out lengthUnitWkid);

            this.lengthUnit = new LinearUnit();
            this.lengthUnit.WKID = lengthUnitWkid;
            this.lengthUnit.WKIDSpecified = true;
        }
    }

    #region GeometryServiceMethods

    /// <summary>
    /// returns the densified geometries
    /// </summary>
    public Geometry[] Results
    {
        get
        {
          // Work runs only when both the geometries and sr parsed; otherwise this returns null
          // without adding an error of its own.
          if ((results == null) && (inGeometries != null) && (sr != null))
          {
            try
            {
                using (ESRI.ArcGIS.ADF.ArcGISServer.GeometryServerProxy proxy = this.GetProxy())
                {
                    if (!this.isGeodesic)
                        results = proxy.Densify(sr, inGeometries, (double)this.maxSegmentLength, false, double.NaN); //i.e. planar, no length unit needed
                    else
                        results = proxy.DensifyGeodesic(sr, inGeometries, (double)this.maxSegmentLength, lengthUnit);

                }
            }
            catch (MatchingETagException ex)
            {
                // MatchingETagException is rethrown so that it leaves the getter, while every
                // other exception is reduced to its message in Errors.
                throw ex;
            }
            catch (Exception e)
            {
              this.Errors.Add(e.Message);
            }
          }
          // Null when an input was missing or the proxy call failed.
          return results;

        }
    }

    #endregion GeometryServiceMethods

  }

}
