/*
 * Handles REST requests against one named image service: the constructor checks that the service's
 * metadata can be loaded, CanExecute refuses to run while any error is recorded, and GetFormatter
 * picks the writer for the requested output format. Metadata is loaded lazily through
 * ImageServiceRestInfo, which reads or fills a cache entry keyed by the service name, and most
 * properties forward to the ImageServiceInfo it holds. The protected Get* helpers turn raw request
 * strings and JSON into typed values for image operations. They record problems in the shared
 * Errors list rather than throwing, so a parse failure surfaces only through Errors. GetProxy
 * opens a connection to the service with ETag support for conditional responses.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Web;
using System.Globalization;
using System.Text;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    /// <summary>
    /// Request handler for a single image service, built per request from the HTTP context, the
    /// folder and the service name.
    /// </summary>
    class ImageServerRequestHandler : RequestHandler
    {
        /// <summary>
        /// Name of the image service; it is used both to look up the service and to build the cache
        /// key for its metadata.
        /// </summary>
        private string serviceName;
        /// <summary>
        /// Cached metadata for the service, filled on first use by the ImageServiceRestInfo getter
        /// and left null when loading fails.
        /// </summary>
        private ImageServiceRestInfo imageServiceRestInfo;

        public ImageServerRequestHandler(System.Web.HttpContext context, string folder, string serviceName)
            : base(context, folder)
        {
            // Must be assigned before ImageServiceInfo is read just below, because that read
            // triggers GetServerInfo, which uses serviceName for the cache key and the server
            // lookup.
            this.serviceName = serviceName;

            // EXCEPTION: image service is not available
            if (ImageServiceInfo == null)
            {
                // A null ImageServiceInfo means loading failed or the service is unknown; the
                // message is formatted with the service name and the literal service type.
                string msg = string.Format(GetString("Rest_ServiceNotAvailable"), serviceName, "ImageServer");
                Errors.Add(msg);
            }
        }

        public override bool CanExecute()
        {
            // Errors is shared with the parameter helpers below, so a failure in the constructor
            // or in any parse step makes this return false.
            return Errors.Count <= 0;
        }

        /// <summary>
        /// Enum value indicating the caching capability of the response generated. 
        /// ADF uses this value to add appropriate caching-support HTTP headers in the response.
        /// </summary>
        public override ResponseCacheMode ResponseCacheMode
        {
            get { return ResponseCacheMode.STATIC; }
        }
        
        /// <summary>
        /// The service name exactly as passed to the constructor, without the underscore
        /// substitution used for KMZ output.
        /// </summary>
        public string ServiceName
        {
            get
            {
                return serviceName;
            }
        }

        public string Name
        {
            get
            {
                return ImageServiceInfo.Name;
            }
        }

        public string Description
        {
            get
            {
                // Reads the backing field directly and does not trigger the lazy load, so this is
                // only populated after ImageServiceRestInfo has been read (the constructor does
                // that).
                return imageServiceRestInfo.Description;
            }
        }

        public List<string> Extensions
        {
            get
            {
                return ImageServiceRestInfo.Extensions;
            }
        }

        public EnvelopeN Extent
        {
            get
            {
                // The 'as' cast yields null when the service extent is not an EnvelopeN;
                // GetPixelSize and the mosaic rule viewpoint both read Extent.SpatialReference.
                return ImageServiceInfo.Extent as EnvelopeN;
            }
        }

        public double PixelSizeX
        {
            get
            {
                return ImageServiceInfo.PixelSizeX;
            }
        }

        public double PixelSizeY
        {
            get
            {
                return ImageServiceInfo.PixelSizeY;
            }
        }

        public int BandCount
        {
            get
            {
                return ImageServiceInfo.BandCount;
            }
        }

        public rstPixelType PixelType
        {
            get
            {
                return ImageServiceInfo.PixelType;
            }
        }

        public bool PixelTypeTiff
        {
            get
            {
                // Takes the lowercased enum member name of the service pixel type, so the test
                // below works on names rather than numeric values.
                string pixeltype = Enum.GetName(typeof(rstPixelType), PixelType).ToLower();
                
                // Returns true for any name that does not begin with "u" and for "u32"; any other
                // name beginning with "u" returns false.
                if (string.IsNullOrEmpty(pixeltype) ||
                    (!string.IsNullOrEmpty(pixeltype) && !pixeltype.StartsWith("u")) ||
                    (!string.IsNullOrEmpty(pixeltype) && pixeltype == "u32"))
                {
                    return true;
                }
                return false;
            }
        }

        public double MinPixelSize
        {
            get
            {
                return ImageServiceInfo.MinPixelSize;
            }
        }

        public double MaxPixelSize
        {
            get
            {
                return ImageServiceInfo.MaxPixelSize;
            }
        }

        public string CopyrightText
        {
            get
            {
                return ImageServiceInfo.CopyrightText;
            }
        }

        public esriImageServiceDataType ServiceDataType
        {
            get
            {
                return ImageServiceInfo.ServiceDataType;
            }
        }

        public double[] MinValues
        {
            get
            {
                return ImageServiceInfo.MinValues;
            }
        }

        public double[] MaxValues
        {
            get
            {
                return ImageServiceInfo.MaxValues;
            }
        }

        public double[] MeanValues
        {
            get
            {
                return ImageServiceInfo.MeanValues;
            }
        }

        /// <summary>
        /// Maps the standard deviation values reported by the service.
        /// </summary>
        public double[] StandardVariationValues
        {
            get
            {
                return ImageServiceInfo.StdvValues;
            }
        }

        public double Version
        {
            get
            {
                // Like Description, this reads the backing field, so it depends on the metadata
                // having been loaded already.
                return imageServiceRestInfo.Version;
            }
        }

        public string ServiceDescription
        {
            get
            {
                return imageServiceRestInfo.Description;
            }
        }

        public ImageServiceInfo ImageServiceInfo
        {
            get
            {
                // Going through the ImageServiceRestInfo property forces the lazy load, and this
                // returns null whenever that load failed.
                return ImageServiceRestInfo != null ? ImageServiceRestInfo.ImageServiceInfo : null;
            }
        }

        public ImageServiceRestInfo ImageServiceRestInfo
        {
            get
            {
                // Loads at most once per handler; after a successful load the field is reused. A
                // failed load leaves it null, so the next read tries again.
                if (imageServiceRestInfo == null)
                {
                    try
                    {
                        // Fills imageServiceRestInfo from the cache or from the server.
                        GetServerInfo();
                    }
                    catch (MatchingETagException e)
                    {
                        // pass this exception, so that 304 NOT MODIFIED will be thrown back to client
                        throw e;
                    }
                    catch
                    {
                        // Every other failure is swallowed and reported as a null result, which
                        // the constructor turns into the service-not-available error.
                        return null;
                    }
                }
                return imageServiceRestInfo;
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            // Format names are matched exactly and case-sensitively; anything unrecognised still
            // yields an HTML page, but one that carries an invalid-format exception.
            switch (Format)
            {
                case("json"):
                    return new ImageServerJsonFormatter(this);
                case("kmz"):
                    // The KMZ formatter receives the name with spaces and slashes replaced, so
                    // "Folder/My Image" becomes "Folder_My_Image".
                    return new ImageServerKmzFormatter(this, serviceName.Replace(' ', '_').Replace('/', '_'));
                case("jsapi"):
                    return new ImageServerJsApiFormatter(this);
                case("lyr"):
                    return new ImageServerArcMapFormatter(this);
                case("html"):
                    return new ImageServerHtmlFormatter(this);
                default:
                    ImageServerHtmlFormatter htmlFormatter = new ImageServerHtmlFormatter(this);
                    // The HTML formatter is reused to report the bad format instead of failing the
                    // request outright.
                    htmlFormatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
                    return htmlFormatter;
            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.ImageService.ImageServer; }
        }

        protected ImageServerProxy GetProxy()
        {
            // Connects with the configured server name, this service's name, and the caller's
            // identity and user info.
            ImageServerProxy agsImageServer = ImageServerProxy.Create(RestConfig.GISServer.ServerName, serviceName, Identity, GetUserInfo(), null);

            // ETag handling is optional; a proxy that does not implement IETagSupport is returned
            // without it.
            IETagSupport etag = agsImageServer as IETagSupport;
            if (etag != null)
            {
                // setup/notify ETag caching support
                etag.SetETagCallBack(new ETagCallBackType(StoreETag));
                etag.SetETagToMatch(etagToMatch);
            }
            return agsImageServer;
        }

        private void GetServerInfo()
        {
            // The key depends only on the service name, so every handler for the same service
            // shares one cache entry, for example "Elevation.ImageSvcInfokey".
            string key = string.Format("{0}.ImageSvcInfokey", serviceName);
            // ReadFromCache fills the field through the ref argument when an entry exists; only on
            // a miss is the server queried.
            if(!ReadFromCache<ImageServiceRestInfo>(key, ref imageServiceRestInfo))
            {
                GISServer server = RestConfig.GISServer;
                // The new metadata is stored in the cache and the value AddToCache returns is kept
                // in the field. An exception from the constructor propagates to the
                // ImageServiceRestInfo getter.
                imageServiceRestInfo = AddToCache<ImageServiceRestInfo>(key, new ImageServiceRestInfo(server.ServerName, ServiceName, Identity, GetUserInfo()));
            }
        }

        /// <summary>
        /// Parses a "width,height" pair, such as "400,300" into {400, 300}.
        /// </summary>
        protected int[] GetSize(string value)
        {
            // no size specified; return defult value
            if (String.IsNullOrEmpty(value))
            {
                // A missing size is not an error; null lets the caller fall back to its own
                // default.
                return null;
            }

            string[] param = value.Split(new char[1] { ',' });
            // Input that does not split into exactly two parts, such as "400", returns null
            // without recording an error.
            if (param.Length == 2)
            {
                int[] intParam = new int[2] { 0, 0 };
                // Each part is parsed separately, and the whole pair is rejected if either part is
                // not an integer.
                if (!int.TryParse(param[0], out intParam[0]) || !int.TryParse(param[1], out intParam[1]))
                {
                    Errors.Add(GetString("Rest_InvalidSizeSpecified"));
                }
                else
                {
                    // EXCEPTION: width and height must be positive integers
                    if (intParam[0] > 0 && intParam[1] > 0)
                    {
                        return intParam;
                    }
                    else
                    {
                        Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "size"));
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Accepts either a JSON point geometry or a plain "x,y" pair such as "10.5,10.5", and
        /// returns a point in the service extent's spatial reference.
        /// </summary>
        protected Point GetPixelSize(string size)
        {
            // no size specified; return defult value
            if (String.IsNullOrEmpty(size))
            {
                return null;
            }

            PointN pt = null;
            try
            {
                // A leading brace selects the JSON form; the geometry is read with the extent's
                // spatial reference as its default.
                if (size.StartsWith("{"))
                {
                    // user specified a geometry
                    System.Web.Script.Serialization.JavaScriptSerializer requestJsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    Dictionary<string, object> values = requestJsonSerializer.DeserializeObject(size) as Dictionary<string, object>;
                    pt = RestUtils.GetGeometry(values, esriGeometryType.esriGeometryPoint, Extent.SpatialReference) as PointN;
                }
                else
                {
                    // user just provided a x,y pair
                    pt = new PointN();
                    string[] p = size.Split(new char[] { ',' });
                    // Invariant culture makes the decimal point a period regardless of server
                    // locale, so "10.5" always parses as ten and a half.
                    pt.X = Double.Parse(p[0].Trim(), CultureInfo.InvariantCulture);
                    pt.Y = Double.Parse(p[1].Trim(), CultureInfo.InvariantCulture);
                    pt.SpatialReference = Extent.SpatialReference;
                }
            }
            catch
            {
                Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "pixelSize"));
            }

            return pt;
        }

        /// <summary>
        /// Maps the requested format name to an image format enum; matching is exact and
        /// case-sensitive, so "PNG" is reported as unsupported.
        /// </summary>
        protected esriImageFormat GetImageFormat(string value)
        {
            // defult value is JPGPNG
            String temp = value;
            switch (temp)
            {
                case "png":
                case "png8":
                    // "png" and "png8" map to the same format.
                    return esriImageFormat.esriImagePNG;
                case "png24":
                    return esriImageFormat.esriImagePNG24;
                case "jpeg":
                case "jpg":
                    return esriImageFormat.esriImageJPG;
                case "pdf":
                    return esriImageFormat.esriImagePDF;
                case "bmp":
                    return esriImageFormat.esriImageBMP;
                case "gif":
                    return esriImageFormat.esriImageGIF;
                case "svg":
                    return esriImageFormat.esriImageSVG;
                case "ps":
                    return esriImageFormat.esriImagePS;
                case "ai":
                    return esriImageFormat.esriImageAI;
                case "tiff":
                    return esriImageFormat.esriImageTIFF;
                case null:
                case "":
                case "jpgpng":
                    // An absent or empty value falls through to JPGPNG, the default.
                    return esriImageFormat.esriImageJPGPNG;
                default:
                    Errors.Add(string.Format(GetString("Rest_UnsupportedImageFormat"), value));
                    // Unknown names record an error and return esriImageNone.
                    return esriImageFormat.esriImageNone;
            }
        }

        protected rstPixelType? GetPixelType(string value)
        {
            try
            {
                // Enum.Parse is case-sensitive here and also accepts a numeric string; a null or
                // unknown value throws and is caught below.
                return (rstPixelType)Enum.Parse(typeof(rstPixelType), value);
            }
            catch
            {
                Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "pixelType"));
                // Null signals an invalid value, and the recorded error tells the caller why.
                return null;
            }
        }

        /// <summary>
        /// Returns the no-data value as a boxed double, or null when none was given.
        /// </summary>
        protected object GetNoData(string value)
        {
            object o = null;
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    double d;
                    // The parsed double is boxed into the object result.
                    double.TryParse(value, out d);
                    o = d;
                }
                catch
                {
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "noData"));
                }
            }
            return o;
        }

        /// <summary>
        /// Parses the resampling type name the same way GetPixelType parses pixel types, recording
        /// an interpolation error on failure.
        /// </summary>
        protected rstResamplingTypes? GetInterpolation(string value)
        {
            try
            {
                return (rstResamplingTypes)Enum.Parse(typeof(rstResamplingTypes), value);
            }
            catch
            {
                Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "interpolation"));
                return null;
            }
        }

        /// <summary>
        /// Builds a MosaicRule from a JSON object, setting only the members whose keys are present.
        /// </summary>
        protected MosaicRule GetMosaicRuleFromJson(string mosaicRuleJson)
        {
            if (string.IsNullOrEmpty(mosaicRuleJson))
            {
                return null;
            }

            // Created before parsing, so a failure partway through returns a partly filled rule
            // together with an error in Errors.
            MosaicRule mosaicRule = new MosaicRule();
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer requestJsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                Dictionary<string, object> jsonValues = requestJsonSerializer.DeserializeObject(mosaicRuleJson) as Dictionary<string, object>;

                if (jsonValues.ContainsKey("mosaicMethod"))
                {
                    // The method name must match an esriMosaicMethod member exactly.
                    mosaicRule.MosaicMethod = (esriMosaicMethod)Enum.Parse(typeof(esriMosaicMethod),
                        jsonValues["mosaicMethod"].ToString());
                }

                if (jsonValues.ContainsKey("where"))
                {
                    mosaicRule.WhereClause = jsonValues["where"].ToString();
                }

                if (jsonValues.ContainsKey("sortField"))
                {
                    mosaicRule.SortFieldName = jsonValues["sortField"].ToString();
                }

                if (jsonValues.ContainsKey("sortValue"))
                {
                    // The sort value is passed through as whatever type the JSON deserializer
                    // produced.
                    mosaicRule.SortValue = jsonValues["sortValue"];
                }

                if (jsonValues.ContainsKey("ascending"))
                {
                    mosaicRule.Ascending = Boolean.Parse(jsonValues["ascending"].ToString());
                    // The Specified flag must be set for Ascending to count as given, since false
                    // is also its default.
                    mosaicRule.AscendingSpecified = true;
                }

                if (jsonValues.ContainsKey("lockRasterIds"))
                {
                    // Lock IDs are joined into a comma-separated string: [3, 7] becomes "3,7".
                    // Each ID goes through int.Parse, so a non-integer entry fails the whole rule.
                    StringBuilder sb = new StringBuilder();

                    Object[] ids = jsonValues["lockRasterIds"] as Object[];
                    if (ids != null)
                    {
                        for (int i = 0; i < ids.Length; i++)
                        {
                            if (i > 0)
                            {
                                sb.Append(",");
                            }
                            sb.Append(int.Parse(ids[i].ToString()));
                        }
                    }
                    // A value that is not an array leaves the string empty.
                    mosaicRule.LockRasterID = sb.ToString();
                }

                if (jsonValues.ContainsKey("viewpoint"))
                {
                    // The viewpoint JSON is read as a point in the service extent's spatial
                    // reference.
                    mosaicRule.Viewpoint = RestUtils.GetGeometry(jsonValues["viewpoint"] as Dictionary<string, object>,
                        esriGeometryType.esriGeometryPoint, Extent.SpatialReference) as Point;
                }

                if (jsonValues.ContainsKey("fids"))
                {
                    Object[] fids = jsonValues["fids"] as Object[];
                    // Each entry is converted to an int, so [1, 2] becomes an FIDSet whose
                    // FIDArray is {1, 2}.
                    int[] intFids = new int[fids.Length];
                    for (int i = 0; i < fids.Length; i++)
                    {
                        intFids[i] = int.Parse(fids[i].ToString());
                    }

                    FIDSet set = new FIDSet();
                    set.FIDArray = intFids;
                    mosaicRule.FIDs = set;
                }

                if (jsonValues.ContainsKey("mosaicOperation"))
                {
                    mosaicRule.MosaicOperation = (rstMosaicOperatorType)Enum.Parse(typeof(rstMosaicOperatorType), jsonValues["mosaicOperation"].ToString());
                    // As with Ascending, the operation counts as given only when this flag is set.
                    mosaicRule.MosaicOperationSpecified = true;
                }
            }
            catch
            {
                // All parse failures in the rule share one invalid mosaicRule message.
                Errors.Add(string.Format(GetString("Rest_InvalidParameterValue"), "mosaicRule"));
            }

            return mosaicRule;
        }

        /// <summary>
        /// Builds a RenderingRule for one of a fixed set of raster functions named in the JSON; an
        /// unrecognised or missing function name returns null.
        /// </summary>
        protected RenderingRule GetRenderingRuleFromJson(string renderingRuleJson)
        {
            string rasterFunctionName = "";
            Dictionary<string, object> rasterFunctionArguments = null;
            if (string.IsNullOrEmpty(renderingRuleJson))
            {
                return null;
            }

            System.Web.Script.Serialization.JavaScriptSerializer requestJsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            // Parse failures here are not caught, unlike in the mosaic rule, so malformed JSON
            // propagates as an exception.
            Dictionary<string, object> jsonValues = requestJsonSerializer.DeserializeObject(renderingRuleJson) as Dictionary<string, object>;
            if (jsonValues.ContainsKey("rasterFunction"))
            {
                rasterFunctionName = jsonValues["rasterFunction"].ToString();
            }

            if (jsonValues.ContainsKey("rasterFunctionArguments"))
            {
                rasterFunctionArguments = (Dictionary<string, object>)jsonValues["rasterFunctionArguments"];
            }

            RenderingRule renderingRule = new RenderingRule();

            // An explicit variable name always wins; the per-function defaults below apply only
            // when it is absent or empty.
            if (jsonValues.ContainsKey("variableName") && jsonValues["variableName"] != null)
            {
                renderingRule.VariableName = jsonValues["variableName"].ToString();
            }

            // Function names are compared case-insensitively, so "hillshade" and "HILLSHADE" both
            // match.
            if (string.Compare(rasterFunctionName, "Aspect", true) == 0)
            {
                // Aspect is the only function returned without arguments and without a default
                // variable name.
                renderingRule.Function = new AspectFunction();
                return renderingRule;
            }

            if (string.Compare(rasterFunctionName, "Colormap", true) == 0)
            {
                if (string.IsNullOrEmpty(renderingRule.VariableName))
                {
                    // Colormap, NDVI, ShadedRelief, Statistics and Stretch default their variable
                    // to "Raster", while Hillshade and Slope default to "DEM".
                    renderingRule.VariableName = "Raster";
                }
                renderingRule.Function = new ColormapFunction();
                // The typed arguments object is filled with the names and values from the JSON
                // arguments.
                renderingRule.Arguments = GetRasterFunctionArguments(rasterFunctionArguments, new ColormapFunctionArguments());
                return renderingRule;
            }

            if (string.Compare(rasterFunctionName, "Hillshade", true) == 0)
            {
                if (string.IsNullOrEmpty(renderingRule.VariableName))
                {
                    renderingRule.VariableName = "DEM";
                }
                renderingRule.Function = new HillshadeFunction();
                renderingRule.Arguments = GetRasterFunctionArguments(rasterFunctionArguments, new HillshadeFunctionArguments());
                return renderingRule;
            }

            if (string.Compare(rasterFunctionName, "NDVI", true) == 0)
            {
                if (string.IsNullOrEmpty(renderingRule.VariableName))
                {
                    renderingRule.VariableName = "Raster";
                }
                renderingRule.Function = new NDVIFunction();
                renderingRule.Arguments = GetRasterFunctionArguments(rasterFunctionArguments, new NDVIFunctionArguments());
                return renderingRule;
            }

            if (string.Compare(rasterFunctionName, "ShadedRelief", true) == 0)
            {
                if (string.IsNullOrEmpty(renderingRule.VariableName))
                {
                    renderingRule.VariableName = "Raster";
                }
                renderingRule.Function = new ShadedReliefFunction();
                renderingRule.Arguments = GetRasterFunctionArguments(rasterFunctionArguments, new ShadedReliefFunctionArguments());
                return renderingRule;
            }

            if (string.Compare(rasterFunctionName, "Slope", true) == 0)
            {
                if (string.IsNullOrEmpty(renderingRule.VariableName))
                {
                    renderingRule.VariableName = "DEM";
                }
                renderingRule.Function = new SlopeFunction();
                renderingRule.Arguments = GetRasterFunctionArguments(rasterFunctionArguments, new SlopeFunctionArguments());
                return renderingRule;
            }

            if (string.Compare(rasterFunctionName, "statistics", true) == 0)
            {
                if (string.IsNullOrEmpty(renderingRule.VariableName))
                {
                    renderingRule.VariableName = "Raster";
                }
                renderingRule.Function = new StatisticsFunction();
                renderingRule.Arguments = GetRasterFunctionArguments(rasterFunctionArguments, new StatisticsFunctionArguments());
                return renderingRule;
            }

            if (string.Compare(rasterFunctionName, "Stretch", true) == 0)
            {
                if (string.IsNullOrEmpty(renderingRule.VariableName))
                {
                    renderingRule.VariableName = "Raster";
                }
                renderingRule.Function = new StretchFunction();
                renderingRule.Arguments = GetRasterFunctionArguments(rasterFunctionArguments, new StretchFunctionArguments());
                return renderingRule;
            }
            return null;
        }

        /// <summary>
        /// Converts the JSON argument map into the parallel Names and Values arrays of the supplied
        /// arguments object, in the same order.
        /// </summary>
        private static RasterFunctionArguments GetRasterFunctionArguments(Dictionary<string, object> jsonArguments, RasterFunctionArguments arguments)
        {
            List<string> names = new List<string>();
            List<Object> values = new List<Object>();
            // When the rendering rule JSON had no rasterFunctionArguments, jsonArguments is null
            // and the Names and Values arrays are left empty so the function uses its defaults.
            foreach (KeyValuePair<string, object> kvp in jsonArguments ?? new Dictionary<string, object>())
            {
                string key = kvp.Key;
                object value = kvp.Value;
                names.Add(key);
                // Null, string and bool values are stored unchanged in kind; numbers are narrowed
                // to double or int below.
                if (value == null)
                {
                    values.Add(value);
                }
                else if (value is string)
                {
                    values.Add(value.ToString());
                }
                else if (value is bool)
                {
                    values.Add(bool.Parse(value.ToString()));
                }
                else if (RestUtils.IsNumeric(value))
                {
                    // JSON numbers with a fractional part are stored as double, and whole numbers
                    // as int.
                    if (value is decimal || value is double)
                    {
                        values.Add(double.Parse(value.ToString()));
                    }
                    else if (value is int)
                    {
                        values.Add(int.Parse(value.ToString()));
                    }
                }
                else if (value is object[])
                {
                    object[] jsonArray = value as object[];
                    // Array values are interpreted by key, compared case-insensitively: Colormap,
                    // statistics and Gamma each have their own conversion.
                    if (String.Compare(key, "Colormap", true) == 0)
                    {
                        RasterColormap rasterColormap = JsonToColorMap(jsonArray);
                        values.Add(rasterColormap);
                    }
                    else if (String.Compare(key, "statistics", true) == 0)
                    {
                        RasterStatistics[] statistics = JsonToRasterStatistics(jsonArray);
                        // The statistics are stored as an object[] holding RasterStatistics
                        // elements, not as a typed array.
                        List<Object> list = new List<object>(statistics);
                        values.Add(list.ToArray());
                    }
                    else if (String.Compare(key, "Gamma", true) == 0)
                    {
                        double[] doubles = new double[jsonArray.Length];
                        for (int i = 0; i < jsonArray.Length; i++)
                        {
                            doubles[i] = Double.Parse(jsonArray[i].ToString());
                        }
                        values.Add(doubles);
                        // A Gamma array also adds a UseGamma argument set to true, so one JSON key
                        // yields two name/value pairs.
                        names.Add("UseGamma");
                        values.Add(true);
                    }
                }
            }
            arguments.Names = names.ToArray();
            arguments.Values = values.ToArray();
            return arguments;
        }

        /// <summary>
        /// Converts an array of [value, c1, c2, c3] entries into a colormap, packing the three
        /// colour components into one int.
        /// </summary>
        private static RasterColormap JsonToColorMap(object[] jsonArray)
        {
            if (jsonArray == null)
            {
                return null;
            }

            int length = jsonArray.Length;
            int[] values = new int[length];
            int[] colors = new int[length];

            for (int i = 0; i < length; i++)
            {
                object[] color = jsonArray[i] as object[];
                int[] rgba = new int[color.Length];
                // Copying into int[] unboxes each element, so each entry must contain integers.
                Array.Copy(color, rgba, color.Length);
                values[i] = rgba[0];
                // The fourth component goes in the high byte and the second in the low byte: [10,
                // 1, 2, 3] gives value 10 and colour (3<<16)|(2<<8)|1 = 197121.
                colors[i] = (rgba[3] << 16) | (rgba[2] << 8) | rgba[1];
            }

            return new RasterColormap() { ColormapSize = length, Values = values, Colors = colors };
        }

        /// <summary>
        /// Converts an array of [min, max, mean, stddev] entries, where mean and stddev are
        /// optional, into raster statistics.
        /// </summary>
        private static RasterStatistics[] JsonToRasterStatistics(object[] jsonArray)
        {
            if (jsonArray == null)
            {
                return null;
            }

            int length = jsonArray.Length;
            RasterStatistics[] statistics = new RasterStatistics[length];

            for (int i = 0; i < length; i++)
            {
                object[] values = jsonArray[i] as object[];
                double[] doubleValues = new double[values.Length];
                for (int j = 0; j < values.Length; j++)
                {
                    doubleValues[j] = Double.Parse(values[j].ToString());
                }
                RasterStatistics statistic = new RasterStatistics();
                statistic.Min = doubleValues[0];
                statistic.Max = doubleValues[1];
                // Mean is read only when a third number is present, and the standard deviation
                // only when a fourth is as well. For example, [0, 255, 100.5] sets Mean but leaves
                // the standard deviation unspecified.
                if (doubleValues.Length > 2)
                {
                    statistic.Mean = doubleValues[2];
                    statistic.MeanSpecified = true;
                    if (doubleValues.Length > 3)
                    {
                        statistic.StandardDeviation = doubleValues[3];
                        statistic.StandardDeviationSpecified = true;
                    }
                }
                statistics[i] = statistic;  
            }
            return statistics;
        }

        /// <summary>
        /// Parses a comma-separated list of integers, trimming spaces, so "1, 2 ,3" becomes {1, 2,
        /// 3}.
        /// </summary>
        protected int[] GetIntegerIds(string value)
        {
            // no value specified; return defult value
            if (String.IsNullOrEmpty(value))
            {
                return null;
            }

            try
            {
                string[] ids = value.Split(new char[1] { ',' });
                List<int> list = new List<int>();
                foreach (string s in ids)
                {
                    // A single bad entry, including one left empty by a doubled comma, fails the
                    // whole list.
                    list.Add(int.Parse(s.Trim()));
                }
                return list.ToArray();
            }
            catch
            {
                // The message always names bandIds, whichever parameter was being parsed.
                Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "bandIds"));
                return null;
            }
        }

        /// <summary>
        /// Parses the compression quality as an integer, such as "75" giving 75; no range is
        /// enforced here.
        /// </summary>
        protected int? GetCompressionQuality(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return null;
            }

            int quality;
            if (int.TryParse(value, out quality))
            {
                return quality;
            }
            // Non-numeric input records an error and returns null, the same result as an absent
            // value.
            Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "compressionQuality"));
            return null;
        }
    }
}
