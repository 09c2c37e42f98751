using System;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.Script.Serialization;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.REST.Security;
using System.Reflection;
using System.Resources;
using ESRI.ArcGIS.TokenService;
using System.Collections;
using System.Linq;
using IEnvelope = ESRI.ArcGIS.Geometry.IEnvelope;
using ISpatialReference = ESRI.ArcGIS.Geometry.ISpatialReference;
using ISpatialReferenceFactory = ESRI.ArcGIS.Geometry.ISpatialReferenceFactory;
using esriSRGeoCSType = ESRI.ArcGIS.Geometry.esriSRGeoCSType;

namespace ESRI.ArcGIS.REST
{
  // Common utilities shared by REST api
  internal class RestUtils
  {
    public const string JSON_START = "{";
    public const string XMIN_PARAM = "xmin";
    public const string XMAX_PARAM = "xmax";
    public const string YMIN_PARAM = "ymin";
    public const string YMAX_PARAM = "ymax";
    public const string SPATIAL_REF_PARAM = "spatialReference";
    public const string HTML_FORMAT = Constants.FORMAT_HTML;
    public const string JSON_FORMAT = Constants.FORMAT_JSON;
    public const string PJSON_FORMAT = Constants.FORMAT_ALIAS_PJSON;
    public const string FORMAT_PARAM = Constants.QS_FORMAT;
    public const string GEOMETRIES_PARAM = Constants.QS_GEOMETRIES;
    public const string IN_SR_PARAM = Constants.QS_IN_SR;
    public const string OUT_SR_PARAM = Constants.QS_OUT_SR;
    public const string BUFFER_SR_PARAM = Constants.QS_BUFFER_SR;
    public const string UNIT_PARAM = Constants.QS_UNIT;
    public const string DISTANCES_PARAM = Constants.QS_DISTANCES;
    public const string UNION_RESULTS_PARAM = Constants.QS_UNION_RESULTS;

    // map between old and new code.  The map and function are currently structured to support arbitrary
    // many to one mapping.  Although, technically, other than the case we have now we don't actually need
    // a Dictionary.
    private static readonly Dictionary<int, int> new_to_old_WkidMap = new Dictionary<int, int>();

    static RestUtils()
    {
      new_to_old_WkidMap.Add(/*newcode =*/3857, /*oldcode =*/102100);
    }

    public static int FindOldWkid(int new_wkid)
    {
      int old_wkid;
      if (new_to_old_WkidMap.TryGetValue(new_wkid, out old_wkid))
      {
        return old_wkid;
      }
      return new_wkid;
    }

    private static ResourceManager rm = null;

    /// <summary>
    /// Gets ResourceManager to get specified resource object.
    /// </summary>
    private static ResourceManager ResourceManager
    {
      get
      {
        if (rm == null)
        {
          Type cur = typeof(RestUtils);

          string res = cur.Namespace + ".Resources.Resources";
          rm = new ResourceManager(res, cur.Module.Assembly);
        }
        return rm;
      }
    }

    /// <summary>
    /// Fetches the string with the given name from the Resources file.
    /// </summary>
    /// <param name="name">The name of the string to fetch.</param>
    /// <returns>The Resource string.</returns>
    public static string GetString(string name)
    {
      return ResourceManager.GetString(name);
    }

    /// <summary>
    /// Determines the row and column of the top-left and bottom-right corners of the given envelope.
    /// </summary>
    /// <param name="env">Envelope in question.</param>
    /// <param name="tci">TileCacheInfo from a service's TileCache.</param>
    /// <param name="lod">LODInfo from a service's TileCache.</param>
    /// <returns>An array of two int arrays.  The first array contains the top-left 
    /// row and column and the second array the bottom right row and column.</returns>
    public static int[][] getBoundaryTileCoords(EnvelopeN env, TileCacheInfo tci, LODInfo lod)
    {
      try
      {
        //if the given envelope is invalid or the tile cache info is invalid
        //then return null.
        PointN origin = (PointN)tci.TileOrigin;
        double res = lod.Resolution;
        double tileWidth = (double)tci.TileCols * res;
        double tileHeight = (double)tci.TileRows * res;
        int topRow = (int)Math.Floor((origin.Y - env.YMax) / tileHeight);
        int topCol = (int)Math.Floor((env.XMin - origin.X) / tileWidth);
        int bottomRow = (int)Math.Floor((origin.Y - env.YMin) / tileHeight);
        int bottomCol = (int)Math.Floor((env.XMax - origin.X) / tileWidth);
        int[][] sol = { new int[] { topRow < 0 ? 0 : topRow, topCol < 0 ? 0 : topCol }, new int[] { bottomRow < 0 ? 0 : bottomRow, bottomCol < 0 ? 0 : bottomCol } };
        return sol;
      }
      catch
      { }
      return null;
    }

    public static int[][] GetBoundaryTileCoords(EnvelopeN env, TileCacheInfo tci, int levelID)
    {
      try
      {
        //if the given envelope is invalid or the tile cache info is invalid
        //then return null.
        PointN origin = (PointN)tci.TileOrigin;
        double res = GetLODInfoById(levelID, tci.LODInfos).Resolution;
        double tileWidth = (double)tci.TileCols * res;
        double tileHeight = (double)tci.TileRows * res;
        int topRow = (int)Math.Floor((origin.Y - env.YMax) / tileHeight);
        int topCol = (int)Math.Floor((env.XMin - origin.X) / tileWidth);
        int bottomRow = (int)Math.Floor((origin.Y - env.YMin) / tileHeight);
        int bottomCol = (int)Math.Floor((env.XMax - origin.X) / tileWidth);
        int[][] sol = { new int[] { topRow<0?0:topRow, topCol<0?0:topCol } , new int[] {bottomRow<0?0:bottomRow, bottomCol<0?0:bottomCol} };
        return sol;
      }
      catch 
      { }
      return null;
    }
    /// <summary>
    /// Retrieves the LODInfo for the supplied levelID from the supplied LODInfos array.
    /// </summary>
    /// <param name="levelID">The levelID of the LODInfo to fetch.</param>
    /// <param name="lods">The array to search for the given LODInfo.</param>
    /// <returns>The matching LODInfo or null if none can be found.</returns>
    internal static LODInfo GetLODInfoById(int levelID, LODInfo[] lods)
    {
      if (lods != null)
      {
        foreach (LODInfo lod in lods)
        {
          if (lod.LevelID == levelID)
            return lod;
        }
      }
      return null;
    }

    /// <summary>
    /// Retrieves the cached RestAppConfig for this site.  If not present, this will also create it.
    /// </summary>
    /// <param name="context">The current HttpContext.</param>
    /// <returns>The RestAppConfig for this site.</returns>
    internal static RestAppConfig GetRestAppConfig(HttpContext context)
    {
      RestAppConfig rAppConfig = HttpRuntime.Cache["restAppConfig"] as RestAppConfig;
      if (rAppConfig == null)
      {
        ClearCache(context);
        rAppConfig = new RestAppConfig(context);
        if (rAppConfig.SecurityCheckFailed)
        {
          Logger.Warn("Unable to check security setting.");
        }
        else
        {
          if (rAppConfig.SecurityEnabled)
            Logger.Info("Security is enabled.");
          else
            Logger.Info("Security is NOT enabled.");
        }
      }
      return rAppConfig;
    }

    /// <summary>
    /// Reads the value for the supplied key from the cache if present
    /// </summary>
    /// <typeparam name="T">The type of object being stored in the cache.</typeparam>
    /// <param name="key">The cache key.</param>
    /// <param name="value">The object to populate from the cache; left unchanged if not present.</param>
    /// <returns>True if found otherwise false.</returns>
    internal static bool ReadFromCache<T>(string key, ref T value)
    {
      if (HttpContext.Current.Cache[key] != null)
      {
        value = (T)HttpContext.Current.Cache[key];
        return true;
      }
      return false;
    }

    private static CacheDependency CacheDependency
    {
      get { return new CacheDependency(null, new string[] { "restCacheKey" }, DateTime.Now); }
    }

