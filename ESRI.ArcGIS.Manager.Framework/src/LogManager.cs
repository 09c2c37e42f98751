using System.Diagnostics;

namespace ESRI.ArcGIS.Manager.Framework
{
    public enum LogType
    {
        ltError,
        Error = ltError,
    }

    /// <summary>
    /// Writes the Manager's own messages to the application's trace listeners.
    /// </summary>
    public static class LogManager
    {
        public static void LogMessage(string message, LogType type)
        {
            Trace.TraceError("Manager: {0}", message);
        }
    }
}
