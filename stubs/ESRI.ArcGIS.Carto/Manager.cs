// Stand-in for the mapping COM interfaces (ESRI.ArcGIS.Carto) that the Manager's map cache manager
// reads from a map service: its maps and layers, and its tile cache.
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    public interface IMap
    {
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
    /// Builds a map's cache.
    /// </summary>
    public interface IMapCooker
    {
        ITileCacheInfo TileCacheInfo { get; }

        void Connect(string cacheDirectory, string mapName, IMap map);

        void SetDefaultLODInfos(int levels);
    }
}