    /// <summary>
    /// Inserts the supplied value into the cache under the given key.
    /// Also inserts the restCacheKey dependency.
    /// </summary>
    /// <typeparam name="T">The type of object being stored in the cache.</typeparam>
    /// <param name="context">The HttpContext of this call.</param>
    /// <param name="key">The cache key.</param>
    /// <param name="value">The value to cache.</param>
    /// <returns>The value to cache.</returns>
    internal static T AddToCache<T>(HttpContext context, string key, T value)
    {
      context.Cache.Insert(key, value, CacheDependency);
      return value;
    }

    /// <summary>
    /// Clears the cached items by removing restCacheKey from the cache.
    /// </summary>
    /// <param name="context">The current HttpContext</param>
    internal static void ClearCache(HttpContext context)
    {
      context.Cache.Remove("restCacheKey");
      context.Cache.Insert("restCacheKey", DateTime.Now.ToString());
    }

    /// <summary>
    /// Determines if the supplied connection allows anonymous access to tokens in this REST instance.
    /// </summary>
    /// <param name="connection">The connection to check.</param>
    /// <returns>True if anonymous access is allowed otherwise false.</returns>
    internal static bool IsAnonymousTokenAccessAllowed(AGSServerConnection connection)
    {
      HttpContext context = HttpContext.Current;
      RestAppConfig appConfig = RestUtils.GetRestAppConfig(context);
      if (appConfig.RequireToken)
      {
        RestRequest request = RestRequest.GetRestRequest(context);
        ESRI.ArcGIS.Server.IPermissionsManager pm = connection.ServerObjectManager as ESRI.ArcGIS.Server.IPermissionsManager;
        return pm != null && pm.CheckPermission("?,*", request.Resource, "*");
      }
      return true;
    }

