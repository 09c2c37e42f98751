/*
 * Reads and changes the configuration of a named search service. Each call opens a SearchServer
 * context through the server object manager and releases the search server and context in a
 * finally block. The read methods return the registered data source paths, or the indexing options
 * and status converted into this assembly's types. UpdateRegisteredDataSources compares the
 * requested path list with the current one. It registers paths that are new, unregisters paths
 * that were dropped and then applies the indexing options, all through one context.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;

using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Search;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    public class SearchServicesDataSourceManager : ServerManagerBase, ISearchServicesDataSourceManager
    {
        /// <summary>
        /// Creates the per-call server contexts; the admin object passed to the constructor goes to
        /// the inherited _svrAdmin.
        /// </summary>
        private IServerObjectManager2 _svrManager;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="svrAdmin">IServerObjectAdmin2</param>
        /// <param name="svrManager">IServerObjectManager2</param>
        public SearchServicesDataSourceManager(IServerObjectAdmin2 svrAdmin, IServerObjectManager2 svrManager)
        {
            _svrAdmin = svrAdmin;
            _svrManager = svrManager;
        }

        /// <summary>
        /// Get the registered data sources for the search service
        /// </summary>
        /// <param name="serviceName">service name</param>
        /// <returns>List of data source strings</returns>
        public List<string> GetDataSourcesForSearchService(string serviceName)
        {
            IServerContext svrContext = null;
            ISearchServer searchSvr = null;
            List<string> dataSources = null;

            try
            {
                // Created before any server call, so the method returns an empty list when the
                // context cannot be opened. A failure partway through the loop returns the paths
                // read so far.
                dataSources = new List<string>();

                // Asks for the SearchServer object of the named service, whose ServerObject is
                // then cast to ISearchServer.
                svrContext = _svrManager.CreateServerContext(serviceName, "SearchServer") as IServerContext;
                searchSvr = svrContext.ServerObject as ISearchServer;

                IStringArray dataSourceList = searchSvr.GetDataSourceList();

                if ((dataSourceList != null) && (dataSourceList.Count > 0))
                {
                    for (int i = 0; i < dataSourceList.Count; i++)
                    {
                        dataSources.Add(dataSourceList.get_Element(i));
                    }
                }
            }
            catch 
            { 
            }
            finally
            {
                // Both objects are released, on success or failure, in reverse order of
                // acquisition.
                ReleaseComObject(searchSvr);
                ReleaseComObject(svrContext);
            }

            return dataSources;
        }

        /// <summary>
        /// Get the indexing options for the search service
        /// </summary>
        /// <param name="serviceName">service name</param>
        /// <returns>IIndexingOptions object</returns>
        public IIndexingOptions GetIndexingOptionsForSearchService(string serviceName)
        {
            IServerContext svrContext = null;
            ISearchServer searchSvr = null;
            IIndexingOptions indexingOptions = null;

            // Unlike GetDataSourcesForSearchService, there is no catch here, so errors reach the
            // caller after the finally block has released the objects.
            try
            {
                svrContext = _svrManager.CreateServerContext(serviceName, "SearchServer") as IServerContext;
                searchSvr = svrContext.ServerObject as ISearchServer;

                ESRI.ArcGIS.Search.IIndexingOptions serverIndexingOptions = searchSvr.GetIndexingOptions();
                indexingOptions = ESRI.ArcGIS.Manager.ServerManager.IndexingOptions.ConvertFromServerIndexingOptions(serverIndexingOptions);
            }
            finally
            {
                ReleaseComObject(searchSvr);
                ReleaseComObject(svrContext);
            }

            return indexingOptions;
        }

        /// <summary>
        /// Get the indexing status for the search service
        /// </summary>
        /// <param name="serviceName">service name</param>
        /// <returns>IIndexingStatus object</returns>
        public IIndexingStatus GetIndexingStatusForSearchService(string serviceName)
        {
            IServerContext svrContext = null;
            ISearchServer searchSvr = null;
            IIndexingStatus indexingStatus = null;

            try
            {
                svrContext = _svrManager.CreateServerContext(serviceName, "SearchServer") as IServerContext;
                searchSvr = svrContext.ServerObject as ISearchServer;

                ESRI.ArcGIS.Search.IIndexingStatus serverIndexingStatus = searchSvr.GetIndexingStatus();
                // The conversion turns a null server status into an empty object instead of
                // passing null on.
                indexingStatus = ESRI.ArcGIS.Manager.ServerManager.IndexingStatus.ConvertFromServerIndexingStatus(serverIndexingStatus);
            }
            finally
            {
                ReleaseComObject(searchSvr);
                ReleaseComObject(svrContext);
            }

            return indexingStatus;
        }

        /// <summary>
        /// Update registered data sources with new list and update indexing options if applicable
        /// </summary>
        /// <param name="serviceName">service name</param>
        /// <param name="registeredFoldersAndServerConnectionsList">new list of directories and server connections for data sources</param>
        /// <param name="indexingOptions">IIndexingOptions object</param>
        public void UpdateRegisteredDataSources(string serviceName, List<string> registeredFoldersAndServerConnectionsList, IIndexingOptions indexingOptions)
        {
            // When the conversion gives null, the method returns without touching registrations or
            // options.
            ESRI.ArcGIS.Search.IIndexingOptions searchIndexingOptions = ESRI.ArcGIS.Manager.ServerManager.IndexingOptions.ConvertToServerIndexingOptions(indexingOptions);

            if (searchIndexingOptions != null)
            {
                ISearchServicesDataSourceManager dsManager = ServerManagerFactory.GetSearchServicesDataSourceManager();

                if (dsManager != null)
                {
                    // The current registrations are fetched through the factory's manager before
                    // this method opens its own context.
                    List<string> oldRegisteredFoldersAndServerConnectionsList = dsManager.GetDataSourcesForSearchService(serviceName);
                    IServerContext svrContext = null;
                    ISearchServer searchSvr = null;

                    try
                    {
                        svrContext = _svrManager.CreateServerContext(serviceName, "SearchServer") as IServerContext;
                        searchSvr = svrContext.ServerObject as ISearchServer;

                        // if search svr is valid, process
                        if (searchSvr != null)
                        {
                            // register and unregister the relevant data sources
                            if (registeredFoldersAndServerConnectionsList != null)
                            {
                                // Worked example: old list A, B and new list B, C registers C,
                                // unregisters A and leaves B alone. Matching uses exact string
                                // equality, so a path that differs only in letter case is
                                // registered as new while the old spelling is unregistered.
                                foreach (string registerPath in registeredFoldersAndServerConnectionsList)
                                {
                                    // register if needed
                                    if ((oldRegisteredFoldersAndServerConnectionsList == null) || ((oldRegisteredFoldersAndServerConnectionsList != null) && (!oldRegisteredFoldersAndServerConnectionsList.Contains(registerPath))))
                                    {
                                        // No extension means a directory, and .gdb, .sde or .mdb
                                        // in any letter case means a geodatabase. Any other
                                        // extension keeps the geodatabase default, and null or
                                        // empty paths are skipped.
                                        esriDataSourceType dataSourceType = esriDataSourceType.esriDataSourceTypeGeodatabase;

                                        if (!string.IsNullOrEmpty(registerPath))
                                        {
                                            string ext = Path.GetExtension(registerPath);

                                            if (string.IsNullOrEmpty(ext))
                                            {
                                                dataSourceType = esriDataSourceType.esriDataSourceTypeDirectory;
                                            }
                                            else if ((string.Compare(ext, ".gdb", true) == 0) ||
                                                (string.Compare(ext, ".sde", true) == 0) ||
                                                (string.Compare(ext, ".mdb", true) == 0))
                                            {
                                                dataSourceType = esriDataSourceType.esriDataSourceTypeGeodatabase;
                                            }

                                            // Each new source gets the incremental interval and
                                            // start time from the converted options.
                                            RegisterDataSource(searchSvr, registerPath, dataSourceType, searchIndexingOptions.IncrementalIndexInterval, searchIndexingOptions.StartTime);
                                        }
                                    }
                                }
                            }

                            // unregister if needed
                            if (oldRegisteredFoldersAndServerConnectionsList != null)
                            {
                                // Unregistering, and then setting the indexing options, happen
                                // only after every registration succeeds. An exception from
                                // RegisterDataSource leaves the old sources registered and the
                                // options unchanged.
                                foreach (string unregisterPath in oldRegisteredFoldersAndServerConnectionsList)
                                {
                                    // unregister if needed
                                    if ((registeredFoldersAndServerConnectionsList == null) || ((registeredFoldersAndServerConnectionsList != null) && (!registeredFoldersAndServerConnectionsList.Contains(unregisterPath))))
                                    {
                                        UnregisterDataSource(searchSvr, unregisterPath);
                                    }
                                }
                            }

                            // set indexing options
                            searchSvr.SetIndexingOptions(searchIndexingOptions);
                        }

                    }
                    finally
                    {
                        ReleaseComObject(searchSvr);
                        ReleaseComObject(svrContext);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a search data source
        /// </summary>
        /// <param name="searchServer">ISearchServer object</param>
        /// <param name="dataSourcePath">path to data source</param>
        private void RegisterDataSource(ISearchServer searchServer, string dataSourcePath, esriDataSourceType type, int repeatInterval, string startTime)
        {
            if (searchServer != null)
            {
                IDataSourceConfiguration dsConfigurationObject = new DataSourceConfigurationClass();

                dsConfigurationObject.Path = dataSourcePath;
                // Every source registered here is recursive and does not replace items.
                dsConfigurationObject.Recursive = true;
                dsConfigurationObject.ReplaceItems = false;
                dsConfigurationObject.RepeatInterval = repeatInterval;
                dsConfigurationObject.StartTime = startTime;
                dsConfigurationObject.Type = type;

                searchServer.RegisterDataSource(dsConfigurationObject);
            }
        }

        /// <summary>
        /// Unregisters a search data source
        /// </summary>
        /// <param name="searchServer">ISearchServer object</param>
        /// <param name="dataSourcePath">path to data source</param>
        private void UnregisterDataSource(ISearchServer searchServer, string dataSourcePath)
        {
            // Does nothing for a null server. The path is passed exactly as it appeared in the old
            // list.
            if (searchServer != null)
                searchServer.UnregisterDataSource(dataSourcePath);
        }
    }

}
