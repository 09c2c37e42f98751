/*
 * Holds an indexing schedule: start date and time kept as strings, plus incremental and full
 * repeat intervals.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface IIndexingOptions
    {
        string RepeatIntervalStartTime{get;set;}

        string RepeatIntervalStartDate {get;set;}

        int IncrementalIndexIntervalInMinutes{get;set;}

        int FullIndexRepeatIntervalInDays{get;set;}
    }
}