    /// <summary>
    /// Performs a case insensitive search the QueryString and form variables for the given
    /// variable name starting with the QueryString then the form variables.
    /// </summary>
    /// <param name="name">The name of the variable to look for.</param>
    /// <param name="request">The current HttpRequest</param>
    /// <returns>The string value of the variable otherwise null if not found.</returns>
    internal static string GetParamIgnoreCase(string name, HttpRequest request)
    {
      NameValueCollection col = request.QueryString;
      for (int i = 0; i < col.Count; i++)
      {
        if (String.IsNullOrEmpty(col.Keys[i]))
          continue;
        if (string.Compare(col.Keys[i], name, true) == 0)
        {
          return request.QueryString[i];
        }
      }

      //do a case insensitive search in form
      col = request.Form;
      for (int i = 0; i < col.Count; i++)
      {
        if (String.IsNullOrEmpty(col.Keys[i]))
          continue;
        if (string.Compare(col.Keys[i], name, true) == 0)
        {
          return request.Form[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Gets the request's raw URI component and strips any querystring from it.
    /// </summary>
    /// <param name="request">The request to get the URI from.</param>
    /// <returns>The cleaned-up URI.</returns>
    internal static string GetRawURI(HttpRequest request)
    {
      string uri = request.RawUrl;
      int pos = uri.IndexOf("?");
      if (pos != -1)
        uri = uri.Substring(0, pos);

      if (uri.Length == request.ApplicationPath.Length) { return uri; }
      return uri.Substring(request.ApplicationPath.Length + 1);
    }

    /// <summary>
    /// Gets the host header from the current HttpContext
    /// </summary>
    /// <param name="context">The HttpContext of the current request.</param>
    /// <returns>The value of the host HTTP header.</returns>
    internal static string GetHost(HttpContext context)
    {
      string host = context.Request.ServerVariables["SERVER_NAME"];
      if (context.Request.Headers["X-Forwarded-Host"] != null)
        host = context.Request.Headers["X-Forwarded-Host"];
      else if (context.Request.Headers["Host"] != null)
      {
        host = context.Request.Headers["Host"];
      }
      return host;
    }
    /// <summary>
    /// Retrieves the ESRI.ArcGIS.REST.Security.AdminToken from request.  Request can be querystring/formvar/cookie with the 'token' or 'a'.
    /// </summary>
    /// <param name="request">The request containing token param.</param>
    /// <returns>AdminToken if found'token' or 'a' in request.</returns>
    internal static ESRI.ArcGIS.REST.Security.AdminToken GetAdminToken(HttpRequest request)
    {
      string str = GetParamIgnoreCase("a", request) ??
        request.QueryString["token"] ?? request.Form["token"]; //Honor legacy 'token' name in addition to 'a'.
      if (str == null)
      {
        HttpCookie cookie = request.Cookies["a"];
        if (cookie != null)
        {
          str = cookie.Value;
        }
      }
      if (!string.IsNullOrEmpty(str))
      {
        return AdminToken.FromString(str);
      }
      return null;
    }
    /// <summary>
    /// Removes the cookie for the named token.
    /// </summary>
    /// <param name="name">The name of the token cookie to remove.</param>
    internal static void ClearToken(string name)
    {
      HttpCookie cookie = new HttpCookie(name, "");
      // Set an old time to have the client immediately remove this cookie.
      cookie.Expires = DateTime.Now.AddYears(-30);

      HttpContext.Current.Response.Cookies.Add(cookie);
    }

    /// <summary>
    /// Generates an envelope string.
    /// </summary>
    /// <param name="envelope">The envelop to produce a string from.</param>
    /// <returns>The string.</returns>
    internal static string EnvelopeToString(EnvelopeN envelope)
    {
      if (null == envelope) { return ""; }
      return string.Format(CultureInfo.InvariantCulture, "xmin={0},ymin={1},xmax={2},ymax={3}",
        envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMax);
    }
    /// <summary>
    /// Gets the closest LOD info.  Each LOD has a resolution. The resolution tells the ground distance represented by one pixel at a particular scale.
    /// The res is in meters/pixel or foot/pixel depending on the unit of the spatial reference system of the tile.
    /// Find the LOD info, whose res is closest to the diagonal length of the pixel length in geographical unit.
    /// </summary>
    /// <param name="env">The envelope to get the info from.  This is used to find the aspect ratio to determine the number of tile rows and tile cols.</param>
    /// <param name="tci">The tileCacheInfo of the tile.</param>
    /// <returns>The closet LODInfo.</returns>
    internal static LODInfo GetClosestLodInfo(EnvelopeN env, TileCacheInfo tci)
    {
      if (null == tci || null == env) { return null; }
      LODInfo[] lodInfos = tci.LODInfos;
      int count = (lodInfos == null) ? 0 : lodInfos.Length;
      if (count == 0) { return null; }
      LODInfo res = null;
      int tileCol = tci.TileCols;
      double requestCol = Math.Abs(env.XMax - env.XMin);

      double diff = -1.0;
      foreach (LODInfo lod in lodInfos)
      {
        double tmp = Math.Abs(requestCol - tileCol * lod.Resolution);
        if (diff >= 0.0 && tmp > diff) { break; }
        res = lod;
        diff = tmp;
      }
      return res;
    }
    /// <summary>
    /// Gets the corresponding tile's envelop based on the row and col of the tile, the LODInfo, and the TileCacheInfo.
    /// </summary>
    /// <param name="tileRow">The tile row.</param>
    /// <param name="tileCol">The tile col.</param>
    /// <param name="lod">The LODinfo.</param>
    /// <param name="tci">The TileCacheInfo as in the tile cache description.</param>
    /// <returns>The corresponding tile's envelop.</returns>
    internal static EnvelopeN GetTileEnvelope(int tileRow, int tileCol, LODInfo lod, TileCacheInfo tci)
    {
      if (null == lod || null == tci) { return null; }
      EnvelopeN ret = new EnvelopeN();
      // Calculate envelope from the given row and col

      // resolution is how many map units represented for each display pixel
      // the ret is the ground distance represented in each tile
      double resolution = lod.Resolution;
      double tileWidth = tci.TileCols * resolution;
      double tileHeight = tci.TileRows * resolution;
      PointN o = (PointN)tci.TileOrigin;
      double xMin = o.X;
      double yMax = o.Y;
      ret.XMin = xMin + tileCol * tileWidth;
      ret.YMax = yMax - tileRow * tileHeight;
      ret.XMax = xMin + (tileCol + 1) * tileWidth;
      ret.YMin = yMax - (tileRow + 1) * tileHeight;
      ret.SpatialReference = tci.SpatialReference;
      return ret;
    }
    /// <summary>
    /// Converts an enveloep to geographic extent.
    /// </summary>
    /// <param name="env">The envelope to convert.</param>
    /// <returns>The converted envelope.  Null if the combination had an error.</returns>
    internal static EnvelopeN ToGeographicExtent(EnvelopeN env)
    {
      if (null == env || null == env.SpatialReference) { return null; }
      if (env.SpatialReference is GeographicCoordinateSystem) { return env; }
      if (env.SpatialReference.WKT.ToLower().Contains("wgs_1984_web_mercator"))
        return MercatorUtils.Project(env);
      IServerContext serverContext = GetContext();
      IEnvelope full = Converter.ValueObjectToComObject(env, serverContext) as IEnvelope;
      ISpatialReference sr = GetWGS84SpatialReference(serverContext);
      full.Project(sr);
      return Converter.ComObjectToValueObject(full, serverContext, typeof(EnvelopeN)) as EnvelopeN;
    }
    /// <summary>
    /// Clips the envelope to the horizon.
    /// </summary>
    /// <param name="ext">The envelope to clip.</param>
    /// <returns>The clipped envelope.</returns>
    internal static EnvelopeN ClipToHorizon(EnvelopeN ext)
    {
      SpatialReference sr = ext.SpatialReference;
      if (sr == null) { return ext; }
      if (sr is GeographicCoordinateSystem) { return ext; }
      int? wkid = sr.WKID;
      if (wkid.HasValue && Constants.SupportedRegionWKIDs.Contains(wkid.Value))
      {
        return ClipToHorizon(ext, new double[] { -20037508.342787, -20037508.342787, 20037508.342787, 20037508.342787 });
      }
      return ext;
    }
    /// <summary>
    /// Clips the envelope to the the horizon.
    /// </summary>
    /// <param name="ext">The envelope to clip.</param>
    /// <param name="horizon">The horizon  [xMin, yMin, xMax, yMax]</param>
    /// <returns>The clipped envelope.</returns>
    internal static EnvelopeN ClipToHorizon(EnvelopeN ext, double[] horizon)
    {
      double[] input = { ext.XMin, ext.YMin, ext.XMax, ext.YMax };
      bool stale = false;
      for (int i = 0; i < input.Length; i++)
      {
        // avoid nested ifs
        if (i < 2)
        {
          if (input[i] < horizon[i])
          {
            stale = true;
            input[i] = horizon[i];
          }
        }
        else if (input[i] > horizon[i])
        {
          stale = true;
          input[i] = horizon[i];
        }
      }
      if (!stale) { return ext; }
      EnvelopeN ret = Copy(ext);
      ret.XMin = input[0];
      ret.YMin = input[1];
      ret.XMax = input[2];
      ret.YMax = input[3];
      return ret;
    }
    /// <summary>
    /// Projects the supplied envelope into 4326.
    /// </summary>
    /// <param name="env">The envelope to project.</param>
    /// <returns>The projected envelope.</returns>
    internal static EnvelopeN ProjectTo4326(EnvelopeN env)
    {
      IServerContext serverContext = GetContext();
      // Here we break out the transformation into two steps:
      // First convert the geoExtent to an ArcObjects envelope, then project it and convert to a value object.
      IEnvelope full = Converter.ValueObjectToComObject(env, serverContext) as IEnvelope;
      ISpatialReference sr = RestUtils.GetWGS84SpatialReference(serverContext);
      full.Project(sr);
      return Converter.ComObjectToValueObject(full, serverContext, typeof(EnvelopeN)) as EnvelopeN;
    }
    /// <summary>
    /// Gets the current user's info.
    /// </summary>
    /// <returns>The user info represented by the Principal.  Otherwise current identity.</returns>
    internal static string GetUserInfo()
    {
      //Get the user info
      HttpContext context = HttpContext.Current;
      ESRI.ArcGIS.TokenService.Token token = context.Items["token"] as ESRI.ArcGIS.TokenService.Token;
      if (token != null)
        return Utility.GetUserInfo(token.UserName);
      return Utility.GetUserInfo(context);
    }
    /// <summary>
    /// Returns the identity of the REST app as a whole.
    /// </summary>
    /// <returns>The identity or null if none.</returns>
    internal static ESRI.ArcGIS.ADF.Identity GetIdentity()
    {
      return GetIdentity(HttpContext.Current);
    }

    internal static ESRI.ArcGIS.ADF.Identity GetIdentity(HttpContext ctx)
    {
      RestAppConfig appConfig = RestUtils.GetRestAppConfig(ctx);
      if (appConfig.RestConfig.Impersonate)
        return ESRI.ArcGIS.ADF.Identity.FromString(appConfig.RestConfig.GISServer.Identity.EncodedString);
      return null;
    }
    /// <summary>
    /// Retrieves the cached WGS84 spatial reference or creates a cached instance if not present.
    /// </summary>
    /// <param name="ctx">The ServerContext to use to create the SpatialReference if not present in the cache.</param>
    /// <returns>The WGS84 spatial reference.</returns>
    private static ISpatialReference GetWGS84SpatialReference(IServerContext ctx)
    {
      HttpContext context = HttpContext.Current;
      ISpatialReference sr = context.Items["wgs84sr_key"] as ISpatialReference;
      if (sr == null)
      {
        ISpatialReferenceFactory srFactory = (ISpatialReferenceFactory)ctx.CreateObject("esriGeometry.SpatialReferenceEnvironment");
        sr = srFactory.CreateGeographicCoordinateSystem((int)esriSRGeoCSType.esriSRGeoCS_WGS1984);
        context.Items["wgs84sr_key"] = sr;
      }
      return sr;
    }
    /// <summary>
    /// This retrieves cached instance of the IServerContext or creates one and caches it if one doesn't exist.
    /// The context is created using the Identity that the REST app is running as.
    /// </summary>
    /// <returns>The cached/created IserverContext.</returns>
    private static IServerContext GetContext()
    {
      HttpContext context = HttpContext.Current;
      IServerContext ctx = context.Items["context_key"] as IServerContext;
      if (ctx == null)
      {
        RestAppConfig appConfig = RestUtils.GetRestAppConfig(context);
        GISServer gsrv = appConfig.RestConfig.GISServer;
        ESRI.ArcGIS.ADF.Identity identity = GetIdentity();
        AGSServerConnection conn = new AGSServerConnection(gsrv.ServerName, identity, true); // Use tokens
        ctx = conn.ServerObjectManager.CreateServerContext("", "");
        context.Items["context_key"] = ctx;
        context.Items["connection_key"] = conn;
      }
      return ctx;

    }
    /// <summary>
    /// Determines if the supplied string is a valid integer.
    /// </summary>
    /// <param name="strNumber">The string to test.</param>
    /// <returns>True if valid integer otherwise false.</returns>
    public static bool IsInteger(string strNumber)
    {
      Regex objNotIntPattern = new Regex("[^0-9-]");
      Regex objIntPattern = new Regex("^-[0-9]+$|^[0-9]+$");
      return !objNotIntPattern.IsMatch(strNumber) && objIntPattern.IsMatch(strNumber);
    }

    /// <summary>
    /// Determines if the supplied string contains a valid number
    /// </summary>
    /// <param name="strNumber">The string to test.</param>
    /// <returns>True if the string contains a number otherwise false.</returns>
    public static bool IsNumber(string strNumber)
    {
      Regex objNotNumberPattern = new Regex("[^0-9.-]");
      Regex objTwoDotPattern = new Regex("[0-9]*[.][0-9]*[.][0-9]*");
      Regex objTwoMinusPattern = new Regex("[0-9]*[-][0-9]*[-][0-9]*");
      string strValidRealPattern = "^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";
      string strValidIntegerPattern = "^([-]|[0-9])[0-9]*$";
      Regex objNumberPattern = new Regex("(" + strValidRealPattern + ")|(" + strValidIntegerPattern + ")");
      return !objNotNumberPattern.IsMatch(strNumber) &&
             !objTwoDotPattern.IsMatch(strNumber) &&
             !objTwoMinusPattern.IsMatch(strNumber) &&
             objNumberPattern.IsMatch(strNumber);
    }

    /// <summary>
    /// Determines if the supplied value is a number
    /// </summary>
    /// <param name="value">The value to test.</param>
    /// <returns>True if the value parses as a number otherwise false.</returns>
    public static bool IsNumeric(object value)
    {
      double result;
      return double.TryParse(Convert.ToString(value), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out result); 
    }
    /// <summary>
    /// Determines if the path is CW oriented or not.
    /// </summary>
    /// <param name="ring">The path to check.</param>
    /// <returns>True if CW otherwise false.</returns>
    internal static bool IsRingCW(Ring ring)
    {
      if (ring == null) { return true; }
      double sum = 0.0;
      ESRI.ArcGIS.ADF.ArcGISServer.Point[] points = ring.PointArray;
      int len;
      if (points == null || (len = points.Length)<=0) { return true; }
      for (int i = 0; i < len; i++)
      {
        PointN current = (PointN)points[i];
        PointN next = (PointN)points[((i + 1) % len)];

        sum = sum + current.X * next.Y - next.X * current.Y;
      }
      return !(sum > 0.0);
    }

    /// <summary>
    /// Attempts to convert the supplied value into a TimeValue.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <param name="time">(out) The time value.</param>
    /// <returns>True on successful conversion otherwise false.</returns>
    internal static bool TryParseTime(string value, out TimeValue time)
    {
      time = null;
      try
      {
        if (value.Contains(","))
        {
          //try parsing as a time range, if unable to parse as time range then parse
          //as a time instant.
          string[] values = value.Replace(" ", "").Split(',');
          if (values.GetLength(0) != 2) { return false; }
          //try parsing the start time.
          double start;
          double end;
          if (String.Compare(values[0].Trim(), "null", true) == 0)
          {
            start = double.NegativeInfinity;
          }
          else if (!double.TryParse(values[0], out start))
          {
            return false;
          }
          if (String.Compare(values[1].Trim(), "null", true) == 0)
          {
            end = double.PositiveInfinity;
          }
          else if (!double.TryParse(values[1], out end))
          {
            return false;
          }

          if (start == double.NegativeInfinity && end == double.PositiveInfinity)
          {
            //supplying nulls in both values results in no time extent.
            time = null;
            return true;
          }
          TimeExtent te = new TimeExtent();
          if (start == double.NegativeInfinity)
            te.StartTimeSpecified = false;
          else
          {
            te.StartTimeSpecified = true;
            te.StartTime = RestUtils.ToDateTimeUTC(start);
          }
          if (end == double.PositiveInfinity)
            te.EndTimeSpecified = false;
          else
          {
            te.EndTimeSpecified = true;
            te.EndTime = RestUtils.ToDateTimeUTC(end);
          }
          te.Empty = !te.EndTimeSpecified && !te.StartTimeSpecified;
          time = te;
          return true;
        }
        else
        {
          double radix;
          if (!double.TryParse(value, out radix)) { return false; }
          TimeInstant ti = new TimeInstant();
          ti.Time = RestUtils.ToDateTimeUTC(radix);
          time = ti;
          return true;
        }
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Converts the supplied DateTime into human readable milliseconds since epoch.
    /// </summary>
    /// <param name="dateTime">The datetime to convert.</param>
    /// <returns>The number of milliseconds since epoch.</returns>
    internal static double ToMillisecondsSinceEpochLocal(DateTime dateTime)
    {
      DateTime UnixEpochUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
      DateTime UnixEpochLocal = UnixEpochUTC.ToLocalTime();
      return (dateTime - UnixEpochLocal).TotalMilliseconds;
    }

    /// <summary>
    /// Converts the supplied number of milliseconds since epoch into a DateTime.
    /// </summary>
    /// <param name="millisecondsSinceEpoch">The number of milliseconds.</param>
    /// <returns>The converted DateTime.</returns>
    internal static DateTime ToDateTimeLocal(double millisecondsSinceEpoch)
    {
      if (millisecondsSinceEpoch == double.PositiveInfinity) { return DateTime.MaxValue; }
      if (millisecondsSinceEpoch == double.NegativeInfinity) { return DateTime.MinValue; }
      DateTime UnixEpochUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
      return UnixEpochUTC.AddMilliseconds(millisecondsSinceEpoch).ToLocalTime();
    }
    /// <summary>
    /// Converts the supplied DateTime into human readable milliseconds since epoch.
    /// </summary>
    /// <param name="dateTime">The datetime to convert.</param>
    /// <returns>The number of milliseconds since epoch.</returns>
    internal static Double ToMillisecondsSinceEpochUTC(DateTime dateTime)
    {
      DateTime UnixEpochUTC = new DateTime(1970, 1, 1, 0, 0, 0, dateTime.Kind);
      return (dateTime - UnixEpochUTC).TotalMilliseconds;
    }
    /// <summary>
    /// Converts the supplied number of milliseconds since epoch into a DateTime.
    /// </summary>
    /// <param name="millisecondsSinceEpoch">The number of milliseconds.</param>
    /// <returns>The converted DateTime.</returns>
    internal static DateTime ToDateTimeUTC(double millisecondsSinceEpoch)
    {
      if (millisecondsSinceEpoch == double.PositiveInfinity) { return DateTime.MaxValue; }
      if (millisecondsSinceEpoch == double.NegativeInfinity) { return DateTime.MinValue; }
      DateTime UnixEpochUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
      return UnixEpochUTC.AddMilliseconds(millisecondsSinceEpoch);
    }

    public static string CombineUri(string uri1, string uri2)
    {
      if (!string.IsNullOrEmpty(uri1))
      {
        uri1 = uri1.TrimEnd(new char[] { '/' });
        uri1 = uri1.TrimEnd(new char[] { '\\' });
      }
      if (!string.IsNullOrEmpty(uri2))
      {
        uri2 = uri2.TrimStart(new char[] { '/' });
        uri2 = uri2.TrimStart(new char[] { '\\' });
      }
      return string.Format("{0}/{1}", uri1, uri2);
    }
    public static void CreatePictureSymbolsMap(ref Dictionary<string, byte[]> symbolImageMap, FeatureRenderer renderer)
    {
      if (renderer == null)
        return;

      List<Symbol> symbols = new List<Symbol>();
      if (renderer is SimpleRenderer)
      {
        symbols.Add(((SimpleRenderer)renderer).Symbol);
      }
      else if (renderer is UniqueValueRenderer)
      {
        UniqueValueRenderer uvr = (UniqueValueRenderer)renderer;
        symbols.Add(uvr.DefaultSymbol);
        UniqueValueInfo[] uvis = uvr.UniqueValueInfos;
        if (uvis != null && uvis.Length > 0)
        {
          foreach (UniqueValueInfo uvi in uvis)
            symbols.Add(uvi.Symbol);
        }
      }
      else if (renderer is ClassBreaksRenderer)
      {
        ClassBreaksRenderer cbRenderer = (ClassBreaksRenderer)renderer;
        symbols.Add((Symbol)cbRenderer.BackgroundSymbol);
        ClassBreakInfo[] cbis = cbRenderer.ClassBreakInfos;
        if (cbis != null && cbis.Length > 0)
        {
          foreach (ClassBreakInfo cbi in cbis)
            symbols.Add(cbi.Symbol);
        }
      }

      foreach (Symbol symbol in symbols)
      {
        if (symbol is PictureMarkerSymbol)
        {
          PictureMarkerSymbol pms = (PictureMarkerSymbol)symbol;
          if (pms != null && pms.Picture != null)
          {
            int code = System.Convert.ToBase64String(pms.Picture).GetHashCode();
            string hashCode = code.ToString("X");
            if (symbolImageMap.ContainsKey(hashCode) == false)
              symbolImageMap.Add(hashCode, pms.Picture);
            pms.PictureUri = hashCode;
          }
        }
        else if (symbol is PictureFillSymbol)
        {
          PictureFillSymbol pfs = (PictureFillSymbol)symbol;
          if (pfs != null && pfs.Picture != null)
          {
            string hc = System.Convert.ToBase64String(pfs.Picture).GetHashCode().ToString("X");
            if (symbolImageMap.ContainsKey(hc) == false)
              symbolImageMap.Add(hc, pfs.Picture);
            pfs.PictureUri = hc;
          }
        }
      }
    }
    public static void CreateLegendSwatchMap(ref Dictionary<string, byte[]> swatchMap, MapServerLegendInfo legendInfo)
    {
      if (legendInfo == null)
        return;

      foreach (MapServerLegendGroup legendGroup in legendInfo.LegendGroups)
      {
        if (legendGroup.LegendClasses != null)
        {
          foreach (MapServerLegendClass legendClass in legendGroup.LegendClasses)
          {
            if (legendClass != null && legendClass.SymbolImage.ImageData != null)
            {
              string hc = System.Convert.ToBase64String(legendClass.SymbolImage.ImageData).GetHashCode().ToString("X");
              if (swatchMap.ContainsKey(hc) == false)
                swatchMap.Add(hc, legendClass.SymbolImage.ImageData);
              legendClass.SymbolImage.ImageURL = hc;
            }
          }
        }
      }
    }

    /// <summary>
    /// Finds the index of the field with the given name or alias, first matching exactly and then ignoring case.
    /// </summary>
    /// <param name="fieldArray">The fields to search.</param>
    /// <param name="fieldName">The name or alias of the field.</param>
    /// <returns>The index of the field or -1 if not found.</returns>
    public static int GetFieldIndex(Field[] fieldArray, string fieldName)
    {
      int index = -1;
      if (fieldArray != null && !string.IsNullOrEmpty(fieldName))
      {
        for (int i = 0; i < fieldArray.Length; i++)
        {
          if (fieldArray[i].Name == fieldName || fieldArray[i].AliasName == fieldName)
          {
            index = i;
            break;
          }
        }
        if (index == -1)
        {
          for (int i = 0; i < fieldArray.Length; i++)
          {
            if (string.Compare(fieldArray[i].Name, fieldName, true) == 0 || string.Compare(fieldArray[i].AliasName, fieldName, true) == 0)
            {
              index = i;
              break;
            }
          }
        }
      }
      return index;
    }

    public static int GetFieldIndex(Fields fields, string fieldName)
    {
      if (fields != null && !string.IsNullOrEmpty(fieldName))
      {
        Field[] fieldArray = fields.FieldArray;
        return GetFieldIndex(fieldArray, fieldName);
      }
      return -1;
    }

    public static int GetFieldIndex(Fields fields, esriFieldType fieldType)
    {
      if (fields != null)
      {
        Field[] fieldArray = fields.FieldArray;
        if (fieldArray != null)
          return GetFieldIndex(fieldArray, fieldType);
      }
      return -1;
    }

    /// <summary>
    /// Finds the index of the first field of the given type.
    /// </summary>
    /// <param name="fieldArray">The fields to search.</param>
    /// <param name="fieldType">The field type to look for.</param>
    /// <returns>The index of the field or -1 if not found.</returns>
    public static int GetFieldIndex(Field[] fieldArray, esriFieldType fieldType)
    {
      int index = -1;
      if (fieldArray != null)
      {
        for (int i = 0; i < fieldArray.Length; i++)
        {
          if (fieldArray[i].Type == fieldType)
          {
            index = i;
            break;
          }
        }
      }
      return index;
    }

    /// <summary>
    /// Gets the indices of all fields except the geometry field.
    /// </summary>
    /// <param name="fields">The fields.</param>
    /// <param name="geometryFieldIndex">The index of the geometry field.</param>
    /// <returns>The attribute field indices.</returns>
    public static List<int> GetAttributeIndices(Field[] fields, int geometryFieldIndex)
    {
      if (fields == null || fields.Length == 0)
        throw new ArgumentNullException("Unable to generate attribute indices.");
      List<int> indices = new List<int>(fields.Length);
      for (int i = 0; i < fields.Length; i++)
      {
        if (i != geometryFieldIndex)
          indices.Add(i);
      }
      return indices;
    }

    public static MapLayerInfo GetLayerInfoById(MapLayerInfo[] mapLayerInfos, int layerID)
    {
      if (layerID == -1 || mapLayerInfos == null)
        return null;
      foreach (MapLayerInfo layerInfo in mapLayerInfos)
      {
        if (layerInfo.LayerID == layerID)
          return layerInfo;
      }
      return null;
    }

    public static StandaloneTableInfo GetTableInfoById(StandaloneTableInfo[] tableInfos, int ID)
    {
      if (ID == -1 || tableInfos == null)
        return null;
      foreach (StandaloneTableInfo tableInfo in tableInfos)
      {
        if (tableInfo.ID == ID)
          return tableInfo;
      }
      return null;
    }

    public static MapLayerInfo GetLayerInfoByName(MapLayerInfo[] mapLayerInfos, string layerName)
    {
      if (string.IsNullOrEmpty(layerName))
        return null;
      foreach (MapLayerInfo layerInfo in mapLayerInfos)
      {
        if (layerInfo.Name == layerName)
          return layerInfo;
      }
      return null;
    }

    public static string GetLayerNameFromID(MapLayerInfo[] mapLayerInfos, int layerID)
    {
      MapLayerInfo layerInfo = GetLayerInfoById(mapLayerInfos, layerID);
      if (layerInfo == null)
        return "";
      return layerInfo.Name;
    }

    public static LayerDescription GetLayerDescriptionById(LayerDescription[] layerDescriptions, int layerID)
    {
      if (layerID == -1)
        return null;
      foreach (LayerDescription layerDescription in layerDescriptions)
      {
        if (layerDescription.LayerID == layerID)
          return layerDescription;
      }
      return null;
    }

    public static StandaloneTableDescription GetTableDescriptionById(StandaloneTableDescription[] tableDescriptions, int layerID)
    {
      if (layerID == -1)
        return null;
      foreach (StandaloneTableDescription tableDescription in tableDescriptions)
      {
        if (tableDescription.ID == layerID)
          return tableDescription;
      }
      return null;
    }

    /// <summary>
    /// Finds the geometry, score and matched address fields of a set of address candidates.
    /// </summary>
    /// <returns>True if all three fields were found otherwise false.</returns>
    public static bool GetAddressCandidateFieldIndices(RecordSet records, out int geometryIndex, out int scoreIndex, out int matchAddrIndex)
    {
      geometryIndex = -1;
      scoreIndex = -1;
      matchAddrIndex = -1;
      if (records != null && records.Fields != null)
      {
        Field[] fieldArray = records.Fields.FieldArray;
        for (int i = 0; i < fieldArray.Length; i++)
        {
          if (fieldArray[i].Type == esriFieldType.esriFieldTypeGeometry)
            geometryIndex = i;
          else if (fieldArray[i].Name == "Score")
            scoreIndex = i;
          else if (fieldArray[i].Name == "Match_addr")
            matchAddrIndex = i;
        }
      }
      return geometryIndex != -1 && scoreIndex != -1 && matchAddrIndex != -1;
    }

    public static string DoublesToCSV(double[] doubles)
    {
      StringBuilder sb = new StringBuilder("");
      bool first = true;
      if (doubles != null)
      {
        foreach (double d in doubles)
        {
          if (!first)
            sb.Append(", ");
          first = false;
          sb.Append(d);
        }
      }
      return sb.ToString();
    }

    public static string ToCSV<T>(T[] vals)
    {
      if (vals == null)
        return string.Empty;
      bool first = true;
      StringBuilder sb = new StringBuilder();
      foreach (T val in vals)
      {
        if (!first)
          sb.Append(", ");
        first = false;
        sb.Append(val.ToString());
      }
      return sb.ToString();
    }

    /// <summary>
    /// Creates a deep copy of the supplied serializable object.
    /// </summary>
    public static T Copy<T>(T original) where T : class
    {
      BinaryFormatter formatter = new BinaryFormatter();
      using (MemoryStream stream = new MemoryStream(8000))
      {
        formatter.Serialize(stream, original);
        stream.Position = 0;
        return formatter.Deserialize(stream) as T;
      }
    }

    /// <summary>
    /// Computes a hash of the serialized form of the supplied object.
    /// </summary>
    /// <returns>The base64 encoded hash or null if the object could not be hashed.</returns>
    public static string GetHash(object o)
    {
      if (o == null)
        return null;
      try
      {
        MD5 md5 = new MD5CryptoServiceProvider();
        BinaryFormatter formatter = new BinaryFormatter();
        using (MemoryStream stream = new MemoryStream(4000))
        {
          formatter.Serialize(stream, o);
          stream.Position = 0;
          byte[] hash = md5.ComputeHash(stream);
          return Convert.ToBase64String(hash);
        }
      }
      catch
      { }
      return null;
    }

    /// <summary>
    /// Url encodes each segment of the supplied path.
    /// </summary>
    public static string UrlEncode(string s)
    {
      if (string.IsNullOrEmpty(s))
        return s;
      string[] segments = s.Split('/');
      if (segments.Length == 1)
        return HttpUtility.UrlPathEncode(s);
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < segments.Length; i++)
      {
        if (i > 0)
          sb.Append("/");
        sb.Append(HttpUtility.UrlPathEncode(segments[i]));
      }
      return sb.ToString();
    }

    /// <summary>
    /// Converts a quadkey into the level, row and column of the tile.
    /// </summary>
    /// <returns>True if a quadkey was supplied otherwise false.</returns>
    public static bool MapQuadkeyToTile(string quadKey, out int level, out int row, out int col)
    {
      level = row = col = 0;
      if (string.IsNullOrEmpty(quadKey))
        return false;
      int dot = quadKey.IndexOf('.');
      if (dot >= 0)
        quadKey = quadKey.Substring(0, dot);
      level = quadKey.Length;
      for (int i = 0; i < level; i++)
      {
        int bit = 1 << (level - 1 - i);
        switch (quadKey[i])
        {
          case '1':
            col += bit;
            break;
          case '2':
            row += bit;
            break;
          case '3':
            col += bit;
            row += bit;
            break;
        }
      }
      return true;
    }

    public static string EscapeFormat(string text)
    {
      if (text != null)
        return text.Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;").Replace("\"", "&quot;").Replace("'", "&#39;");
      return "";
    }

    public static string EncodeHtml(string str)
    {
      if (string.IsNullOrEmpty(str))
        return "";
      StringBuilder sb = new StringBuilder(str.Length);
      bool lastWasSpace = false;
      foreach (char ch in str)
      {
        if (ch == ' ')
        {
          if (lastWasSpace)
          {
            lastWasSpace = false;
            sb.Append("&nbsp;");
          }
          else
          {
            lastWasSpace = true;
            sb.Append(' ');
          }
          continue;
        }
        lastWasSpace = false;
        if (ch == '"')
          sb.Append("&quot;");
        else if (ch == '`')
          sb.Append("&apos;");
        else if (ch == '&')
          sb.Append("&amp;");
        else if (ch == '<')
          sb.Append("&lt;");
        else if (ch == '>')
          sb.Append("&gt;");
        else if (ch == '\n')
          sb.Append("&lt;br/&gt;");
        else
        {
          int code = (int)ch;
          if (code < 160)
            sb.Append(ch);
          else
          {
            sb.Append("&#");
            sb.Append(code.ToString());
            sb.Append(';');
          }
        }
      }
      return sb.ToString();
    }

    public static SpatialReference WKIDToSpatialReference(int wkid)
    {
      SpatialReference sr;
      if (ProjectionEngineCodeRanges.IsProjected(wkid))
        sr = new ProjectedCoordinateSystem();
      else if (ProjectionEngineCodeRanges.IsGeographic(wkid))
        sr = new GeographicCoordinateSystem();
      else
        sr = new UnknownCoordinateSystem();
      sr.WKID = wkid;
      sr.WKIDSpecified = true;
      return sr;
    }

    public static SpatialReference WKTToSpatialReference(string wkt)
    {
      SpatialReference sr = null;
      int geogcsPos = wkt.IndexOf("GEOGCS");
      int projcsPos = wkt.IndexOf("PROJCS");
      if (geogcsPos != -1 && projcsPos == -1)
        sr = new GeographicCoordinateSystem();
      else if (geogcsPos == -1 && projcsPos != -1)
        sr = new ProjectedCoordinateSystem();
      else if (geogcsPos != -1 && projcsPos != -1)
      {
        if (geogcsPos < projcsPos)
          sr = new GeographicCoordinateSystem();
        else if (geogcsPos > projcsPos)
          sr = new ProjectedCoordinateSystem();
      }
      else
        sr = new UnknownCoordinateSystem();
      sr.WKT = wkt;
      sr.WKIDSpecified = false;
      return sr;
    }

    public static SpatialReference JsonStringToSpatialReference(string srJsonString)
    {
      JavaScriptSerializer serializer = new JavaScriptSerializer();
      IDictionary<string, object> srJson = serializer.DeserializeObject(srJsonString) as Dictionary<string, object>;
      if (srJson == null)
        throw new ArgumentException(GetString("Rest_InvalidSpatialReferenceFormat"));
      return GetJsonSpatialReference(srJson);
    }

    /// <summary>
    /// Converts the service units into the equivalent ArcObjects units.
    /// </summary>
    public static ESRI.ArcGIS.esriSystem.esriUnits ToAoUnits(esriUnits units)
    {
      switch (units)
      {
        case esriUnits.esriCentimeters:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriCentimeters;
        case esriUnits.esriDecimalDegrees:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriDecimalDegrees;
        case esriUnits.esriDecimeters:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriDecimeters;
        case esriUnits.esriFeet:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriFeet;
        case esriUnits.esriInches:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriInches;
        case esriUnits.esriKilometers:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriKilometers;
        case esriUnits.esriMeters:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriMeters;
        case esriUnits.esriMiles:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriMiles;
        case esriUnits.esriMillimeters:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriMillimeters;
        case esriUnits.esriNauticalMiles:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriNauticalMiles;
        case esriUnits.esriPoints:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriPoints;
        case esriUnits.esriYards:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriYards;
        default:
          return ESRI.ArcGIS.esriSystem.esriUnits.esriUnknownUnits;
      }
    }

    public static ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] JsonToGeometries(string json, out esriGeometryType geomType)
    {
      geomType = esriGeometryType.esriGeometryEnvelope;
      esriGeometryType? parsedType;
      ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] geometries = JsonToGeometries2(json, true, out parsedType);
      if (parsedType.HasValue)
        geomType = parsedType.Value;
      return geometries;
    }

    internal static List<string> GetFieldNames(Fields fields)
    {
      Field[] fieldArray = fields.FieldArray;
      List<string> names = new List<string>(fieldArray.Length);
      foreach (Field field in fieldArray)
        names.Add(field.Name);
      return names;
    }

    /// <summary>
    /// Reads geometries either from a comma separated list of x,y coordinates or from a JSON object
    /// holding a geometry type and one or more geometries (optionally read from a url).
    /// </summary>
    public static ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] JsonToGeometries2(string json, bool includeEnvelope, out esriGeometryType? geomType)
    {
      if (!string.IsNullOrEmpty(json) && !json.StartsWith("{"))
      {
        try
        {
          string[] coords = json.Replace(" ", "").Split(',');
          if (coords.Length % 2 == 1)
            throw new ArgumentException();
          int count = coords.Length / 2;
          PointN[] points = new PointN[count];
          int pos = 0;
          for (int i = 0; i < count; i++)
          {
            PointN point = new PointN();
            point.X = Convert.ToDouble(coords[pos++], CultureInfo.InvariantCulture);
            point.Y = Convert.ToDouble(coords[pos++], CultureInfo.InvariantCulture);
            point.IDSpecified = false;
            point.MSpecified = false;
            point.ZSpecified = false;
            points[i] = point;
          }
          geomType = esriGeometryType.esriGeometryPoint;
          return points;
        }
        catch (Exception ex)
        {
          throw new ArgumentException(GetString("Rest_InvalidGeometryFormat"), ex);
        }
      }

      ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] geometries = null;
      geomType = null;
      JavaScriptSerializer serializer = new JavaScriptSerializer();
      IDictionary<string, object> jsonObject = serializer.DeserializeObject(json) as IDictionary<string, object>;
      if (jsonObject == null)
        throw new ArgumentException(GetString("Rest_InvalidGeometryFormat"));
      if (jsonObject.Keys.Contains("url"))
        jsonObject = DeserializeFromUrl(serializer, jsonObject["url"] as string) as IDictionary<string, object>;
      if (!jsonObject.ContainsKey("geometryType"))
        throw new ArgumentException(string.Format(GetString("Rest_UnspecifiedPropertyValue"), "geometryType"));

      bool isEnvelope = false;
      string typeName = (string)jsonObject["geometryType"];
      if (includeEnvelope && string.Compare(typeName, "esriGeometryEnvelope", true) == 0)
        isEnvelope = true;
      else if (!Enum.IsDefined(typeof(esriGeometryType), typeName))
        throw new ArgumentException(string.Format(GetString("Rest_InvalidGeometryTypeValue"), typeName));
      if (!isEnvelope)
        geomType = (esriGeometryType)Enum.Parse(typeof(esriGeometryType), typeName);

      SpatialReference sr = null;
      if (jsonObject.ContainsKey("spatialReference"))
        sr = GetJsonSpatialReference(jsonObject["spatialReference"]);

      object[] geometriesJson = null;
      object geometryJson = null;
      if (jsonObject.Keys.Contains("geometries"))
        geometriesJson = jsonObject["geometries"] as object[];
      else if (jsonObject.Keys.Contains("geometry"))
        geometryJson = jsonObject["geometry"];
      else
        throw new ArgumentException(string.Format(GetString("Rest_UnspecifiedPropertyValue"), "geometries"));

      if (geometriesJson != null && geometriesJson.Length > 0)
      {
        geometries = new ESRI.ArcGIS.ADF.ArcGISServer.Geometry[geometriesJson.Length];
        for (int i = 0; i < geometriesJson.Length; i++)
        {
          if (!isEnvelope)
            geometries[i] = GetGeometry((Dictionary<string, object>)geometriesJson[i], geomType.Value, sr);
          else
            geometries[i] = GetEnvelope((Dictionary<string, object>)geometriesJson[i], sr);
        }
      }
      else if (geometryJson != null)
      {
        geometries = new ESRI.ArcGIS.ADF.ArcGISServer.Geometry[1];
        if (!isEnvelope)
          geometries[0] = GetGeometry((Dictionary<string, object>)geometryJson, geomType.Value, sr);
        else
          geometries[0] = GetEnvelope((Dictionary<string, object>)geometryJson, sr);
      }
      return geometries;
    }

