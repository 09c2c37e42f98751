/*
 * Handles a query request against one map layer or standalone table. Raw string parameters arrive
 * one at a time through ProcessQueryParameter; AfterProcessingQueryParameters then checks them,
 * converts them into typed values and records every problem in Errors. Formatters picked by
 * GetFormatter read results lazily through QueryResultAsRecords, QueryResult(fmt),
 * QueryResultAsIDs or QueryCountOnly. Each of those builds the shared QueryFilter once, refreshes
 * its fields and output spatial reference in SetQueryFilterProperties, and calls the map server
 * proxy. Parameters must be processed before any result is read, and CanExecute gates every result
 * on at least one parameter having been seen with no error recorded.
 */
namespace ESRI.ArcGIS.REST.MapServer
{
  using System;
  using System.Collections.Generic;
  using System.Web;
  using ArcGIS = ESRI.ArcGIS.ADF.ArcGISServer;
  using System.Net;
  using System.Globalization;
  using System.Text;


  internal class QueryMapLayerRequestHandler : MapLayerRequestHandler
  {
        /// <summary>
        /// Set by the first parameter of any name, including names passed on to the base class.
        /// While it stays false, CanExecute is false and AfterProcessingQueryParameters returns at
        /// once, so a request with no parameters runs no query and gets no validation errors from
        /// this class.
        /// </summary>
        bool hasParams = false;
        /// <summary>
        /// Holds each parameter exactly as received, or null when it was not sent. The In...String
        /// properties echo these values back, and AfterProcessingQueryParameters converts them into
        /// ProcessedQueryParameters.
        /// </summary>
        private class RawQueryParameters
        {
                public string text;
                public string geometry;
                public string geometryType;
                public string inSR;
                public string spatialRel;
                public string relationParam;
                public string where;
                public string objectIds;
                public string time;
                public string outFields;
                public string returnGeometry;
                public string maxAllowableOffset;
                public string outSR;
                public string returnIdsOnly;
                public string returnCountOnly;
        }
        /// <summary>
        /// Holds the typed values after conversion. When a parameter is absent, or fails to parse
        /// and adds an error, the initializer value below stays in place.
        /// </summary>
        private class ProcessedQueryParameters
        {
                //use defaults if these don't get set
                public string text = "";
                public ArcGIS.SpatialReference inSR = null;
                public ArcGIS.Geometry geometry = null;
                public ArcGIS.esriGeometryType geometryType = ArcGIS.esriGeometryType.esriGeometryPoint;
                /// <summary>
                /// True when geometryType was esriGeometryEnvelope. In that case geometryType keeps
                /// its point default, which is why SetGeometry tests usingBbox before it looks at
                /// geometryType.
                /// </summary>
                public bool usingBbox = false;
                public ArcGIS.esriSpatialRelEnum spatialRel = ArcGIS.esriSpatialRelEnum.esriSpatialRelIntersects;
                public string relationParam = null;
                public string where = "";
                public ArcGIS.FIDSet objectIds = null;
                public ArcGIS.TimeValue time = null;
                public List<string> outFields = new List<string>();
                public bool returnGeometry = true;
                public double maxAllowableOffset = 0.0;
                public ArcGIS.SpatialReference outSR = null;
                public bool returnIdsOnly = false;
                public bool returnCountOnly = false;
        }
        private RawQueryParameters rawParams = new RawQueryParameters();
        private ProcessedQueryParameters processedParams = new ProcessedQueryParameters();
        /// <summary>
        /// Built once by the QueryFilter property and then shared by every result method.
        /// </summary>
        private ArcGIS.QueryFilter queryFilter = null;
        private RecordsResult queryResultAsRecords = null;
        private ArcGIS.QueryResult queryResult = null;
        /// <summary>
        /// A value of -1 means no count has been computed yet; GetCount also returns -1 when it
        /// fails.
        /// </summary>
        private long queryCountOnly = -1L;
        private int[] queryResultAsIds = null;
        /// <summary>
        /// These three indexes are positions in processedParams.outFields, recorded by
        /// AddFieldToReturnFields and SetReturnFields, and they stay -1 until the matching field is
        /// added.
        /// </summary>
        private int displayFieldIndex = -1;
        private int geometryFieldIndex = -1;
        private int idFieldIndex = -1;
        /// <summary>
        /// Counts the distinct fields added to the return list; duplicates are not counted.
        /// </summary>
        private int attributeCount = 0;
        /// <summary>
        /// Backing value for FieldType, filled either from the cache or from the layer's fields.
        /// </summary>
        private ArcGIS.esriFieldType displayFieldType;
        /// <summary>
        /// A working copy of the return fields, cleared and refilled on each
        /// SetQueryFilterProperties call before it is joined into SubFields.
        /// </summary>
        List<String> queryFields = new List<string>();

        /// <summary>
        /// If the service lacks the query capability, an error is recorded here, so CanExecute
        /// stays false even though parameters are still collected.
        /// </summary>
        public QueryMapLayerRequestHandler(HttpContext context, string folder, string mapServiceName, int layerID) : base(context, folder, mapServiceName, layerID)
        {
            if (!MapServiceInfo.SupportsQueryCapability)
            {
                this.Errors.Add(GetString("Rest_QueryLayerNotSupported"));
            }
        }
    
