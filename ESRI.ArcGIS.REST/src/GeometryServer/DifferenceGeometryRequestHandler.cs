/*
 * Handles the Difference geometry operation. It parses the "sr", "geometries" (input array) and
 * "geometry" (the single geometry to subtract) query parameters, and each parse problem is
 * recorded in Errors. Results calls the geometry service only when read and only when all three
 * inputs parsed, then caches the answer. A service failure is added to Errors and leaves results
 * null, so a later read tries again. Raw parameter strings are kept so the HTML formatter can
 * refill its form.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.ServiceModel.Channels;
using System.Web;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
  internal class DifferenceGeometryRequestHandler : GeometryServerRequestHandler
  {
    #region Member variables
    private SpatialReference sr;
    /// <summary>
    /// The string fields start empty rather than null, so the formatters can echo them directly.
    /// </summary>
    private string inGeometriesString = "";
    private Geometry inGeometry2;
    private string inGeometry2String = "";
    private string inSRString = "";
    /// <summary>
    /// Set by JsonToGeometries2 when "geometries" parses; it stays null otherwise.
    /// </summary>
    private esriGeometryType? geomType = null;
    private Geometry[] inGeometries;

    private Geometry[] results;

    #endregion

    #region Constructor
    public DifferenceGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
      : base(context, folder, geometryServiceName)
    {
      OperationName = "Difference";
    }

    #endregion

    #region Overriden methods

    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new DifferenceGeometryHtmlFormatter(this);
        case "json":
          return new DifferenceGeometryJsonFormatter(this);
        default:
          // unknown format - use the generic Html formatter but with an error added
          var bestGuessFormatter = new DifferenceGeometryHtmlFormatter(this);
          bestGuessFormatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
          return bestGuessFormatter;
      }
    }

    #endregion

    #region Public members

    public override ResponseCacheMode ResponseCacheMode
    {
      get { return ResponseCacheMode.DYNAMIC; }
    }

    public override string HelpPage
    {
      get { return RestConfig.Help.GeometryService.Difference; }
    }

    public string SpatialReferenceString
    {
      get { return inSRString; }
    }

    #endregion

    #region Properties added for derived class

    public esriGeometryType? GeometryType
    {
      get { return geomType; }
    }

    public string InGeometriesString
    {
      get { return inGeometriesString; }
    }

    public string InGeometry2String
    {
      get { return inGeometry2String; }
    }

    #endregion

    #region Overriden methods for derived class

    protected override void ProcessQueryParameter(string name, string value)
    {
      if (String.Compare(name, "sr", true) == 0)
        SetSpatialReference(value);
      else if (String.Compare(name, "geometry", true) == 0)
        SetInGeometry2(value);
      else if (String.Compare(name, "geometries", true) == 0)
        SetInGeometries(value);
      else
        base.ProcessQueryParameter(name, value);
    }

    /// <summary>
    /// Expects an object such as {"geometryType":"esriGeometryPolygon","geometry":{...}}. Envelopes
    /// are built with GetEnvelope, and other types must be esriGeometryType names. Without its own
    /// "spatialReference", the geometry takes the sr field as parsed so far, which is still null if
    /// "sr" has not been processed yet.
    /// </summary>
    private Geometry GetGeometry(string json)
    {
      System.Web.Script.Serialization.JavaScriptSerializer serializer =
          new System.Web.Script.Serialization.JavaScriptSerializer();
      // A JSON array or scalar fails the "as" cast to a dictionary and is reported as an invalid
      // format. Malformed JSON throws from the serializer, and SetInGeometry2 catches it.
      IDictionary<string, object> jsonObject = serializer.DeserializeObject(json) as Dictionary<string, object>;

      if (jsonObject == null)
        throw new ArgumentException(GetString("Rest_InvalidGeometryFormat"));
      if (!jsonObject.ContainsKey("geometryType"))
        throw new ArgumentException(string.Format(GetString("Rest_UnspecifiedPropertyValue"), "geometryType"));

      bool isEnvelope = false;
      string geomTypeStr = (string)jsonObject["geometryType"];
      // The envelope name is matched without regard to case, but Enum.IsDefined and Enum.Parse
      // compare other type names exactly.
      if (String.Compare(geomTypeStr, "esriGeometryEnvelope", true) == 0)
        isEnvelope = true;
      else if (!Enum.IsDefined(typeof(esriGeometryType), geomTypeStr))
        throw new ArgumentException(string.Format(GetString("Rest_InvalidGeometryTypeValue"), geomTypeStr));

      esriGeometryType? geometryType = null;
      if (!isEnvelope)
        geometryType = (esriGeometryType)Enum.Parse(typeof(esriGeometryType), geomTypeStr);

      if (!jsonObject.Keys.Contains("geometry"))
        throw new ArgumentException(string.Format(GetString("Rest_UnspecifiedPropertyValue"), "geometries"));

      SpatialReference spatialReference = null;
      if (jsonObject.ContainsKey("spatialReference"))
      {
        spatialReference = RestUtils.GetJsonSpatialReference(jsonObject["spatialReference"]);
      }
      else
        spatialReference = sr;

      object o = jsonObject["geometry"];
      if (!isEnvelope)
        return RestUtils.GetGeometry((Dictionary<string, object>)o, geometryType.Value, spatialReference);
      else
        return RestUtils.GetEnvelope((Dictionary<string, object>)o, spatialReference);
    }

    /// <summary>
    /// An empty value only records a not-specified error. Any parse failure records a generic
    /// invalid-value error, and the exception's details are dropped.
    /// </summary>
    private void SetInGeometries(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "geometries"));
        return;
      }

      inGeometriesString = value;
      try
      {
        // The parsed array and its geometry type come from the same call.
        inGeometries = RestUtils.JsonToGeometries2(value, true, out geomType);
      }
      catch (Exception)
      {
        Errors.Add(string.Format(GetString("Rest_InvalidParameterValue2"), "geometries"));
      }
    }

    private void SetInGeometry2(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "geometry"));
        return;
      }

      // The raw string is kept before parsing, so the form can redisplay it even when it is
      // invalid.
      inGeometry2String = value;
      try
      {
        inGeometry2 = GetGeometry(value);
      }
      catch (Exception)
      {
        Errors.Add(string.Format(GetString("Rest_InvalidParameterValue2"), "geometry"));
      }
    }

    private void SetSpatialReference(string value)
    {
      // The text is stored before validation so the form can show exactly what was sent.
      inSRString = value;
      if (string.IsNullOrEmpty(value))
      {
        Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "sr"));
        return;
      }

      // Either a WKID or a JSON spatial reference
      try
      {
        int wkid;
        // An all-digit value is treated as a WKID, for example "4326" goes to
        // WKIDToSpatialReference(4326); anything else is parsed as a JSON spatial reference.
        if (int.TryParse(inSRString, out wkid))
          sr = RestUtils.WKIDToSpatialReference(wkid);
        else
          sr = RestUtils.JsonStringToSpatialReference(inSRString);
      }
      catch
      {
        Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "sr"));
      }
    }

    #endregion

    #region Public properties added for derived classes

    /// <summary>
    /// Returns null until all inputs are present and the service call succeeds; the first
    /// successful call is cached in results.
    /// </summary>
    public Geometry[] Results
    {
      get
      {
        if (results == null && this.inGeometry2 != null && this.sr != null &&
            this.inGeometries != null)
        {
          try
          {
            using (GeometryServerProxy proxy = GetProxy())
            {
              this.results = proxy.Difference(this.sr, this.inGeometries, this.inGeometry2);
            }
          }
          catch(MatchingETagException e)
          {
            throw e;  // Let it be handled properly
          }
          catch (Exception ex)
          {
            // The service's message is reported as a request error, and results stays null.
            Errors.Add(ex.Message);
          }
        }

        return results;
      }
    }
    #endregion
  }

}
