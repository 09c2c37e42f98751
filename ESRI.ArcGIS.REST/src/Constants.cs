/*
 * Holds the string and integer constants the REST handlers share: service-type names, operation
 * and resource names, cookie and context keys, query-parameter names (the QS_ group) and
 * response-format names (the FORMAT_ group), plus two lists built on first read. The handlers in
 * this document use them in two ways. They match incoming query parameters against these values,
 * as UpdateAttachmentRequestHandler does with QS_ATTACHMENT_ID. They also switch on FORMAT_HTML
 * and FORMAT_JSON to pick a formatter. Several constants share one value, so code that must tell
 * them apart has to do so by context rather than by the string. The class keeps no instance state,
 * and the two lists are its only static state.
 */
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.REST
{
    /// <summary>
    /// Has no access modifier, so it is internal to this assembly. Every member is static or const.
    /// Const values are fixed when the code is compiled, so changing one means rebuilding the code
    /// that uses it.
    /// </summary>
    class Constants
    {
        /// <summary>
        /// Service-type names. ServiceTypes builds its list from eleven of these. WMSServer,
        /// WFSServer, WCSServer and KMLServer are declared here but left out of that list.
        /// </summary>
        public const string WMTSServer = "WMTSServer";
        public const string MapServer = "MapServer";
        public const string GeocodeServer = "GeocodeServer";
        public const string NAServer = "NAServer";
        public const string GPServer = "GPServer";
        public const string GeometryServer = "GeometryServer";
        public const string ImageServer = "ImageServer";
        public const string GlobeServer = "GlobeServer";
        public const string GeoDataServer = "GeoDataServer";
        public const string WMSServer = "WMSServer";
        public const string WFSServer = "WFSServer";
        public const string WCSServer = "WCSServer";
        public const string MobileServer = "MobileServer";
        /// <summary>
        /// The value is "KmlServer", cased differently from the field name KMLServer. An ordinal,
        /// case-sensitive comparison against the text "KMLServer" would not match it.
        /// </summary>
        public const string KMLServer = "KmlServer";
        /// <summary>
        /// These two are namespace URI strings, not names like those above. XML namespace matching
        /// is exact, so they must be kept character for character.
        /// </summary>
        public const string KmlXmlns = "http://www.opengis.net/kml/2.2";
        public const string KmlAtomns = "http://www.w3.org/2005/Atom";
        public const string FeatureServer = "FeatureServer";
        /// <summary>
        /// Shares the value "info" with rasterInfo. A C# switch cannot list both as case labels,
        /// because duplicate constant case values do not compile.
        /// </summary>
        public const string ServerInfo = "info";
        /// <summary>
        /// File names, each including its extension.
        /// </summary>
        public const string ConfigFilename = "rest.config";
        public const string CssFilename = "ESRI.ArcGIS.REST.css";
        /// <summary>
        /// Cookie names. tokenCookieName and sslTokenCookieName differ only by the trailing "2".
        /// adminCookieName has the same one-letter value as QS_ADMIN_TOKEN, so a cookie and a query
        /// parameter of that name carry the same text.
        /// </summary>
        public const string tokenCookieName = "agstoken";
        public const string sslTokenCookieName = "agstoken2";
        public const string adminCookieName = "a";
        public const string getTokenPage = "gettoken.html";
        /// <summary>
        /// Each value is spelled exactly as its field name. Code that stores an item under one of
        /// these keys and code that reads it back must use the same constant for the strings to
        /// match.
        /// </summary>
        public const string context_key = "context_key";
        public const string wgs84sr_key = "wgs84sr_key";
        public const string connection_key = "connection_key";
        public const string rest_headers = "rest_headers";
        /// <summary>
        /// GenerateToken keeps camel case ("generateToken"), while the four before it are all
        /// lowercase. A case-sensitive match therefore needs that exact spelling.
        /// </summary>
        public const string services = "services";
        public const string admin = "admin";
        public const string login = "login";
        public const string logout = "logout";
        public const string GenerateToken = "generateToken";
        /// <summary>
        /// Operation names, each spelled exactly as its field name. areasAndLengths2 and lengths2
        /// are separate values from areasAndLengths and lengths, so the "2" forms never match the
        /// plain ones.
        /// </summary>
        public const string areasAndLengths2 = "areasAndLengths2";
        public const string lengths2 = "lengths2";
        public const string densify = "densify";
        /// <summary>
        /// distance shares its value with QS_DISTANCE. Further down, relation shares its value with
        /// QS_RELATION.
        /// </summary>
        public const string distance = "distance";
        public const string union = "union";
        public const string intersect = "intersect";
        public const string difference = "difference";
        public const string cut = "cut";
        public const string trimExtend = "trimExtend";
        public const string offset = "offset";
        public const string generalize = "generalize";
        public const string autoComplete = "autoComplete";
        public const string reshape = "reshape";
        public const string convexHull = "convexHull";
        public const string project = "project";
        public const string simplify = "simplify";
        public const string buffer = "buffer";
        public const string areasAndLengths = "areasAndLengths";
        public const string lengths = "lengths";
        public const string labelPoints = "labelPoints";
        public const string relation = "relation";
        /// <summary>
        /// Two plural nouns, each spelled exactly as its field name.
        /// </summary>
        public const string versions = "versions";
        public const string replicas = "replicas";
        /// <summary>
        /// submitJob and execute are distinct values. jobs, results and inputs are plain lowercase
        /// nouns, all compared as exact strings.
        /// </summary>
        public const string submitJob = "submitJob";
        public const string execute = "execute";
        public const string jobs = "jobs";
        public const string results = "results";
        public const string inputs = "inputs";
        /// <summary>
        /// The .kmz forms (mapImage.kmz, mapVectors.kmz, regions.kmz, image.kmz, job.kmz) include
        /// the extension, so each differs from a bare counterpart such as mapImage or regions.
        /// </summary>
        public const string kml = "kml";
        public const string map_image = "mapImage";
        public const string map_image_kmz = "mapImage.kmz";
        public const string image_kmz = "image.kmz";
        public const string map_vectors = "mapVectors";
        public const string map_vectors_kmz = "mapVectors.kmz";
        public const string regions_kmz = "regions.kmz";
        public const string regions = "regions";
        /// <summary>
        /// exportImage and identifyImage match their field names. rasterImage, rasterFile,
        /// rasterInfo, queryImage and downloadImage hold "image", "file", "info", "query" and
        /// "download", which differ from their field names.
        /// </summary>
        public const string export = "export";
        public const string exportImage = "exportImage";
        public const string identifyImage = "identifyImage";
        public const string rasterImage = "image";
        public const string rasterFile = "file";
        public const string thumbnail = "thumbnail";
        public const string rasterInfo = "info";
        /// <summary>
        /// queryImage holds "query", the same value as query and queryFeatures below. One string
        /// thus stands for three field names.
        /// </summary>
        public const string queryImage = "query";
        public const string downloadImage = "download";
        public const string job_kmz = "job.kmz";
        public const string identify = "identify";
        public const string find = "find";
        public const string generatekml = "generatekml";
        public const string query = "query";
        public const string queryRelatedRecords = "queryRelatedRecords";
        public const string attachments = "attachments";
        public const string htmlPopup = "htmlPopup";
        public const string findAddressCandidates = "findAddressCandidates";
        public const string reverseGeocode = "reverseGeocode";
        public const string missing = "missing";
        public const string blank = "blank";
        /// <summary>
        /// solveRoute holds "solve", not "solveRoute". solveClosestFacility and solveServiceArea
        /// are spelled as their field names.
        /// </summary>
        public const string solveRoute = "solve";
        public const string solveClosestFacility = "solveClosestFacility";
        public const string solveServiceArea = "solveServiceArea";
        /// <summary>
        /// queryFeatures repeats "query". The edit operations after it match their field names,
        /// with deleteAttachments plural while addAttachment and updateAttachment are singular.
        /// </summary>
        public const string queryFeatures = "query";
        public const string addFeatures = "addFeatures";
        public const string updateFeatures = "updateFeatures";
        public const string deleteFeatures = "deleteFeatures";
        public const string applyEdits = "applyEdits";
        public const string addAttachment = "addAttachment";
        public const string updateAttachment = "updateAttachment";
        public const string deleteAttachments = "deleteAttachments";
        public const string images = "images";
        public const string legend = "legend";
        /// <summary>
        /// The WMTS request names "getcapabilities", "gettile" and "getfeatureinfo" are all
        /// lowercase. wmtsException ("Exception") and wmtsPostSoap ("POST_SOAP") keep other casing,
        /// so a case-sensitive test must match each spelling exactly.
        /// </summary>
        public const string wmtsWsdl = "wsdl";
        /// <summary>
        /// Held as a string, so it compares as text rather than as a version number.
        /// </summary>
        public const string wmtsVersion100 = "1.0.0";
        public const string wmtsGetCapabilities = "getcapabilities";
        public const string wmtsGetTile = "gettile";
        public const string wmtsGetFeatureInfo = "getfeatureinfo";
        public const string wmtsException = "Exception";
        public const string wmtsPostSoap = "POST_SOAP";
        public const int esriConstructOffsetMitered = 2;
        /// <summary>
        /// A two-letter value, with "disable" and "enable" as its two companion words.
        /// </summary>
        public const string ServicesDirectory = "sd";
        public const string ServicesDirectoryDisable = "disable";
        public const string ServicesDirectoryEnable = "enable";
        /// <summary>
        /// Raster function names in mixed case, except STATISTICS, which holds the lowercase
        /// "statistics". SHADERELIEF holds "ShadedRelief", with a "d" its field name lacks.
        /// </summary>
        public const string ASPECT = "Aspect";
        public const string COLORMAP = "Colormap";
        public const string HILLSHADE = "Hillshade";
        public const string NDVI = "NDVI";
        public const string SHADERELIEF = "ShadedRelief";
        public const string SLOPE = "Slope";
        public const string STATISTICS = "statistics";
        public const string STRETCH = "Stretch";
        public const string GAMMA = "Gamma";
        /// <summary>
        /// DefaultCacheMode repeats CacheModeManual's "manual" as a separate constant, so changing
        /// one leaves the other as it was. DefaultCacheTime is a string, not a TimeSpan, and
        /// DefaultCachePeriod is the int 60.
        /// </summary>
        public const string Cache = "cache";
        public const string CacheModeManual = "manual";
        public const string CacheModePeriodic = "periodic";
        public const string CacheModeScheduled = "scheduled";
        public const string DefaultCacheMode = "manual";
        public const int DefaultCachePeriod = 60;
        public const string DefaultCacheTime = "00:00";
        /// <summary>
        /// Key strings, each a single value with no shared spelling among them.
        /// </summary>
        public const string StaticHandler = "staticHandler";
        public const string AppConfigKey = "restAppConfig";
        public const string cacheKey = "restCacheKey";
        public const string requestIP = "requestip";
        /// <summary>
        /// Field-name strings with capitals and an underscore. A lowercase spelling would not match
        /// them under an ordinal comparison.
        /// </summary>
        public const string Shape_Area = "Shape_Area";
        public const string Shape_Length = "Shape_Length";
        /// <summary>
        /// Query-parameter names. UpdateAttachmentRequestHandler compares incoming names with
        /// QS_ATTACHMENT_ID ignoring case, so "ATTACHMENTID" matches as well as "attachmentId".
        /// QS_FORMAT is the one-letter "f", which ServerInfoHtmlFormatter writes literally as
        /// f=json in its link.
        /// </summary>
        public const string QS_FORMAT = "f";
        /// <summary>
        /// QS_RASTER_FORMAT and QS_IMAGE_FORMAT both hold "format", which is distinct from
        /// QS_FORMAT's "f".
        /// </summary>
        public const string QS_RASTER_FORMAT = "format";
        public const string QS_SIZE = "size";
        public const string QS_TIME = "time";
        public const string QS_LAYER_TIME_OPTIONS = "layerTimeOptions";
        public const string QS_BBOX = "bbox";
        public const string QS_BBOX_SR = "bboxSR";
        public const string QS_IMAGE_SR = "imageSR";
        public const string QS_IMAGE_FORMAT = "format";
        public const string QS_IMAGE_DPI = "dpi";
        public const string QS_PIXEL_TYPE = "pixelType";
        public const string QS_PIXEL_SIZE = "pixelSize";
        public const string QS_NO_DATA = "noData";
        public const string QS_INTERPOLATION = "interpolation";
        public const string QS_COMPRESSION_QUALITY = "compressionQuality";
        public const string QS_BAND_IDS = "bandIds";
        public const string QS_TRANSPARENT = "transparent";
        /// <summary>
        /// QS_JSON_CALLBACK_HTML holds "callback.html", a separate value from "callback".
        /// QS_JSON_PRETTY's "pretty" appears literally as pretty=true in ServerInfoHtmlFormatter's
        /// link.
        /// </summary>
        public const string QS_JSON_CALLBACK = "callback";
        public const string QS_JSON_CALLBACK_HTML = "callback.html";
        public const string QS_JSON_PRETTY = "pretty";
        public const string QS_JSON_INDENT = "indent";
        /// <summary>
        /// Layer parameters. QS_LAYER_DEFS is all lowercase ("layerdefs"), and the four after it
        /// are single lowercase words.
        /// </summary>
        public const string QS_LAYERS = "layers";
        public const string QS_LAYER_DEFS = "layerdefs";
        public const string QS_LAYERS_SHOW = "show";
        public const string QS_LAYERS_HIDE = "hide";
        public const string QS_LAYERS_INCLUDE = "include";
        public const string QS_LAYERS_EXCLUDE = "exclude";
        public const string QS_LOCATION = "location";
        public const string QS_DISTANCE = "distance";
        public const string QS_RETURN_TYPE = "returntype";
        public const string QS_GEOMETRIES = "geometries";
        public const string QS_GEOMETRYARRAY = "inGeometryArray";
        public const string QS_POLYGONS = "polygons";
        public const string QS_POLYLINES = "polylines";
        public const string QS_INPOLYGONS = "inPolygons";
        public const string QS_INPOLYLINES = "inPolylines";
        public const string QS_POLYLINE = "polyline";
        /// <summary>
        /// QS_OUT_SR and QS_OUT_SR_LOWERCASE differ only in case. A case-insensitive comparison
        /// treats them as one name; an ordinal comparison treats them as two.
        /// </summary>
        public const string QS_OUT_SR = "outSR";
        public const string QS_OUT_SR_LOWERCASE = "outsr";
        public const string QS_RETURN_IDS_ONLY = "returnIdsOnly";
        public const string QS_RETURN_COUNT_ONLY = "returnCountOnly";
        public const string QS_OBJECT_IDS = "objectIds";
        public const string QS_MAX_ALLOWABLE_OFFSET = "maxAllowableOffset";
        public const string QS_ID = "id";
        public const string QS_RASTER_IDS = "rasterIds";
        public const string QS_RELATIONSHIP_ID = "relationshipId";
        public const string QS_TARGET = "target";
        public const string QS_EXTENDHOW = "extendHow";
        public const string QS_TRIMEXTENDTO = "trimExtendTo";
        public const string QS_LENGTHUNIT = "lengthUnit";
        public const string QS_AREAUNIT = "areaUnit";
        public const string QS_AREA_UNIT_ENUM = "areaUnitEnum";
        public const string QS_BUFFER_SR = "bufferSR";
        public const string QS_DISTANCES = "distances";
        public const string QS_UNIT = "unit";
        public const string QS_OFFSET_UNIT = "offsetUnit";
        public const string QS_DISTANCEUNIT = "distanceUnit";
        public const string QS_UNION_RESULTS = "unionResults";
        public const string QS_WKID = "wkid";
        public const string QS_IN_SR = "inSR";
        public const string QS_SR = "sr";
        public const string QS_CUTTER = "cutter";
        public const string QS_MAXDEVIATION = "maxDeviation";
        public const string QS_DEVIATIONUNIT = "deviationUnit";
        public const string QS_OFFSETDISTANCE = "offsetDistance";
        public const string QS_OFFSETHOW = "offsetHow";
        public const string QS_SIMPLIFYRESULT = "simplifyResult";
        public const string QS_BEVELRATIO = "bevelRatio";
        public const string QS_USEDEVIATIONDENSIFICATION = "useDeviationDensification";
        public const string QS_MAXSEGMENTLENGTH = "maxSegmentLength";
        public const string QS_DENSIFICATIONPARAMETER = "densificationParameter";
        public const string QS_MAP_EXTENT = "mapExtent";
        public const string QS_IMAGE_DISPLAY = "imageDisplay";
        public const string QS_MOSAIC_PROPERTIES = "mosaicProperties";
        public const string QS_MOSAIC_RULE = "mosaicRule";
        public const string QS_RENDERING_RULE = "renderingRule";
        public const string QS_VIEWPOINT_PROPERTIES = "viewpointProperties";
        public const string QS_TEXT = "text";
        public const string QS_GEOMETRY = "geometry";
        public const string QS_INGEOMETRY = "inGeometry";
        public const string QS_GEOMETRIES1 = "geometries1";
        public const string QS_GEOMETRIES2 = "geometries2";
        public const string QS_GEOMETRY1 = "geometry1";
        public const string QS_GEOMETRY2 = "geometry2";
        public const string QS_RESHAPER = "reshaper";
        public const string QS_GEOMETRY_TYPE = "geometryType";
        public const string QS_SPATIAL_REL = "spatialRel";
        /// <summary>
        /// QS_REL_PARAM and QS_SPATIAL_REL_RELATION_PARAM both hold "relationParam".
        /// QS_RELATIONPARAM further down holds the lowercase "relationparam".
        /// </summary>
        public const string QS_REL_PARAM = "relationParam";
        public const string QS_SPATIAL_REL_RELATION_PARAM = "relationParam";
        public const string QS_WHERE = "where";
        public const string QS_OUT_FIELDS = "outFields";
        public const string QS_DEFINITION_EXPRESSION = "definitionExpression";
        public const string QS_RETURN_GEOMETRY = "returnGeometry";
        public const string QS_TOLERANCE = "tolerance";
        public const string QS_SEARCH_TEXT = "searchText";
        public const string QS_CONTAINS = "contains";
        public const string QS_SEARCH_FIELDS = "searchFields";
        /// <summary>
        /// The "env:" prefix is part of the value, so "env:outSR" and "outSR" are different
        /// parameter names.
        /// </summary>
        public const string QS_ENV_OUT_SR = "env:outSR";
        public const string QS_GEODESIC = "geodesic";
        public const string QS_ENV_PROCESS_SR = "env:processSR";
        public const string QS_RETURN_MESSAGES = "returnMessages";
        /// <summary>
        /// Token parameters. QS_ADMIN_TOKEN shares the value "a" with adminCookieName.
        /// </summary>
        public const string QS_USERNAME = "username";
        public const string QS_PASSWORD = "password";
        public const string QS_CLIENT = "client";
        public const string QS_REFERER = "referer";
        public const string QS_IP = "ip";
        public const string QS_EXPIRATION = "expiration";
        public const string QS_TOKEN = "token";
        public const string QS_ADMIN_TOKEN = "a";
        public const string QS_REDIRECT = "redirect";
        public const string QS_MIN_LOD_PIXELS = "minLodPixels";
        public const string QS_MAX_LOD_PIXELS = "maxLodPixels";
        public const string QS_MIN_FADE_EXTENT = "minFadeExtent";
        public const string QS_MAX_FADE_EXTENT = "maxFadeExtent";
        public const string QS_STYLE_URL = "styleUrl";
        public const string QS_DOC_NAME = "docName";
        public const string QS_LAYER_OPTIONS = "layerOptions";
        /// <summary>
        /// Lowercase format words, separate from the FORMAT_ group below.
        /// </summary>
        public const string QS_IMAGEFORMAT_SVG = "svg";
        public const string QS_IMAGEFORMAT_PDF = "pdf";
        /// <summary>
        /// QS_RELATION holds "relation", the same value as the relation operation constant.
        /// </summary>
        public const string QS_RELATION = "relation";
        public const string QS_RELATIONPARAM = "relationparam";
        public const string QS_SERVERVERSION = "serverversion";
        /// <summary>
        /// Routing parameters, each spelled exactly as its field name in camel case.
        /// </summary>
        public const string QS_STOPS = "stops";
        public const string QS_BARRIERS = "barriers";
        public const string QS_POLYLINE_BARRIERS = "polylineBarriers";
        public const string QS_POLYGON_BARRIERS = "polygonBarriers";
        public const string QS_IGNORE_INVALID_LOCATIONS = "ignoreInvalidLocations";
        public const string QS_ACCUMULATE_ATTRIBUTE_NAMES = "accumulateAttributeNames";
        public const string QS_IMPEDANCE_ATTRIBUTE_NAME = "impedanceAttributeName";
        public const string QS_RESTRICTION_ATTRIBUTE_NAMES = "restrictionAttributeNames";
        public const string QS_RESTRICT_U_TURNS = "restrictUTurns";
        public const string QS_USE_HIERARCHY = "useHierarchy";
        public const string QS_RETURN_DIRECTIONS = "returnDirections";
        public const string QS_RETURN_ROUTES = "returnRoutes";
        public const string QS_RETURN_STOPS = "returnStops";
        public const string QS_RETURN_BARRIERS = "returnBarriers";
        public const string QS_RETURN_POLYGON_BARRIERS = "returnPolygonBarriers";
        public const string QS_RETURN_POLYLINE_BARRIERS = "returnPolylineBarriers";
        public const string QS_DIRECTIONS_LANGUAGE = "directionsLanguage";
        public const string QS_DIRECTIONS_STYLE_NAME = "directionsStyleName";
        public const string QS_OUTPUT_LINES = "outputLines";
        public const string QS_FIND_BEST_SEQUENCE = "findBestSequence";
        public const string QS_PRESERVE_FIRST_STOP = "preserveFirstStop";
        public const string QS_PRESERVE_LAST_STOP = "preserveLastStop";
        public const string QS_USE_TIME_WINDOWS = "useTimeWindows";
        public const string QS_START_TIME = "startTime";
        public const string QS_OUTPUT_GEOMETRY_PRECISION = "outputGeometryPrecision";
        public const string QS_OUTPUT_GEOMETRY_PRECISION_UNITS = "outputGeometryPrecisionUnits";
        public const string QS_DIRECTIONS_TIME_ATT_NAME = "directionsTimeAttributeName";
        public const string QS_DIRECTIONS_LENGTH_UNITS = "directionsLengthUnits";
        public const string QS_ATTRIBUTE_PARAMETERS_VALUES = "attributeParameterValues";
        public const string QS_FEATURES = "features";
        public const string QS_ADDS = "adds";
        public const string QS_UPDATES = "updates";
        public const string QS_DELETES = "deletes";
        public const string QS_ATTACHMENT_ID = "attachmentId";
        public const string QS_ATTACHMENT_IDS = "attachmentIds";
        public const string QS_FACILITIES = "facilities";
        public const string QS_INCIDENTS = "incidents";
        /// <summary>
        /// Holds the abbreviated "returnCFRoutes", so this value cannot be rebuilt from the field
        /// name.
        /// </summary>
        public const string QS_RETURN_CLOSEST_FACILITY_ROUTES = "returnCFRoutes";
        public const string QS_RETURN_INCIDENTS = "returnIncidents";
        public const string QS_RETURN_FACILITIES = "returnFacilities";
        public const string QS_FACILITY_RETURN_TYPE = "facilityReturnType";
        /// <summary>
        /// Service-area parameters, again spelled as their field names.
        /// </summary>
        public const string QS_DEFAULT_CUTOFF = "defaultCutoff";
        public const string QS_DEFAULT_TARGET_FACILITY_COUNT = "defaultTargetFacilityCount";
        public const string QS_TRAVEL_DIRECTION = "travelDirection";
        public const string QS_DEFAULT_BREAKS = "defaultBreaks";
        public const string QS_EXCLUDE_SOURCES_FROM_POLYGONS = "excludeSourcesFromPolygons";
        public const string QS_MERGE_SIMILAR_POLYGON_RANGES = "mergeSimilarPolygonRanges";
        public const string QS_OUTPUT_POLYGONS = "outputPolygons";
        public const string QS_OVERLAP_LINES = "overlapLines";
        public const string QS_OVERLAP_POLYGONS = "overlapPolygons";
        public const string QS_SPLIT_LINES_AT_BREAKS = "splitLinesAtBreaks";
        public const string QS_SPLIT_POLYGONS_AT_BREAKS = "splitPolygonsAtBreaks";
        public const string QS_TRIM_OUTER_POLYGON = "trimOuterPolygon";
        public const string QS_TRIM_POLYGON_DISTANCE = "trimPolygonDistance";
        public const string QS_TRIM_POLYGON_DISTANCE_UNITS = "trimPolygonDistanceUnits";
        /// <summary>
        /// Result field names in mixed case: "Score" and "Match_addr".
        /// </summary>
        public const string GEOCODE_SCORE = "Score";
        public const string GEOCODE_MATCH_ADDRESS = "Match_addr";
        /// <summary>
        /// Integer limits with no string counterpart. MAX_INDENT (12) is six times DEFAULT_INDENT
        /// (2).
        /// </summary>
        public const int MAX_COORD_PAIRS = 3;
        public const int DEFAULT_INDENT = 2;
        public const int MAX_INDENT = 12;
        /// <summary>
        /// The handlers shown pick a formatter with a case-sensitive switch on Format against
        /// FORMAT_HTML and FORMAT_JSON. SOERESTJsonFormatter instead compares Format with
        /// FORMAT_JSON ignoring case. So "JSON" falls to the default branch of those switches but
        /// passes that comparison.
        /// </summary>
        public const string FORMAT_HTML = "html";
        public const string FORMAT_JSON = "json";
        public const string FORMAT_HELP = "help";
        public const string FORMAT_IMAGE = "image";
        public const string FORMAT_LYR = "lyr";
        public const string FORMAT_NMF = "nmf";
        public const string FORMAT_JSAPI = "jsapi";
        public const string FORMAT_VE = "ve";
        public const string FORMAT_GMAPS = "gmaps";
        public const string FORMAT_KMZ = "kmz";
        public const string FORMAT_SITEMAP = "sitemap";
        public const string FORMAT_GEOSITEMAP = "geositemap";
        public const string FORMAT_ALIAS_PJSON = "pjson";
        public const string FORMAT_AMF = "amf";

        /// <summary>
        /// Backing fields for the two list properties below. Each stays null until its property is
        /// first read.
        /// </summary>
        private static List<string> names;
        private static List<int> regionWKIDs;

        /// <summary>
        /// Builds the list on first read and returns that same List object on every later read. A
        /// caller that adds or removes an entry therefore changes what every later caller sees.
        /// </summary>
        public static List<string> ServiceTypes
        {
            get
            {
                if (names == null)
                {
                    names = new List<string>();
                    // Eleven names in this order. List.Contains compares strings ordinally and
                    // with case, so Contains("mapserver") returns false while
                    // Contains("MapServer") returns true.
                    names.AddRange(new string[] { WMTSServer, MapServer, GeocodeServer, NAServer, GPServer, GeometryServer, ImageServer, GlobeServer, GeoDataServer, FeatureServer, MobileServer });
                }
                return names;
            }
        }

        /// <summary>
        /// Uses the same build-once pattern as ServiceTypes, returning one shared List of integers.
        /// </summary>
        public static List<int> SupportedRegionWKIDs
        {
            get
            {
                if (regionWKIDs == null)
                {
                    regionWKIDs = new List<int>();
                    // Seventeen integer codes. Contains scans them in order, so Contains(3857)
                    // returns true on reaching the third entry, and a code not listed is compared
                    // against all seventeen.
                    regionWKIDs.AddRange(new int[] { 102113, 102100, 3857, 54001, 54002, 54003, 54004, 54016, 54017, 54034, 53001, 53002, 53003, 53004, 53016, 53017, 53034 });
                }
                return regionWKIDs;
            }
        }
    }
}