        public override bool CanExecute()
        {
            // Both conditions must hold. An error added at any stage, from the constructor through
            // filter building or a failed server call, blocks the later result properties.
            return hasParams  && Errors.Count <= 0;
        }

        public string Text
        {
            get
            {
                return processedParams.text;
            }
        }

        /// <summary>
        /// These In... properties return the raw request text, which is null when the parameter was
        /// absent. The typed properties return converted values or their defaults.
        /// </summary>
        public string InGeometryString
        {
            get
            {
                return rawParams.geometry;
            }
        }

        public string InRelationParamString
        {
            get
            {
                return rawParams.relationParam;
            }
        }
        
        public string InMaxAllowableOffsetString
        {
            get
            {
                return rawParams.maxAllowableOffset;
            }
        }
        public string InObjectIdsString
        {
            get
            {
                return rawParams.objectIds;
            }
        }

        public ArcGIS.esriGeometryType InGeometryType
        {
            get
            {
                return processedParams.geometryType;
            }
        }

        public ArcGIS.esriSpatialRelEnum SpatialRel
        {
            get
            {
                return processedParams.spatialRel;
            }
        }

        public string InSRString
        {
            get
            {
                return rawParams.inSR;
            }
        }

        public string OutSRString
        {
            get
            {
                return rawParams.outSR;
            }
        }

        public string InReturnFields
        {
            get
            {
                return rawParams.outFields;
            }
        }

        public string Where
        {
            get
            {
                return processedParams.where;
            }
        }

        public List<string> ReturnFields
        {
            get
            {
                return processedParams.outFields;
            }
        }

        public int DisplayFieldIndex
        {
            get
            {
                return displayFieldIndex;
            }
        }

        public int GeometryFieldIndex
        {
            get
            {
                return geometryFieldIndex;
            }
        }

        public int AttributeCount
        {
            get
            {
                return attributeCount;
            }
        }

        public bool ReturnGeometry
        {
            get
            {
                return processedParams.returnGeometry;
            }
        }

        public bool ReturnIdsOnly
        {
            get
            {
                return processedParams.returnIdsOnly;
            }
        }

        public bool ReturnCountOnly
        {
            get
            {
                return processedParams.returnCountOnly;
            }
        }

        public bool UsingBBox
        {
            get
            {
                return processedParams.usingBbox;
            }
        }

        /// <summary>
        /// Returns the type of the layer's display field and caches it under a key built from the
        /// service and layer names, so later requests skip the field lookup. GetQueryFilter reads
        /// it only after checking that DisplayField is not empty.
        /// </summary>
        private ArcGIS.esriFieldType FieldType
        {
            get
            {
                string cacheKey = String.Format("{0}_{1}_displayFieldType",
                    (object)MapServiceName,
                    (object)LayerName);

                if (!this.ReadFromCache<ArcGIS.esriFieldType>(cacheKey, ref displayFieldType))
                {
                    displayFieldType = this.Fields.FieldArray[RestUtils.GetFieldIndex(this.Fields, this.DisplayField)].Type;
                    this.AddToCache<ArcGIS.esriFieldType>(cacheKey, displayFieldType);
                }

                return displayFieldType;
            }
        }

        public ArcGIS.TimeValue Time
        {
            get
            {
                return processedParams.time;
            }
        }
        
