using System.Collections.Generic;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Reads, writes and checks map cache tiling schemes for map services.
    /// </summary>
    public interface IMapServicesCacheManager
    {
        /// <summary>
        /// Besides the scheme, reports through out parameters whether the service has a cache and
        /// whether it ignores it.
        /// </summary>
        ITilingSchemeInfo GetTilingSchemeInfoForMapService(string serviceName, out bool hasServiceBeenCached, out bool isIgnoringCache, bool retrieveLayers);
       
        //Get TilingSchemeInfo from a specified (custom) XML file path
        ITilingSchemeInfo GetTilingSchemeInfoFromXmlFile(string filePath);

        //Write the  Cache Properties and state of the map service
        bool WriteCacheStateProperties(string serviceName, string cacheDirectory, ITilingSchemeInfo info, out string status);

        // determines if the tiling scheme can be loaded from the service specified when applied on serviceName
        bool CanLoadTilingSchemeFromMatchingMapService(string serviceName, string serviceToBeMatched, out string status);
        
        //gets a recomended cache level for the map service specified based on the number of levels
        List<double> GetSuggestedCacheLevels(string serviceName, int numLevels);

        // has valid projection or not
        bool HasValidProjection(string serviceName, string schemeType);

    }
}
