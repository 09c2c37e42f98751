/*
 * Turns query parameters into a map export request: ProcessQueryParameter routes each parameter by
 * name (case-insensitive) to a setter that stores the raw text and the parsed value, and most bad
 * values are added to Errors instead of throwing. The MapImage property builds the result lazily:
 * on first read it applies KMZ defaults, layer definitions and time options, then sends the lazily
 * built MapDescription and ImageDescription to ExportMapImage. Those descriptions are cached on
 * first read, so every parameter must be processed before any of them is touched. GetFormatter
 * chooses the response formatter from the format and sets the cache mode. A second constructor
 * prepares an export of a single geoprocessing result layer, and a subclass always answers with
 * KMZ.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ZipForge;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.Web.Geometry;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.MapServer
{
    class ExportMapRequestHandler : MapServerRequestHandler
    {
        enum LayersOption { Show, Hide, Include, Exclude };

        /// <summary>
        /// Output size and resolution used when size or dpi is absent or empty.
        /// </summary>
        int width = 400;
        int height = 400;
        int dpi = 96;
        string inSize;
        string inDPI;
        /// <summary>
        /// Starts empty and is changed in place by SetBounds and SetSpatialReference, so bbox and
        /// bboxSR can arrive in either order.
        /// </summary>
        EnvelopeN bbox = new EnvelopeN();
        MapDescription mapDescription;
        ImageDescription imageDescription;
        MapImage mapImage;
        string inBbox;
        string inBBoxSR;
        SpatialReference bBoxSR;
        string inImageSR;
        SpatialReference imageSR;
        string inImageFormat;
        string inLayers;
        /// <summary>
        /// Stays null when no layers parameter was given, and then SetLayers keeps the default
        /// visibility of every layer.
        /// </summary>
        List<int> specifiedLayerIDs;
        LayersOption layersOption;
        esriImageFormat imageFormat = esriImageFormat.esriImagePNG;
        /// <summary>
        /// Nullable so that "not given" can be told apart from false; only when it was not given
        /// does a KMZ export default it to true.
        /// </summary>
        bool? transparent;
        string inLayerDefs;
        string inTime;
        TimeValue time;
        string inTimeOptions;

        /// <summary>
        /// Changed by GetFormatter: DYNAMIC only for the image format, NONE for every other format.
        /// </summary>
        ResponseCacheMode cacheMode = ResponseCacheMode.NONE;

        public ExportMapRequestHandler(HttpContext context, string folder, string mapServiceName)
            : base(context, folder, mapServiceName)
        {
            // Records an error instead of throwing when the service does not support map export.
            if (!this.MapServiceInfo.SupportsMapCapability)
            {
                Errors.Add(GetString("Rest_ExportMapNotSupported"));
            }
        }

        public ExportMapRequestHandler(GPServer.GPParameterRequestHandler gpHandler) : base(gpHandler.Context, gpHandler.FolderName, gpHandler.ResultMapServerName)
        {
            // Starts from the map's initial extent, which a bbox parameter then changes in place.
            this.bbox = RestUtils.Copy(MapInfo.InitialExtent);

            foreach (string key in this.Context.Request.QueryString.AllKeys)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    ProcessQueryParameter(key.ToLower(), this.Context.Request.QueryString[key]);
                }
            }

            // The result layer is looked up by the parameter's name, then by its display name; if
            // neither matches, the constructor throws.
            MapLayerInfo layerInfo = RestUtils.GetLayerInfoByName(this.MapLayerInfos, gpHandler.ParameterInfo.Name);
            if (layerInfo == null)
                layerInfo = RestUtils.GetLayerInfoByName(this.MapLayerInfos, gpHandler.ParameterInfo.DisplayName);
            if (layerInfo == null)
                throw new InvalidOperationException();
            
            // Set after the query parameters, so it overrides any layers parameter, and before
            // MapDescription is read, because that read builds and caches the description through
            // SetLayers.
            this.layersOption = LayersOption.Show;
            this.specifiedLayerIDs = new List<int>();
            this.specifiedLayerIDs.Add(layerInfo.LayerID);

            // Points the result layer at the job's output through SourceID and makes it visible in
            // the cached MapDescription.
            LayerDescription ld = RestUtils.GetLayerDescriptionById(this.MapDescription.LayerDescriptions, layerInfo.LayerID);
            ld.SourceID = gpHandler.JobID;
            ld.Visible = true;
        }

        /// <summary>
        /// These In* properties return the parameter text as it was received, or null when the
        /// parameter was absent.
        /// </summary>
        public string InBBoxSR
        {
            get { return inBBoxSR; }
        }

        public string InBbox
        {
            get { return inBbox; }
        }

        public string InLayers
        {
            get { return inLayers; }
        }

        public string InLayerDefs
        {
            get { return inLayerDefs; }
        }

        public string InSize
        {
            get { return inSize; }
        }

        public string InImageSR
        {
            get { return inImageSR; }
        }

        public string InImageFormat
        {
            get { return inImageFormat; }
        }

        public string InDPI
        {
            get { return inDPI; }
        }

        public bool Transparent
        {
            // Gives false when transparent was never set, even though a KMZ export later treats
            // that case as true.
            get { return transparent.HasValue ? transparent.Value : false; }
        }

        public TimeValue Time
        {
            get { return time; }
        }

        public string InTime
        {
            get { return inTime; }
        }

        public string InTimeOptions
        {
            get { return inTimeOptions; }
        }

        /// <summary>
        /// Calling this runs the export on first read and caches the result; parameters changed
        /// afterwards have no effect on it.
        /// </summary>
        public MapImage MapImage
        {
            get
            {
                if (mapImage == null)
                {
                    mapImage = GetMapImage();
                }
                return mapImage;
            }
        }

        public ImageDescription ImageDescription
        {
            get
            {
                if (imageDescription == null)
                {
                    imageDescription = GetImageDescription();
                }
                return imageDescription;
            }
        }

        /// <summary>
        /// Built on first read and then shared; SetLayerDefs, SetTimeOptions and the geoprocessing
        /// constructor change this cached object directly.
        /// </summary>
        public MapDescription MapDescription
        {
            get
            {
                if (mapDescription == null)
                {
                    mapDescription = GetMapDescription();
                }
                return mapDescription;
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            // Reset to NONE first; only the image case below raises it to DYNAMIC.
            cacheMode = ResponseCacheMode.NONE;

            switch (Format)
            {
                case "html":
                    {
                        return new ExportMapHtmlFormatter(this);
                    }

                case "json":
                    {
                        return new ExportMapJsonFormatter(this);
                    }

                case "image":
                    {
                        cacheMode = ResponseCacheMode.DYNAMIC;
                        return new ExportMapImageFormatter(this);
                    }

                case "kmz":
                    {
                        cacheMode = ResponseCacheMode.NONE;
                        
                        // Spaces and slashes in the service name become underscores to form the
                        // file name, so "a b/c" becomes "a_b_c".
                        return new ExportMapKmzFormatter(this, MapServiceName.Replace(' ', '_').Replace('/', '_'));
                    }

                default:
                    {
                        // An unknown format still gets an HTML response, which carries the
                        // invalid-format exception.
                        ResponseFormatter htmlFormatter = new ExportMapHtmlFormatter(this);
                        htmlFormatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
                        return htmlFormatter;
                    }
            }
        }

        public override string HelpPage
        {
            get
            {
                return this.RestConfig.Help.MapService.ExportMap;
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                return cacheMode;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            if (string.Compare(name, "size", true) == 0)
            {
                SetSize(value);
            }
            else if (string.Compare(name, "bbox", true) == 0)
            {
                SetBounds(value);
            }
            else if (string.Compare(name, "bboxSR", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (string.Compare(name, "imageSR", true) == 0)
            {
                SetImageSpatialReference(value);
            }
            else if (string.Compare(name, "format", true) == 0)
            {
                imageFormat = SetImageFormat(value);
            }
            else if (string.Compare(name, "dpi", true) == 0)
            {
                // An empty value keeps the 96 default; TryParse writes 0 into dpi when it fails,
                // so an invalid value leaves dpi at 0 or below along with the error.
                inDPI = value;
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                if (!(int.TryParse(value, out dpi) && (dpi > 0)))
                {
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "dpi"));
                    return;
                }

            }
            else if (string.Compare(name, "transparent", true) == 0)
            {
                // bool.Parse accepts only "true" or "false" in any letter case; any other value
                // throws here and is not caught.
                transparent = bool.Parse(value.Trim());
            }
            else if (string.Compare(name, "layers", true) == 0)
            {
                inLayers = value;
                // Expects "mode:ids", for example "show:1,2". The mode is matched with case, and
                // an unknown mode is ignored; a value with no colon has no second part, so reading
                // layerparam[1] throws.
                string[] layerparam = value.Split(new char[] { ':' });
                switch (layerparam[0])
                {
                    case "show":
                        layersOption = LayersOption.Show;
                        SetSpecifiedLayers(layerparam[1]);
                        break;

                    case "hide":
                        layersOption = LayersOption.Hide;
                        SetSpecifiedLayers(layerparam[1]);
                        break;

                    case "include":
                        layersOption = LayersOption.Include;
                        SetSpecifiedLayers(layerparam[1]);
                        break;

                    case "exclude":
                        layersOption = LayersOption.Exclude;
                        SetSpecifiedLayers(layerparam[1]);
                        break;
                }
            }
            else if (string.Compare(name, "layerdefs", true) == 0)
            {
                inLayerDefs = value;
            }
            else if (string.Compare(name, "time", true) == 0)
            {
                inTime = value;
                // Parsing and validation of the time value are left to
                // RequestHandlerUtils.GetTime.
                time = RequestHandlerUtils.GetTime("time", value, this);
            }
            else if (string.Compare(name, "layerTimeOptions", true) == 0)
            {
                inTimeOptions = value;
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        void SetSize(string value)
        {
            // A value that does not split into exactly two parts is ignored without an error, so
            // the 400x400 default stays.
            inSize = value;

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            string[] sizeArray = value.Split(new char[] { ',' });
            if (sizeArray.Length == 2)
            {
                // On failure, TryParse has already overwritten width or height.
                if (!(int.TryParse(sizeArray[0], out width) && int.TryParse(sizeArray[1], out height)))
                {
                    Errors.Add(GetString("Rest_InvalidSizeSpecified"));
                    return;
                }

                if (!((width > 0) && (height > 0)))
                {
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "size"));
                    return;
                }

                // A maximum of 0 or less means there is no limit; the width and height checks are
                // separate, so both errors can be added.
                if ((MapInfo.MaxImageWidth > 0) && (width > MapInfo.MaxImageWidth))
                {
                    Errors.Add(string.Format(GetString("Rest_ImageWidthOutOfRange"), MapInfo.MaxImageWidth));
                }
                if ((MapInfo.MaxImageHeight > 0) && (height > MapInfo.MaxImageHeight))
                {
                    Errors.Add(string.Format(GetString("Rest_ImageHeightOutOfRange"), MapInfo.MaxImageHeight));
                }
            }
        }

        void SetSpecifiedLayers(string layers)
        {
            // Bad entries add an error and are skipped, so "1,x,3" gives [1,3] and one error; an
            // empty string gives no IDs and one error.
            specifiedLayerIDs = new List<int>();
            int layerID;
            foreach (string layer in layers.Split(new char[] { ',' }))
            {
                if (int.TryParse(layer, out layerID))
                {
                    specifiedLayerIDs.Add(layerID);
                }
                else
                {
                    Errors.Add(GetString("Rest_InvalidLayerIDSpecified"));
                }
            }
        }

        /// <summary>
        /// Accepts either a JSON object such as {"0":"POP&gt;1000"} or the text form
        /// "0:POP&gt;1000;2:TYPE='A'". Each expression is wrapped in parentheses and ANDed with the
        /// layer's current definition, so an existing "STATE='CA'" becomes "(STATE='CA') AND
        /// (POP&gt;1000)".
        /// </summary>
        void SetLayerDefs()
        {
            if (string.IsNullOrEmpty(inLayerDefs))
                return;

            Hashtable layerDefntable;

            if (inLayerDefs.StartsWith("{"))
            {
                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

                Dictionary<string, object> layer = jsSerializer.DeserializeObject(inLayerDefs) as Dictionary<string, object>;
                if (layer != null)
                    layerDefntable = new Hashtable(layer);
                else
                    layerDefntable = new Hashtable();
            }
            else
            {
                layerDefntable = new Hashtable();
                string[] layerDefntionlayers = inLayerDefs.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string layer in layerDefntionlayers)
                {
                    // An entry with no definition after the colon makes values[1] throw; the empty
                    // catch skips that entry.
                    string[] values = layer.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        //layer, definition
                        layerDefntable[values[0]] = values[1];
                    }
                    catch { }
                }
            }

            if (layerDefntable.Count > 0)
            {
                LayerDescription[] mapLayerDescriptions = this.MapDescription.LayerDescriptions;
                foreach (DictionaryEntry ele in layerDefntable)
                {
                    // A key that is not an integer makes Convert.ToInt32 throw; an integer with no
                    // matching layer is skipped.
                    LayerDescription mapLayerDescription = RestUtils.GetLayerDescriptionById(mapLayerDescriptions, Convert.ToInt32(ele.Key, System.Globalization.CultureInfo.InvariantCulture));
                    if (mapLayerDescription != null)
                    {
                        string definitionExpression = ele.Value.ToString() ?? string.Empty;
                        definitionExpression = definitionExpression.Trim();
                        if (!string.IsNullOrEmpty(definitionExpression))
                        {
                            definitionExpression = "(" + definitionExpression + ")";

                            if (string.IsNullOrEmpty(mapLayerDescription.DefinitionExpression))
                            {
                                mapLayerDescription.DefinitionExpression = definitionExpression;

                            }
                            else
                            {
                                mapLayerDescription.DefinitionExpression = "(" + mapLayerDescription.DefinitionExpression + ") AND " + definitionExpression;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects a JSON object keyed by layer ID, each value an object that may hold useTime,
        /// timeDataCumulative, timeOffset and timeOffsetUnits. Each option found is copied onto the
        /// layer description along with its Specified flag, which follows the XmlSerializer
        /// convention so the value is sent in the request.
        /// </summary>
        void SetTimeOptions()
        {
            if (string.IsNullOrEmpty(inTimeOptions))
                return;

            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            Dictionary<string, object> timeOptions = jsSerializer.DeserializeObject(inTimeOptions) as Dictionary<string, object>;

            LayerDescription[] layerDescriptions = this.MapDescription.LayerDescriptions;
            foreach (string layerIdKey in timeOptions.Keys)
            {
                // A key that is not an integer makes Int32.Parse throw; keys for unknown layers
                // are skipped.
                int layerId = Int32.Parse(layerIdKey);
                LayerDescription layerDescr = RestUtils.GetLayerDescriptionById(layerDescriptions, layerId);
                if (layerDescr != null)
                {
                    object temp = null;
                    timeOptions.TryGetValue(layerIdKey, out temp);
                    if (temp != null)
                    {
                        Dictionary<string, object> opt = temp as Dictionary<string, object>;
                        object val = null;

                        if (opt.TryGetValue("useTime", out val))
                        {
                            layerDescr.UseTime = (bool)val;
                            layerDescr.UseTimeSpecified = true;
                        }

                        val = null;
                        if (opt.TryGetValue("timeDataCumulative", out val))
                        {
                            layerDescr.TimeDataCumulative = (bool)val;
                            layerDescr.TimeDataCumulativeSpecified = true;
                        }

                        val = null;
                        if (opt.TryGetValue("timeOffset", out val))
                        {
                            layerDescr.TimeOffset = Convert.ToDouble(val, System.Globalization.CultureInfo.InvariantCulture);
                            layerDescr.TimeOffsetSpecified = true;
                        }
                        val = null;
                        if (opt.TryGetValue("timeOffsetUnits", out val))
                        {
                            // The text must name an esriTimeUnits member exactly, since Enum.Parse
                            // is called here with case matching.
                            layerDescr.TimeOffsetUnits = (esriTimeUnits)Enum.Parse(typeof(esriTimeUnits), (string)val);
                            layerDescr.TimeOffsetUnitsSpecified = true;
                        }
                    }

                }
            }

        }

        EnvelopeN BBox
        {
            get
            {
                return bbox;
            }
            set
            {
                bbox = value;
            }
        }

        /// <summary>
        /// Accepts JSON {"xmin":..,"ymin":..,"xmax":..,"ymax":..} with an optional
        /// spatialReference, or the text "xmin,ymin,xmax,ymax"; note that the text order is not the
        /// JSON key order. Any parse failure or missing value is caught and becomes one bbox error.
        /// </summary>
        void SetBounds(string size)
        {
            inBbox = size;

            try
            {
                if (size.StartsWith("{"))
                {
                    JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                    IDictionary<string, object> extent = jsSerializer.DeserializeObject(size) as IDictionary<string, object>;

                    bbox.XMin = Convert.ToDouble(extent["xmin"], System.Globalization.CultureInfo.InvariantCulture);
                    bbox.XMax = Convert.ToDouble(extent["xmax"], System.Globalization.CultureInfo.InvariantCulture);
                    bbox.YMin = Convert.ToDouble(extent["ymin"], System.Globalization.CultureInfo.InvariantCulture);
                    bbox.YMax = Convert.ToDouble(extent["ymax"], System.Globalization.CultureInfo.InvariantCulture);
                    // Whichever is processed last, this spatialReference or the bboxSR parameter,
                    // sets the bbox's reference.
                    if (extent.ContainsKey("spatialReference"))
                        bbox.SpatialReference = RestUtils.GetJsonSpatialReference(extent["spatialReference"]);
                }
                else
                {
                    string[] bboxArray = size.Split(new char[] { ',' });
                    bbox.XMin = double.Parse(bboxArray[0], System.Globalization.CultureInfo.InvariantCulture);
                    bbox.YMin = double.Parse(bboxArray[1], System.Globalization.CultureInfo.InvariantCulture);
                    bbox.XMax = double.Parse(bboxArray[2], System.Globalization.CultureInfo.InvariantCulture);
                    bbox.YMax = double.Parse(bboxArray[3], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "bbox"));
            }
        }

        /// <summary>
        /// A value that parses as an integer is taken as a WKID; any other value is parsed as a
        /// JSON spatial reference.
        /// </summary>
        internal void SetImageSpatialReference(string value)
        {
            inImageSR = value;
            if (!string.IsNullOrEmpty(inImageSR))
            {
                try
                {
                    int tempSR;
                    if (int.TryParse(inImageSR, out tempSR))
                    {
                        imageSR = RestUtils.WKIDToSpatialReference(tempSR);
                    }
                    else
                    {
                        imageSR = RestUtils.JsonStringToSpatialReference(inImageSR);
                    }
                }
                catch
                {
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "imageSR"));
                }
            }
        }

        void SetSpatialReference(string value)
        {
            inBBoxSR = value;
            if (!string.IsNullOrEmpty(inBBoxSR))
            {
                try
                {
                    int tempSR;
                    if (int.TryParse(inBBoxSR, out tempSR))
                    {
                        bBoxSR = RestUtils.WKIDToSpatialReference(tempSR);
                    }
                    else
                    {
                        bBoxSR = RestUtils.JsonStringToSpatialReference(inBBoxSR);
                    }
                    // Assigns the reference onto the shared bbox, which is why bbox and bboxSR can
                    // come in either order.
                    BBox.SpatialReference = bBoxSR;
                }
                catch
                {
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "bboxSR"));
                }
            }
        }

        esriImageFormat SetImageFormat(string s)
        {
            inImageFormat = s;
            // Matching ignores case; an empty value and png8 both give PNG, and an unknown value
            // records an error and gives esriImageNone.
            switch (s.ToLower())
            {
                case "":
                case "png":
                case "png8":
                    return esriImageFormat.esriImagePNG;

                case "png24":
                    return esriImageFormat.esriImagePNG24;

                case "png32":
                    return esriImageFormat.esriImagePNG32;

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

                default:
                    Errors.Add(string.Format(GetString("Rest_UnsupportedImageFormat"), s));
                    return esriImageFormat.esriImageNone;

            }
        }

        MapImage GetMapImage()
        {
            // KMZ defaults to PNG24 and transparency when the caller gave no format or transparent
            // value. They only reach descriptions that are still unbuilt at this point;
            // ImageDescription is first read in the export call below.
            if(Format =="kmz")
            {
                if (string.IsNullOrEmpty( inImageFormat))
                {
                    imageFormat = esriImageFormat.esriImagePNG24;
                }
                if(!transparent.HasValue)
                {
                    transparent = true;
                }
            }

            // These run before the export because they change the layer descriptions of the
            // MapDescription that is sent.
            SetLayerDefs();
            SetTimeOptions();

            using (MapServerProxy mapServerProxy = GetProxy())
            {
                MapImage mi = mapServerProxy.ExportMapImage(MapDescription, ImageDescription);
                return mi;
            }
        }

        ImageDescription GetImageDescription()
        {
            ImageDescription imageDescr = new ImageDescription();

            ImageType imageType = new ImageType();
            // The image format asks for the image bytes as MIME data so they can be written into
            // the response; every other format asks for a URL.
            imageType.ImageReturnType = (Format == "image") ? esriImageReturnType.esriImageReturnMimeData : esriImageReturnType.esriImageReturnURL;
            imageType.ImageFormat = imageFormat;

            imageDescr.ImageType = imageType;

            ImageDisplay imageDisplay = new ImageDisplay();
            imageDisplay.ImageDPI = dpi;
            imageDisplay.ImageWidth = width;
            imageDisplay.ImageHeight = height;

            imageDescr.ImageDisplay = imageDisplay;

            return imageDescr;
        }

        MapDescription GetMapDescription()
        {
            MapDescription mapDesc = RestUtils.Copy<MapDescription>(DefaultMapDescription);

            // If neither bboxSR nor a JSON spatialReference was given, the extent is taken to be
            // in the map's own spatial reference.
            if (BBox.SpatialReference == null)
            {
                BBox.SpatialReference = this.MapServerInfo.SpatialReference;
            }
            mapDesc.MapArea.Extent = BBox;
            // The output is projected only when imageSR was given; otherwise the default
            // description's reference stays.
            if(imageSR != null)
            {
                mapDesc.SpatialReference = imageSR;
            }

            SetLayers(mapDesc);
            if (transparent.HasValue && transparent.Value)
            {
                // Service's background color is used AS transparency color 
                mapDesc.TransparentColor = MapServerInfo.BackgroundColor;
            }
            if (time != null)
            {
                mapDesc.TimeValue = time;
            }
            return mapDesc;
        }

        /// <summary>
        /// Show makes visible only the listed layers and their descendants and hides all others.
        /// Hide hides the listed layers and makes all others visible, including layers that are off
        /// by default. Include and Exclude change only the listed layers and keep the defaults for
        /// the rest. Example: a group 0 with children 1 and 2, given show:1, ends with 0 and 1
        /// visible and 2 hidden.
        /// </summary>
        void SetLayers(MapDescription mapDesc)
        {
            if (specifiedLayerIDs != null)
            {
                switch (layersOption)
                {
                    case LayersOption.Show:
                        {
                            int layerID;
                            MapLayerInfo layerInfo;
                            foreach (LayerDescription layerDescription in mapDesc.LayerDescriptions)
                            {
                                layerID = layerDescription.LayerID;
                                layerInfo = RestUtils.GetLayerInfoById(this.MapLayerInfos, layerID);

                                // A layer counts as shown if it is listed or if any ancestor is
                                // listed; the loop climbs ParentLayerID until the lookup returns
                                // null.
                                bool visible = specifiedLayerIDs.Contains(layerID);

                                if (!visible)
                                {
                                    //If a sub(nested) layer was specified, then its parents should be also visible
                                    MapLayerInfo pInfo = RestUtils.GetLayerInfoById(this.MapLayerInfos, layerInfo.ParentLayerID);
                                    while (pInfo != null)
                                    {
                                        if (specifiedLayerIDs.Contains(pInfo.LayerID))
                                        {
                                            visible = true;
                                            break;
                                        }
                                        else
                                        {
                                            pInfo = RestUtils.GetLayerInfoById(this.MapLayerInfos, pInfo.ParentLayerID);
                                        }
                                    }
                                }

                                layerDescription.Visible = visible;

                                if (visible)
                                {
                                    // because of the way the render engine handles the group layer,
                                    // set parents and children Visible=true
                                    SetParentsVisible(mapDesc, layerInfo);
                                    SetChildrenVisible(mapDesc, layerInfo);
                                }
                            }
                        }
                        break;

                    case LayersOption.Hide:
                        foreach (LayerDescription layerDescription in mapDesc.LayerDescriptions)
                        {
                            layerDescription.Visible = !specifiedLayerIDs.Contains(layerDescription.LayerID);
                        }
                        break;

                    case LayersOption.Include:
                        foreach (int layerID in specifiedLayerIDs)
                        {
                            LayerDescription layerDescription = RestUtils.GetLayerDescriptionById(mapDesc.LayerDescriptions, layerID);
                            if (layerDescription != null)
                            {
                                layerDescription.Visible = true;

                                //same as above, to be able to render,
                                //set other layer visible too
                                MapLayerInfo info = RestUtils.GetLayerInfoById(this.MapLayerInfos, layerID);
                                SetParentsVisible(mapDesc, info);
                                SetChildrenVisible(mapDesc, info);
                            }
                        }
                        break;

                    case LayersOption.Exclude:
                        foreach (int layerID in specifiedLayerIDs)
                        {
                            // Exclude does not cascade: children of an excluded group keep their
                            // own visibility.
                            LayerDescription layerDescription = RestUtils.GetLayerDescriptionById(mapDesc.LayerDescriptions, layerID);
                            if (layerDescription != null)
                            {
                                layerDescription.Visible = false;
                            }
                        }
                        break;
                }
            }
        }
        
        /// <summary>
        /// Climbs ParentLayerID until the lookup returns null, turning on every ancestor along the
        /// way.
        /// </summary>
        private void SetParentsVisible(MapDescription mapDesc, MapLayerInfo info)
        {
            MapLayerInfo pInfo = RestUtils.GetLayerInfoById(this.MapLayerInfos, info.ParentLayerID);
            while (pInfo != null)
            {
                LayerDescription pld = RestUtils.GetLayerDescriptionById(mapDesc.LayerDescriptions, pInfo.LayerID);
                pld.Visible = true;
                pInfo = RestUtils.GetLayerInfoById(this.MapLayerInfos, pInfo.ParentLayerID);
            }
        }

        /// <summary>
        /// Depth-first over SubLayerIDs, turning on every descendant; sublayer IDs with no layer
        /// info are skipped along with their subtrees.
        /// </summary>
        private void SetChildrenVisible(MapDescription mapDesc, MapLayerInfo info)
        {
            int[] subLayerIDs = info.SubLayerIDs;
            if (subLayerIDs != null)
            {
                MapLayerInfo cInfo;
                foreach (int layerID in subLayerIDs)
                {
                    cInfo = RestUtils.GetLayerInfoById(this.MapLayerInfos, layerID);
                    if (cInfo != null)
                    {
                        LayerDescription pld = RestUtils.GetLayerDescriptionById(mapDesc.LayerDescriptions, layerID);
                        pld.Visible = true;

                        SetChildrenVisible(mapDesc, cInfo);
                    }
                }
            }
            
        }
    }


    /// <summary>
    /// Always answers with KMZ, whatever format was requested. The base GetFormatter is never
    /// called, so cacheMode keeps its NONE starting value.
    /// </summary>
    class ExportMapKmlRequestHandler : ExportMapRequestHandler    
    {
        public ExportMapKmlRequestHandler(HttpContext context, string folder, string mapServiceName)
            : base(context, folder, mapServiceName)
        {
        }

        protected override ResponseFormatter GetFormatter()
        {
            return new ExportMapKmzFormatter(this, MapServiceName.Replace(' ', '_').Replace('/', '_'));
        }
    }
}
