/*
 * Names three directory cleaning modes: none, sliding and absolute.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public enum ServerDirectoryCleaningModeEnum
    {
        None = 0,
        Sliding = 1,
        Absolute = 2
    }
}