    /// <summary>
    /// Reads the text at an http or https URL that IsAllowedUrl allows. Redirects are not
    /// followed: a redirect could lead to an address that IsAllowedUrl refuses.
    /// </summary>
    internal static string ReadAllowedUrl(string url)
    {
      Uri uri;
      if (!Uri.TryCreate(url, UriKind.Absolute, out uri) ||
          (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) || !IsAllowedUrl(uri))
        throw new ArgumentException(url);
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
      request.AllowAutoRedirect = false;
      using (WebResponse response = request.GetResponse())
      using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Whether JSON input may be read from the URL: from this web server itself (its local
    /// address and port), or from a host none of whose addresses is loopback, private or link-local.
    /// </summary>
    private static bool IsAllowedUrl(Uri uri)
    {
      HttpRequest request = HttpContext.Current.Request;
      IPAddress[] addresses = Dns.GetHostAddresses(uri.DnsSafeHost);
      IPAddress local;
      if (uri.Port.ToString(CultureInfo.InvariantCulture) == request.ServerVariables["SERVER_PORT"] &&
          IPAddress.TryParse(request.ServerVariables["LOCAL_ADDR"], out local) &&
          addresses.All(a => a.Equals(local) || (IPAddress.IsLoopback(a) && IPAddress.IsLoopback(local))))
        return true;
      return !addresses.Any(IsInternal);
    }

    /// <summary>
    /// Whether the address is loopback, unspecified, private (shared included) or link-local.
    /// </summary>
    private static bool IsInternal(IPAddress address)
    {
      IPAddress a = address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
      byte[] b = a.GetAddressBytes();
      if (IPAddress.IsLoopback(a))
        return true;
      if (a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
        return b[0] == 0 || b[0] == 10 || (b[0] == 172 && (b[1] & 0xF0) == 16) || (b[0] == 192 && b[1] == 168)
          || (b[0] == 169 && b[1] == 254) || (b[0] == 100 && (b[1] & 0xC0) == 64);
      return a.Equals(IPAddress.IPv6Any) || a.IsIPv6LinkLocal || a.IsIPv6SiteLocal || (b[0] & 0xFE) == 0xFC;
    }

    /// <summary>
    /// Downloads JSON from the given url and deserializes it.
    /// </summary>
    private static object DeserializeFromUrl(JavaScriptSerializer serializer, string url)
    {
      try
      {
        string content = ReadAllowedUrl(url);
        return serializer.DeserializeObject(content);
      }
      catch (Exception ex)
      {
        string message = string.Format(GetString("Rest_UnableToReadFromURL"), url);
        Logger.Error(message);
        throw new RestException(message, ex, HttpStatusCode.InternalServerError);
      }
    }

    internal static ESRI.ArcGIS.ADF.ArcGISServer.Geometry GetPolyline(string inGeometryStr, SpatialReference sr)
    {
      JavaScriptSerializer serializer = new JavaScriptSerializer();
      Dictionary<string, object> json = serializer.DeserializeObject(inGeometryStr) as Dictionary<string, object>;
      return GetGeometry(json, esriGeometryType.esriGeometryPolyline, sr) as PolylineN;
    }

    internal static ESRI.ArcGIS.ADF.ArcGISServer.Geometry GetPolygon(string inGeometryStr, SpatialReference sr)
    {
      JavaScriptSerializer serializer = new JavaScriptSerializer();
      Dictionary<string, object> json = serializer.DeserializeObject(inGeometryStr) as Dictionary<string, object>;
      return GetGeometry(json, esriGeometryType.esriGeometryPolygon, sr) as PolygonN;
    }

    internal static ESRI.ArcGIS.ADF.ArcGISServer.Geometry GetPoint(string inGeometryStr, SpatialReference sr)
    {
      PointN point;
      if (inGeometryStr.StartsWith("{"))
      {
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        Dictionary<string, object> json = serializer.DeserializeObject(inGeometryStr) as Dictionary<string, object>;
        point = GetGeometry(json, esriGeometryType.esriGeometryPoint, sr) as PointN;
      }
      else
      {
        point = new PointN();
        string[] coords = inGeometryStr.Split(',');
        point.X = double.Parse(coords[0].Trim(), CultureInfo.InvariantCulture);
        point.Y = double.Parse(coords[1].Trim(), CultureInfo.InvariantCulture);
      }
      if (point != null && point.SpatialReference == null)
        point.SpatialReference = sr;
      return point;
    }

    internal static ESRI.ArcGIS.ADF.ArcGISServer.Geometry GetMultipoint(string inGeometryStr, SpatialReference sr)
    {
      JavaScriptSerializer serializer = new JavaScriptSerializer();
      Dictionary<string, object> json = serializer.DeserializeObject(inGeometryStr) as Dictionary<string, object>;
      MultipointN multipoint = GetGeometry(json, esriGeometryType.esriGeometryMultipoint, sr) as MultipointN;
      if (multipoint != null && multipoint.SpatialReference == null)
        multipoint.SpatialReference = sr;
      return multipoint;
    }

    internal static ESRI.ArcGIS.ADF.ArcGISServer.Geometry GetBBox(string inGeometryStr, SpatialReference sr)
    {
      EnvelopeN envelope = new EnvelopeN();
      envelope.SpatialReference = sr;
      if (inGeometryStr.StartsWith("{"))
      {
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        IDictionary<string, object> json = serializer.DeserializeObject(inGeometryStr) as IDictionary<string, object>;
        envelope.XMin = Convert.ToDouble(json["xmin"], CultureInfo.InvariantCulture);
        envelope.XMax = Convert.ToDouble(json["xmax"], CultureInfo.InvariantCulture);
        envelope.YMin = Convert.ToDouble(json["ymin"], CultureInfo.InvariantCulture);
        envelope.YMax = Convert.ToDouble(json["ymax"], CultureInfo.InvariantCulture);
        if (json.ContainsKey("spatialReference"))
          envelope.SpatialReference = GetJsonSpatialReference(json["spatialReference"]);
      }
      else
      {
        string[] coords = inGeometryStr.Split(',');
        envelope.XMin = double.Parse(coords[0].Trim(), CultureInfo.InvariantCulture);
        envelope.YMin = double.Parse(coords[1].Trim(), CultureInfo.InvariantCulture);
        envelope.XMax = double.Parse(coords[2].Trim(), CultureInfo.InvariantCulture);
        envelope.YMax = double.Parse(coords[3].Trim(), CultureInfo.InvariantCulture);
      }
      return envelope;
    }

    /// <summary>
    /// Builds a geometry of the given type from its JSON representation.
    /// </summary>
    /// <param name="json">The deserialized JSON geometry.</param>
    /// <param name="geomType">The type of geometry.</param>
    /// <param name="sr">The spatial reference used when the JSON doesn't specify one.</param>
    /// <returns>The geometry or null if the type is not supported.</returns>
    public static ESRI.ArcGIS.ADF.ArcGISServer.Geometry GetGeometry(Dictionary<string, object> json, esriGeometryType geomType, SpatialReference sr)
    {
      if (json == null)
        return null;
      try
      {
        if (geomType == esriGeometryType.esriGeometryPoint)
        {
          PointN point = new PointN();
          point.X = Convert.ToDouble(json["x"], CultureInfo.InvariantCulture);
          point.Y = Convert.ToDouble(json["y"], CultureInfo.InvariantCulture);
          if (json.ContainsKey("spatialReference"))
            point.SpatialReference = GetJsonSpatialReference(json["spatialReference"]);
          else if (sr != null)
            point.SpatialReference = sr;
          point.ZSpecified = false;
          point.MSpecified = false;
          point.IDSpecified = false;
          return point;
        }
        if (geomType == esriGeometryType.esriGeometryPolyline)
        {
          PolylineN polyline = new PolylineN();
          object[] paths = json["paths"] as object[];
          if (paths != null)
          {
            ESRI.ArcGIS.ADF.ArcGISServer.Path[] pathArray = new ESRI.ArcGIS.ADF.ArcGISServer.Path[paths.Length];
            for (int i = 0; i < paths.Length; i++)
            {
              PointN[] points = JsonToPointArray(paths[i] as object[]);
              pathArray[i] = new ESRI.ArcGIS.ADF.ArcGISServer.Path();
              pathArray[i].PointArray = points;
            }
            polyline.PathArray = pathArray;
            polyline.HasID = false;
            polyline.HasM = false;
            polyline.HasZ = false;
          }
          if (json.ContainsKey("spatialReference"))
            polyline.SpatialReference = GetJsonSpatialReference(json["spatialReference"]);
          else if (sr != null)
            polyline.SpatialReference = sr;
          return polyline;
        }
        if (geomType == esriGeometryType.esriGeometryPolygon)
        {
          PolygonN polygon = new PolygonN();
          object[] rings = json["rings"] as object[];
          if (rings != null)
          {
            Ring[] ringArray = new Ring[rings.Length];
            for (int i = 0; i < rings.Length; i++)
            {
              PointN[] points = JsonToPointArray(rings[i] as object[]);
              ringArray[i] = new Ring();
              ringArray[i].PointArray = points;
            }
            polygon.RingArray = ringArray;
            polygon.HasID = false;
            polygon.HasM = false;
            polygon.HasZ = false;
          }
          if (json.ContainsKey("spatialReference"))
            polygon.SpatialReference = GetJsonSpatialReference(json["spatialReference"]);
          else if (sr != null)
            polygon.SpatialReference = sr;
          return polygon;
        }
        if (geomType == esriGeometryType.esriGeometryMultipoint)
        {
          MultipointN multipoint = new MultipointN();
          object[] points = json["points"] as object[];
          if (points != null)
          {
            multipoint.PointArray = JsonToPointArray(points);
            multipoint.HasID = false;
            multipoint.HasM = false;
            multipoint.HasZ = false;
          }
          if (json.ContainsKey("spatialReference"))
            multipoint.SpatialReference = GetJsonSpatialReference(json["spatialReference"]);
          else if (sr != null)
            multipoint.SpatialReference = sr;
          return multipoint;
        }
        return null;
      }
      catch (Exception ex)
      {
        throw new ArgumentException(GetString("Rest_InvalidGeometryFormat"), ex);
      }
    }

    /// <summary>
    /// Converts an array of [x, y] coordinate arrays into points.
    /// </summary>
    private static PointN[] JsonToPointArray(object[] coordinates)
    {
      PointN[] points = new PointN[coordinates.Length];
      for (int i = 0; i < coordinates.Length; i++)
      {
        object[] coordinate = coordinates[i] as object[];
        points[i] = new PointN();
        points[i].X = Convert.ToDouble(coordinate[0], CultureInfo.InvariantCulture);
        points[i].Y = Convert.ToDouble(coordinate[1], CultureInfo.InvariantCulture);
      }
      return points;
    }

    public static esriGeometryType? GetGeometryType(ESRI.ArcGIS.ADF.ArcGISServer.Geometry geometry)
    {
      if (geometry == null)
        return null;
      if (geometry is PointN)
        return esriGeometryType.esriGeometryPoint;
      if (geometry is EnvelopeN || geometry is PolygonN)
        return esriGeometryType.esriGeometryPolygon;
      if (geometry is PolylineN)
        return esriGeometryType.esriGeometryPolyline;
      if (geometry is MultipointN)
        return esriGeometryType.esriGeometryMultipoint;
      return null;
    }

    public static ESRI.ArcGIS.ADF.ArcGISServer.Geometry GetEnvelope(Dictionary<string, object> json, SpatialReference sr)
    {
      try
      {
        EnvelopeN envelope = new EnvelopeN();
        envelope.SpatialReference = sr;
        envelope.XMin = Convert.ToDouble(json["xmin"], CultureInfo.InvariantCulture);
        envelope.XMax = Convert.ToDouble(json["xmax"], CultureInfo.InvariantCulture);
        envelope.YMin = Convert.ToDouble(json["ymin"], CultureInfo.InvariantCulture);
        envelope.YMax = Convert.ToDouble(json["ymax"], CultureInfo.InvariantCulture);
        if (json.ContainsKey("spatialReference"))
          envelope.SpatialReference = GetJsonSpatialReference(json["spatialReference"]);
        envelope.ZMinSpecified = false;
        envelope.ZMaxSpecified = false;
        envelope.MMinSpecified = false;
        envelope.MMaxSpecified = false;
        return envelope;
      }
      catch (Exception ex)
      {
        throw new ArgumentException(GetString("Rest_InvalidGeometryFormat"), ex);
      }
    }

    public static SpatialReference GetJsonSpatialReference(object json)
    {
      Dictionary<string, object> srJson = json as Dictionary<string, object>;
      if (srJson != null)
      {
        try
        {
          if (srJson.ContainsKey("wkid"))
            return WKIDToSpatialReference((int)srJson["wkid"]);
          if (srJson.ContainsKey("wkt"))
            return WKTToSpatialReference((string)srJson["wkt"]);
        }
        catch
        {
          throw new ArgumentException("Invalid Format for spatial reference.");
        }
      }
      return null;
    }

    public static PolygonN[] JsonToPolygons(string json)
    {
      PolygonN[] polygons = null;
      JavaScriptSerializer serializer = new JavaScriptSerializer();
      object[] jsonArray = serializer.DeserializeObject(json) as object[];
      if (jsonArray == null)
      {
        IDictionary<string, object> jsonObject = serializer.DeserializeObject(json) as IDictionary<string, object>;
        if (jsonObject != null && jsonObject.Keys.Contains("url"))
          jsonArray = DeserializeFromUrl(serializer, jsonObject["url"] as string) as object[];
      }
      if (jsonArray == null)
        throw new ArgumentException(GetString("Rest_InvalidGeometryFormat"));
      if (jsonArray.Length > 0)
      {
        polygons = new PolygonN[jsonArray.Length];
        for (int i = 0; i < jsonArray.Length; i++)
          polygons[i] = GetGeometry((Dictionary<string, object>)jsonArray[i], esriGeometryType.esriGeometryPolygon, null) as PolygonN;
      }
      return polygons;
    }

    public static PolylineN[] JsonToPolylines(string json)
    {
      PolylineN[] polylines = null;
      JavaScriptSerializer serializer = new JavaScriptSerializer();
      object[] jsonArray = serializer.DeserializeObject(json) as object[];
      if (jsonArray == null)
      {
        IDictionary<string, object> jsonObject = serializer.DeserializeObject(json) as IDictionary<string, object>;
        if (jsonObject != null && jsonObject.Keys.Contains("url"))
          jsonArray = DeserializeFromUrl(serializer, jsonObject["url"] as string) as object[];
      }
      if (jsonArray == null)
        throw new ArgumentException(GetString("Rest_InvalidGeometryFormat"));
      if (jsonArray.Length > 0)
      {
        polylines = new PolylineN[jsonArray.Length];
        for (int i = 0; i < jsonArray.Length; i++)
          polylines[i] = GetGeometry((Dictionary<string, object>)jsonArray[i], esriGeometryType.esriGeometryPolyline, null) as PolylineN;
      }
      return polylines;
    }
  }
}
