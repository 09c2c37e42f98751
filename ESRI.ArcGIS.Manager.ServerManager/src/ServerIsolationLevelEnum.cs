/*
 * Lists isolation levels: high, low, or any.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public enum ServerIsolationLevelEnum
    {
        High = 0,
        Low = 1,
        Any = 2
    }
}