        public string InTime
        {
            get
            {
                return rawParams.time;
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                // KMZ responses are never cached; every other format uses dynamic caching.
                if (this.Format == "kmz")
                {
                    return ResponseCacheMode.NONE;
                }
                return ResponseCacheMode.DYNAMIC;
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            // An unrecognised format still gets an HTML formatter, but one carrying the
            // invalid-format exception, so the response reports the error instead of query
            // results.
            switch (this.Format)
            {
               case "html":
                    return (ResponseFormatter)new QueryMapLayerHtmlFormatter(this);
                case "json":
                    return (ResponseFormatter)new QueryMapLayerJsonFormatter(this);
                case "kmz":
                    // The layer name becomes part of the KMZ output with spaces and slashes turned
                    // into underscores; for example "Roads/Major Roads" becomes
                    // "Roads_Major_Roads".
                    return (ResponseFormatter)new QueryMapLayerKmzFormatter(this, LayerName.Replace(' ','_').Replace('/','_'));
                case "amf":
                    return (ResponseFormatter)new QueryMapLayerAmfFormatter(this);
                default:
                    return (ResponseFormatter)new QueryMapLayerHtmlFormatter(this)
                                               {
                                                  RestException = RequestHandlerUtils.GetInvalidFormatException() 
                                               };
        
            }
            
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.MapService.QueryMapLayer;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Set before dispatch, so a request with only base-class parameters still counts as
            // having parameters and then meets the filter check in AfterProcessingQueryParameters.
            hasParams = true;
            // Names are matched case-insensitively and values are only stored here, without
            // validation. If a name repeats, the last value wins.
            if (string.Compare(name, "text", true) == 0)
            {
                rawParams.text = value;
            }
            else if (string.Compare(name, "geometry", true) == 0)
            {
                rawParams.geometry = value;
            }
            else if (string.Compare(name, "geometryType", true) == 0)
            {
                rawParams.geometryType = value;
            }
            else if (string.Compare(name, "inSR", true) == 0)
            {
                rawParams.inSR = value;
            }
            else if (string.Compare(name, "outSR", true) == 0)
            {
                rawParams.outSR = value;
            }

            else if (string.Compare(name, "spatialRel", true) == 0)
            {
                rawParams.spatialRel = value;
            }
            else if (string.Compare(name, "relationParam", true) == 0)
            {
                rawParams.relationParam = value;
            }
            else if (string.Compare(name, "maxAllowableOffset", true) == 0)
            {
                rawParams.maxAllowableOffset = value;
            }

            else if (string.Compare(name, "objectIds", true) == 0)
            {
                rawParams.objectIds = value;
            }
            else if (string.Compare(name, "where", true) == 0)
            {
                rawParams.where = value;
            }
            else if (string.Compare(name, "outFields", true) == 0)
            {
                rawParams.outFields = value;
            }
            else if (string.Compare(name, "returnGeometry", true) == 0)
            {
                rawParams.returnGeometry = value;
            }
            else if (string.Compare(name, "returnIdsOnly", true) == 0)
            {
                rawParams.returnIdsOnly = value;

            }
            else if (string.Compare(name, "returnCountOnly", true) == 0)
            {
                rawParams.returnCountOnly = value;
            }
            else if (string.Compare(name, "time", true) == 0)
            {
                rawParams.time = value;
            }
            else
            {
                // Names not handled here, such as the format parameter, go to the base handler.
                base.ProcessQueryParameter(name, value);
            }
        }

        protected override void AfterProcessingQueryParameters()
        {
             if(!hasParams)
                return;
  
             //must have at least one filter
             if (String.IsNullOrEmpty(rawParams.objectIds) &&
                 String.IsNullOrEmpty(rawParams.where) &&
                 String.IsNullOrEmpty(rawParams.time) &&
                 String.IsNullOrEmpty(rawParams.geometry) &&
                 String.IsNullOrEmpty(rawParams.text))
             {
                string error = string.Format(GetString("Rest_ParamNotSpecified"), "where");
                this.Errors.Add(error);
                error = string.Format(GetString("Rest_ParamNotSpecified"), "objectIds");
                this.Errors.Add(error);
                error = string.Format(GetString("Rest_ParamNotSpecified"), "time");
                this.Errors.Add(error);
                error = string.Format(GetString("Rest_ParamNotSpecified"), "geometry");
                this.Errors.Add(error);
                error = string.Format(GetString("Rest_ParamNotSpecified"), "text");
                this.Errors.Add(error);

                this.Errors.ErrorSummary = GetString("Rest_CanNotPerformQuery");
                return;
             }

            //queryLayer parameters
            if (!String.IsNullOrEmpty(rawParams.text))
            {
                processedParams.text = rawParams.text;
            }

            // The input spatial reference must be set before SetGeometry runs below, because
            // SetGeometry reads processedParams.inSR. If it were moved later, the geometry would
            // be built in the map's spatial reference.
            if (!String.IsNullOrEmpty(rawParams.inSR))
            {
                this.SetInSpatialReference(rawParams.inSR);
            }


            if (!String.IsNullOrEmpty(rawParams.outSR))
            {
                SetOutSpatialReference(rawParams.outSR);
            }

            // Must also come before SetGeometry, which chooses the parser from usingBbox and
            // geometryType. Enum.Parse is case-sensitive here, so "esriGeometryPolygon" parses but
            // "esrigeometrypolygon" adds an error and keeps the point default.
            if (!String.IsNullOrEmpty(rawParams.geometryType))
            {
                if (rawParams.geometryType == "esriGeometryEnvelope")
                {
                    processedParams.usingBbox = true;
                }
                else
                {
                    processedParams.usingBbox = false;
                    try
                    {
                        processedParams.geometryType = (ArcGIS.esriGeometryType)Enum.Parse(typeof(ArcGIS.esriGeometryType), rawParams.geometryType);
                    }
                    catch
                    {
                        Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "geometryType"));
                    }
                }
            }

            if (!String.IsNullOrEmpty(rawParams.geometry))
            {
                SetGeometry();
            }

            if (!String.IsNullOrEmpty(rawParams.spatialRel))
            {
                try
                {
                    // A value that does not parse leaves the intersects default and adds an error,
                    // which later blocks the query.
                    processedParams.spatialRel = (ArcGIS.esriSpatialRelEnum)Enum.Parse(typeof(ArcGIS.esriSpatialRelEnum), rawParams.spatialRel);

                }
                catch
                {
                    Errors.Add(String.Format(GetString("Rest_InvalidParameterValue"), "spatialRel"));
                }
            }

            if (!String.IsNullOrEmpty(rawParams.relationParam))
            {
                processedParams.relationParam = rawParams.relationParam;
            }

