// Stand-in for the mapping COM interfaces (ESRI.ArcGIS.Carto) that the Manager's map cache manager
// reads from a map service: its maps and layers, and its tile cache.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    public interface IMap
    {
        string Name { get; }

        int LayerCount { get; }

        ISpatialReference SpatialReference { get; }

        ILayer get_Layer(int index);
    }

    public interface IActiveView
    {
        IEnvelope FullExtent { get; }
    }

    public interface IMapServer
    {
        string DefaultMapName { get; }

        IMapServerInfo GetServerInfo(string mapName);
    }

    public interface IMapServerInfo
    {
        IMapLayerInfos MapLayerInfos { get; }

        IMapDescription DefaultMapDescription { get; }

        IEnvelope FullExtent { get; }

        esriUnits MapUnits { get; }
    }

    public interface IMapDescription
    {
        ISpatialReference SpatialReference { get; }
    }

    public interface IMapLayerInfos
    {
        int Count { get; }

        IMapLayerInfo get_Element(int index);
    }

    public interface IMapLayerInfo
    {
        string Name { get; }

        int ID { get; }

        /// <summary>
        /// -1 for a layer at the top of the map.
        /// </summary>
        int ParentLayerID { get; }

        bool IsComposite { get; }
    }

    public interface IMapServerObjects
    {
        IMap get_Map(string mapName);
    }

    public interface IMapServerObjects2 : IMapServerObjects
    {
        int get_LayerID(string mapName, ILayer layer);
    }

    public interface IMapServerInit2
    {
        string SOMCacheDirectory { get; }

        string PhysicalCacheDirectory { get; }
    }

    public interface ITiledMapServer
    {
        bool IsFixedScaleMap(string mapName);

        bool HasSingleFusedMapCache(string mapName);

        bool HasLayerCache(string mapName, int layerID);

        ITileCacheInfo GetTileCacheInfo(string mapName);
    }

    public interface ITiledMapServer2 : ITiledMapServer
    {
        ITileImageInfo GetTileImageInfo(string mapName);
    }

    public interface ITiledMapServer3 : ITiledMapServer2
    {
        ICacheStorageInfo GetCacheStorageInfo(string mapName);
    }

    public interface ITileCacheInfo
    {
        ISpatialReference SpatialReference { get; }

        ILODInfos LODInfos { get; }

        int Dpi { get; }

        IPoint Origin { get; }

        int TileCols { get; }

        int TileRows { get; }
    }

    public interface ILODInfos
    {
        int Count { get; }

        ILODInfo get_Element(int index);
    }

    public interface ILODInfo
    {
        double Scale { get; }
    }

    public interface ITileImageInfo
    {
        string Format { get; }

        int CompressionQuality { get; }
    }

    public interface ITileImageInfo2 : ITileImageInfo
    {
        bool Antialiasing { get; }
    }

    public interface ICacheStorageInfo
    {
        esriMapCacheStorageFormat StorageFormat { get; }

        int PacketSize { get; }
    }

    /// <summary>
    /// How a map cache stores its tiles; the names are the text of cache configuration files.
    /// </summary>
    public enum esriMapCacheStorageFormat
    {
        esriMapCacheStorageModeExploded,
        esriMapCacheStorageModeCompact,
    }

    /// <summary>
    /// A map document (or map service definition) opened from its file: its maps (data frames),
    /// the active one, and for a map service definition its drawing settings.
    /// </summary>
    public interface IMapDocument
    {
        void Open(string path, string password);

        int MapCount { get; }

        IMap get_Map(int index);

        IMap ActiveMap { get; }

        /// <summary>
        /// The antialiasing of a map service definition's drawing and text ("None", "Fastest",
        /// "Fast", "Normal", "Best").
        /// </summary>
        string AntialiasingMode { get; }

        string TextAntialiasingMode { get; }

        void Close();
    }

    /// <summary>
    /// A layer of features (its data can be queried and edited).
    /// </summary>
    public interface IFeatureLayer : ILayer
    {
    }

    public interface IRasterLayer : ILayer
    {
    }

    /// <summary>
    /// A network analysis layer.
    /// </summary>
    public interface INALayer : ILayer
    {
    }

    public interface ICompositeLayer
    {
        int Count { get; }

        ILayer get_Layer(int index);
    }

    /// <summary>
    /// A layer file opened from disk, with its layer.
    /// </summary>
    public interface ILayerFileReader
    {
        void Open(string path);

        ILayer Layer { get; }
    }

    /// <summary>
    /// Builds a map's cache.
    /// </summary>
    public interface IMapCooker
    {
        ITileCacheInfo TileCacheInfo { get; }

        void Connect(string cacheDirectory, string mapName, IMap map);

        void SetDefaultLODInfos(int levels);
    }
}
