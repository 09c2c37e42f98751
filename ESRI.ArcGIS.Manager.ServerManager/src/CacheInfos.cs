using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A tiling scheme; a new one holds empty parts (no levels, default tile and image settings).
    /// </summary>
    [Serializable]
    public class TilingSchemeInfo : ITilingSchemeInfo
    {
        public TilingSchemeInfo()
        {
            ScaleLevels = new List<double>();
            TileImageInfo = new TileImageInfo();
            TileCacheInfo = new TileCacheInfo();
            CacheStorageInfo = new CacheStorageInfo();
            CacheLayerInfo = new List<CachedLayerInfo>();
        }

        public List<double> ScaleLevels { get; set; }

        public ITileImageInfo TileImageInfo { get; set; }

        public ITileCacheInfo TileCacheInfo { get; set; }

        public ICacheStorageInfo CacheStorageInfo { get; set; }

        public bool IsFixedScaleMap { get; set; }

        public bool HasSingleFusedMapCache { get; set; }

        public List<CachedLayerInfo> CacheLayerInfo { get; set; }

        public bool SupportsMultiLayerCache { get; set; }
    }

    /// <summary>
    /// Tile image settings; PNG24 at quality 75 until set.
    /// </summary>
    [Serializable]
    public class TileImageInfo : ITileImageInfo
    {
        public TileImageInfo()
        {
            ImageFormat = "PNG24";
            CompressionQuality = 75;
        }

        public string ImageFormat { get; set; }

        public int CompressionQuality { get; set; }

        public bool IsAntiAliased { get; set; }
    }

    /// <summary>
    /// Tile geometry; 256 by 256 pixels at 96 DPI until set.
    /// </summary>
    [Serializable]
    public class TileCacheInfo : ITileCacheInfo
    {
        public TileCacheInfo()
        {
            Dpi = 96;
            TileCols = 256;
            TileRows = 256;
        }

        public int Dpi { get; set; }

        public double TileOriginX { get; set; }

        public double TileOriginY { get; set; }

        public int TileCols { get; set; }

        public int TileRows { get; set; }
    }

    /// <summary>
    /// Tile storage; exploded (0) with packets of 128 until set.
    /// </summary>
    [Serializable]
    public class CacheStorageInfo : ICacheStorageInfo
    {
        public CacheStorageInfo()
        {
            PacketSize = 128;
        }

        public int StorageFormat { get; set; }

        public int PacketSize { get; set; }
    }

    /// <summary>
    /// One layer of a multi-layer cache and whether it has its own cache.
    /// </summary>
    [Serializable]
    public class CachedLayerInfo
    {
        public CachedLayerInfo()
        {
        }

        public CachedLayerInfo(string name, bool isCached)
        {
            Name = name;
            IsCached = isCached;
        }

        public string Name { get; set; }

        public bool IsCached { get; set; }
    }
}