            // The number is parsed with the invariant culture, so "0.5" is accepted and "0,5" is
            // not. Whether the value was absent, parsed or failed (failure keeps the 0.0 default),
            // SetMaxAllowableOffset is always called with the resulting value.
            if (!String.IsNullOrEmpty(rawParams.maxAllowableOffset))
            {
                try
                {
                    processedParams.maxAllowableOffset = Double.Parse(rawParams.maxAllowableOffset, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                catch
                {
                    Errors.Add(String.Format(GetString("Rest_InvalidParameterValue"), "maxAllowableOffset"));
                }
            }
            else
            {
                processedParams.maxAllowableOffset = 0.0;
            }
            SetMaxAllowableOffset(processedParams.maxAllowableOffset);

            if (!String.IsNullOrEmpty(rawParams.objectIds))
            {
                // Converts the text into a FIDSet, passing the parameter name and this handler.
                processedParams.objectIds = RequestHandlerUtils.GetFIDSet(
                    "objectIds", rawParams.objectIds, this, true);
            }

            if (!String.IsNullOrEmpty(rawParams.where))
            {
                processedParams.where = rawParams.where;
            }

            if (!String.IsNullOrEmpty(rawParams.returnGeometry))
            {
                // Boolean.TryParse accepts only "true" or "false", in any letter case. On failure
                // it writes false into the field, so a bad value both adds an error and turns
                // geometry off.
                if (!Boolean.TryParse(rawParams.returnGeometry, out processedParams.returnGeometry))
                {
                    Errors.Add(String.Format(GetString("Rest_InvalidParameterValue"), "returnGeometry"));
                }
            }

            if (!String.IsNullOrEmpty(rawParams.returnIdsOnly))
            {
                if (!Boolean.TryParse(rawParams.returnIdsOnly, out processedParams.returnIdsOnly))
                {
                    Errors.Add(String.Format(GetString("Rest_InvalidParameterValue"), "returnIdsOnly"));
                }
            }

            if (!String.IsNullOrEmpty(rawParams.returnCountOnly))
            {
                if (!Boolean.TryParse(rawParams.returnCountOnly, out processedParams.returnCountOnly))
                {
                    Errors.Add(String.Format(GetString("Rest_InvalidParameterValue"), "returnCountOnly"));
                }
                // A count-only request is allowed only with the json or html formats; any other
                // format gets an error with HTTP status 400.
                if (processedParams.returnCountOnly)
                {
                    if (!(this.Format == "json" || this.Format == "html"))
                    {
                        this.Errors.Add(String.Format(GetString("Rest_UnsupportedFormat"), this.Format), (int)System.Net.HttpStatusCode.BadRequest, null);
                    }
                }
            }

            if (!String.IsNullOrEmpty(rawParams.time))
            {
                processedParams.time = RequestHandlerUtils.GetTime("time", rawParams.time, this);
            }
        
            // Runs last because SetReturnFields reads processedParams.returnGeometry, which must
            // already hold its parsed value.
            SetReturnFields();
        }

        /// <summary>
        /// Fills processedParams.outFields from the outFields text, or from defaults when it was
        /// not sent, and records the display, ID and geometry field indexes along the way.
        /// </summary>
        private void SetReturnFields()
        {
            // With no outFields, the display field alone is used when the layer has one, and
            // outFields stays "", which leads to the explicit-list branch below. Without a display
            // field, "*" selects every field.
            if (string.IsNullOrEmpty(rawParams.outFields))
            {
                rawParams.outFields = "";
                if (!string.IsNullOrEmpty(this.DisplayField))
                {
                    AddFieldToReturnFields(this.DisplayField);
                }
                else
                {
                    rawParams.outFields = "*";
                }
            }

            // A "*" anywhere in the list selects all fields; for example "NAME,*" returns every
            // field, not just NAME.
            bool doAll = rawParams.outFields.Contains("*");
            if (doAll)
            {
                foreach (ArcGIS.Field fld in this.Fields.FieldArray)
                {
                    // When geometry is not wanted, the geometry field and the Shape_Length and
                    // Shape_Area fields are left out of the all-fields list; this happens only
                    // when the layer has a geometry field.
                    if (!processedParams.returnGeometry &&
                        this.GeometryField != null &&
                        (string.Compare(fld.Name, this.GeometryField, true) == 0 ||
                        string.Compare(fld.Name, "Shape_Length", true) == 0 ||
                        string.Compare(fld.Name, "Shape_Area", true) == 0))
                    {
                    }
                    else
                    {
                        AddFieldToReturnFields(fld.Name);
                    }
                }
            }
            else
            {
          
                // Spaces are removed before splitting on commas, and names not found among the
                // layer's fields are dropped without an error. For example, "NAME, POP, XYZ"
                // yields NAME and POP when XYZ does not exist.
                string[] flds = rawParams.outFields.Replace(" ", "").Split(new char[] { ','});
                foreach (string s in flds)
                {
                    int fldIndex = RestUtils.GetFieldIndex(this.Fields, s);
                    if (fldIndex >= 0)
                    {
                        AddFieldToReturnFields(s);
                    }
                }

                // The geometry field is appended last, and its index is taken before the add. With
                // NAME and POP already listed, geometryFieldIndex becomes 2.
                if (processedParams.returnGeometry && this.GeometryField != null)
                {
                    this.geometryFieldIndex = processedParams.outFields.Count;
                    AddFieldToReturnFields(this.GeometryField);
                }
              
            }

        }

        /// <summary>
        /// Adds a field to the return list and records its position, which is taken before Add, so
        /// it equals the field's index in the list.
        /// </summary>
        private void AddFieldToReturnFields(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
                return;
            // Duplicates are detected case-insensitively, so "name" after "NAME" is ignored and
            // attributeCount is not increased.
            if (processedParams.outFields.FindIndex(delegate(string x) { return string.Compare(x, fieldName, true) == 0; }) >= 0)
                return;
            
            attributeCount++;
            // Unlike the duplicate check, these comparisons are exact and case-sensitive. A field
            // that is both the ID field and the display field sets only idFieldIndex.
            if (fieldName == this.IdField)
            {
                this.idFieldIndex = processedParams.outFields.Count;
            }

            else if (fieldName == this.DisplayField)
            {
                this.displayFieldIndex = processedParams.outFields.Count;
            }
            
            processedParams.outFields.Add(fieldName);
        }
        
        #region Results
        private ArcGIS.Geometry InGeometry
        {
            get
            {
                return processedParams.geometry;
            }
        }

        internal RecordsResult QueryResultAsRecords
        {
            get
            {
                // Only a non-null result is kept, so a null result from GetRecords leads to
                // another call on the next read.
                if (queryResultAsRecords == null)
                {
                    queryResultAsRecords = GetRecords();
                }
                return queryResultAsRecords;
            }
        }

        internal ArcGIS.QueryResult QueryResult(string fmt)
        {
          // Returns null without querying when CanExecute fails.
          if (!CanExecute()) return null;
          if (queryResult == null)
          {
            // Only "json", "kmz" and "amf" produce a result; any other value leaves queryResult
            // null. Once set, the cached result is returned for any later fmt argument.
            switch (fmt) 
            {
              case "json":
                queryResult = GetJson();
                break;
              case "kmz":
                queryResult = GetKML();
                break;
              case "amf":
                queryResult = GetAMF();
                break;
            }
          }
          return queryResult;
        }

        internal int[] QueryResultAsIDs
        {
            get
            {
                // Returns null without querying when CanExecute fails.
                if (!CanExecute()) return null;
                if (queryResultAsIds == null)
                {
                    queryResultAsIds = GetIds();
                }
                return queryResultAsIds;
            }
        }

        internal long QueryCountOnly
        {
            get
            {
                // Returns -1 without querying when CanExecute fails. After a failed count, the
                // added error makes later reads return -1 here without calling GetCount again.
                if (!CanExecute()) return -1;
                if (queryCountOnly < 0)
                {
                    queryCountOnly = GetCount();
                }
                return queryCountOnly;
            }
        }

        ///<summary>
        ///  Get or creates a query filter used to query a map.
        ///</summary>
        private ArcGIS.QueryFilter QueryFilter
        {   
            get
            {
                if (queryFilter == null)
                {
                    // GetQueryFilter returns null when no filter applies, for example when only
                    // time was given for a layer without time support, or the geometry failed to
                    // parse. In that case it is built again on the next read.
                    queryFilter = GetQueryFilter();
                }
                return queryFilter;
            }
        }

        ///<summary>
        /// Performs a query and returns the records.
        ///</summary>
        private RecordsResult GetRecords()
        {
            RecordsResult results = null;
            // A null filter is reported as a failed query. The Errors.Count check in the next
            // branch also catches errors added while the filter was being built, such as a missing
            // relationParam.
            if (this.QueryFilter == null)
            {
                String error = GetString("Rest_UnableToPerformQuery");
                Errors.Add(error);
            }

            else if (this.QueryFilter != null && Errors.Count == 0)
            {
                // Refreshes SubFields, FIDSet and the output spatial reference on the shared
                // filter before each server call.
                SetQueryFilterProperties();
                try
                {
                    using (ArcGIS.MapServerProxy proxy = GetProxy())
                    {
                        // Picks the description of either the layer or the standalone table with
                        // this ID, so the same call serves both.
                        ArcGIS.MapTableDescription mapTableDescription = MapLayerRequestHandler.GetMapTableDescription(LayerID, IsStandAloneTable, LayerDescriptions, StandaloneTableDescriptions);
                        ArcGIS.QueryResult result = proxy.QueryData(this.MapName, mapTableDescription, QueryFilter, new ArcGIS.QueryResultOptions());
        
                        // With default result options, the result object is a RecordSet, which
                        // RecordsResult wraps together with this handler.
                        ArcGIS.RecordSet recordSet = (ArcGIS.RecordSet)result.Object;

                        results = new RecordsResult(recordSet, this);
                    }
                }
                catch (ArcGIS.MatchingETagException mtex)
                {
                    throw mtex;
                }
                catch (Exception ex)
                {
                    String error = GetString("Rest_UnableToPerformQuery");
                    this.Logger.Error(error, ex);
                    Errors.Add(error);
                }
            }
            return results;
        }

        ///<summary>
        /// Performs a query and returns the object ids.
        ///</summary>
        private int[] GetIds()
        {
            int[] ids = null;
            if (this.QueryFilter == null)
            {
                String error = GetString("Rest_UnableToPerformQuery");
                Errors.Add(error);
            }

            else if (this.QueryFilter != null && Errors.Count == 0)
            {
                // Same filter preparation as GetRecords; the server returns only the object IDs
                // that match.
                SetQueryFilterProperties();
                try
                {
                    using (ArcGIS.MapServerProxy proxy = GetProxy())
                    {
                        ArcGIS.MapTableDescription mapTableDescription = MapLayerRequestHandler.GetMapTableDescription(LayerID, IsStandAloneTable, LayerDescriptions, StandaloneTableDescriptions);
                        ids = proxy.QueryRowIDs(this.MapName, mapTableDescription, QueryFilter);
                    }
                }
                catch (ArcGIS.MatchingETagException mex)
                {
                    throw mex;
                }
                catch (Exception ex)
                {
                    String error = GetString("Rest_UnableToPerformQuery");
                    this.Logger.Error(error, ex);
                    Errors.Add(error);
                }
            }
            return ids;
        }

        ///<summary>
        /// Performs a query and returns only the number features that match.
        ///</summary>
        private Int64 GetCount()
        {
            Int64 count = -1;
            if (this.QueryFilter == null)
            {
                String error = GetString("Rest_UnableToPerformQuery");
                Errors.Add(error);
            }

            else if (this.QueryFilter != null && Errors.Count == 0)
            {
                SetQueryFilterProperties();
                try
                {
                    using (ArcGIS.MapServerProxy proxy = GetProxy())
                    {
                        ArcGIS.MapTableDescription mapTableDescription = MapLayerRequestHandler.GetMapTableDescription(LayerID, IsStandAloneTable, LayerDescriptions, StandaloneTableDescriptions);
                        // The server returns only the number of matching rows. The catch below
                        // resets count to -1 so callers can tell failure apart from a count of
                        // zero.
                        count = proxy.QueryRowCount(this.MapName, mapTableDescription, QueryFilter);
                    }
                }
                catch (ArcGIS.MatchingETagException mex)
                {
                    throw mex;
                }
                catch (Exception ex)
                {
                    String error = GetString("Rest_UnableToPerformQuery");
                    this.Logger.Error(error, ex);
                    Errors.Add(error);
                    count = -1;
                }
            }
            return count;
        }

        private ArcGIS.QueryResult GetKML()
        {
            ArcGIS.QueryResult result = null;
            // KML needs a layer description, so a standalone table is reported as a failed query,
            // just like a missing filter.
            if (this.QueryFilter == null || IsStandAloneTable)
            {
                String error = GetString("Rest_UnableToPerformQuery");
                Errors.Add(error);
            }
            else if (Errors.Count == 0)
            {
                SetQueryFilterProperties();
                try
                {
                    using (ArcGIS.MapServerProxy proxy = GetProxy())
                    {
                        ArcGIS.LayerDescription layerDescription = RestUtils.GetLayerDescriptionById(LayerDescriptions, LayerID);

                        ArcGIS.QueryResultOptions options = new ESRI.ArcGIS.ADF.ArcGISServer.QueryResultOptions();
                        // Asks the server for KML as a MIME result instead of a record set.
                        options.Format = ArcGIS.esriQueryResultFormat.esriQueryResultKMLAsMime;
                       
                        result = proxy.QueryData(this.MapName, layerDescription, QueryFilter, options);
                    }
                }
                catch (ArcGIS.MatchingETagException mtex)
                {
                    throw mtex;
                }
                catch (Exception ex)
                {
                    String error = GetString("Rest_UnableToPerformQuery");
                    this.Logger.Error(error, ex);
                }
            }
            return result;
        }

        private ArcGIS.QueryResult GetJson()
        {
            ArcGIS.QueryResult result = null;
            if (this.QueryFilter == null)
            {
                String error = GetString("Rest_UnableToPerformQuery");
                Errors.Add(error);
            }
            else if (Errors.Count == 0)
            {
                SetQueryFilterProperties();
                try
                {
                    using (ArcGIS.MapServerProxy proxy = GetProxy())
                    {
                        ArcGIS.QueryResultOptions options = new ESRI.ArcGIS.ADF.ArcGISServer.QueryResultOptions();
                        // Asks the server for JSON as a MIME result. As in GetKML, other failures
                        // are logged without being added to Errors.
                        options.Format = ArcGIS.esriQueryResultFormat.esriQueryResultJSONAsMime;
                        ArcGIS.MapTableDescription mapTableDescription = MapLayerRequestHandler.GetMapTableDescription(LayerID, IsStandAloneTable, LayerDescriptions, StandaloneTableDescriptions);
                        result = proxy.QueryData(this.MapName, mapTableDescription, QueryFilter, options);
                    }
                }
                catch (ArcGIS.MatchingETagException mtex)
                {
                    throw mtex;
                }
                catch (Exception ex)
                {
                    String error = GetString("Rest_UnableToPerformQuery");
                    this.Logger.Error(error, ex);
                }
            }
            return result;
        }
        private ArcGIS.QueryResult GetAMF()
        {
            ArcGIS.QueryResult result = null;
            if (this.QueryFilter == null)
            {
                String error = GetString("Rest_UnableToPerformQuery");
                Errors.Add(error);
            }
            else if (Errors.Count == 0)
            {
                SetQueryFilterProperties();
                try
                {
                    using (ArcGIS.MapServerProxy proxy = GetProxy())
                    {
                        ArcGIS.QueryResultOptions options = new ESRI.ArcGIS.ADF.ArcGISServer.QueryResultOptions();
                        // Asks the server for AMF as a MIME result. As in GetKML, other failures
                        // are logged without being added to Errors.
                        options.Format = ArcGIS.esriQueryResultFormat.esriQueryResultAMFAsMime;
                        ArcGIS.MapTableDescription mapTableDescription = MapLayerRequestHandler.GetMapTableDescription(LayerID, IsStandAloneTable, LayerDescriptions, StandaloneTableDescriptions);
                        result = proxy.QueryData(this.MapName, mapTableDescription, QueryFilter, options);
                    }
                }
                catch (ArcGIS.MatchingETagException mtex)
                {
                    throw mtex;
                }
                catch (Exception ex)
                {
                    String error = GetString("Rest_UnableToPerformQuery");
                    this.Logger.Error(error, ex);
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Brings the shared filter up to date with the processed parameters just before every
        /// server call.
        /// </summary>
        private void SetQueryFilterProperties()
        {
            queryFields.Clear();
            queryFields.AddRange(processedParams.outFields);

            if (processedParams.objectIds != null)
            {
                QueryFilter.FIDSet = processedParams.objectIds;
            }

            // An output spatial reference is set only when geometry is returned and the layer has
            // a geometry field. The requested outSR is used unless it is an unknown coordinate
            // system; in that case, or when no outSR was given, the map's spatial reference is
            // used.
            if (ReturnGeometry && this.GeometryField != null)
            {
                QueryFilter.SpatialReferenceFieldName = this.GeometryField;
                if (processedParams.outSR != null)
                {
                    QueryFilter.OutputSpatialReference = processedParams.outSR;
                    if (QueryFilter.OutputSpatialReference is ADF.ArcGISServer.UnknownCoordinateSystem)
                    { 
                        queryFilter.OutputSpatialReference = MapInfo.SpatialReference;
                    }
                        
                }
                else
                {
                    QueryFilter.OutputSpatialReference = this.MapInfo.SpatialReference;
                }
            }

            // Joins the return fields with commas and no spaces; for example NAME, POP and Shape
            // become "NAME,POP,Shape".
            StringBuilder fields = new StringBuilder();
            for (int i = 0; i < queryFields.Count; i++)
            {
                if (i > 0) fields.Append(",");
                fields.Append(queryFields[i]);
            }


            QueryFilter.SubFields = fields.ToString();
        }

        /// <summary>
        /// Builds the filter from the processed parameters in stages. A time filter comes first
        /// when the layer supports time, then a spatial filter for a geometry, then object IDs, and
        /// finally a where clause or a text search. Returns null when none of these apply.
        /// </summary>
        private ArcGIS.QueryFilter GetQueryFilter()
        {
            ArcGIS.QueryFilter qFilter = null;

            if (this.SupportsTime)
            {
                ArcGIS.TimeQueryFilter timeQ = new ArcGIS.TimeQueryFilter();
                qFilter = timeQ;

                ArcGIS.TimeReference tr = new ArcGIS.TimeReference();
                // Times in query results are reported in UTC.
                tr.TimeZoneNameID = "Etc/UTC";
                timeQ.OutputTimeReference = tr;

                if (processedParams.time != null)
                {
                    timeQ.TimeValue = processedParams.time;
                }
            }

            if (InGeometry != null)
            {

                // An existing filter is reused only if it is already a SpatialFilter. Otherwise a
                // new SpatialFilter replaces whatever filter was built so far.
                ArcGIS.SpatialFilter spatialFilter = qFilter as ArcGIS.SpatialFilter;
                if (spatialFilter == null)
                {
                    spatialFilter = new ESRI.ArcGIS.ADF.ArcGISServer.SpatialFilter();
                    qFilter = spatialFilter;
                }

                spatialFilter.FilterGeometry = processedParams.geometry;
                spatialFilter.SearchOrder = ESRI.ArcGIS.ADF.ArcGISServer.esriSearchOrder.esriSearchOrderSpatial;

                spatialFilter.SpatialRel =
                        processedParams.spatialRel;
                // The relation type needs relationParam. A missing value adds an error, which the
                // result methods check before querying.
                if (this.SpatialRel == ArcGIS.esriSpatialRelEnum.esriSpatialRelRelation)
                {
                    if (string.IsNullOrEmpty(processedParams.relationParam))
                    {
                        Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "relationParam"));
                    }
                    else
                    {
                    spatialFilter.SpatialRelDescription = processedParams.relationParam;
                    }
                }
                else
                {
                    spatialFilter.SpatialRelDescription = "";
                }
                // Clears the where clause; a where or text value is applied to the same filter
                // further down.
                spatialFilter.GeometryFieldName = "";
                spatialFilter.WhereClause = "";
            }

            if (processedParams.objectIds != null)
            {
                if (qFilter == null)
                {
                    qFilter = new ESRI.ArcGIS.ADF.ArcGISServer.QueryFilter();
                }
                qFilter.FIDSet = processedParams.objectIds;
            }

            // When where is given, it takes precedence and text is ignored.
            if (!string.IsNullOrEmpty(Where))
            {
                if (qFilter == null)
                {
                    qFilter = new ESRI.ArcGIS.ADF.ArcGISServer.QueryFilter();
                }
                qFilter.WhereClause = Where;
            }
            else if (!string.IsNullOrEmpty(Text))
            {
                if (string.IsNullOrEmpty(this.DisplayField))
                    throw new RestException(this.GetString("Rest_NoDisplayField"), null, HttpStatusCode.InternalServerError);
                if (qFilter == null)
                {
                    qFilter = new ESRI.ArcGIS.ADF.ArcGISServer.QueryFilter();
                }
                ArcGIS.esriFieldType fieldType = this.FieldType;
                // For a numeric display field, the text must parse as a number and is matched
                // exactly. It is written in round-trip invariant form, so text "42" gives "POP =
                // 42" when POP is the display field.
                switch (fieldType)
	            {
		            case ADF.ArcGISServer.esriFieldType.esriFieldTypeSmallInteger:
                    case ADF.ArcGISServer.esriFieldType.esriFieldTypeDouble:
                    case ADF.ArcGISServer.esriFieldType.esriFieldTypeInteger:
                    case ADF.ArcGISServer.esriFieldType.esriFieldTypeOID:
                    case ADF.ArcGISServer.esriFieldType.esriFieldTypeSingle:
                        double number;
                        if (Double.TryParse(this.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        {
                            qFilter.WhereClause = String.Format("{0} = {1}", this.DisplayField, number.ToString("R", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "text"));
                        }
                        break;
                    default:
                        // For any other field type, the text is matched as a substring and single
                        // quotes are doubled, so "O'Hare" gives "NAME like '%O''Hare%'".
                        qFilter.WhereClause = String.Format("{0} like '%{1}%'", this.DisplayField, this.Text.Replace("'", "''"));
                        break;
            	}
            }

            return qFilter;
        }

        /// <summary>
        /// Parses the geometry text in the input spatial reference, or in the map's when none was
        /// given or the given one is an unknown coordinate system. The envelope case is checked
        /// first; a geometry type other than point, polyline, polygon or multipoint leaves the
        /// geometry null without an error.
        /// </summary>
        private void SetGeometry()
        {
            if (String.IsNullOrEmpty(rawParams.geometry)) return;
            try
            {
                ESRI.ArcGIS.ADF.ArcGISServer.SpatialReference sr = (processedParams.inSR != null) ? processedParams.inSR : this.MapInfo.SpatialReference;
                if (sr is ESRI.ArcGIS.ADF.ArcGISServer.UnknownCoordinateSystem)
                {
                    sr = MapInfo.SpatialReference;
                }
                if (processedParams.usingBbox)
                {
                    processedParams.geometry = RestUtils.GetBBox(rawParams.geometry, sr);
                }
                else if (processedParams.geometryType == ADF.ArcGISServer.esriGeometryType.esriGeometryPoint)
                {
                    processedParams.geometry = RestUtils.GetPoint(rawParams.geometry, sr);
                }
                else if (processedParams.geometryType == ADF.ArcGISServer.esriGeometryType.esriGeometryPolyline)
                {

                    processedParams.geometry = RestUtils.GetPolyline(rawParams.geometry, sr);
                }
                else if (processedParams.geometryType == ADF.ArcGISServer.esriGeometryType.esriGeometryPolygon)
                {
                    processedParams.geometry = RestUtils.GetPolygon(rawParams.geometry, sr);
                }
                else if (processedParams.geometryType == ADF.ArcGISServer.esriGeometryType.esriGeometryMultipoint)
                {
                    processedParams.geometry = RestUtils.GetMultipoint(rawParams.geometry, sr);
                }
            }
            catch 
            {
                string error = String.Format(GetString("Rest_ParamInvalid"), "geometry");
                Errors.Add(error);
                Errors.ErrorSummary = GetString("Rest_CanNotPerformQuery");

            }
        }

        /// <summary>
        /// An integer value is treated as a WKID, for example "4326"; any other value is parsed as
        /// a JSON spatial reference. If either conversion throws, the catch falls through and the
        /// inSR error is recorded; a successful conversion returns before reaching it.
        /// </summary>
        private void SetInSpatialReference(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    int wkid;
                    if (Int32.TryParse(value, out wkid))
                    {
                        processedParams.inSR = RestUtils.WKIDToSpatialReference(wkid);
                        return;
                    }
                    else
                    {
                        processedParams.inSR = RestUtils.JsonStringToSpatialReference(value);
                        return;
                    }
                }
                catch
                {
                }
                Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "inSR"));
            }
        }

        /// <summary>
        /// Works like SetInSpatialReference but fills outSR. The non-numeric branch parses
        /// OutSRString, which is rawParams.outSR, and that is the same string as value when called
        /// from AfterProcessingQueryParameters.
        /// </summary>
        internal void SetOutSpatialReference(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    int wkid;
                    if (Int32.TryParse(value, out wkid))
                    {
                        processedParams.outSR = RestUtils.WKIDToSpatialReference(wkid);
                        return;
                    }
                    else
                    {
                        processedParams.outSR = RestUtils.JsonStringToSpatialReference(this.OutSRString);
                        return;
                    }

                }
                catch
                {
                }
                Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "outSR"));
            }
        }
    }
}
