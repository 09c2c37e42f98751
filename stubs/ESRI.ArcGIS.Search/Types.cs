// Stand-in for the outside library ESRI.ArcGIS.Search: the search server object, its data sources
// and its indexing schedule and status.
using System;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Search
{
    public interface ISearchServer
    {
        IStringArray GetDataSourceList();

        IIndexingOptions GetIndexingOptions();

        void SetIndexingOptions(IIndexingOptions options);

        IIndexingStatus GetIndexingStatus();

        void RegisterDataSource(IDataSourceConfiguration configuration);

        void UnregisterDataSource(string path);
    }

    public interface IIndexingOptions
    {
        int FullIndexInterval { get; set; }

        int IncrementalIndexInterval { get; set; }

        string StartTime { get; set; }
    }

    [Serializable]
    public class IndexingOptionsClass : IIndexingOptions
    {
        public int FullIndexInterval { get; set; }

        public int IncrementalIndexInterval { get; set; }

        public string StartTime { get; set; }
    }

    public interface IIndexingStatus
    {
        bool IsRunning { get; }

        int ItemsIndexed { get; }

        esriIndexingType NextIndexingType { get; }

        string NextFullIndexingStartTime { get; }

        string NextIncrementalIndexingStartTime { get; }
    }

    public enum esriIndexingType
    {
        esriIndexingTypeFull,
        esriIndexingTypeIncremental,
    }

    public enum esriDataSourceType
    {
        esriDataSourceTypeDirectory,
        esriDataSourceTypeGeodatabase,
    }

    public interface IDataSourceConfiguration
    {
        string Path { get; set; }

        bool Recursive { get; set; }

        bool ReplaceItems { get; set; }

        int RepeatInterval { get; set; }

        string StartTime { get; set; }

        esriDataSourceType Type { get; set; }
    }

    [Serializable]
    public class DataSourceConfigurationClass : IDataSourceConfiguration
    {
        public string Path { get; set; }

        public bool Recursive { get; set; }

        public bool ReplaceItems { get; set; }

        public int RepeatInterval { get; set; }

        public string StartTime { get; set; }

        public esriDataSourceType Type { get; set; }
    }
}
