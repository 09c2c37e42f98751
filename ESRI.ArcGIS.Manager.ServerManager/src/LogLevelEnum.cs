/*
 * Orders log detail from none to verbose; higher values mean more output.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public enum LogLevelEnum
    {
        None = 0,
        /// <summary>
        /// Alias of None with the same value 0, so both names compare equal.
        /// </summary>
        LogLevelNone = None,
        Error = 1,
        Normal = 2,
        Info1 = 3,
        Info2 = 4,
        Info3 = 5,
        Verbose = 100
    }
}
