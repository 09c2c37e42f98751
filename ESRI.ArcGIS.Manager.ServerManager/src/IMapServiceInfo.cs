/*
 * Extends the common service settings with map-specific ones: source file, output directories,
 * image and record limits and cache flags. Tile cache layout sits in a separate chain of
 * interfaces: the tiling scheme holds scale levels and links to tile image, tile grid and cache
 * storage settings.
 */
using System.Collections.Generic;

namespace ESRI.ArcGIS.Manager.ServerManager
{
   public interface IMapServiceInfo : IServiceInfo
    {
        string FilePath {get;  set; }

        string FileName {get;set; }
        
        string OutputDir { get; set; }
        
        string VirtualOutputDir { get; set; }

        string DataFrame { get; set; }

        string SupportedImageReturnTypes { get; set; }
        
        int MaxRecordCount { get; set; }

        int MaxBufferCount { get; set; }

        int MaxImageWidth { get; set; }
        
        int MaxImageHeight { get; set; }
        
        bool IsCached { get; set; }
        
        bool CacheOnDemand { get; set; }

        bool ClientCachingAllowed { get; set; }
        
        bool UseLocalCacheDir { get; set;}

        bool IgnoreCache { get; set; }

        /// <summary>
        /// Links the map service to its tile cache layout; the other cache flags above are kept
        /// beside it rather than inside it.
        /// </summary>
        ITilingSchemeInfo TilingScheme { get; set; }

    }

    /// <summary>
    /// Groups the scale levels and the image, grid and storage settings that together define one
    /// tile cache.
    /// </summary>
    public interface ITilingSchemeInfo
    {
        List<double> ScaleLevels { get; set; }
        ITileImageInfo TileImageInfo { get; set; }
        ITileCacheInfo TileCacheInfo { get; set; }
        ICacheStorageInfo CacheStorageInfo { get; set; }
        bool IsFixedScaleMap { get; set; }
        bool HasSingleFusedMapCache { get; set; }
        /// <summary>
        /// Per-layer cache entries, used alongside the fused-cache and multi-layer flags.
        /// </summary>
        List<CachedLayerInfo> CacheLayerInfo { get; set; }
        bool SupportsMultiLayerCache { get; set; }
    }

    /// <summary>
    /// Settings for the picture in each tile: format, compression quality and anti-aliasing.
    /// </summary>
    public interface ITileImageInfo
    {
        string ImageFormat { get; set; }
        int CompressionQuality { get; set; }
        bool IsAntiAliased { get; set; }
    }

    /// <summary>
    /// Tile grid geometry: resolution in DPI, the origin point in map units and tile size as
    /// columns and rows.
    /// </summary>
    public interface ITileCacheInfo
    {
        int Dpi { get; set; }
        double TileOriginX { get; set; }
        double TileOriginY { get; set; }
        int TileCols { get; set; }
        int TileRows { get; set; }
    }

}
