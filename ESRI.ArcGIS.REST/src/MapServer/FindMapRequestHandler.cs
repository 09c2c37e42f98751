/*
 * Handles a map service find request. It collects query parameters, checks each one and records
 * any problem in Errors. The text search runs against the map service only the first time
 * FindResults is read. The search works on a cached copy of the default map description, which
 * gets the requested spatial reference, ANDed layer definition expressions and layer result
 * options for geometry return and generalization. The HTML or JSON formatter reads the results and
 * echoes the raw parameter strings through the getters.
 */
using System;
using System.Collections.Generic;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Globalization;
using System.Collections;

namespace ESRI.ArcGIS.REST.MapServer
{
  internal class FindMapRequestHandler : MapServerRequestHandler
  {
    private string searchText;
    private string inSRString = "";
    private string inLayerDefs;
    private bool returnGeometry = true;
    private string searchFields;
    private bool contains = true;
    /// <summary>
    /// A value of -1 means no generalization was requested; ExecuteFind turns generalization on
    /// only for other values.
    /// </summary>
    private double maxAllowableOffset = -1;
    private string inMaxAllowableOffsetString = string.Empty;
    private SpatialReference sr;
    private MapDescription mapDescription;
    /// <summary>
    /// This stays null when layers is never given or no ID parses, and null is then passed to Find.
    /// </summary>
    private int[] specifiedLayerIDs;
    private string layersStr;
    private MapServerFindResult[] findResults;
    /// <summary>
    /// Makes sure the search runs at most once, even when it returns null.
    /// </summary>
    private bool haveExecutedFind;

