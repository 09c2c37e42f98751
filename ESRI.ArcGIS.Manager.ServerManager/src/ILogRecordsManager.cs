/*
 * Reads server log records, either all of them or filtered, and updates log settings.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface ILogRecordsManager
    {
        string GetLogRecords();
        /// <summary>
        /// Filters by level, host, service and a time window, capping results at maxRecords.
        /// </summary>
        string GetLogRecords(LogLevelEnum level, string host, string service, DateTime startTime, DateTime endTime, int maxRecords);
        void UpdateLogSettings(string logPath, int logSize, int logLevel, int logMaxFiles);
    }
}
