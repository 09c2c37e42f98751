/*
 * Turns the query parameters of a feature layer query into typed settings, builds a query filter
 * from them and runs it through a feature server proxy. ProcessQueryParameter keeps each raw
 * string and, for most parameters, a parsed value, and records bad input in Errors.
 * AfterProcessingQueryParameters runs once every parameter has been read. The geometry string is
 * parsed only on first use of InGeometry, because parsing needs geometryType and inSR, which can
 * arrive in any order. ExecuteQuery runs only when CanExecute allows it, and leaves its outcome on
 * the handler either as result (count, ids or native features) or as responseData (embedded JSON
 * or AMF bytes).
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
  internal class QueryFeaturesRequestHandler : FeatureLayerRequestHandler
  {
    /// <summary>
    /// Raw parameter text, kept exactly as received. CanExecute and ExecuteQuery read
    /// inGeometryStr, inWhereStr, inOutFieldsStr and inRelationParamStr directly rather than a
    /// parsed form.
    /// </summary>
    internal string inObjectIdsStr;
    internal string inGeometryStr;
    internal string inGeometryTypeStr;
    internal string inSRStr;
    internal string inSpatialRelStr;
    internal string inWhereStr;
    internal string inOutSRStr;
    internal string inReturnGeometryStr;
    internal string inReturnIdsOnlyStr;
    internal string inReturnCountOnlyStr;
    internal string inOutFieldsStr;
    internal string inRelationParamStr;

    /// <summary>
    /// Parsed parameter values. The defaults are an intersects relation, geometry returned, and
    /// ids-only and count-only off, so a request that sends none of these still gets a full feature
    /// query.
    /// </summary>
    internal int[] inObjectIds;
    internal Geometry inGeometry;
    internal esriGeometryType inGeometryType;
    internal SpatialReference inSR;
    internal esriSpatialRelEnum inSpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
    internal SpatialReference outSR;
    internal bool returnGeometry = true;
    internal bool returnIdsOnly = false;
    internal bool returnCountOnly = false;
    internal string inTime;
    internal TimeValue time;
    /// <summary>
    /// Filled by GetGeometryType alongside inGeometryType, and later passed with it to GetGeometry
    /// when the geometry string is parsed.
    /// </summary>
    protected bool usingBbox;
    /// <summary>
    /// Throws before any parameter is read when the service does not allow queries. ETags are
    /// suppressed for this handler.
    /// </summary>
    public QueryFeaturesRequestHandler(HttpContext context, string folder, string featureServiceName, int layerID)
      : base(context, folder, featureServiceName, layerID)
    {
      if (!FeatureServiceInfo.CanQuery)
         throw RequestHandlerUtils.GetUnsupportedOperationException("Query");
      SuppressETag = true;
    }

    public override ResponseCacheMode ResponseCacheMode { get { return ResponseCacheMode.DYNAMIC; } }

    public override string HelpPage
    {
      get { return RestConfig.Help.FeatureService.QueryFeatures; }
    }

    /// <summary>
    /// Names match case-insensitively, and each branch returns, so a name is handled once here. Any
    /// name not listed falls through to the base handler.
    /// </summary>
    protected override void ProcessQueryParameter(string name, string value)
    {
      if (string.Compare(name, "objectIds", true) == 0)
      {
        inObjectIdsStr = value;
        inObjectIds = GetFeatureIDs(value);
        return;
      }
      if (string.Compare(name, "geometry", true) == 0)
      {
        // Only stored here; it is parsed later through InGeometry, once geometryType and inSR have
        // also been read.
        inGeometryStr = value;
        return;
      }
      if (string.Compare(name, "geometryType", true) == 0)
      {
        inGeometryTypeStr = value;
        GetGeometryType(value, out usingBbox, out inGeometryType);
        return;
      }
      if (string.Compare(name, "inSR", true) == 0)
      {
        inSRStr = value;
        inSR = RequestHandlerUtils.GetSpatialReference("inSR", value, this, false);
        return;
      }
      if (string.Compare(name, "outSR", true) == 0)
      {
        inOutSRStr = value;
        outSR = RequestHandlerUtils.GetSpatialReference("outSR", value, this, false);
        return;
      }
      if (string.Compare(name, "spatialRel", true) == 0)
      {
        inSpatialRelStr = value;
        inSpatialRel = GetSpatialRelation(value);
        return;
      }
      if (string.Compare(name, "where", true) == 0)
      {
        inWhereStr = value;
        return;
      }
      if (string.Compare(name, "relationParam", true) == 0)
      {
        inRelationParamStr = value;
        return;
      }
      if (string.Compare(name, "returnGeometry", true) == 0)
      {
        inReturnGeometryStr = value;
        // bool.TryParse accepts only "true" or "false" in any case. On failure it sets the out
        // value to false, so returnGeometry=1 records an error and also turns geometry off.
        if (!bool.TryParse(value, out returnGeometry))
        {
          Errors.Add(string.Format(GetString("Rest_ParamInvalid"), name));
          return;
        }
        return;
      }
      if (string.Compare(name, "returnIdsOnly", true) == 0)
      {
        inReturnIdsOnlyStr = value;
        if (!bool.TryParse(value, out returnIdsOnly))
        {
          Errors.Add(string.Format(GetString("Rest_ParamInvalid"), name));
          return;
        }
        return;
      }
      if (string.Compare(name, "returnCountOnly", true) == 0)
      {
        inReturnCountOnlyStr = value;
        if (!bool.TryParse(value, out returnCountOnly))
        {
          Errors.Add(string.Format(GetString("Rest_ParamInvalid"), name));
          return;
        }
        return;
      }
      if (string.Compare(name, "outFields", true) == 0)
      {
        inOutFieldsStr = value;
        return;
      }
      if (string.Compare(name, "time", true) == 0)
      {
        inTime = value;
        time = RequestHandlerUtils.GetTime("time", value, this);
        return;
      }
      base.ProcessQueryParameter(name, value);
    }

    /// <summary>
    /// Runs after all parameters are read, so the check sees the final format no matter where f
    /// came in the request. For example, returnCountOnly=true with f=amf records an
    /// unsupported-format error with status 400.
    /// </summary>
    protected override void AfterProcessingQueryParameters()
    {
      if (returnCountOnly && 
        Format != "html" && 
        Format != "json")
      {
        Errors.Add(string.Format(GetString("Rest_UnsupportedFormat"), Format), 400);
      }
    }

    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new QueryFeaturesHtmlFormatter(this);
        case "json":
          return new QueryFeaturesJsonFormatter(this);
        case "amf":
          return new QueryFeaturesAmfFormatter(this);
        default:
          // An unrecognised format still gets an HTML formatter, but one carrying an
          // invalid-format exception.
          return new QueryFeaturesHtmlFormatter(this)
          {
            RestException = RequestHandlerUtils.GetInvalidFormatException()
          };
      }
    }

    /// <summary>
    /// Parses at most once per request. The flag is set even when SetInGeometry returned early or
    /// failed, so later reads return the same value (possibly null) without adding the error twice.
    /// </summary>
    private Geometry InGeometry
    {
      get
      {
        if (!hasSetInGeometry)
        {
          SetInGeometry();
          hasSetInGeometry = true;
        }

        return inGeometry;
      }
    }

    private bool hasSetInGeometry = false;

    /// <summary>
    /// Leaves inGeometry null when no geometry was sent or the table is not a graphic feature
    /// layer. The input spatial reference is inSR when given; otherwise, or when inSR is an unknown
    /// coordinate system, it is the layer's own. Any parse exception becomes a geometry-invalid
    /// error with a cannot-query summary.
    /// </summary>
    private void SetInGeometry()
    {
      if (string.IsNullOrEmpty(inGeometryStr))
        return;

      try
      {
        GraphicFeatureLayer graphicFeatureLayer = featureServiceInfo.GetDataObjectTable(tableID) as GraphicFeatureLayer;
        if (graphicFeatureLayer == null)
          return;

        SpatialReference defaultSR = graphicFeatureLayer.SpatialReference;
        SpatialReference inputSR = inSR ?? defaultSR;
        if (inputSR is UnknownCoordinateSystem)
          inputSR = defaultSR;

        inGeometry = FeatureLayerRequestHandler.GetGeometry(inGeometryStr, inGeometryType, usingBbox, inputSR);
     
      }
      catch
      {
        string strInvalidGeometry = string.Format(GetString("Rest_ParamInvalid"), "geometry");
        Errors.Add(strInvalidGeometry);
        Errors.ErrorSummary = GetString("Rest_CanNotPerformQuery");
      }
    }

    /// <summary>
    /// A query needs no errors and at least one of objectIds, geometry, where or time. For example,
    /// a request with only outFields=* cannot run. Geometry is tested as text here, before it is
    /// parsed.
    /// </summary>
    public override bool CanExecute()
    {
      if (Errors.Count > 0)
        return false;

      return inObjectIds != null || !string.IsNullOrEmpty(inGeometryStr) || !string.IsNullOrEmpty(inWhereStr) || time != null;
    }

    /// <summary>
    /// Only an exact "*" counts as all fields. Otherwise the list is split on commas, empty entries
    /// are dropped, and names are compared case-insensitively. For example, "NAME,,shape" with
    /// field "Shape" gives true.
    /// </summary>
    internal static bool HasGeometryField(string subFields, string geometryFieldName)
    {
      if (string.Compare(subFields, "*") == 0)
        return true;

      string[] subFieldTokens = subFields.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
      foreach (string subField in subFieldTokens)
      {
        if (string.Compare(subField, geometryFieldName, true) == 0)
          return true;
      }
      return false;
    }

    internal void ExecuteQuery()
    {
      if (!CanExecute()) return;
      try
      {
        // The proxy is disposed when the using block ends, including when the query throws.
        using (FeatureServerProxy soImpl = GetProxy())
        {
          DataObjectTable table = featureServiceInfo.GetDataObjectTable(tableID);
          GraphicFeatureLayer graphicFeatureLayer = table as GraphicFeatureLayer;
          SpatialFilter spatialFilter = null;

          QueryFilter filter = null;
          // A time-aware layer gets a TimeQueryFilter, which serves as both the query filter and
          // the spatial filter, with output times set to UTC. A time value is applied only when
          // the time parameter parsed.
          if (SupportsTime)
          {
            TimeQueryFilter tFilter = new TimeQueryFilter();
            filter = tFilter;
            spatialFilter = tFilter;
            TimeReference timeRef = new TimeReference();
            timeRef.TimeZoneNameID = "Etc/UTC";
            tFilter.OutputTimeReference = timeRef;
            if (time != null)
            {
              tFilter.TimeValue = time;
            }
          }
          else
          {
            // Without time support, graphic layers get a SpatialFilter and other tables a plain
            // QueryFilter. For the latter, spatialFilter stays null, and spatial settings are
            // applied only inside the graphic-layer branch below.
            if (graphicFeatureLayer != null)
            {
              filter = new SpatialFilter();
            }
            else
            {
              filter = new QueryFilter();
            }
            spatialFilter = filter as SpatialFilter;
          }
          
          string geometryFieldName = null;
          if (graphicFeatureLayer != null)
          {
            geometryFieldName = graphicFeatureLayer.GeometryFieldName;
            
            spatialFilter.OutputSpatialReference = outSR;
            spatialFilter.SpatialReferenceFieldName = geometryFieldName;

            // The first read of InGeometry is what parses the geometry string, so parse errors are
            // added to Errors at this point.
            if (InGeometry != null)
            {
              spatialFilter.FilterGeometry = InGeometry;
              spatialFilter.SpatialRel = inSpatialRel;
              // The relation-type query takes its description from relationParam, and an error is
              // recorded when relationParam is missing. Every other relation gets an empty
              // description.
              if (inSpatialRel == esriSpatialRelEnum.esriSpatialRelRelation)
              {
                if (string.IsNullOrEmpty(inRelationParamStr))
                {
                  Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "relationParam"));
                }
                else
                  spatialFilter.SpatialRelDescription = inRelationParamStr;
              }
              else
                spatialFilter.SpatialRelDescription = "";				
            }
          }
          
          filter.WhereClause = inWhereStr;

          // Object ids go to the filter as a FID set, alongside any where clause on the same
          // filter.
          if (inObjectIds != null) {
            FIDSet fidSet = new FIDSet();
            fidSet.FIDArray = inObjectIds;
            filter.FIDSet = fidSet;
          }
			

          // An ids-only query asks for no sub-fields at all.
          if (returnIdsOnly)
          {
            filter.SubFields = String.Empty;
          }
          else
          {
            //for graphic layers, the geometry field is always requested when geometry is returned
            string outFieldsStr = inOutFieldsStr;
            // For example, outFields "NAME" with geometry field "Shape" becomes "NAME,Shape", and
            // an empty outFields becomes just "Shape".
            if (graphicFeatureLayer != null && returnGeometry)
            {
              if (string.IsNullOrEmpty(outFieldsStr))
                outFieldsStr = geometryFieldName;
              else if (!HasGeometryField(outFieldsStr, geometryFieldName))
              {
                outFieldsStr += "," + geometryFieldName;
              } 
            }
            else if (graphicFeatureLayer != null && outFieldsStr == "*")
            {
              //without geometry, "*" stands for every field but the geometry field
              PropertyInfo[] fields = Array.FindAll(graphicFeatureLayer.PropertyInfos, p => string.Compare(p.Name, geometryFieldName, true) != 0);
              // For example, fields OBJECTID, NAME and Shape with geometry field "Shape" turn "*"
              // into "OBJECTID,NAME".
              outFieldsStr = string.Join(",", Array.ConvertAll(fields, p => p.Name));
            }
            filter.SubFields = outFieldsStr;
          }
          
          // Count-only is tested first, so it wins when returnIdsOnly is also true.
          if (returnCountOnly)
          {
            result = new QueryResult();
            result.resultType = queryResultType.count;
            result.resultCount = soImpl.GetCount(tableID, "", filter);            
          }
          else if (returnIdsOnly)
          {
            result = new QueryResult();
            result.resultType = queryResultType.objectIDs;
            result.resultIDs = soImpl.QueryIDs(tableID, "", filter);
          }
          else
          {
            // JSON and AMF ask the server for data already encoded and embedded in the reply.
            // Every other format asks for native objects.
            ServiceDataOptions options = new ServiceDataOptions();
            switch (Format)
            {
              case "json":
                options.Format = "JSON";
                options.TransportType = ESRI.ArcGIS.ADF.ArcGISServer.esriTransportType.esriTransportTypeEmbedded;
                options.TransportTypeSpecified = true;
                break;
              case "amf":
                options.Format = "AMF";
                options.TransportType = ESRI.ArcGIS.ADF.ArcGISServer.esriTransportType.esriTransportTypeEmbedded;
                options.TransportTypeSpecified = true;
                break;
              default:
                options.Format = "Native";
                break;
            }
            ServiceData data = soImpl.Query(tableID, "", filter, options);

            // For JSON and AMF the encoded bytes go to responseData and result stays unset. Other
            // formats unpack the native data objects and spatial reference into result.
            switch (Format)
            {
              case "json":
              case "amf":
                responseData = data.EmbeddedData;
                break;
              default:
                DataObjects dataObjects = (DataObjects)data.Object;
                result = new QueryResult();
                result.resultType = queryResultType.features;
                result.resultFeatures = dataObjects.DataObjectArray;
                result.spatialRef = dataObjects.SpatialReference;
                break;
            }
          }
        }
      }
      catch (MatchingETagException me)
      {
        // An ETag match is passed on to the caller rather than being treated as a failed query.
        throw me;
      }
      catch (Exception ex)
      {
        // Any other failure is logged with its exception and recorded as a general query error;
        // nothing is thrown.
        string strGeneralError = GetString("Rest_UnableToPerformQuery");
        Logger.Error(strGeneralError, ex);
        Errors.Add(strGeneralError);
      }
    }
    /// <summary>
    /// Outputs of ExecuteQuery: bytes for JSON and AMF feature queries, and a QueryResult
    /// otherwise.
    /// </summary>
    internal byte[] responseData;
    internal QueryResult result;
  }
}
