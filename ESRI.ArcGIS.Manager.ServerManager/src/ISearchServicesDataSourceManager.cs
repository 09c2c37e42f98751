/*
 * Reads the data sources, indexing schedule and indexing status of a search service by name, and
 * writes the sources and schedule back.
 */
using System.Collections.Generic;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface ISearchServicesDataSourceManager
    {
        List<string> GetDataSourcesForSearchService(string serviceName);
        
        IIndexingOptions GetIndexingOptionsForSearchService(string serviceName);

        IIndexingStatus GetIndexingStatusForSearchService(string serviceName);

        /// <summary>
        /// Replaces the registered data source paths and the schedule for the service in one call.
        /// </summary>
        void UpdateRegisteredDataSources(string serviceName, List<string> dataSourcePathsList, IIndexingOptions indexingOptions);
    }
}
