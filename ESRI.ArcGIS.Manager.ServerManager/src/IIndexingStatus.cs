/*
 * Reports indexing progress as strings and a count: next run, its type, status and items indexed.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface IIndexingStatus
    {
        string NextScheduledIndexing { get; set; }
        int ItemsIndexed { get; set; }
        string Status { get; set; }
        string NextIndexingType { get; set; }
    }
}
