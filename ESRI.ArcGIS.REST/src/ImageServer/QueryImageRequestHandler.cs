/*
 * Answers catalog queries against an image service. Query parameters arrive one by one in
 * ProcessQueryParameter and are kept as raw strings. AfterProcessingQueryParameters then validates
 * and converts them into ProcessedQueryParameters and builds imageQueryFilter from them. The
 * result properties send that filter to the server through a fresh proxy on first read and cache
 * the answer, so the filter must be built before any of them is read. Parsing problems go into
 * Errors, and CanExecute refuses execution while any are present.
 */
using System;
using System.Net;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    internal class QueryImageRequestHandler : ImageServerRequestHandler
	{
		#region Members

        /// <summary>
        /// The filter built by SetQueryFilter and sent by each result property; null until
        /// parameters have been processed.
        /// </summary>
        internal QueryFilter imageQueryFilter;
        internal FIDSet resultAsIds;
        internal RecordSet resultsAsRecords;
        internal RecordSetInfo resultInfo;

		#endregion

		#region Constructor

		public QueryImageRequestHandler(HttpContext context, String folder, string imageServiceName)
            : base(context, folder, imageServiceName)
		{
            // The service must list Catalog in its capabilities, checked as a case-sensitive
            // substring. Otherwise the request fails at once with 400 Bad Request instead of a
            // recorded error.
            string capabilities = ImageServiceRestInfo.Capabilities;
            if (String.IsNullOrEmpty(capabilities) || !capabilities.Contains("Catalog"))
			{
                throw new RestException("Image Service does not support catalog capability", new Exception(), HttpStatusCode.BadRequest);
			}

		}

		#endregion

		#region Overriden Methods

		public override bool CanExecute()
		{
			return (Errors.Count <= 0);
		}

		#endregion

        #region Properties

        internal QueryFilter ImageQueryFilter
        {
            get { return null;}
        }

        protected override ResponseFormatter GetFormatter()
		{
			switch (Format)
			{
                case "html":
                    return new QueryImageHtmlFormatter(this);
				case "json":
                    return new QueryImageJsonFormatter(this);
				case "pjson":
                    return new QueryImageJsonFormatter(this);
			}

			return new QueryImageHtmlFormatter(this){RestException=RequestHandlerUtils.GetInvalidFormatException()};
		}

        public override string HelpPage
		{
            get { return RestConfig.Help.ImageService.QueryImage; }
		}

		public override ResponseCacheMode ResponseCacheMode
		{
			get { return ResponseCacheMode.DYNAMIC; }
		}

        #endregion
		#region Private/Internal Methods
        #region Query Filter Parameters

        #region Raw and Processed parameters
        /// <summary>
        /// Holds each supported parameter exactly as received; a field is null when that parameter
        /// was not sent.
        /// </summary>
        internal class RawQueryParameters
        {
            public string objectIds;
            public string where;
            public string time;
            public string geometry;
            public string geometryType;
            public string inSR;
            public string spatialRel;
            public string outFields;
            public string returnGeometry;
            public string outSR;
            public string returnIdsOnly;
            public string returnCountOnly;
        }

        /// <summary>
        /// Converted parameter values. usingBbox and returnGeometry default to true, so without a
        /// geometryType the geometry is read as an envelope, and geometry is returned unless the
        /// request says otherwise.
        /// </summary>
        internal class ProcessedQueryParameters
        {
            public Int32[] objectIds;
            public string where;
            public TimeValue time;
            public Geometry geometry;
            public esriGeometryType geometryType;
            public bool usingBbox = true;
            public SpatialReference inSR;
            public esriSpatialRelEnum spatialRel;
            public string outFields;     
            public bool returnGeometry = true;
            public SpatialReference outSR;
            public bool returnIdsOnly;
            public bool returnCountOnly;
 
        }

        public RawQueryParameters RawParams { get { return rawParams; } }
        public ProcessedQueryParameters ProcessedParams { get { return processedParams; } }
        public bool HasParams { get { return hasParams; } }

        #endregion

        RawQueryParameters rawParams = new RawQueryParameters();
        ProcessedQueryParameters processedParams = new ProcessedQueryParameters();
        bool hasParams;

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Set for any parameter, including ones passed on to the base class, so a request with
            // any query string at all goes through validation.
            hasParams = true;

            if (string.Compare(name, "objectIds", true) == 0)
                rawParams.objectIds = value;
            else if (string.Compare(name, "where", true) == 0)
                rawParams.where = value;
            else if (string.Compare(name, "time", true) == 0)
                rawParams.time = value;
            else if (string.Compare(name, "geometry", true) == 0)
                rawParams.geometry = value;
            else if (string.Compare(name, "geometryType", true) == 0)
                rawParams.geometryType = value;
            else if (string.Compare(name, "inSR", true) == 0)
                rawParams.inSR = value;
            else if (string.Compare(name, "spatialRel", true) == 0)
                rawParams.spatialRel = value;
            else if (string.Compare(name, "outSR", true) == 0)
                rawParams.outSR = value;
            else if (string.Compare(name, "returnGeometry", true) == 0)
                rawParams.returnGeometry = value;
            else if (string.Compare(name, "outFields", true) == 0)
                rawParams.outFields = value;
            else if (string.Compare(name, "returnIdsOnly", true) == 0)
                rawParams.returnIdsOnly = value;
            else if (string.Compare(name, "returnCountOnly", true) == 0)
                rawParams.returnCountOnly = value;
            else
                base.ProcessQueryParameter(name,value);
        }

        protected override void AfterProcessingQueryParameters()
        {
            // With no parameters there is nothing to validate and no filter is built, so
            // imageQueryFilter stays null.
            if (!hasParams)
                return;

            string error;
            // At least one of objectIds, where, time or geometry must be given. Otherwise all four
            // are reported missing under one summary and no filter is built.
            if (string.IsNullOrEmpty(rawParams.objectIds) && string.IsNullOrEmpty(rawParams.where) && string.IsNullOrEmpty(rawParams.time) && string.IsNullOrEmpty(rawParams.geometry))
            {
                error = string.Format(GetString("Rest_ParamNotSpecified"), "where");
                Errors.Add(error);
                error = string.Format(GetString("Rest_ParamNotSpecified"), "objectIds");
                Errors.Add(error);
                error = string.Format(GetString("Rest_ParamNotSpecified"), "time");
                Errors.Add(error);
                error = string.Format(GetString("Rest_ParamNotSpecified"), "geometry");
                Errors.Add(error);
                Errors.ErrorSummary = GetString("Rest_CanNotPerformQuery");
                return;
            }

            if (!string.IsNullOrEmpty(rawParams.objectIds))
                processedParams.objectIds = GetIntegerIds(rawParams.objectIds);

            if (!string.IsNullOrEmpty(rawParams.where))
                processedParams.where = rawParams.where;

            if (!string.IsNullOrEmpty(rawParams.time))
                processedParams.time = RequestHandlerUtils.GetTime("time", rawParams.time, this);

            // geometryType and inSR are converted here because SetInGeometry, called near the end,
            // reads usingBbox, geometryType and inSR.
            if (!string.IsNullOrEmpty(rawParams.geometryType))
                processedParams.geometryType = RequestHandlerUtils.GetGeometryType("geometryType", rawParams.geometryType, this, out processedParams.usingBbox);

            if (!string.IsNullOrEmpty(rawParams.inSR))
                processedParams.inSR = RequestHandlerUtils.GetSpatialReference("inSR", rawParams.inSR,this,false);

            if (!string.IsNullOrEmpty(rawParams.spatialRel))
                processedParams.spatialRel = RequestHandlerUtils.GetSpatialRelation("spatialRel", rawParams.spatialRel,this);

            if (!string.IsNullOrEmpty(rawParams.outSR))
                processedParams.outSR = RequestHandlerUtils.GetSpatialReference("outSR", rawParams.outSR, this, false);

            if(!string.IsNullOrEmpty(rawParams.returnGeometry))
                processedParams.returnGeometry = RequestHandlerUtils.GetBooleanValue("returnGeometry", rawParams.returnGeometry, this).Value;

			// By default the output fields are just the object ID field, but returned geometry
			// needs the geometry field. With no outFields and returnGeometry true, the list
			// becomes only the geometry field. With outFields Name and a geometry field Shape not
			// already listed, it becomes Name,Shape. With returnGeometry false and no outFields,
			// it stays the object ID field name.
			string fields = string.IsNullOrEmpty(rawParams.outFields) ? ImageServiceRestInfo.ObjectIDFieldName : rawParams.outFields;
            string geomFieldName = ImageServiceRestInfo.GeometryFieldName;
			
			if (processedParams.returnGeometry)
			{
                if (string.IsNullOrEmpty(rawParams.outFields))
					fields = geomFieldName;
                else if (!RequestHandlerUtils.HasGeometryField(fields, geomFieldName))
					fields = fields + "," + geomFieldName;
			}
			processedParams.outFields = fields;
                
            if (!string.IsNullOrEmpty(rawParams.returnIdsOnly))
                processedParams.returnIdsOnly = RequestHandlerUtils.GetBooleanValue("returnIdsOnly", rawParams.returnIdsOnly, this).Value;

            if (!string.IsNullOrEmpty(rawParams.returnCountOnly))
                processedParams.returnCountOnly = RequestHandlerUtils.GetBooleanValue("returnCountOnly", rawParams.returnCountOnly, this).Value;

            if (!string.IsNullOrEmpty(rawParams.geometry))
                SetInGeometry();

            SetQueryFilter();
        }

        /// <summary>
        /// Parses the geometry string using the already converted inSR. It is read as an envelope
        /// while usingBbox is set, and otherwise by geometryType as a point, polyline, polygon or
        /// multipoint. Any other type leaves geometry null. A parse failure records an invalid
        /// geometry error under the query summary.
        /// </summary>
        internal void SetInGeometry()
        {
            if (string.IsNullOrEmpty(rawParams.geometry))
                return;

            try
            {
                SpatialReference sr = processedParams.inSR;

                if (processedParams.usingBbox)
                {
                    processedParams.geometry = RestUtils.GetBBox(rawParams.geometry, sr);
                }
                else
                {
                    if (processedParams.geometryType == esriGeometryType.esriGeometryPoint)
                        processedParams.geometry = RestUtils.GetPoint(rawParams.geometry, sr);
                    else if (processedParams.geometryType == esriGeometryType.esriGeometryPolyline)
                        processedParams.geometry = RestUtils.GetPolyline(rawParams.geometry, sr);
                    else if (processedParams.geometryType == esriGeometryType.esriGeometryPolygon)
                        processedParams.geometry = RestUtils.GetPolygon(rawParams.geometry, sr);
                    else if (processedParams.geometryType == esriGeometryType.esriGeometryMultipoint)
                        processedParams.geometry = RestUtils.GetMultipoint(rawParams.geometry, sr);
                }
            }
            catch
            {
                string error = string.Format(GetString("Rest_ParamInvalid"), "geometry");
                Errors.Add(error);
                Errors.ErrorSummary = GetString("Rest_CanNotPerformQuery");
            }
        }
        
        /// <summary>
        /// Chooses the filter type from what was given. Time and geometry give a TimeQueryFilter
        /// that also carries the spatial settings; time alone gives a TimeQueryFilter; geometry
        /// alone gives a SpatialFilter; neither gives a plain QueryFilter. The SpatialFilter
        /// created when there is no time is dropped if no geometry was parsed.
        /// </summary>
        internal void SetQueryFilter()
        {
            SpatialFilter spatialFilter = null;
            TimeQueryFilter timeFilter = null;
            if (processedParams.time != null)
            {
                timeFilter = new TimeQueryFilter();
                timeFilter.TimeValue = processedParams.time;
                imageQueryFilter = timeFilter;
            }
            else
            {
                spatialFilter = new SpatialFilter();
            }
            
            if (processedParams.geometry != null)
            {
                if (spatialFilter == null)
                {
                    // The TimeQueryFilter is reused as the spatial filter, which the assignment
                    // allows because it derives from SpatialFilter, so time and geometry end up in
                    // one filter.
                    spatialFilter = timeFilter;
                }
                 spatialFilter.SearchOrder = esriSearchOrder.esriSearchOrderSpatial;
                 spatialFilter.FilterGeometry = processedParams.geometry;
                 spatialFilter.SpatialRel = processedParams.spatialRel;
                 imageQueryFilter = spatialFilter;
            }
            
            imageQueryFilter = imageQueryFilter == null ? new QueryFilter() : imageQueryFilter;

            // Object IDs restrict the query through a FIDSet. Asking for IDs only while also
            // supplying IDs records an error.
            if (processedParams.objectIds != null)
            {
                FIDSet fidSet = new FIDSet();
                fidSet.FIDArray = processedParams.objectIds;
                imageQueryFilter.FIDSet = fidSet;

                if (processedParams.returnIdsOnly)
                    Errors.Add(GetString("Rest_ReturnIdsFromIdsError")); 
            }
             // These apply to every filter type; where and outSR stay null when not supplied.
             imageQueryFilter.WhereClause = processedParams.where;
             imageQueryFilter.OutputSpatialReference = processedParams.outSR;
             imageQueryFilter.SpatialReferenceFieldName = ImageServiceRestInfo.GeometryFieldName;
             imageQueryFilter.SubFields = processedParams.outFields;
        }

		/// <summary>
		/// Each result property opens its own proxy, disposes of it after the call and caches the
		/// answer, so repeated reads hit the server once. A null answer is not cached and leads to
		/// another call.
		/// </summary>
		internal ADF.ArcGISServer.RecordSet ResultAsRecords
        {
            get
            {
                if (resultsAsRecords == null)
                {
                    using (ImageServerProxy proxy = GetProxy())
                    {
                        resultsAsRecords = proxy.GetCatalogItems(imageQueryFilter);
                    }
                }
                return resultsAsRecords;
            }
        }

        internal FIDSet ResultAsIds
        {
            get
            {
                if (resultAsIds == null)
                {
                    using (ImageServerProxy proxy = GetProxy())
                    {
                        resultAsIds = proxy.GetCatalogItemIDs(imageQueryFilter);
                    }
                }
                return resultAsIds;
            }
        }

        /// <summary>
        /// Uses -1 as the not-yet-fetched marker, so a real count of 0 is cached like any other
        /// count.
        /// </summary>
        internal long ResultAsCount
        {
            get
            {
                if (resultAsCount < 0)
                {
                    using (ImageServerProxy proxy = GetProxy())
                    {
                        resultAsCount = proxy.GetCatalogItemCount(imageQueryFilter);
                    }
                }
                return resultAsCount;
            }
        }

        internal long resultAsCount = -1;
        #endregion

        #endregion
    }
}
