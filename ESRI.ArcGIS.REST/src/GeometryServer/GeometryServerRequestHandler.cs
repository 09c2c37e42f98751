/*
 * Parses geometry service requests and runs them through a server proxy. The base handler looks up
 * a GeometryServiceInfo for the named service in its constructor and caches it per service name; a
 * failed lookup adds an error that makes CanExecute return false. GetFormatter picks an HTML or
 * JSON formatter from the requested format, and GetProxy builds a fresh proxy wired to the
 * request's ETag state. The two operation handlers take their inputs through
 * ProcessQueryParameter, keeping each as a parsed object plus the raw string the HTML form echoes
 * back, and they compute the answer only when Result or Results is read. Parse and server failures
 * go into the shared Errors list instead of being thrown, except MatchingETagException.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    class GeometryServerRequestHandler : RequestHandler
    {
        private string geometryServiceName;
        /// <summary>
        /// Filled lazily by the GeometryServiceInfo getter, and null while no lookup has succeeded.
        /// </summary>
        private GeometryServiceInfo geometryServiceInfo;       

        /// <summary>
        /// Because the constructor reads GeometryServiceInfo, creating a handler already hits the
        /// cache or the server, and a MatchingETagException from that read escapes the constructor.
        /// </summary>
        public GeometryServerRequestHandler(HttpContext context, String folder, string geometryServiceName)
            :
            base(context, folder)
        {
            this.geometryServiceName = geometryServiceName;
            // Reading the property triggers the cached lookup; a null result records an error so
            // CanExecute refuses the request.
            if (this.GeometryServiceInfo == null)
            {
                string msg = String.Format(
                    GetString("Rest_ServiceNotAvailable"), geometryServiceName, "GeometryServer");
                this.Errors.Add(msg);
            }
        }

        /// <summary>
        /// Looks only at the count, so any error recorded before this call blocks execution,
        /// whether it came from the service lookup or from parameter parsing; errors added later,
        /// while results are computed, do not.
        /// </summary>
        public override bool CanExecute()
        {
            if (this.Errors.Count  > 0)
            {
                return false;
            }
            return true;
        }

        public string GeometryServiceName
        {
            get { return this.geometryServiceName; }
        }

        /// <summary>
        /// Requires an earlier successful lookup, because it reads the field rather than the lazily
        /// filling property.
        /// </summary>
        public string ServiceDescription
        {
            get { return this.geometryServiceInfo.Description; }
        }

        public GeometryServiceInfo GeometryServiceInfo
        {
            get
            {
                // A failed lookup is not stored, so each later read tries the server again.
                if (geometryServiceInfo == null)
                {
                    try
                    {
                        GetServerInfo();
                    }
                    catch (MatchingETagException e)
                    {
                        // ETag matches must reach the caller so it can answer that the content is
                        // unchanged; every other failure becomes null.
                        throw e;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }

                return geometryServiceInfo;
            }
        }      

        /// <summary>
        /// The switch compares the string exactly, so only the lowercase values html and json
        /// choose a formatter directly.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            switch (this.Format)
            {
                case "html":
                    return new GeometryServerHtmlFormatter(this);
                case "json":
                    return new GeometryServerJsonFormatter(this);
                default:
                    // An unknown format still gets an HTML page, carrying the invalid format
                    // error.
                    return new GeometryServerHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }


        public override string HelpPage
        {
            get { return RestConfig.Help.GeometryService.GeometryServer; }
        }

        /// <summary>
        /// Creates a new proxy on every call from the configured server name, this service's name,
        /// the caller's identity and user info; the caller owns it, and the handlers below dispose
        /// it with using.
        /// </summary>
        public GeometryServerProxy GetProxy()
        {           
            GeometryServerProxy proxy = 
                GeometryServerProxy.Create(this.RestConfig.GISServer.ServerName, this.geometryServiceName, this.Identity, GetUserInfo(), null);
            
            // Only proxies that support ETags get the callback and the tag to match; others are
            // returned unchanged.
            IETagSupport etagSupport = proxy as IETagSupport;
            if (etagSupport != null)
            {
                // StoreETag is registered as the callback for ETags the proxy reports, and this
                // request's etagToMatch value is handed over with it.
                etagSupport.SetETagCallBack(new ETagCallBackType(StoreETag));
                etagSupport.SetETagToMatch(this.etagToMatch);
            }

            return proxy;
        }
        
        private void GetServerInfo()
        {
            // The cache key is per service name, so every request for the same service shares one
            // GeometryServiceInfo.
            string key = geometryServiceName + ".GeometrySvcInfokey";
            // A cache hit fills geometryServiceInfo through the ref argument; on a miss a new
            // GeometryServiceInfo is built and the value AddToCache returns is stored. For a
            // service named Utilities the key is Utilities.GeometrySvcInfokey. If building the
            // info throws, nothing is cached and the getter turns the exception into null.
            if (ReadFromCache<GeometryServiceInfo>(key, ref geometryServiceInfo) == false)
            {
                GISServer server = this.RestConfig.GISServer;
                geometryServiceInfo = AddToCache<GeometryServiceInfo>(key,
                    new GeometryServiceInfo(server.ServerName, geometryServiceName, Identity, GetUserInfo()));
            }
        }
    }

    /// <summary>
    /// Handles the convex hull operation by reading sr and geometries and passing both to the
    /// proxy's ConvexHull call.
    /// </summary>
    class ConvexHullGeometryRequestHandler : GeometryServerRequestHandler
    {
        /// <summary>
        /// Stays null until an sr value parses, which keeps Result from calling the server.
        /// </summary>
        private ESRI.ArcGIS.ADF.ArcGISServer.SpatialReference sr;
        private Geometry[] inGeometries;
        /// <summary>
        /// Set by the geometry parser; null when the input does not name one geometry type.
        /// </summary>
        private esriGeometryType? geomType;
        private Geometry result;
        /// <summary>
        /// Both start empty so the form has text to echo when a parameter never arrives.
        /// </summary>
        private string inGeometriesString = "";
        private string inSRString = "";

        public ConvexHullGeometryRequestHandler(
            HttpContext context, string folder, string geometryServiceName)
            : base(context, folder, geometryServiceName)
        {
            this.OperationName = "ConvexHull";
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (this.Format)
            {
                case "html":
                    return new ConvexHullGeometryHtmlFormatter(this);
                case "json":
                    return new ConvexHullGeometryJsonFormatter(this);
                default:
                    return new ConvexHullGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            // Results depend on the request parameters, so the response is marked dynamic rather
            // than cached as static.
            get { return ResponseCacheMode.DYNAMIC; }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.GeometryService.ConvexHull; }
        }

        public string SpatialReferenceString
        {
            get { return this.inSRString; }
        }

        public esriGeometryType? GeometryType
        {
            get { return this.geomType; }
        }

        public string InGeometriesString
        {
            get { return this.inGeometriesString; }
        }

        /// <summary>
        /// Names compare without regard to case, so SR and Sr route the same way; a repeated
        /// parameter runs its setter again, the later value replaces the earlier parsed one, and
        /// each failure adds another error.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            if (String.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (String.Compare(name, "geometries", true) == 0)
            {
                SetInGeometries(value);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        private void SetInGeometries(string value)
        {
            // An empty value records an error and leaves the previous geometries string in place.
            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "geometries"));
                return;
            }
            // The raw text is stored before parsing so invalid JSON is still echoed; if parsing
            // throws, inGeometries keeps whatever it held before, which is null on first use.
            this.inGeometriesString = value;
            try
            {
                // The same call writes geomType through its out argument, which is how the
                // formatter learns the geometry type.
                this.inGeometries = RestUtils.JsonToGeometries2(value, true, out this.geomType);
            }
            catch (Exception)
            {
                Errors.Add(String.Format(GetString("Rest_InvalidParameterValue2"), "geometries"));
            }
        }

        private void SetSpatialReference(string value)
        {
            // The raw string is kept before validation so the form can redisplay even an invalid
            // or empty value.
            this.inSRString = value;
            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "sr"));
                return;
            }
            try
            {
                int wkid;
                // A plain integer is taken as a WKID; anything else must be a JSON spatial
                // reference.
                if (int.TryParse(this.inSRString, out wkid))
                {
                    this.sr = RestUtils.WKIDToSpatialReference(wkid);
                }
                else
                {
                    this.sr = RestUtils.JsonStringToSpatialReference(this.inSRString);
                }
            }
            catch
            {
                Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "sr"));
            }
        }

        /// <summary>
        /// Returns null when an input is missing or invalid or when the server call failed, so
        /// formatters must test for null.
        /// </summary>
        public Geometry Result
        {
            get
            {
                // The hull is computed at most once and only when both inputs parsed; a failed
                // call leaves result null so a later read tries again.
                if (this.result == null && this.inGeometries != null && this.sr != null)
                {
                    try
                    {
                        // The proxy is disposed right after its single call, so each computation
                        // opens and closes its own proxy.
                        using (GeometryServerProxy proxy = GetProxy())
                        {
                            this.result = proxy.ConvexHull(this.sr, this.inGeometries);
                        }
                    }
                    catch (MatchingETagException e)
                    {
                        throw e;
                    }
                    catch (Exception e)
                    {
                        // Server errors are recorded for the formatter instead of thrown.
                        this.Errors.Add(e.Message);
                    }
                }
                return this.result;
            }
        }
    } 

    /// <summary>
    /// Handles the auto-complete operation, which needs sr, polylines and polygons before it calls
    /// the proxy.
    /// </summary>
    class AutoCompleteGeometryRequestHandler : GeometryServerRequestHandler
    {
        private ESRI.ArcGIS.ADF.ArcGISServer.SpatialReference sr;
        /// <summary>
        /// Parsed from the polylines parameter; this array, inPolygons and sr must all be non-null
        /// before Results calls the server.
        /// </summary>
        private PolylineN[] inCompletionLines;
        private PolygonN[] inPolygons;
        private Geometry[] results;
        private string inSRString = "";
        private string inCompletionLinesString = "";
        private string inPolygonsString = "";

        public AutoCompleteGeometryRequestHandler(
            HttpContext context, string folder, string geometryServiceName)
            : base(context, folder, geometryServiceName)
        {
            this.OperationName = "AutoComplete";
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (this.Format)
            {
                case "html":
                    return new AutoCompleteGeometryHtmlFormatter(this);
                case "json":
                    return new AutoCompleteGeometryJsonFormatter(this);
                default:
                    return new AutoCompleteGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get { return ResponseCacheMode.DYNAMIC; }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.GeometryService.AutoComplete; }
        }

        public string SpatialReferenceString
        {
            get { return this.inSRString; }
        }

        public string InCompletionLinesString
        {
            get { return this.inCompletionLinesString; }
        }

        public string InPolygonsString
        {
            get { return this.inPolygonsString; }
        }


        protected override void ProcessQueryParameter(string name, string value)
        {
            if (String.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (String.Compare(name, "polylines", true) == 0)
            {
                SetInCompletionLines(value);
            }
            else if (String.Compare(name, "polygons", true) == 0)
            {
                SetInPolygons(value);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        /// <summary>
        /// Empty input records an error without storing the string, so the form shows the default
        /// empty text.
        /// </summary>
        private void SetInCompletionLines(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "polylines"));
                return;
            }
            this.inCompletionLinesString = value;
            try
            {
                this.inCompletionLines = RestUtils.JsonToPolylines(value);
            }
            catch (Exception)
            {
                Errors.Add(String.Format(GetString("Rest_InvalidParameterValue2"), "polylines"));
            }
        }

        private void SetInPolygons(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "polygons"));
                return;
            }
            this.inPolygonsString = value;
            try
            {
                // Same rules as SetInCompletionLines: the string is stored only when it is
                // non-empty, and a parse failure adds an error while the raw text stays for the
                // form.
                this.inPolygons = RestUtils.JsonToPolygons(value);
            }
            catch (Exception)
            {
                Errors.Add(String.Format(GetString("Rest_InvalidParameterValue2"), "polygons"));
            }
        }

        /// <summary>
        /// Same rule as the convex hull handler: an integer is taken as a WKID, any other text is
        /// read as JSON, and the raw value is kept even when empty.
        /// </summary>
        private void SetSpatialReference(string value)
        {            
            this.inSRString = value;
            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "sr"));
                return;
            }
            try
            {
                int wkid;
                if (int.TryParse(this.inSRString, out wkid))
                {
                    this.sr = RestUtils.WKIDToSpatialReference(wkid);
                }
                else
                {
                    this.sr = RestUtils.JsonStringToSpatialReference(this.inSRString);
                }
            }
            catch
            {
                Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "sr"));
            }
        }

        public Geometry[] Results
        {
            get
            {
                // Unlike ConvexHull the result is not memoized: every read of Results calls the
                // server again while the inputs are valid.
                if (this.inCompletionLines != null && this.inPolygons != null && this.sr != null)
                {

                    try
                    {
                        using (GeometryServerProxy proxy = GetProxy())
                        {
                            // The proxy takes polygons before polylines, the reverse of the query
                            // parameter handling.
                            this.results = proxy.AutoComplete(sr, this.inPolygons, this.inCompletionLines);                            
                        }
                    }
                    catch (MatchingETagException e)
                    {
                        // ETag matches are passed up as in Result and are never recorded as
                        // errors.
                        throw e;
                    }
                    catch (Exception e)
                    {
                        // After a failed call, results still holds the array from any earlier
                        // successful read, so Results can return old output together with a new
                        // error.
                        this.Errors.Add(e.Message);
                    }
                }
                // Null when any input is missing or when no call has succeeded yet.
                return this.results;
            }
        }
    }   
}
