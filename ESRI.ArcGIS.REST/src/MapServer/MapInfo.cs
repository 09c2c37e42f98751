/*
 * Holds what is known about one map of a map service and serves it to callers through read-only
 * properties, plus helpers that build tile cache paths, tile URLs and lock-file checks. The
 * constructor gathers data in a fixed order: server info first, because the drawing-description
 * and subtype ID lists are read from it; then the cache description, which sets
 * hasSingleFusedMapCache; then ReadConfigurationInfo, which reads that flag; then the tile
 * extension and legend swatches. Most proxy calls sit in catches that swallow the exception, so a
 * failed call leaves its field null or at its default. The layer tree, the layer name map, the
 * geographic extents and the image formats are built lazily on first access. LayerNode holds one
 * layer and its child nodes for that tree.
 */
namespace ESRI.ArcGIS.REST.MapServer { 
using System;
using System.IO;
using Path = System.IO.Path;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Compilation;
using System.Web.Configuration;
using System.Web.Caching;
using System.Collections.Generic;

using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.ADF.Connection;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection.AGS;

internal class MapInfo
{

    private string mapName;
    private MapServerInfo mapServerInfo;
    private TileCacheInfo tileCacheInfo;
    private TileImageInfo tileImageInfo;
    private CacheStorageInfo cacheStorageInfo;
    private PropertySet serviceConfigurationInfo;
    private string imageFormats;
    private string tileImageExtension;
    private bool hasSingleFusedMapCache;
    private string physicalCacheDir;
    private string virtualCacheDir;
    private string encodedVirtualCacheDir;
    private bool cacheOnDemand;
    private string outputDir;
    private bool mimeOnly;
    private Dictionary<int, string> layerIdsAndNames;
    private List<LayerNode> layerNodes;
    /// <summary>
    /// Starts true and is overwritten in the constructor; it stays true when there is no cache
    /// description or no cache control info.
    /// </summary>
    private bool clientCachingAllowed = true;
    /// <summary>
    /// Stays -1 only when the configuration has no MaxImageWidth string; int.TryParse writes 0 when
    /// the string is present but does not parse, and the same holds for maxImageHeight.
    /// </summary>
    private int maxImageWidth = -1;
    private int maxImageHeight = -1;
    private EnvelopeN geogInitialExtent;
    private EnvelopeN geogFullExtent;
    /// <summary>
    /// One lock object per key, handed out and removed only under lock(this), so the dictionary
    /// itself is never touched concurrently through those two methods.
    /// </summary>
    private Dictionary<string, object> cacheOnDemandLockObjects = new Dictionary<string, object>();
    private FeatureLayerDrawingDescription[] layerDrawingDescriptions;
    private int[] ids4layersContainDrawingDescription;
    /// <summary>
    /// Null until LayerID2LayerDrawingDescription is first read, which then builds it once.
    /// </summary>
    private Dictionary<int, FeatureLayerDrawingDescription> id2LayerDrawingDescription;
    private MapTableSubtypeInfo[] subTypeInfos;
    private int[] ids4layersWithSubTypes;
    /// <summary>
    /// Filled in the constructor and keyed by MapTableSubtypeInfo.TableID; it stays empty when no
    /// layer or table reports subtypes or when the fetch fails.
    /// </summary>
    private Dictionary<int, MapTableSubtypeInfo> id2LayerSubTypeInfo = new Dictionary<int, MapTableSubtypeInfo>();
    /// <summary>
    /// Shared store for picture-symbol images and legend swatch images; RestUtils fills it by ref,
    /// and GetSymbolImageData reads it by hash.
    /// </summary>
    private Dictionary<string, Byte[]> symbolImageMap = new Dictionary<string, byte[]>();
    private MapServerLegendInfo[] legendInfo;

    //
    // constructors
    //

