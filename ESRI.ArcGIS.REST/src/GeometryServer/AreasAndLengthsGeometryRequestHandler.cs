/*
 * Handles the geometry service AreasAndLengths operation. ProcessQueryParameter routes the sr,
 * polygons, lengthUnit and areaUnit parameters, matched ignoring case, to setters that parse them
 * and record errors; any other name goes to the base handler. The Results property then calls the
 * geometry server once, lazily, when polygons and a spatial reference are both set. It exposes the
 * areas and lengths as a pair for the HTML or JSON formatter.
 */
using System;
using System.Web;
using System.Web.UI;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
  internal class AreasAndLengthsGeometryRequestHandler : GeometryServerRequestHandler
  {

    private SpatialReference sr;
    /// <summary>
    /// Starts empty rather than null, so InGeometryString is a string even without a polygons
    /// parameter.
    /// </summary>
    private string inGeometryString = "";
    private string inSRString;
    private string inAreaUnitString;
    private PolygonN[] inGeometry;
    private double[] areas;
    private double[] lengths;
    private LinearUnit areaUnit;
    private LinearUnit lengthUnit;
    private esriAreaUnits areaUnitEnum;
    private Pair results;

    public AreasAndLengthsGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
      : base(context, folder, geometryServiceName)
    {
      OperationName = "AreasAndLengths";
    }

    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new AreasAndLengthsGeometryHtmlFormatter(this);
        case "json":
          return new AreasAndLengthsGeometryJsonFormatter(this);

        default:
          AreasAndLengthsGeometryHtmlFormatter formatter = new AreasAndLengthsGeometryHtmlFormatter(this);
          formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
          return formatter;
      }
    }


    public override ResponseCacheMode ResponseCacheMode
    {
      get { return ResponseCacheMode.DYNAMIC; }
    }

    public override string HelpPage
    {
      get { return this.RestConfig.Help.GeometryService.AreasAndLengths; }
    }

    public SpatialReference SR
    {
      get { return sr; }
    }

    public string SpatialReferenceString
    {
      get { return inSRString; }
    }

    public string InGeometryString
    {
      get { return inGeometryString; }
    }

    public string InAreaUnitString
    {
      get { return inAreaUnitString; }
    }

    public LinearUnit AreaUnit
    {
      get { return areaUnit; }
    }

    public LinearUnit LengthUnit
    {
      get { return lengthUnit; }
    }

    public esriAreaUnits AreaUnitEnum
    {
      get { return areaUnitEnum; }
    }

    protected override void ProcessQueryParameter(string name, string value)
    {
      if (string.Compare(name, "sr", /*ignoreCase*/ true) == 0)
      {
        SetSpatialReference(value);       
      }
      else if (string.Compare(name, "polygons", /*ignoreCase*/ true) == 0)
      {
        SetInGeometries(value);        
      }
      else if (string.Compare(name, "lengthUnit", /*ignoreCase*/ true) == 0)
      {
        SetLengthUnit(value);        
      }
      else if (string.Compare(name, "areaUnit", /*ignoreCase*/ true) == 0)
      {
        SetAreaUnit(value);        
      }
      else
      {
        base.ProcessQueryParameter(name, value);
      }
    }

    private void SetInGeometries(string value)
    {
      // A missing or empty value records an error and leaves inGeometry null, so Results does no
      // server call.
      if (string.IsNullOrEmpty(value))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "polygons"));
        return;
      }

      inGeometryString = value;
      try
      {
        // A parse failure is recorded as an invalid-parameter error, and inGeometry then stays
        // null.
        inGeometry = RestUtils.JsonToPolygons(value); 
      }
      catch (Exception)
      {
        Errors.Add(String.Format(GetString("Rest_InvalidParameterValue"), "polygons"));
      }        
    }

    private void SetSpatialReference(string value)
    {
      // The raw text is kept even when it is empty or invalid, so SpatialReferenceString still
      // returns it.
      inSRString = value;
      if (string.IsNullOrEmpty(value)) 
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "sr"));
        return;
      }

      try
      {
        //check for wkid
        int wkid;
        // A value that parses as an integer is taken as a WKID, e.g. "4326". Anything else, such
        // as a JSON object with wkt, goes to the JSON parser. A failure in either path records an
        // invalid-sr error.
        if (Int32.TryParse(inSRString, out wkid))
        {
          sr = RestUtils.WKIDToSpatialReference(wkid);         
        }
        else
        {
          //construct a json spatial reference object with wkt
          sr = RestUtils.JsonStringToSpatialReference(inSRString);          
        }
      }
      catch
      {
        Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "sr"));
      }

    }

    private void SetLengthUnit(string value)
    {
      // An empty or missing value leaves lengthUnit null, and that null is passed to the server as
      // is.
      if (!string.IsNullOrEmpty(value))
      {
        int wkid;
        if (!Int32.TryParse(value, out wkid))
        {
          Errors.Add(String.Format(GetString("Rest_InvalidParameterValue"), "lengthUnit"));
        }
        
        lengthUnit = new LinearUnit();
        lengthUnit.WKID = wkid;
        lengthUnit.WKIDSpecified = true;
      }
    }

    private void SetAreaUnit(string value)
    {
      inAreaUnitString = value;
      if (!string.IsNullOrEmpty(value))
      {
        //try to parse into an int
        int wkid;
        // An integer becomes the WKID of a LinearUnit. Any other text is looked up as an area unit
        // name by GetAreaUnitEnum, which is given the parameter name and this handler.
        if (Int32.TryParse(value, out wkid))
        {
          areaUnit = new LinearUnit();
          areaUnit.WKID = wkid;
          areaUnit.WKIDSpecified = true;
        }
        else 
        {
          areaUnitEnum = RequestHandlerUtils.GetAreaUnitEnum("areaUnit", value, this);          
        }
      }      
    }

    public Pair Results
    {
      get
      {
        // Both polygons and sr must be set; otherwise null is returned without calling the server.
        // The areas come back as the return value and the lengths through the out parameter, and
        // they are stored as First and Second of the pair.
        if (results == null && inGeometry != null && sr != null)
        {
          try
          {
            using (GeometryServerProxy geometryServerProxy = GetProxy())
            {
              areas = geometryServerProxy.GetAreasAndLengths2(sr, (Polygon[])inGeometry, lengthUnit,
                                                             areaUnit, areaUnitEnum, out lengths);

              results = new Pair(areas, lengths);
            }
          }
          catch (MatchingETagException e)
          {
            throw e;
          }
          catch (Exception e)
          {
            // Other failures add their message to Errors and leave results null, so a later access
            // calls the server again. MatchingETagException is rethrown to the caller instead.
            Errors.Add(e.Message);
          }
        }

        return results;
      }
    }
  }
}
