// Stand-in for the GIS server's map server object (IMapServer), the ServerObject of a started map
// service's server context as the Manager reads it: its default map's layers (ID, name, parent,
// composite), full extent and map units, from the service's MapServerInfo.xml and MapName.xml in its
// data folder (the map service data layout of stubs/ESRI.ArcGIS.ADF.ArcGISServer); a cached map's tiling
// scheme (tile cache, tile image and storage info) from its CacheDescriptionInfo.xml and
// CacheStorageInfo.xml, its cache directory from the service's CacheDir property; and the map cooker
// (esriCartoX.MapCookerX) that the Manager's caching reads a map server's tiling scheme through; at a
// start, the cache configuration the Manager wrote (Layers/conf.xml in the CacheDir) becomes the cache
// description in the service's data. A map
// name that a caller leaves empty (no DataFrame property) is the default map.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.CartoX;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.Connection.AGS
{
    internal class SiteMapServer : IServerObject, IMapServer, ITiledMapServer3, IMapServerInit2
    {
        private readonly string dataPath;
        private readonly XElement service;

        static SiteMapServer()
        {
            SiteServerContext.ObjectFactories["esriCartoX.MapCookerX"] = () => new SiteMapCooker();
        }

        internal SiteMapServer(string dataPath, XElement service)
        {
            this.dataPath = dataPath;
            this.service = service;
        }

        public string DefaultMapName
        {
            get { return (string)XElement.Load(Path.Combine(dataPath, "MapName.xml")); }
        }

        public IMapServerInfo GetServerInfo(string mapName)
        {
            CheckMap(mapName);
            return new SiteMapServerInfo(XElement.Load(Path.Combine(dataPath, "MapServerInfo.xml")));
        }

        public string SOMCacheDirectory
        {
            get
            {
                string cacheDir;
                return GISServerSite.Site.ReadValues(service, "Properties").TryGetValue("CacheDir", out cacheDir) ? cacheDir : string.Empty;
            }
        }

        public string PhysicalCacheDirectory
        {
            get { return SOMCacheDirectory.Length == 0 ? string.Empty : Path.Combine(GISServerSite.Site.Directory, SOMCacheDirectory); }
        }

        public bool IsFixedScaleMap(string mapName)
        {
            return Cache(mapName) != null;
        }

        public bool HasSingleFusedMapCache(string mapName)
        {
            XElement cache = Cache(mapName);
            return cache != null && (string)cache.Element("ServiceType") == "SingleFusedMapCache";
        }

        /// <summary>
        /// The layerID argument is ignored here. Every layer counts as cached when the map has a
        /// cache that is not a single fused one, whereas ArcGIS Server answers for the given layer.
        /// </summary>
        public bool HasLayerCache(string mapName, int layerID)
        {
            return IsFixedScaleMap(mapName) && !HasSingleFusedMapCache(mapName);
        }

        public ITileCacheInfo GetTileCacheInfo(string mapName)
        {
            XElement cache = Cache(mapName);
            return cache == null ? null : new SiteTileCacheInfo(cache.Element("TileCacheInfo"), GetServerInfo(mapName).FullExtent);
        }

        public ITileImageInfo GetTileImageInfo(string mapName)
        {
            XElement cache = Cache(mapName);
            return cache == null ? null : new SiteTileImageInfo(cache.Element("TileImageInfo"));
        }

        public ICacheStorageInfo GetCacheStorageInfo(string mapName)
        {
            string file = Path.Combine(dataPath, "CacheStorageInfo.xml");
            return Cache(mapName) == null || !File.Exists(file) ? null : new SiteCacheStorageInfo(XElement.Load(file));
        }

        /// <summary>
        /// What a map server does as its service starts: a cache configuration in the service's
        /// cache directory (CacheDir under the site: Layers/conf.xml, as the Manager writes it)
        /// becomes the cache description and storage info in the service's data, in the SDK's XML
        /// form, with the map's spatial reference and each level's resolution in map units.
        /// </summary>
        internal static void LoadCacheConfiguration(XElement service)
        {
            IDictionary<string, string> properties = GISServerSite.Site.ReadValues(service, "Properties");
            string cacheDir;
            if (!properties.TryGetValue("CacheDir", out cacheDir))
                return;
            string conf = Path.Combine(Path.Combine(GISServerSite.Site.Directory, cacheDir), Path.Combine("Layers", "conf.xml"));
            if (!File.Exists(conf))
                return;
            string dataPath = new SiteServerContext(service).DataPath;
            XElement cache = XElement.Load(conf);
            XElement tiles = cache.Element("TileCacheInfo");
            XElement image = cache.Element("TileImageInfo");
            XElement info = XElement.Load(Path.Combine(dataPath, "MapServerInfo.xml"));
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            double unitsPerMetre = (string)info.Element("Units") == "esriDecimalDegrees" ? 1 / SiteMapCooker.MetresPerDegree : 1;
            double dpi = (double)tiles.Element("DPI");
            string clientCaching;
            XElement description = new XElement("CacheDescriptionInfo", new XAttribute(XNamespace.Xmlns + "xsi", xsi),
                new XElement("ServiceType", "SingleFusedMapCache"),
                new XElement("TileCacheInfo",
                    new XElement(info.Element("SpatialReference")),
                    new XElement("TileOrigin", new XAttribute(xsi + "type", "PointN"), tiles.Element("TileOrigin").Elements()),
                    tiles.Element("TileCols"), tiles.Element("TileRows"), tiles.Element("DPI"),
                    new XElement("LODInfos", tiles.Element("LODInfos").Elements("LODInfo").Select(lod => new XElement("LODInfo",
                        lod.Element("LevelID"),
                        new XElement("Resolution", ((double)lod.Element("Scale") * 0.0254 / dpi * unitsPerMetre).ToString("R", CultureInfo.InvariantCulture)),
                        lod.Element("Scale"))))),
                new XElement("TileImageInfo", image.Element("CacheTileFormat"), image.Element("CompressionQuality"), image.Element("Antialiasing")),
                new XElement("CacheControlInfo", new XElement("ClientCachingAllowed",
                    properties.TryGetValue("ClientCachingAllowed", out clientCaching) ? clientCaching : "true")));
            description.Save(Path.Combine(dataPath, "CacheDescriptionInfo.xml"));
            XElement storage = tiles.Element("CacheStorageInfo");
            new XElement("CacheStorageInfo",
                new XElement("StorageFormat", ((string)storage.Element("StorageFormat")).EndsWith("Compact") ? "esriMapCacheStorageModeCompact" : "esriMapCacheStorageFormatExploded"),
                storage.Element("PacketSize")).Save(Path.Combine(dataPath, "CacheStorageInfo.xml"));
        }

        /// <summary>The map's CacheDescriptionInfo.xml, or null for a map without a cache.</summary>
        private XElement Cache(string mapName)
        {
            CheckMap(mapName);
            string file = Path.Combine(dataPath, "CacheDescriptionInfo.xml");
            return File.Exists(file) ? XElement.Load(file) : null;
        }

        private void CheckMap(string mapName)
        {
            if (mapName != null && mapName != DefaultMapName)
                throw new ArgumentException("The map " + mapName + " does not exist.");
        }
    }

    /// <summary>
    /// The map cooker over a map server: its tile cache info is the server's, or for a map without a
    /// cache one with the default tile size and no levels. Default levels: the first shows the map's
    /// full extent in one tile, each next one at half the scale.
    /// </summary>
    internal class SiteMapCooker : IMapCookerX, IMapCooker
    {
        internal const double MetresPerDegree = 111319.490793;
        private IMapServerInfo info;

        public ITileCacheInfo TileCacheInfo { get; private set; }

        public void ConnectX(string cacheDirectory, string mapName, IMapServer mapServer)
        {
            SiteMapServer server = (SiteMapServer)mapServer;
            info = server.GetServerInfo(mapName);
            TileCacheInfo = server.GetTileCacheInfo(mapName) ?? new SiteTileCacheInfo(null, info.FullExtent);
        }

        public void Connect(string cacheDirectory, string mapName, IMap map)
        {
            throw new NotSupportedException("The map cooker works on a map server, not on a map object.");
        }

        public void SetDefaultLODInfos(int levels)
        {
            IEnvelope extent = info.FullExtent;
            double size = Math.Max(extent.XMax - extent.XMin, extent.YMax - extent.YMin);
            double metres = ((SiteMapServerInfo)info).MapUnits == esriUnits.esriDecimalDegrees ? size * MetresPerDegree : size;
            double scale = metres / TileCacheInfo.TileCols * TileCacheInfo.Dpi / 0.0254;
            XElement lods = new XElement("LODInfos");
            for (int level = 0; level < levels; level++)
                lods.Add(new XElement("LODInfo", new XElement("LevelID", level), new XElement("Scale", (scale / Math.Pow(2, level)).ToString("R", CultureInfo.InvariantCulture))));
            XElement cacheInfo = new XElement("TileCacheInfo", new XElement("TileCols", TileCacheInfo.TileCols), new XElement("TileRows", TileCacheInfo.TileRows), new XElement("DPI", TileCacheInfo.Dpi), lods);
            TileCacheInfo = new SiteTileCacheInfo(cacheInfo, extent);
        }
    }

    /// <summary>
    /// A TileCacheInfo element of a cache description (null: 256 by 256 tiles at 96 dpi, no levels),
    /// its spatial reference's domain being the map's full extent.
    /// </summary>
    internal class SiteTileCacheInfo : ITileCacheInfo, ILODInfos
    {
        private readonly XElement info;
        private readonly List<XElement> lods;

        internal SiteTileCacheInfo(XElement info, IEnvelope extent)
        {
            this.info = info ?? new XElement("TileCacheInfo");
            lods = this.info.Elements("LODInfos").Elements("LODInfo").ToList();
            XElement sr = this.info.Element("SpatialReference");
            SpatialReference = SiteSpatialReference.Create(sr, extent);
        }

        public ISpatialReference SpatialReference { get; private set; }

        public ILODInfos LODInfos
        {
            get { return this; }
        }

        public int Dpi
        {
            get { return (int?)info.Element("DPI") ?? 96; }
        }

        public IPoint Origin
        {
            get
            {
                XElement origin = info.Element("TileOrigin");
                if (origin == null)
                    return null;
                SitePoint point = new SitePoint();
                point.PutCoords(Value(origin, "X"), Value(origin, "Y"));
                return point;
            }
        }

        public int TileCols
        {
            get { return (int?)info.Element("TileCols") ?? 256; }
        }

        public int TileRows
        {
            get { return (int?)info.Element("TileRows") ?? 256; }
        }

        public int Count
        {
            get { return lods.Count; }
        }

        public ILODInfo get_Element(int index)
        {
            return new SiteLODInfo(Value(lods[index], "Scale"));
        }

        internal static double Value(XElement element, string name)
        {
            return double.Parse((string)element.Element(name), CultureInfo.InvariantCulture);
        }
    }

    internal class SiteLODInfo : ILODInfo
    {
        internal SiteLODInfo(double scale)
        {
            Scale = scale;
        }

        public double Scale { get; private set; }
    }

    internal class SiteTileImageInfo : ITileImageInfo2
    {
        private readonly XElement info;

        internal SiteTileImageInfo(XElement info)
        {
            this.info = info;
        }

        public string Format
        {
            get { return (string)info.Element("CacheTileFormat"); }
        }

        public int CompressionQuality
        {
            get { return (int?)info.Element("CompressionQuality") ?? 0; }
        }

        public bool Antialiasing
        {
            get { return string.Equals((string)info.Element("Antialiasing"), "true", StringComparison.OrdinalIgnoreCase); }
        }
    }

    internal class SiteCacheStorageInfo : ICacheStorageInfo
    {
        private readonly XElement info;

        internal SiteCacheStorageInfo(XElement info)
        {
            this.info = info;
        }

        /// <summary>The SDK's esriMapCacheStorageFormat... text as this library's storage mode.</summary>
        public esriMapCacheStorageFormat StorageFormat
        {
            get { return ((string)info.Element("StorageFormat")).EndsWith("Compact") ? esriMapCacheStorageFormat.esriMapCacheStorageModeCompact : esriMapCacheStorageFormat.esriMapCacheStorageModeExploded; }
        }

        public int PacketSize
        {
            get { return (int?)info.Element("PacketSize") ?? 0; }
        }
    }

    internal class SiteMapDescription : IMapDescription
    {
        internal SiteMapDescription(ISpatialReference spatialReference)
        {
            SpatialReference = spatialReference;
        }

        public ISpatialReference SpatialReference { get; private set; }
    }

    /// <summary>
    /// A spatial reference by its WKT (its name the first quoted word), its domain being the extent
    /// given; a projected one also names its projection (PROJECTION["..."]).
    /// </summary>
    internal class SiteSpatialReference : ISpatialReference
    {
        protected readonly string wkt;
        private readonly IEnvelope domain;

        protected SiteSpatialReference(string wkt, IEnvelope domain)
        {
            this.wkt = wkt;
            this.domain = domain;
        }

        /// <summary>A SpatialReference element of the SDK's XML form (null: none known).</summary>
        internal static SiteSpatialReference Create(XElement spatialReference, IEnvelope domain)
        {
            string wkt = spatialReference == null ? string.Empty : (string)spatialReference.Element("WKT") ?? string.Empty;
            return wkt.StartsWith("PROJCS") ? new SiteProjectedCoordinateSystem(wkt, domain) : new SiteSpatialReference(wkt, domain);
        }

        public string Name
        {
            get { return Quoted(wkt.IndexOf('"')); }
        }

        /// <summary>The quoted text that starts at the quote at index start ("" for none).</summary>
        protected string Quoted(int start)
        {
            return start < 0 ? string.Empty : wkt.Substring(start + 1, wkt.IndexOf('"', start + 1) - start - 1);
        }

        /// <summary>
        /// The domain handed back is the extent the object was created with, which is the map's
        /// full extent. ArcObjects instead returns the spatial reference's own XY domain.
        /// </summary>
        public void GetDomain(out double xMin, out double xMax, out double yMin, out double yMax)
        {
            xMin = domain.XMin;
            xMax = domain.XMax;
            yMin = domain.YMin;
            yMax = domain.YMax;
        }
    }

    internal class SiteProjectedCoordinateSystem : SiteSpatialReference, IProjectedCoordinateSystem, IProjection
    {
        internal SiteProjectedCoordinateSystem(string wkt, IEnvelope domain)
            : base(wkt, domain)
        {
        }

        public IProjection Projection
        {
            get { return this; }
        }

        string IProjection.Name
        {
            get
            {
                int projection = wkt.IndexOf("PROJECTION[", StringComparison.Ordinal);
                return projection < 0 ? string.Empty : Quoted(wkt.IndexOf('"', projection));
            }
        }
    }

    internal class SitePoint : IPoint
    {
        public double X { get; private set; }

        public double Y { get; private set; }

        public void PutCoords(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    internal class SiteMapServerInfo : IMapServerInfo, IMapLayerInfos
    {
        private readonly XElement info;
        private readonly List<XElement> layers;

        internal SiteMapServerInfo(XElement info)
        {
            this.info = info;
            layers = info.Elements("MapLayerInfos").Elements("MapLayerInfo").ToList();
        }

        public IMapLayerInfos MapLayerInfos
        {
            get { return this; }
        }

        public IMapDescription DefaultMapDescription
        {
            get { return new SiteMapDescription(SiteSpatialReference.Create(info.Element("DefaultMapDescription").Element("SpatialReference"), FullExtent)); }
        }

        public IEnvelope FullExtent
        {
            get
            {
                XElement extent = info.Element("FullExtent");
                Func<string, double> value = name => double.Parse((string)extent.Element(name), CultureInfo.InvariantCulture);
                return new SiteEnvelope(value("XMin"), value("YMin"), value("XMax"), value("YMax"));
            }
        }

        public esriUnits MapUnits
        {
            get { return (esriUnits)Enum.Parse(typeof(esriUnits), (string)info.Element("Units")); }
        }

        public int Count
        {
            get { return layers.Count; }
        }

        public IMapLayerInfo get_Element(int index)
        {
            return new SiteMapLayerInfo(layers[index]);
        }
    }

    internal class SiteMapLayerInfo : IMapLayerInfo
    {
        private readonly XElement layer;

        internal SiteMapLayerInfo(XElement layer)
        {
            this.layer = layer;
        }

        public string Name
        {
            get { return (string)layer.Element("Name"); }
        }

        public int ID
        {
            get { return (int)layer.Element("LayerID"); }
        }

        public int ParentLayerID
        {
            get { return (int)layer.Element("ParentLayerID"); }
        }

        public bool IsComposite
        {
            get { return layer.Elements("SubLayerIDs").Elements().Any(); }
        }
    }

    /// <summary>
    /// An extent by its corners.
    /// </summary>
    internal class SiteEnvelope : IEnvelope
    {
        internal SiteEnvelope(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = xMin;
            YMin = yMin;
            XMax = xMax;
            YMax = yMax;
        }

        public double XMin { get; private set; }

        public double XMax { get; private set; }

        public double YMin { get; private set; }

        public double YMax { get; private set; }

        /// <summary>
        /// This throws here, while ArcObjects' IEnvelope.UpperLeft returns the envelope's upper
        /// left corner as a point.
        /// </summary>
        public IPoint UpperLeft
        {
            get { throw new NotSupportedException("The map server object's extent has no corner points."); }
        }

        public void Expand(double dx, double dy, bool asRatio)
        {
            double w = asRatio ? (XMax - XMin) * (dx - 1) / 2 : dx;
            double h = asRatio ? (YMax - YMin) * (dy - 1) / 2 : dy;
            XMin -= w;
            XMax += w;
            YMin -= h;
            YMax += h;
        }

        /// <summary>
        /// This throws here, while ArcObjects' IEnvelope.Project reprojects the envelope into the
        /// given spatial reference.
        /// </summary>
        public void Project(ISpatialReference newReferenceSystem)
        {
            throw new NotSupportedException("The map server object's extent is not projected.");
        }
    }
}