    public MapInfo(MapServerProxy proxy, AGSServerConnection connection, string mapServiceName, string mapName)
    {
        // Set first because the MapName property passed to the proxy calls below reads this field.
        this.mapName = mapName;
        try
        {
            // A failure here is swallowed and leaves mapServerInfo null; the ID lists built just
            // below read their layer infos from it.
            this.mapServerInfo = proxy.GetServerInfo(this.MapName);

        }
        catch
        {
        }
        try
        {
            // Kept for the lazy ImageFormats property, which scans its PropertyArray.
            this.serviceConfigurationInfo = proxy.GetServiceConfigurationInfo();

        }
        catch
        {
        }

        CacheDescriptionInfo cacheDescriptionInfo = null;

        // IDs of the layers whose HasLayerDrawingDescription flag is set; the list is empty, never
        // null, when the map has no layer infos.
        this.ids4layersContainDrawingDescription = this.GetIDs4LayersContainDrawingDescription();
        if (this.ids4layersContainDrawingDescription != null && this.ids4layersContainDrawingDescription.Length > 0)
        {
            ServerSymbolOutputOptions opts = new ServerSymbolOutputOptions();
            opts.PictureOutputType = esriServerPictureOutputType.esriServerPictureImageURL;
            // With XML-serialized proxy types, the Specified flag must be true or
            // PictureOutputType is not sent.
            opts.PictureOutputTypeSpecified = true;
            // This call is not wrapped in a try, so a failure here propagates out of the
            // constructor.
            LayerDrawingDescription[] defaultDescs = proxy.GetDefaultLayerDrawingDescriptions(mapName, this.ids4layersContainDrawingDescription, opts);
            // Descriptions that are not FeatureLayerDrawingDescription become null entries, so the
            // array keeps the length and order of defaultDescs.
            layerDrawingDescriptions = GetFeatureLayerDrawingDescriptions(defaultDescs);
            this.CreatePictureSymbolsMap(this.layerDrawingDescriptions);
        }

        // Layer and standalone table IDs whose HasSubtype is both specified and true.
        this.ids4layersWithSubTypes = GetIDs4LayersWithSubTypes();
        if (this.ids4layersWithSubTypes != null && this.ids4layersWithSubTypes.Length > 0)
        {
            try
            {
                this.subTypeInfos = proxy.GetMapTableSubtypeInfos(mapName, this.ids4layersWithSubTypes);

                foreach (MapTableSubtypeInfo si in subTypeInfos)
                {
                    // Add throws on a repeated TableID; the catch below then logs, and the entries
                    // added before the repeat are kept.
                    this.id2LayerSubTypeInfo.Add(si.TableID, si);
                }
            }
            catch (Exception e)
            {
                // Any failure, whether from the proxy call or from the loop, is only logged, so
                // construction goes on with a partial or empty subtype map.
                Logger.Warn("Max. Domain count exceeded. Cannot show 'type' information related to service.", e);
            }
        }


        try
        {
            // On failure cacheDescriptionInfo stays null, which makes hasSingleFusedMapCache false
            // and clientCachingAllowed true below.
            cacheDescriptionInfo = proxy.GetCacheDescriptionInfo(this.MapName);
        }
        catch
        {
        }
        try
        {
            this.cacheStorageInfo = proxy.GetCacheStorageInfo(this.MapName);
        }
        catch
        {
        }
        // All three conditions must hold: for example, a description whose ServiceType is
        // SingleFusedMapCache but whose TileCacheInfo is null still gives false.
        this.hasSingleFusedMapCache = (cacheDescriptionInfo != null) &&
            cacheDescriptionInfo.TileCacheInfo != null &&
            cacheDescriptionInfo.ServiceType == esriCachedMapServiceType.SingleFusedMapCache;

        this.clientCachingAllowed = cacheDescriptionInfo != null && cacheDescriptionInfo.CacheControlInfo != null?
            cacheDescriptionInfo.CacheControlInfo.ClientCachingAllowed: true;

        // Must run after hasSingleFusedMapCache is set, because ReadConfigurationInfo reads cache
        // directories and the on-demand flag only when that flag is true.
        this.ReadConfigurationInfo(connection, mapServiceName, proxy);

        if (this.hasSingleFusedMapCache)
        {
            try
            {
                this.tileCacheInfo = cacheDescriptionInfo.TileCacheInfo;
                if (this.tileCacheInfo != null)
                {
                    this.tileImageInfo = cacheDescriptionInfo.TileImageInfo;

                    // The mapping ignores case: "JPEG" gives "jpg" and "MIXED" gives "mixed". Any
                    // other value, including a null format or a missing TileImageInfo, falls
                    // through to "png".
                    string cacheTileFormat = this.tileImageInfo == null ? null : this.tileImageInfo.CacheTileFormat;
                    if ("JPEG".Equals(cacheTileFormat, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.tileImageExtension = "jpg";
                    }
                    else if ("MIXED".Equals(cacheTileFormat, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.tileImageExtension = "mixed";
                    }
                    else
                    {
                        this.tileImageExtension = "png";
                    }
                }
            }
            catch
            {
            }
        }
        {
            // This block is not under the if above, so the legend is fetched for every map, cached
            // or not.
            try
            {
                ImageType imageType = new ImageType();
                imageType.ImageFormat = esriImageFormat.esriImagePNG;
                imageType.ImageReturnType = esriImageReturnType.esriImageReturnMimeData;

                // we only need the dimension of the swatch for image size
                MapServerLegendPatch mapServerLegendPatch = new MapServerLegendPatch();
                // A 20 by 20 patch at 96 DPI sets the pixel size of every swatch image stored in
                // symbolImageMap.
                mapServerLegendPatch.Width = 20;
                mapServerLegendPatch.Height = 20;
                mapServerLegendPatch.ImageDPI = 96;

                this.legendInfo = proxy.GetLegendInfo(
                    this.mapName,
                    null,
                    mapServerLegendPatch,
                    imageType);

                // The swatches go into the same symbolImageMap as the picture symbols, so a single
                // hash lookup serves both.
                this.CreateLegendSwatchMap(this.legendInfo);
            }
            catch { }
        }
    }

    public MapServerLegendInfo[] LegendInfo
    {
        get { return legendInfo; }
    }

    public string MapName
    {
        get { return mapName; }
    }
    public MapServerInfo MapServerInfo
    {
        get { return mapServerInfo; }
    }
    public bool HasSingleFusedMapCache
    {
        get { return hasSingleFusedMapCache; }
    }

    public Dictionary<int, FeatureLayerDrawingDescription> LayerID2LayerDrawingDescription
    {
        get
        {
            // Built on first use; stays empty if no drawing descriptions were fetched, and null
            // entries are skipped. Duplicate layer IDs make Add throw.
            if (this.id2LayerDrawingDescription == null)
            {
                this.id2LayerDrawingDescription = new Dictionary<int, FeatureLayerDrawingDescription>();
                foreach (FeatureLayerDrawingDescription desc in this.layerDrawingDescriptions ?? new FeatureLayerDrawingDescription[0])
                {
                    if (desc != null)
                        this.id2LayerDrawingDescription.Add(desc.SourceLayerID, desc);
                }
            }
            return this.id2LayerDrawingDescription;
        }
    }

    public Dictionary<int, MapTableSubtypeInfo> LayerID2SubTypeInfo
    {
        get
        {
            return this.id2LayerSubTypeInfo;
        }
    }

    public bool ClientCachingAllowed
    {
        get { return this.clientCachingAllowed; }
    }

    public TileCacheInfo TileCacheInfo
    {
        get { return tileCacheInfo; }
    }
    public CacheStorageInfo CacheStorageInfo
    {
        get { return cacheStorageInfo; }
    }
    public TileImageInfo TileImageInfo
    {
        get { return tileImageInfo; }
    }
    public string TileImageExtension
    {
        get { return tileImageExtension; }
    }
    public PointN TileOrigin
    {
        // Valid only when a tile cache was found; otherwise tileCacheInfo is null and reading this
        // property throws.
        get { return (PointN)tileCacheInfo.TileOrigin; }
    }
    public string PhysicalCacheDir
    {
        get { return physicalCacheDir; }
    }
    public string VirtualCacheDir
    {
        get { return virtualCacheDir; }
    }
    public string EncodedVirtualCacheDir
    {
        get { return encodedVirtualCacheDir; }
    }
    public bool CacheOnDemand
    {
        get { return cacheOnDemand; }
    }
    public int MaxImageWidth
    {
        get { return maxImageWidth; }
    }
    public int MaxImageHeight
    {
        get { return maxImageHeight; }
    }
    public string OutputDir
    {
        get { return outputDir; }
    }
    public bool MimeOnly
    {
        get { return mimeOnly; }
    }
    public string ImageFormats
    {
        get
        {
            // Only a non-empty result is cached. When no matching key exists, or its value is not
            // a string, every call scans the property array again and returns null.
            if (!String.IsNullOrEmpty(imageFormats))
                return imageFormats;

            for (int i = 0; i < this.serviceConfigurationInfo.PropertyArray.Length; i++)
            {
                PropertySetProperty prop = this.serviceConfigurationInfo.PropertyArray[i];
                // The key match ignores case, so "SupportedImageFormatTypes" and
                // "supportedimageformattypes" both match; the first match wins.
                if (prop.Key.ToLower() == "supportedimageformattypes")
                {
                    imageFormats = prop.Value as string;
                    break;
                }
            }
            return imageFormats;
        }
    }
    public EnvelopeN InitialExtent
    {
        // InitialExtent and Extent both read mapServerInfo.Extent, so they always return the same
        // envelope.
        get { return (EnvelopeN)this.mapServerInfo.Extent; }
    }
    public EnvelopeN GeogInitialExtent
    {
        get
        {
            if (this.geogInitialExtent == null)
            {
                // Converted once from InitialExtent and cached; GeogFullExtent below does the same
                // with FullExtent.
                geogInitialExtent = RestUtils.ToGeographicExtent(this.InitialExtent);
            }
            return geogInitialExtent;
        }
    }
    public EnvelopeN Extent
    {
        get { return (EnvelopeN)this.mapServerInfo.Extent; }
    }
    public EnvelopeN FullExtent
    {
        get { return (EnvelopeN)this.mapServerInfo.FullExtent; }
    }
    public EnvelopeN GeogFullExtent
    {
        get
        {
            if (this.geogFullExtent == null)
            {
                geogFullExtent = RestUtils.ToGeographicExtent(this.FullExtent);
            }
            return geogFullExtent;
        }
    }
    public string Units
    {
        // Enum.GetName returns the member name, or null when the value matches no esriUnits
        // member.
        get { return Enum.GetName(typeof(esriUnits), this.mapServerInfo.Units); }
    }
    public string Description
    {
        get { return this.mapServerInfo.Description; }
    }

    public Dictionary<int, string> LayerIdsAndNames
    {
        get
        {
            if (this.layerIdsAndNames == null)
            {
                // Built once from layers and then standalone tables; Add throws if a table shares
                // an ID with a layer or with another table.
                this.layerIdsAndNames = new Dictionary<int, string>();
                if (this.mapServerInfo.MapLayerInfos != null && this.mapServerInfo.MapLayerInfos.Length > 0)
                {
                    foreach (MapLayerInfo layerInfo in this.mapServerInfo.MapLayerInfos)
                    {
                        this.layerIdsAndNames.Add(layerInfo.LayerID, layerInfo.Name);
                    }
                }
                if (this.mapServerInfo.StandaloneTableInfos != null && this.mapServerInfo.StandaloneTableInfos.Length > 0)
                {
                    foreach (StandaloneTableInfo subTableInfo in this.mapServerInfo.StandaloneTableInfos)
                    {
                        this.layerIdsAndNames.Add(subTableInfo.ID, subTableInfo.Name);
                    }
                }
            }
            return this.layerIdsAndNames;
        }
    }
    public int[] IDs4LayersContainDrawingDescription
    {
        get { return this.ids4layersContainDrawingDescription; }
    }

    public string CopyrightText
    {
        get { return this.mapServerInfo.CopyrightText; }
    }

    public SpatialReference SpatialReference
    {
        get { return this.mapServerInfo.SpatialReference; }
    }

    public bool SupportsVE
    {
        get
        {
            // True only when the tile cache spatial reference has one of the three WKIDs listed;
            // maps without a tile cache give false.
            if (this.TileCacheInfo != null && this.TileCacheInfo.SpatialReference != null)
            {
                int wkid = this.TileCacheInfo.SpatialReference.WKID;
                if (wkid == 102113 || wkid == 102100 || wkid == 3857)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool SupportsGMaps
    {
        get
        {
            if (this.TileCacheInfo != null && this.TileCacheInfo.SpatialReference != null &&
                (this.TileCacheInfo.SpatialReference.WKID == 102113 ||
                 this.TileCacheInfo.SpatialReference.WKID == 102100 ||
                 this.TileCacheInfo.SpatialReference.WKID == 3857))
            {
                // Besides the same three WKIDs, this also needs a non-empty GMapsKey in the REST
                // app config, which is read through HttpContext.Current on every call.
                RestAppConfig config = RestUtils.GetRestAppConfig(HttpContext.Current);
                if (!string.IsNullOrEmpty(config.RestConfig.JsApi.GMapsKey))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public List<LayerNode> LayerNodes
    {
        get
        {
            if (this.layerNodes == null)
            {
                this.layerNodes = this.GetLayerNodes();
            }
            return this.layerNodes;
        }
    }

    private List<LayerNode> GetLayerNodes()
    {
        // Roots are layers with a negative ParentLayerID. For example, layers 0 (parent -1), 1
        // (parent 0) and 2 (parent 1) give one root 0, with child 1, with child 2.
        List<LayerNode> list = new List<LayerNode>();

        MapLayerInfo[] mapLayerInfos = this.mapServerInfo.MapLayerInfos;
        if (mapLayerInfos != null)
        {
            foreach (MapLayerInfo mapLayerInfo in mapLayerInfos)
            {
                if (mapLayerInfo.ParentLayerID < 0)
                {
                    // The description is matched by layer ID within the default map description's
                    // layer descriptions.
                    LayerDescription description = RestUtils.GetLayerDescriptionById(
                        this.mapServerInfo.DefaultMapDescription.LayerDescriptions, mapLayerInfo.LayerID);

                    LayerNode node = new LayerNode(mapLayerInfo, description);
                    AddChildLayers(node, mapLayerInfos);
                    list.Add(node);
                }
            }
        }

        return list;
    }

    private void AddChildLayers(LayerNode node, MapLayerInfo[] mapLayerInfos)
    {
        // Scans the whole array once per node, so the build cost grows with the square of the
        // layer count; recursion ends only when the parent links hold no cycle.
        int layerId = node.LayerID;
        foreach (MapLayerInfo info in mapLayerInfos)
        {
            if (info.ParentLayerID == layerId)
            {
                LayerDescription description = RestUtils.GetLayerDescriptionById(
                    this.mapServerInfo.DefaultMapDescription.LayerDescriptions, info.LayerID);

                LayerNode childNode = new LayerNode(info, description);
                node.Children.Add(childNode);
                AddChildLayers(childNode, mapLayerInfos);
            }
        }
    }


    /// <summary>
    /// Hands out the same object for the same key until it is removed, so callers that lock on it
    /// do the work for a key one at a time.
    /// </summary>
    public object GetCacheOnDemandLockObject(string key)
    {
        lock (this)
        {
            if (cacheOnDemandLockObjects.ContainsKey(key))
            {
                return cacheOnDemandLockObjects[key];
            }
            else
            {
                object lockObject = new object();
                cacheOnDemandLockObjects.Add(key, lockObject);
                return lockObject;
            }
        }
    }

    public void RemoveCacheOnDemandLockObject(string key)
    {
        // After removal, the next Get for that key creates a new object, and a caller still
        // holding the old object no longer excludes callers that receive the new one.
        lock (this)
        {
            if (cacheOnDemandLockObjects.ContainsKey(key))
            {
                cacheOnDemandLockObjects.Remove(key);
            }
        }
    }

    private FeatureLayerDrawingDescription[] GetFeatureLayerDrawingDescriptions(LayerDrawingDescription[] descs)
    {
        // Null or empty input gives an empty array, not null.
        List<FeatureLayerDrawingDescription> l = new List<FeatureLayerDrawingDescription>();
        if (descs != null && descs.Length > 0)
        {
            FeatureLayerDrawingDescription fdesc;
            foreach (LayerDrawingDescription desc in descs)
            {
                fdesc = desc as FeatureLayerDrawingDescription;
                l.Add(fdesc);
            }
        }
        return l.ToArray();
    }

    private int[] GetIDs4LayersContainDrawingDescription()
    {
        List<int> l = new List<int>();
        if (this.MapServerInfo.MapLayerInfos == null)
        {
            return l.ToArray();
        }
        foreach (MapLayerInfo info in this.MapServerInfo.MapLayerInfos)
        {
            if (info.HasLayerDrawingDescription)
            {
                l.Add(info.LayerID);
            }
        }
        return l.ToArray();
    }

    private int[] GetIDs4LayersWithSubTypes()
    {
        List<int> l = new List<int>();
        if (this.MapServerInfo.MapLayerInfos != null)
        {
            foreach (MapLayerInfo info in this.MapServerInfo.MapLayerInfos)
            {
                // Entries whose HasSubtype value was not specified are skipped rather than treated
                // as false.
                if (!info.HasSubtypeSpecified)
                {
                    continue;
                }
                if (info.HasSubtype == true)
                {
                    l.Add(info.LayerID);
                }
            }
        }
        if (this.MapServerInfo.StandaloneTableInfos != null)
        {
            foreach (StandaloneTableInfo info in this.MapServerInfo.StandaloneTableInfos)
            {
                if (!info.HasSubtypeSpecified)
                {
                    continue;
                }
                if (info.HasSubtype == true)
                {
                    l.Add(info.ID);
                }
            }
        }
        return l.ToArray();
    }

    //
    // private methods
    //

    private void ReadConfigurationInfo(AGSServerConnection connection, string mapServiceName, MapServerProxy proxy)
    {
        // Without a server object admin, only the virtual cache directory step at the end runs,
        // and the width, height, output dir and MIME settings keep their defaults.
        string str;
        ESRI.ArcGIS.Server.IServerObjectAdmin soAdmin = connection.ServerObjectAdmin;
        if (soAdmin != null)
        {
            // Reads the configuration of the service as a "MapServer" type; the property reads
            // below come from it.
            ESRI.ArcGIS.Server.IServerObjectConfiguration soc = soAdmin.GetConfiguration(mapServiceName, "MapServer");
            if (this.HasSingleFusedMapCache)
            {
                try
                {
                    string cacheDir = soc.Properties.GetProperty("CacheDir") as string;
                    if (string.IsNullOrEmpty(cacheDir))
                    {
                        Logger.Warn("Cannot get physical cache dir for map '" + mapName + "'. Make physical cache dir accessible to this application to give users access to the tiles.");
                    }
                    // For example, CacheDir "D:\cache" and map "Layers" give "D:\cache\Layers".
                    // The path is still built and checked after the empty-CacheDir warning, and it
                    // is reset to null when the directory does not exist.
                    this.physicalCacheDir = String.Format("{0}{1}{2}", cacheDir, Path.DirectorySeparatorChar, this.MapName);
                    if (!Directory.Exists(this.physicalCacheDir))
                    {
                        Logger.Warn("Physical cache dir '" + this.physicalCacheDir + "' for map '" + mapName + "' not found. This dir must be accessible to this application.");
                        this.physicalCacheDir = null;
                    }
                }
                catch
                {
                }
                try
                {
                    str = soc.Properties.GetProperty("CacheOnDemand") as string;
                    if (str != null)
                    {
                        // TryParse leaves cacheOnDemand false when the string is not "true" or
                        // "false", in any letter case.
                        Boolean.TryParse(str, out this.cacheOnDemand);
                    }
                }
                catch
                {
                }
            }

            // These two reads are outside any try, so an exception from GetProperty here
            // propagates out of the constructor.
            str = soc.Properties.GetProperty("MaxImageWidth") as string;
            if (str != null)
            {
                int.TryParse(str, out this.maxImageWidth);
            }
            str = soc.Properties.GetProperty("MaxImageHeight") as string;
            if (str != null)
            {
                int.TryParse(str, out this.maxImageHeight);
            }
            try
            {
                this.outputDir = soc.Properties.GetProperty("OutputDir") as string;
            }
            catch { }
            // The MIME flag and the server output directory are looked up only when the
            // configuration gives no OutputDir.
            if (String.IsNullOrEmpty(this.outputDir))
            {
                try
                {
                    string s = soc.Properties.GetProperty("SupportedImageReturnTypes") as string;
                    // True only when SupportedImageReturnTypes equals "MIME" ignoring case; a
                    // missing value compares as null and gives false.
                    this.mimeOnly = (0 == String.Compare(s, "MIME", true));
                }
                catch { }
                try
                {
                    // Walks the server directories until it finds the first one of output type; if
                    // none is found, outputDir stays empty.
                    IEnumServerDirectory enumer = soAdmin.GetServerDirectories();
                    IServerDirectory2 dir = enumer.Next() as IServerDirectory2;
                    while (dir != null && dir.Type != esriServerDirectoryType.esriSDTOutput)
                    {
                        dir = enumer.Next() as IServerDirectory2;
                    }
                    if (dir != null)
                    {
                        this.outputDir = dir.Path;
                    }
                }
                catch { }
            }
        }

        if (this.hasSingleFusedMapCache)
        {
            try
            {
                this.virtualCacheDir = proxy.GetVirtualCacheDirectory(this.MapName, -1);
                if (!string.IsNullOrEmpty(this.virtualCacheDir))
                {
                    this.virtualCacheDir = virtualCacheDir.Substring(0, virtualCacheDir.LastIndexOf("/"));

                    if (this.virtualCacheDir != null)
                    {
                        int index = this.virtualCacheDir.IndexOf("://");
                        if (index < 0)
                        {
                            this.encodedVirtualCacheDir = this.virtualCacheDir;
                        }
                        else
                        {
                            string urlPrefix = this.virtualCacheDir.Substring(0, index + "://".Length);
                            string urlSuffix = this.virtualCacheDir.Substring(index + "://".Length);

                            this.encodedVirtualCacheDir = urlPrefix + RestUtils.UrlEncode(urlSuffix);
                        }
                    }
                }
            }
            catch (MatchingETagException e)
            {
                // MatchingETagException is passed on to the caller; every other exception is only
                // logged.
                throw e;
            }
            catch (Exception e)
            {
                Logger.Error("Couldn't get virtual cache directory", e);
            }

            // When both are null, tile paths cannot be built from the cache directories, and
            // GetTileUrl can return a URL only when an alternate directory is given.
            if (this.physicalCacheDir == null && this.virtualCacheDir == null)
            {
                Logger.Warn("Neither the physical nor the virtual cache directories are accessible. Cached tiles may be unavailable to the users. However, if configured, an attempt will be made to fetch the tiles from the web services tile handler.");
            }
        }
    }

    public string GetSuperTileGenerationRelativePath(string layer, int level, int row, int col)
    {
        // A supertile spans 4096 / TileCols tiles across and 4096 / TileRows down; a TileCols or
        // TileRows of zero makes this throw.
        int tileCols = this.TileCacheInfo.TileCols;
        int tileRows = this.TileCacheInfo.TileRows;

        int tilesPerSuperTileCol = 4096 / tileCols;
        int tilesPerSuperTileRow = 4096 / tileRows;

        // Rounds down to the supertile's first tile. With TileRows 256 there are 16 tiles per
        // supertile row, so row 37 gives 37 / 16 = 2, then 2 * 16 = 32.
        int superTileAnchorRow = row / tilesPerSuperTileRow;
        int superTileAnchorCol = col / tilesPerSuperTileCol;

        superTileAnchorRow *= tilesPerSuperTileRow;
        superTileAnchorCol *= tilesPerSuperTileCol;

        if (cacheStorageInfo.StorageFormat == esriMapCacheStorageFormat.esriMapCacheStorageFormatExploded)
        {
            // The exploded layout uses a lock file named after the anchor tile, such as
            // "C00000020.png.lock"; any other storage format uses the bundle lock name.
            return this.GetRelativePath(layer, level, superTileAnchorRow, superTileAnchorCol, this.tileImageExtension + ".lock");
        }

        return this.GetCompactRelativePath(layer, level, superTileAnchorRow, superTileAnchorCol);
    }

    public string GetCompactRelativePath(string layer, int level, int row, int column)
    {
        // A null layer maps to the "_alllayers" folder, as in the other path builders.
        string mapServiceName = (layer != null) ? layer : "_alllayers";

        // Row and column are written as hex numbers with at least four digits.

        string levelString;
        if (level < 10)
            levelString = "L0" + level;
        else
            levelString = "L" + level;

        string colString;
        int col = Convert.ToInt32(column);
        colString = "C" + col.ToString("x4");

        string rowString;
        int r = Convert.ToInt32(row);
        rowString = "R" + r.ToString("x4");

        // For example, layer null, level 3, row 32 and column 48 give
        // "/_alllayers/L03/R0020C0030.bundle.lock", with a leading slash, unlike GetRelativePath.
        return "/" + mapServiceName + "/" + levelString + "/" + rowString + colString + ".bundle.lock";
    }

    public string GetRelativePath(string layer, int level, int row, int column, string tileImageExtension)
    {
        //virtual relative path '{layer}/L{level}/R{row}/C{column}.{extension}'
        string levelString;
        if (level < 10)
            levelString = "L0" + level;
        else
            levelString = "L" + level;

        // For example, layer "Layers", level 5, row 10, column 255 and extension "png" give
        // "Layers/L05/R0000000a/C000000ff.png".
        string rowString = "R" + ToHexString(row);
        string colString = "C" + ToHexString(column) + "." + tileImageExtension;

        StringBuilder sb = new StringBuilder();
        sb.Append(layer == null ? "_alllayers" : layer);
        sb.Append("/");
        sb.AppendFormat(levelString);
        sb.AppendFormat("/{0}", rowString);
        sb.AppendFormat("/{0}", colString);
        return sb.ToString();
    }

    public string GetRelativePath(string layer, int level, int row, int col, bool tryPng)
    {
        //virtual relative path '{layer}/L{level}/R{row}/C{column}.jpg' or '.png'
        string levelString;
        if (level < 10)
            levelString = "L0" + level;
        else
            levelString = "L" + level;

        string rowString = "R" + ToHexString(row);
        string colString;
        // The same layout as the overload above, except the extension is chosen by the flag: "png"
        // when tryPng is true, "jpg" otherwise.
        if (tryPng)
            colString = "C" + ToHexString(col) + ".png";
        else
            colString = "C" + ToHexString(col) + ".jpg";

        StringBuilder sb = new StringBuilder();
        sb.Append(layer == null ? "_alllayers" : layer);
        sb.Append("/");
        sb.AppendFormat(levelString);
        sb.AppendFormat("/{0}", rowString);
        sb.AppendFormat("/{0}", colString);
        return sb.ToString();
    }

    public string GetBlankTilePath(string layer, int? level, string tileName, string tileImageExtension)
    {
        // Get file extension
        string extension = String.Compare(tileImageExtension, "mixed") == 0 ? "png" : tileImageExtension;

        // get folder
        string l = null;
        if (level != null)
        {
            if (level < 10)
                l = "L0" + level;
            else
                l = "L" + level;
        }

        // build path
        StringBuilder sb = new StringBuilder();
        // Starts with a separator so that the result can be appended directly to PhysicalCacheDir.
        // For example, layer null, level 7, "blank" and "jpg" give "\_alllayers\L07\blank.jpg" on
        // Windows.
        sb.Append(Path.DirectorySeparatorChar);
        sb.Append(layer == null ? "_alllayers" : layer);
        sb.Append(Path.DirectorySeparatorChar);

        // add optional subfolder
        if (l != null)
        {
            sb.AppendFormat(l);
            sb.Append(Path.DirectorySeparatorChar);
        }

        // add file name
        sb.AppendFormat("{0}", tileName + "." + extension);
        return sb.ToString();
    }


    public string GetBlankTilePath(string layer, int? level, string tileImageExtension)
    {
        // Without a physical cache directory there are no files to check, so the result is the
        // empty string.
        if (this.PhysicalCacheDir == null)
        {
            return "";
        }


        // Check for blank file
        string path = this.PhysicalCacheDir + GetBlankTilePath(layer, level, "blank", tileImageExtension);
        if (File.Exists(path))
            return path;

        // if there is no blank, check for a missing file instead.
        path = path.Replace("blank", "missing");
        if (File.Exists(path))
            return path;

        // lets try without the level extent
        path = this.PhysicalCacheDir + GetBlankTilePath(layer, null, "blank", tileImageExtension);
        if (File.Exists(path))
            return path;

        // Finally check for a missing file instead.
        path = path.Replace("blank", "missing");
        if (File.Exists(path))
            return path;

        // Return a blank path.
        return "";
    }

    public bool IsSupertileBeingGenerated(string layer, int level, int row, int column)
    {
        // Answers whether the supertile's lock file exists, in the physical directory when there
        // is one, and otherwise through an HTTP request to the virtual directory.
        if (this.PhysicalCacheDir == null && this.VirtualCacheDir == null)
        {
            return false;
        }
        try
        {
            string relativePath = this.GetSuperTileGenerationRelativePath(layer, level, row, column);
            if (this.PhysicalCacheDir != null)
            {
                return File.Exists(
                    this.PhysicalCacheDir + System.IO.Path.DirectorySeparatorChar +
                    relativePath.Replace('/', System.IO.Path.DirectorySeparatorChar));
            }
            else
            {
                // Uses the raw virtualCacheDir, not the encoded one. GetResponse throws a
                // WebException for error status codes, and the catch below turns that into false.
                WebRequest request = WebRequest.Create(this.virtualCacheDir + "/" + relativePath);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
        }
        catch
        {
            // Any exception, such as a missing supertile size, a failed request or a bad path, is
            // reported as "not being generated".
            return false;
        }
    }

    // formats the number as eight lowercase hex digits
    public string ToHexString(int number)
    {
        StringBuilder builder = new StringBuilder(8);// 8 hex digits to represent the 32-bit number
        // Reads the nibbles from the top one (shift 28) down to shift 0; masking with 0x0F makes
        // negative numbers print as two's complement, so -1 gives "ffffffff".
        int shifts = 28;
        for (int i = 0; i < 8; i++)
        {

            int nibble = ((number >> shifts) & 0x0F);
            char digit;
            if (nibble <= 9)
            {
                // 0x30 is '0', and 87 + 10 = 97 is 'a', so nibbles 10 to 15 become 'a' to 'f'; for
                // example, 255 gives "000000ff".
                digit = (char)(nibble + 0x30);
            }
            else
            {
                digit = (char)(nibble + 87);
            }
            builder.Append(digit);
            shifts -= 4;
        }

        return builder.ToString();
    }

    internal string GetTileUrl(string layer, int level, int row, int column, string altVirtualDir)
    {
        // The encoded virtual cache directory is preferred; altVirtualDir is used only when that
        // is null, and null is returned when neither exists.
        if (this.encodedVirtualCacheDir == null && altVirtualDir == null)
        {
            return null;
        }
        else if (this.encodedVirtualCacheDir != null)
        {
            return this.encodedVirtualCacheDir + "/" + GetRelativePath(layer, level, row, column, this.tileImageExtension);
        }
        return altVirtualDir + "/" + (layer != null ? layer + "/" : "") + level + "/" + row + "/" + column + "." + this.tileImageExtension;
    }

    /// <summary>
    /// Collects the picture symbols of the feature renderers of the given drawing descriptions into this.symbolImageMap.
    /// </summary>
    /// <param name="drawDescs">The feature layer drawing descriptions to scan.</param>
    private void CreatePictureSymbolsMap(FeatureLayerDrawingDescription[] drawDescs)
    {
        if (drawDescs == null)
            return;
        foreach (FeatureLayerDrawingDescription fld in drawDescs)
        {
            // Null entries, which GetFeatureLayerDrawingDescriptions creates for descriptions that
            // are not feature descriptions, are skipped, as are entries without a renderer.
            if (fld != null && fld.FeatureRenderer != null)
                RestUtils.CreatePictureSymbolsMap(ref symbolImageMap, fld.FeatureRenderer);
        }
    }

    /// <summary>
    /// Collects the legend swatches of the given legend infos into this.symbolImageMap.
    /// </summary>
    /// <param name="legend">The legend infos to scan.</param>
    private void CreateLegendSwatchMap(MapServerLegendInfo[] legend)
    {
        if (legend == null)
            return;
        foreach (MapServerLegendInfo mli in legend)
        {
                // Each entry is passed as is; unlike the picture-symbol pass, null entries in the
                // array are not filtered out here.
                RestUtils.CreateLegendSwatchMap(ref symbolImageMap, mli);
        }
    }

    public Byte[] GetSymbolImageData(string hash)
    {
        // Returns null for an unknown hash; a null hash makes ContainsKey throw an
        // ArgumentNullException.
        if (this.symbolImageMap.ContainsKey(hash))
        {
            return this.symbolImageMap[hash];
        }
        return null;
    }
}

/// <summary>
/// One node of the tree built by GetLayerNodes; AddChildLayers fills Children, which is a public
/// mutable list.
/// </summary>
internal class LayerNode
{
    public List<LayerNode> Children = new List<LayerNode>();
    private MapLayerInfo mapLayerInfo;
    private LayerDescription layerDescription;

    public LayerNode(MapLayerInfo mli, LayerDescription description)
    {
        this.mapLayerInfo = mli;
        this.layerDescription = description;
    }

    public MapLayerInfo MapLayerInfo
    {
        get { return mapLayerInfo; }
    }

    public LayerDescription LayerDescription
    {
        get { return layerDescription; }
    }

    public int LayerID
    {
        // Reads the ID through MapLayerInfo, so a node built with a null MapLayerInfo throws here,
        // and AddChildLayers reads this property.
        get { return this.MapLayerInfo.LayerID; }
    }
}

}