    public FindMapRequestHandler(HttpContext context, string folder, string mapServiceName)
      : base(context, folder, mapServiceName)
    {
      // Services without the data capability get an error up front, so FindResults later returns
      // null without calling the server.
      if (!MapServiceInfo.SupportsDataCapability)
      {
        Errors.Add(GetString("Rest_FindOperationNotSupported"));
      }
    }
    public MapDescription MapDescription
    {
      get
      {
        // The copy is made once. A spatial reference processed after the first read would
        // therefore not be applied.
        if (mapDescription == null)
          mapDescription = GetMapDescription();
        return mapDescription;
      }
    }
    public string SpatialReferenceString { get { return inSRString; } }
    public bool ReturnGeometry { get { return returnGeometry; } }
    public string InMaxAllowableOffsetString { get { return inMaxAllowableOffsetString; } }

    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new FindMapHtmlFormatter(this);
        case "json":
          return new FindMapJsonFormatter(this);
        default:
          // An unknown format still gets an HTML formatter, which carries the invalid-format
          // exception.
          return new FindMapHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
      }
    }
    public override string HelpPage { get { return this.RestConfig.Help.MapService.Find; } }
    public override ResponseCacheMode ResponseCacheMode { get { return ResponseCacheMode.DYNAMIC; } }

    protected override void ProcessQueryParameter(string name, string value)
    {
      // This name is matched case-sensitively, while every other name below is matched ignoring
      // case.
      if (string.Compare(name, "layers") == 0)
      {
        layersStr = value;
        SetSpecifiedLayers();
      }
      else if (string.Compare(name, "searchText", true) == 0)
      {
        searchText = value;
        SetSearchText();
      }
      else if (string.Compare(name, "searchFields", true) == 0)
      {
        searchFields = value;
      }
      else if (string.Compare(name, "contains", true) == 0)
      {
        // When parsing fails, TryParse sets the field to false, but the recorded error stops
        // ExecuteFind before the value is used.
        if (!bool.TryParse(value, out contains))
          Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "contains"));
      }
      else if (string.Compare(name, "returnGeometry", true) == 0)
      {
        if (!bool.TryParse(value, out returnGeometry))
          Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "returnGeometry"));
      }
      else if (string.Compare(name, "maxAllowableOffset", true) == 0)
      {
        inMaxAllowableOffsetString = value;
        // An empty value leaves the offset at -1, so no generalization is applied.
        if (!string.IsNullOrEmpty(value))
        {
          if (!Double.TryParse(inMaxAllowableOffsetString, NumberStyles.Float, CultureInfo.InvariantCulture, out maxAllowableOffset))
            Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "maxAllowableOffset"));
        }
      }
      else if (string.Compare(name, "sr", true) == 0)
      {
        inSRString = value;
        // The sr parameter has to be processed before MapDescription is first read, since the
        // cached copy picks up sr only at creation.
        sr = RequestHandlerUtils.GetSpatialReference("sr", value, this, false);
      }
      else if (string.Compare(name, "layerdefs", true) == 0)
      {
        inLayerDefs = value;
      }
      else
      {
        base.ProcessQueryParameter(name, value);
      }
    }

    public string SearchText
    {
      get
      {
        return searchText;
      }
    }

    public string SearchFields
    {
      get
      {
        return searchFields;
      }
    }
    public bool Contains
    {
      get
      {
        return contains;
      }
    }
    public string LayersStr
    {
      get
      {
        return layersStr;
      }
    }
    public string InLayerDefs
    {
      get
      {
        return inLayerDefs;
      }
    }
    internal MapServerFindResult[] FindResults
    {
      get
      {
        if (!haveExecutedFind)
        {
          // The flag is set before the call, so a failed or error-blocked search is not retried on
          // later reads.
          haveExecutedFind = true;
          findResults = ExecuteFind();
        }
        return findResults;
      }
    }

    private MapServerFindResult[] ExecuteFind()
    {
      // Any recorded parameter error gives a null result, and no request reaches the server.
      if (Errors.Count > 0)
        return null;

      MapServerFindResult[] result = null;

      try
      {
        // A fixed display of 400 by 400 pixels at 96 DPI is sent with every Find call.
        ImageDisplay imageDisplay = new ImageDisplay();
        imageDisplay.ImageDPI = 96;
        imageDisplay.ImageWidth = 400;
        imageDisplay.ImageHeight = 400;

        foreach (LayerDescription layerDescription in MapDescription.LayerDescriptions)
        {
          if (layerDescription.LayerResultOptions == null)
          {
            layerDescription.LayerResultOptions = new LayerResultOptions();
          }
          if (layerDescription.LayerResultOptions.GeometryResultOptions == null)
          {
            layerDescription.LayerResultOptions.GeometryResultOptions = new GeometryResultOptions();
          }

          // For example, maxAllowableOffset=10 generalizes every layer's geometries to a tolerance
          // of 10 map units.
          if (maxAllowableOffset != -1)
          {
            layerDescription.LayerResultOptions.GeometryResultOptions.GeneralizeGeometries = true;
            layerDescription.LayerResultOptions.GeometryResultOptions.MaximumAllowableOffset = maxAllowableOffset;
          }
          layerDescription.LayerResultOptions.GeometryResultOptions.DensifyGeometries = true;
          layerDescription.LayerResultOptions.IncludeGeometry = returnGeometry;
          layerDescription.LayerResultOptions.ReturnFieldNamesInResults = false;
        }

        // Definition expressions are applied after the result options and before the call, on the
        // same cached description that Find receives.
        SetLayerDefs();

        using (MapServerProxy mapServerProxy = GetProxy())
        {
          result = mapServerProxy.Find(MapDescription, imageDisplay, searchText,
            contains, searchFields, esriFindOption.esriFindVisibleLayers, specifiedLayerIDs);
        }
      }
      catch (MatchingETagException e)
      {
        // ETag matches are passed upward. Every other failure becomes a generic error and a null
        // result.
        throw e;
      }
      catch
      {
        Errors.Add(GetString("Rest_Error"));
      }

      return result;
    }

    private void SetSpecifiedLayers()
    {
      if (string.IsNullOrEmpty(layersStr))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "layers"));
        return;
      }

      int layerID;

      List<int> layerIDs = new List<int>();
      // For example, "0,2,x" gives the IDs [0, 2] and one invalid-layer error for "x".
      foreach (string strLayerID in layersStr.Split(','))
      {
        if (int.TryParse(strLayerID, out layerID))
        {
          layerIDs.Add(layerID);
        }
        else
        {
          Errors.Add(GetString("Rest_InvalidLayerIDSpecified"));
        }
      }

      if (layerIDs.Count > 0)
      {
        specifiedLayerIDs = new int[layerIDs.Count];
        layerIDs.CopyTo(specifiedLayerIDs);
      }
    }

    private void SetSearchText()
    {
      if (string.IsNullOrEmpty(searchText))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "searchText"));
      }
    }

    private void SetLayerDefs()
    {
      if (string.IsNullOrEmpty(inLayerDefs))
      {
        return;
      }

      Hashtable layerDefs;
      // Two formats are accepted: a JSON object such as {"0":"POP > 10"}, or pairs such as "0:POP
      // > 10;1:TYPE = 'A'".
      if (inLayerDefs.StartsWith("{"))
      {
        Dictionary<string, object> deserializedDefs = null;
        System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
        try
        {
          deserializedDefs = serializer.DeserializeObject(inLayerDefs) as Dictionary<string, object>;
        }
        catch
        {
          // On a parse failure the error is recorded and an empty table follows, so no definitions
          // are applied.
          Errors.Add(String.Format(GetString("Rest_InvalidParameterValue"), "layerdefs"));
        }

        if (deserializedDefs != null)
        {
          layerDefs = new Hashtable(deserializedDefs);
        }
        else
        {
          layerDefs = new Hashtable();
        }
      }
      else
      {
        layerDefs = new Hashtable();
        string[] g = inLayerDefs.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        foreach (string ldef in g)
        {
          string[] kvp = ldef.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
          try
          {
            // An entry without ':' throws an index error that is swallowed, so it is skipped. In
            // "0:a:b" only "a" is kept.
            layerDefs[kvp[0]] = kvp[1];
          }
          catch
          {
          }
        }
      }
      if (layerDefs.Count > 0)
      {
        LayerDescription[] ldescs = MapDescription.LayerDescriptions;
        foreach (DictionaryEntry o in layerDefs)
        {
          // A non-numeric key makes Convert throw. The exception reaches ExecuteFind's catch and
          // becomes the generic error.
          LayerDescription ldesc = RestUtils.GetLayerDescriptionById(ldescs,
            Convert.ToInt32(o.Key, CultureInfo.InvariantCulture));

          if (ldesc != null)
          {
            string def = o.Value.ToString() ?? "";
            def = def.Trim();
            if (!String.IsNullOrEmpty(def))
            {
              def = "(" + def + ")";
              if (String.IsNullOrEmpty(ldesc.DefinitionExpression))
              {
                ldesc.DefinitionExpression = def;
              }
              else
              {
                // For example, an existing "STATE = 'CA'" and a new "POP > 10" give "(STATE =
                // 'CA') AND (POP > 10)".
                ldesc.DefinitionExpression = "(" + ldesc.DefinitionExpression + ") AND " + def;
              }
            }
          }
        }
      }
    }

    private MapDescription GetMapDescription()
    {
      MapDescription mapDescription = RestUtils.Copy<MapDescription>(DefaultMapDescription);
      if (sr != null)
        mapDescription.SpatialReference = sr;
      return mapDescription;
    }
  }
}
