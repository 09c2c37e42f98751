/*
 * Runs an identify operation against a map service for one HTTP request. ProcessQueryParameter
 * stores each query parameter in a field. The tolerance, sr, mapExtent, imageDisplay and time
 * parameters are parsed as soon as they are read; geometry, layers, layerdefs and layerTimeOptions
 * are kept as raw strings and parsed later. Reading IdentifyResults runs ExecuteIdentify at most
 * once. That method builds the input geometry, applies the layer selection, time options, map
 * extent, per-layer result options and layer definitions to a MapDescription built on demand, and
 * then calls the proxy. Problems are collected in Errors rather than thrown, and ExecuteIdentify
 * returns null once it finds any.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using System.Globalization;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    /// <summary>
    /// The public string properties return the raw parameter text, so formatters can show it back
    /// to the caller.
    /// </summary>
    class IdentifyMapRequestHandler : MapServerRequestHandler
    {
        /// <summary>
        /// Holds the parsed geometryType unless that type is esriGeometryEnvelope; in that case
        /// usingBbox is set instead and this field is left unchanged.
        /// </summary>
        private esriGeometryType inGeometryType;
        private bool usingBbox;
        private String inGeometryStr;
        private Geometry inGeometry;
        private SpatialReference sr;
        private string inSRString = "";
        private bool returnGeometry = true;
        private MapDescription mapDescription;
        /// <summary>
        /// -1 means no generalization was asked for; ExecuteIdentify compares against this exact
        /// value.
        /// </summary>
        private double maxAllowableOffset = -1;
        private string inMaxAllowableOffsetString = String.Empty;

        /// <summary>
        /// Stays null when layers has no ":ids" part, or when none of the listed ids parse as
        /// integers.
        /// </summary>
        private int[] specifiedLayerIDs;
        private string layersStr;

        private MapServerIdentifyResult[] identifyResults;
        /// <summary>
        /// Nullable so ExecuteIdentify can tell a missing tolerance apart from a tolerance of 0.
        /// </summary>
        private int? tolerance;
        private string toleranceStr;
        private string mapExtentStr;

        private string inLayerDefs;

        private EnvelopeN mapExtent;


        private string imageDisplayStr;
        private ImageDisplay imageDisplay;

        private esriIdentifyOption identifyOption;

        private string inTime;
        private TimeValue time;
        private string inTimeOptions;

        /// <summary>
        /// Set before the identify call is made, so a failed or null result is never retried within
        /// the same request.
        /// </summary>
        private bool haveExecutedIdentify = false;

        public IdentifyMapRequestHandler(HttpContext context, string folder, string mapServiceName)
            : base(context, folder, mapServiceName)
        {
            // An error recorded here makes ExecuteIdentify return null at its first error check.
            if (!this.MapServiceInfo.SupportsQueryCapability)
            {
                this.Errors.Add(GetString("Rest_IdentifyNotSupported"));
            }
        }

        public MapDescription MapDescription
        {
            get
            {
                // Built on first access using the sr and time values at that moment, so a spatial
                // reference set after this point does not reach the description.
                if (mapDescription == null)
                {
                    mapDescription = GetMapDescription();
                }
                return mapDescription;
            }
        }

        public TimeValue Time
        {
            get { return time; }
        }

        public System.String InTime
        {
            get { return inTime; }
        }

        public string InTimeOptions
        {
            get { return inTimeOptions; }
        }

        public System.String SpatialReferenceString
        {
            get { return inSRString; }
        }

        public System.String InLayerDefs
        {
            get { return inLayerDefs; }
        }

        public System.Boolean ReturnGeometry
        {
            get { return returnGeometry; }
        }

        public System.String InMaxAllowableOffsetString
        {
            get
            {
                return inMaxAllowableOffsetString;
            }
        }        

        /// <summary>
        /// Gets the response formatter.
        /// </summary>
        /// <returns>An instance of ResponseFormatter</returns>
        protected override ResponseFormatter GetFormatter()
        {
            // An unrecognized format falls back to the HTML formatter, which carries an
            // invalid-format exception.
            switch (Format)
            {
                case "html":
                    return new IdentifyMapHtmlFormatter(this);
                case "json":
                    return new IdentifyMapJsonFormatter(this);
                default:
                    return new IdentifyMapHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        /// <summary>
        /// Gets the help url of the current Rest API.
        /// </summary>
        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.MapService.Identify;
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                return ResponseCacheMode.DYNAMIC;
            }
        }

        /// <summary>
        /// Reads the query parameters from HttpRequest
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            // "layers" is matched case-sensitively; every other parameter name here is matched
            // ignoring case.
            if (string.Compare(name, "layers") == 0)
            {
                layersStr = value;
            }
            else if (string.Compare(name, "geometry", true) == 0)
            {
                inGeometryStr = value;
            }
            else if (string.Compare(name, "geometryType", true) == 0)
            {
                // An empty value leaves both usingBbox and inGeometryType as they were.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                if (value == "esriGeometryEnvelope")
                {
                    usingBbox = true;
                }
                else
                {
                    usingBbox = false;
                    try
                    {
                        // Enum.Parse is case-sensitive, so the value has to match a member name
                        // exactly, for example "esriGeometryPoint".
                        inGeometryType = (esriGeometryType)Enum.Parse(typeof(esriGeometryType), value);
                    }
                    catch
                    {
                        Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "geometryType"));
                    }
                }
            }
            else if (string.Compare(name, "returnGeometry", true) == 0)
            {
                // When parsing fails, TryParse sets returnGeometry to false, and the error added
                // here stops the identify.
                if (!Boolean.TryParse(value, out returnGeometry))
                {
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "returnGeometry"));
                    return;
                }
            }
            else if (string.Compare(name, "maxAllowableOffset", true) == 0)
            {
                inMaxAllowableOffsetString = value;
                if (!String.IsNullOrEmpty(value))
                {
                    // Parsed with the invariant culture, so "2.5" is accepted and "2,5" is
                    // rejected. An empty value leaves the previous offset in place.
                    if (!double.TryParse(inMaxAllowableOffsetString, NumberStyles.Float, CultureInfo.InvariantCulture, out maxAllowableOffset))
                        Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "maxAllowableOffset"));
                }
            } 
            else if (string.Compare(name, "tolerance", true) == 0)
            {
                toleranceStr = value;
                // An empty tolerance value adds a not-specified error right away.
                SetTolerance();
            }
            else if (string.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (string.Compare(name, "mapExtent", true) == 0)
            {
                mapExtentStr = value;
                SetMapExtent();
            }
            else if (string.Compare(name, "imageDisplay", true) == 0)
            {
                imageDisplayStr = value;
                SetImageDisplay();
            }
            else if (string.Compare(name, "time", true) == 0)
            {
                inTime = value;
                time = RequestHandlerUtils.GetTime("time", value, this);
            }
            else if (string.Compare(name, "layerTimeOptions", true) == 0)
            {
                // Parsed later by SetTimeOptions, because that needs the layer descriptions.
                inTimeOptions = value;
            }
            else if (string.Compare(name, "layerdefs", true) == 0)
            {
                // Parsed later by SetLayerDefs, inside ExecuteIdentify.
                inLayerDefs = value;
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        public System.Boolean UsingBBox
        {
            get { return usingBbox; }
        }

        public System.String LayersStr
        {
            get { return layersStr; }
        }

        public System.String ToleranceStr
        {
            get { return toleranceStr; }
        }

        public System.String MapExtentStr
        {
            get { return mapExtentStr; }
        }

        public System.String ImageDisplayStr
        {
            get { return imageDisplayStr; }
        }

        public esriGeometryType InGeometryType
        {
            get { return inGeometryType; }
        }

        public System.String InGeometryString
        {
            get { return inGeometryStr; }
        }

        internal MapServerIdentifyResult[] IdentifyResults
        {
            get
            {
                if (!haveExecutedIdentify)
                {
                    // The flag is set first, so if ExecuteIdentify throws, later reads return null
                    // instead of running it again.
                    haveExecutedIdentify = true;
                    identifyResults = ExecuteIdentify();
                }
                return identifyResults;
            }
        }

        private MapServerIdentifyResult[] ExecuteIdentify()
        {
            // Runs before SetSpecifiedLayers because it can reset an unknown coordinate system sr
            // to null before MapDescription's first access copies sr into the description.
            SetInGeometry();
            // The layers touch the map description, so they are set once every parameter (sr) is read.
            SetSpecifiedLayers();
            // The errors checked here include those from parameter parsing, the constructor,
            // geometry building and layer selection.
            if (Errors.Count > 0)
            {
                return null;
            }

            // SetTimeOptions runs outside the try below, so a malformed layerTimeOptions value is
            // not turned into the generic identify error.
            SetTimeOptions();
            if (this.Time != null)
            {
                this.MapDescription.TimeValue = this.Time;
            }

            MapServerIdentifyResult[] results = null;
            try
            {
                // The tolerance is null only if no tolerance parameter was sent at all; an empty
                // or invalid value has already added its own error.
                if (!tolerance.HasValue)
                {
                    this.Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "tolerance"));
                    return null;
                }
                if (mapExtent == null)
                {
                    this.Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "mapExtent"));
                    return null;
                }
                if (imageDisplay == null)
                {
                    this.Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "imageDisplay"));
                    return null;
                }
                // The extent takes the request's sr only when it carries no spatial reference of
                // its own, as in the comma-separated form.
                if (sr != null && mapExtent.SpatialReference == null)
                {
                    mapExtent.SpatialReference = sr;
                }
                // Each required value is checked before this point, so the extent is only assigned
                // to the description once all three are present.
                this.MapDescription.MapArea.Extent = mapExtent;

                foreach (LayerDescription ld in this.MapDescription.LayerDescriptions)
                {
                    // The option objects are created when missing so the settings below always
                    // have somewhere to go.
                    if (ld.LayerResultOptions == null)
                    {
                        ld.LayerResultOptions = new LayerResultOptions();
                    }
                    if (ld.LayerResultOptions.GeometryResultOptions == null)
                    {
                        ld.LayerResultOptions.GeometryResultOptions = new GeometryResultOptions();
                    }
                    // A value parsed from the request as exactly -1 also counts as no
                    // generalization.
                    if (maxAllowableOffset != -1)
                    {
                        ld.LayerResultOptions.GeometryResultOptions.GeneralizeGeometries = true;
                        ld.LayerResultOptions.GeometryResultOptions.MaximumAllowableOffset = maxAllowableOffset;
                    }
                    // Densify is always on, and field names are never returned, whatever the
                    // request says.
                    ld.LayerResultOptions.GeometryResultOptions.DensifyGeometries = true;
                    ld.LayerResultOptions.IncludeGeometry = returnGeometry;
                    ld.LayerResultOptions.ReturnFieldNamesInResults = false;
                }
                // Runs after the per-layer loop; it changes only DefinitionExpression on matching
                // layers.
                SetLayerDefs();
                using (MapServerProxy proxy = GetProxy())
                {
                    // specifiedLayerIDs may be null, and identifyOption keeps its default when the
                    // layers parameter named no recognized option.
                    results = proxy.Identify(this.MapDescription, imageDisplay, this.InGeometry, tolerance.Value, identifyOption, specifiedLayerIDs);
                }
            }
            catch (MatchingETagException eTag)
            {
                // ETag matches are passed on to the caller; every other exception becomes the
                // generic identify error and is logged below, and the method then returns null.
                throw eTag;
            }
            catch (Exception e)
            {
                this.Errors.Add(GetString("Rest_IdentifyError"));
                this.Logger.WriteLogMessage(e.StackTrace);
            }
            return results;
        }

        private void SetTimeOptions()
        {
            // The expected shape is a JSON object keyed by layer id, for example
            // {"0":{"useTime":true,"timeOffset":2,"timeOffsetUnits":"esriTimeUnitsYears"}}.
            if (string.IsNullOrEmpty(inTimeOptions))
            {
                return;
            }
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            Dictionary<string, object> timeOptionsDict = jsonSerializer.DeserializeObject(inTimeOptions) as Dictionary<string, object>;
            LayerDescription[] layerDescriptions = MapDescription.LayerDescriptions;
            foreach (string tmpId in timeOptionsDict.Keys)
            {
                // Int32.Parse throws when a key is not an integer string.
                int layerId = Int32.Parse(tmpId);
                LayerDescription ld = RestUtils.GetLayerDescriptionById(layerDescriptions, layerId);
                // Ids that do not match any layer description are skipped without an error.
                if (ld != null)
                {
                    object timeOptions = null;
                    timeOptionsDict.TryGetValue(tmpId, out timeOptions);
                    if (timeOptions != null)
                    {
                        Dictionary<string, object> tmpObj = timeOptions as Dictionary<string, object>;
                        object tmp = null;
                        if (tmpObj.TryGetValue("useTime", out tmp))
                        {
                            ld.UseTime = (Boolean)tmp;
                            // Each value is paired with its Specified flag, which marks the value
                            // as present.
                            ld.UseTimeSpecified = true;
                        }
                        tmp = null;
                        if (tmpObj.TryGetValue("timeDataCumulative", out tmp))
                        {
                            ld.TimeDataCumulative = (Boolean)tmp;
                            ld.TimeDataCumulativeSpecified = true;
                        }
                        tmp = null;
                        if (tmpObj.TryGetValue("timeOffset", out tmp))
                        {
                            ld.TimeOffset = Convert.ToDouble(tmp, CultureInfo.InvariantCulture);
                            ld.TimeOffsetSpecified = true;
                        }
                        tmp = null;
                        if (tmpObj.TryGetValue("timeOffsetUnits", out tmp))
                        {
                            // The unit must be an exact esriTimeUnits member name.
                            ld.TimeOffsetUnits = (esriTimeUnits)Enum.Parse(typeof(esriTimeUnits), (string)tmp);
                            ld.TimeOffsetUnitsSpecified = true;
                        }
                    }
                }
            }
        }

        private Geometry InGeometry
        {
            get { return inGeometry; }
        }

        /// <summary>
        /// Accepts either a JSON envelope with xmin, xmax, ymin and ymax, or "xmin,ymin,xmax,ymax".
        /// For example, "-120,30,-110,40" gives XMin -120, YMin 30, XMax -110 and YMax 40.
        /// </summary>
        private void SetMapExtent()
        {
            try
            {
                // The envelope is assigned before parsing, so after a failure mapExtent is not
                // null. It is the error added below that stops the identify.
                mapExtent = new EnvelopeN();
                if (mapExtentStr.StartsWith("{"))
                {
                    JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                    IDictionary<string, object> mapExtentDict = jsonSerializer.DeserializeObject(mapExtentStr) as IDictionary<string, object>;
                    mapExtent.XMin = Convert.ToDouble(mapExtentDict["xmin"], CultureInfo.InvariantCulture);
                    mapExtent.XMax = Convert.ToDouble(mapExtentDict["xmax"], CultureInfo.InvariantCulture);
                    mapExtent.YMin = Convert.ToDouble(mapExtentDict["ymin"], CultureInfo.InvariantCulture);
                    mapExtent.YMax = Convert.ToDouble(mapExtentDict["ymax"], CultureInfo.InvariantCulture);
                    if (mapExtentDict.ContainsKey("spatialReference"))
                    {
                        mapExtent.SpatialReference = RestUtils.GetJsonSpatialReference(mapExtentDict["spatialReference"]);
                    }
                }
                else
                {
                    string[] mapExtentArray = mapExtentStr.Split(',');
                    mapExtent.XMin = Double.Parse(mapExtentArray[0], CultureInfo.InvariantCulture);
                    mapExtent.YMin = Double.Parse(mapExtentArray[1], CultureInfo.InvariantCulture);
                    mapExtent.XMax = Double.Parse(mapExtentArray[2], CultureInfo.InvariantCulture);
                    mapExtent.YMax = Double.Parse(mapExtentArray[3], CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                // This covers a missing key, fewer than four parts and any unparsable number.
                Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "mapExtent"));
            }
        }

        /// <summary>
        /// Expects "width,height,dpi", for example "400,300,96". Parsing uses the current culture,
        /// and a failure still leaves a partly filled imageDisplay.
        /// </summary>
        private void SetImageDisplay()
        {
            try
            {
                string[] imageDisplayArray = imageDisplayStr.Split(',');
                imageDisplay = new ImageDisplay();
                imageDisplay.ImageWidth = int.Parse(imageDisplayArray[0]);
                imageDisplay.ImageHeight = int.Parse(imageDisplayArray[1]);
                imageDisplay.ImageDPI = int.Parse(imageDisplayArray[2]);
            }
            catch
            {
                Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "imageDisplay"));
            }
        }

        private void SetInGeometry()
        {
            // A missing geometry adds a not-specified error and builds nothing.
            if (string.IsNullOrEmpty(inGeometryStr))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "geometry"));
                return;
            }
            try
            {
                // An unknown coordinate system is treated as no spatial reference for the
                // geometry, the extent and the map description.
                if (sr is UnknownCoordinateSystem)
                {
                    sr = null;
                }
                if (usingBbox)
                {
                    inGeometry = GetBBox(sr);
                }
                else if (inGeometryType == esriGeometryType.esriGeometryPoint)
                {
                    inGeometry = GetPoint(sr);
                }
                else if (inGeometryType == esriGeometryType.esriGeometryPolyline)
                {
                    inGeometry = GetPolyline(sr);
                }
                else if (inGeometryType == esriGeometryType.esriGeometryPolygon)
                {
                    inGeometry = GetPolygon(sr);
                }
                else if (inGeometryType == esriGeometryType.esriGeometryMultipoint)
                {
                    inGeometry = GetMultipoint(sr);
                }
            }
            catch
            {
                // This covers all failures from the geometry builders below, including a missing x
                // or y key and short comma lists.
                string message = String.Format(GetString("Rest_ParamInvalid"), "geometry");
                Errors.Add(message);
                Errors.ErrorSummary = GetString("Rest_CanNotPerformIdentify");
            }
        }

        /// <summary>
        /// Polylines are accepted only as JSON. RestUtils.GetGeometry turns the dictionary into a
        /// PolylineN using sr.
        /// </summary>
        private Geometry GetPolyline(SpatialReference sr)
        {
            Dictionary<string, object> jsonObj;
            try
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                jsonObj = jsonSerializer.DeserializeObject(inGeometryStr) as Dictionary<string, object>;
            }
            catch (Exception e)
            {
                // The parser's own message is recorded and the exception rethrown, so
                // SetInGeometry adds its invalid-geometry error as well.
                this.Errors.Add(e.Message);
                throw e;
            }
            PolylineN line = RestUtils.GetGeometry(jsonObj, esriGeometryType.esriGeometryPolyline, sr) as PolylineN;
            return line;
        }

        /// <summary>
        /// Uses the same JSON-only path as GetPolyline, with the polygon type.
        /// </summary>
        private Geometry GetPolygon(SpatialReference sr)
        {
            Dictionary<string, object> jsonObj;
            try
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                jsonObj = jsonSerializer.DeserializeObject(inGeometryStr) as Dictionary<string, object>;
            }
            catch (Exception e)
            {
                this.Errors.Add(e.Message);
                throw e;
            }
            PolygonN polygon = RestUtils.GetGeometry(jsonObj, esriGeometryType.esriGeometryPolygon, sr) as PolygonN;
            return polygon;
        }

        /// <summary>
        /// Accepts {"x":...,"y":...} or "x,y"; for example, "-117.2, 34.1" parses to X -117.2 and Y
        /// 34.1 after trimming.
        /// </summary>
        private Geometry GetPoint(SpatialReference sr)
        {
            PointN point = new PointN();
            if (inGeometryStr.StartsWith("{"))
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                IDictionary<string, object> pointDict = jsonSerializer.DeserializeObject(inGeometryStr) as IDictionary<string, object>;
                point.X = Convert.ToDouble(pointDict["x"], CultureInfo.InvariantCulture);
                point.Y = Convert.ToDouble(pointDict["y"], CultureInfo.InvariantCulture);
            }
            else
            {
                string[] pointStr = inGeometryStr.Split(',');
                point.X = Double.Parse(pointStr[0].Trim(), CultureInfo.InvariantCulture);
                point.Y = Double.Parse(pointStr[1].Trim(), CultureInfo.InvariantCulture);
            }
            // The point always takes the sr argument; a spatialReference key in the JSON is not
            // read here.
            point.SpatialReference = sr;
            return point;
        }

        /// <summary>
        /// Multipoints are accepted only as JSON. sr is applied only when the built geometry has no
        /// spatial reference yet.
        /// </summary>
        private Geometry GetMultipoint(SpatialReference sr)
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            Dictionary<string, object> multipointDict = jsonSerializer.DeserializeObject(inGeometryStr) as Dictionary<string, object>;
            MultipointN multipoint = RestUtils.GetGeometry(multipointDict, esriGeometryType.esriGeometryMultipoint, sr) as MultipointN;
            if (multipoint != null && multipoint.SpatialReference == null)
            {
                multipoint.SpatialReference = sr;
            }
            return multipoint;
        }

        /// <summary>
        /// In the JSON form, an embedded spatialReference wins over sr. The "xmin,ymin,xmax,ymax"
        /// form gets no spatial reference.
        /// </summary>
        private Geometry GetBBox(SpatialReference sr)
        {
            EnvelopeN bbox = new EnvelopeN();
            if (inGeometryStr.StartsWith("{"))
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                IDictionary<string, object> envelopeDict = jsonSerializer.DeserializeObject(inGeometryStr) as IDictionary<string, object>;
                bbox.XMin = Convert.ToDouble(envelopeDict["xmin"], CultureInfo.InvariantCulture);
                bbox.XMax = Convert.ToDouble(envelopeDict["xmax"], CultureInfo.InvariantCulture);
                bbox.YMin = Convert.ToDouble(envelopeDict["ymin"], CultureInfo.InvariantCulture);
                bbox.YMax = Convert.ToDouble(envelopeDict["ymax"], CultureInfo.InvariantCulture);
                if (envelopeDict.ContainsKey("spatialReference"))
                {
                    bbox.SpatialReference = RestUtils.GetJsonSpatialReference(envelopeDict["spatialReference"]);
                }
                else if (sr != null)
                {
                    bbox.SpatialReference = sr;
                }
            }
            else
            {
                string[] envStr = inGeometryStr.Split(',');
                bbox.XMin = double.Parse(envStr[0].Trim(), CultureInfo.InvariantCulture);
                bbox.YMin = double.Parse(envStr[1].Trim(), CultureInfo.InvariantCulture);
                bbox.XMax = double.Parse(envStr[2].Trim(), CultureInfo.InvariantCulture);
                bbox.YMax = double.Parse(envStr[3].Trim(), CultureInfo.InvariantCulture);
            }
            return bbox;
        }
        /// <summary>
        /// Reads "option:ids", for example "visible:0,2". That sets the visible option, makes
        /// specifiedLayerIDs [0, 2] and turns on visibility for layers 0 and 2. "top" alone sets
        /// only the option. An unrecognized option leaves identifyOption unchanged.
        /// </summary>
        private void SetSpecifiedLayers()
        {
            if (String.IsNullOrEmpty(layersStr))
            {
                return;
            }
            string[] layerInfo = layersStr.Split(':');
            string option = layerInfo[0];
            if (string.Compare(option, "top", true) == 0)
            {
                identifyOption = esriIdentifyOption.esriIdentifyTop;
            }
            else if (string.Compare(option, "visible", true) == 0)
            {
                identifyOption = esriIdentifyOption.esriIdentifyVisible;
            }
            else if (string.Compare(option, "all", true) == 0)
            {
                identifyOption = esriIdentifyOption.esriIdentifyAll;
            }
            List<int> layerIds = new List<int>();
            if (layerInfo.Length > 1)
            {
                int i;
                foreach (string layerId in layerInfo[1].Split(','))
                {
                    if (int.TryParse(layerId, out i))
                    {
                        layerIds.Add(i);
                    }
                    else
                    {
                        // The ids that do parse are still kept, but this error stops the identify.
                        Errors.Add(GetString("Rest_InvalidLayerIDSpecified"));
                    }
                }
                if (layerIds.Count > 0)
                {
                    specifiedLayerIDs = new int[layerIds.Count];
                    layerIds.CopyTo(specifiedLayerIDs);
                }
            }
            // This may be the first access to MapDescription, which builds the description with
            // the sr in effect now.
            LayerDescription[] layerDescriptions = MapDescription.LayerDescriptions;
            for (int j = 0; j < layerIds.Count; j++)
            {
                int layerIndex = layerIds[j];
                LayerDescription ld = layerDescriptions != null ? RestUtils.GetLayerDescriptionById(layerDescriptions, layerIndex) : null;
                if (ld != null)
                {
                    ld.Visible = true;
                }
                else
                {
                    // Every listed id that is not found among the map's layers adds its own error.
                    Errors.Add(GetString("Rest_InvalidLayerIDSpecified"));
                }
            }
        }

        /// <summary>
        /// Accepts a JSON object such as {"0":"POP &gt; 1000"} or the form "0:POP &gt; 1000;2:TYPE
        /// = 'A'". Entries that lack a value part are skipped silently by the empty catch.
        /// </summary>
        private void SetLayerDefs()
        {
            if (String.IsNullOrEmpty(inLayerDefs))
            {
                return;
            }
            Hashtable table;
            if (inLayerDefs.StartsWith("{"))
            {
                JavaScriptSerializer jsonDeSerializer = new JavaScriptSerializer();
                Dictionary<string, object> inLayerDefsTable = jsonDeSerializer.DeserializeObject(inLayerDefs) as Dictionary<string, object>;
                if (inLayerDefsTable != null)
                {
                    table = new Hashtable(inLayerDefsTable);
                }
                else
                {
                    table = new Hashtable();
                }
            }
            else
            {
                table = new Hashtable();
                string[] filters = inLayerDefs.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string filter in filters)
                {
                    string[] parts = filter.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        table[parts[0]] = parts[1];
                    }
                    catch
                    {
                    }
                }
            }
            if (table.Count > 0)
            {
                LayerDescription[] lyrs = MapDescription.LayerDescriptions;
                foreach (DictionaryEntry de in table)
                {
                    // A key that is not an integer throws here; within ExecuteIdentify's try, this
                    // ends in the generic identify error.
                    LayerDescription lyr = RestUtils.GetLayerDescriptionById(lyrs, Convert.ToInt32(de.Key, CultureInfo.InvariantCulture));
                    if (lyr != null)
                    {
                        string definition = de.Value.ToString() ?? "";
                        definition = definition.Trim();
                        if (!string.IsNullOrEmpty(definition))
                        {
                            definition = "(" + definition + ")";
                            if (string.IsNullOrEmpty(lyr.DefinitionExpression))
                            {
                                lyr.DefinitionExpression = definition;
                            }
                            else
                            {
                                // Combines with an existing expression. For example, existing "A"
                                // and new "B" give "(A) AND (B)".
                                lyr.DefinitionExpression = "(" + lyr.DefinitionExpression + ") AND " + definition;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The value can be a well-known ID such as "4326" or a JSON spatial reference. An empty
        /// value leaves sr unchanged but still records the raw string.
        /// </summary>
        private void SetSpatialReference(string value)
        {
            inSRString = value;
            if (!String.IsNullOrEmpty(value))
            {
                try
                {
                    int wkid;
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
                    Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "sr"));
                }
            }
        }

        /// <summary>
        /// The tolerance must be a non-negative integer. For "-1", the value is stored and then
        /// rejected by the throw, so tolerance has a value but the error blocks the identify.
        /// </summary>
        private void SetTolerance()
        {
            if (String.IsNullOrEmpty(toleranceStr))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "tolerance"));
            }
            else
            {
                try
                {
                    tolerance = Int32.Parse(toleranceStr);
                    if (tolerance < 0)
                    {
                        throw new ArgumentException();
                    }
                }
                catch
                {
                    string message = String.Format(GetString("Rest_ParamInvalid"), "tolerance");
                    Errors.Add(message);
                    Errors.ErrorSummary = GetString("Rest_CanNotPerformIdentify");
                }
            }
        }

        #region private methods
        private MapDescription GetMapDescription()
        {
            // Built from DefaultMapDescription through RestUtils.Copy. The request's sr and time
            // are then applied on top.
            MapDescription description = RestUtils.Copy<MapDescription>(DefaultMapDescription);
            if (sr != null)
            {
                description.SpatialReference = sr;
            }
            if (time != null)
            {
                description.TimeValue = time;
            }
            return description;
        }
        #endregion
    }
}
