/*
 * Turns the server admin's log records into one XML text for the log page, and pushes new log
 * settings back to the server admin. The parameterless overload calls the filtered one with the
 * widest filter. Each record becomes a Msg element whose attributes carry the record's fields and
 * whose text is the message.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The server's log records as the log page reads them (&lt;Log&gt;&lt;Msg time type ...&gt;text&lt;/Msg&gt;&lt;/Log&gt;),
    /// and the server's log settings.
    /// </summary>
    internal class LogRecordsManager : ServerManagerBase, ILogRecordsManager
    {
        public LogRecordsManager(IServerObjectAdmin2 svrAdmin)
        {
            _svrAdmin = svrAdmin;
        }

        public string GetLogRecords()
        {
            // Uses the widest filter: no level, no host or service, the whole DateTime range and
            // int.MaxValue as the record limit.
            return GetLogRecords(LogLevelEnum.None, null, null, DateTime.MinValue, DateTime.MaxValue, int.MaxValue);
        }

        /// <summary>
        /// The records at the level or more important (None: any level), of a host and a service
        /// (empty: all), between the times, the newest first, at most maxRecords.
        /// </summary>
        public string GetLogRecords(LogLevelEnum level, string host, string service, DateTime startTime, DateTime endTime, int maxRecords)
        {
            XElement log = new XElement("Log");
            // The level goes to the server admin as its integer value, and records are read until
            // Next returns null.
            IEnumServerLogRecord records = _svrAdmin.GetLogRecords((int)level, host, service, startTime, endTime, maxRecords);
            IServerLogRecord record;
            while ((record = records.Next()) != null)
            {
                // Null string fields become empty attributes, because XAttribute refuses a null
                // value. Time uses the sortable "s" pattern with no time zone. Type is "ERROR" for
                // the Error level and otherwise the enum member's name, or the bare number when
                // the level matches no member.
                log.Add(new XElement("Msg",
                    new XAttribute("time", record.Time.ToString("s", CultureInfo.InvariantCulture)),
                    new XAttribute("type", record.Level == (int)LogLevelEnum.Error ? "ERROR" : ((LogLevelEnum)record.Level).ToString()),
                    new XAttribute("code", record.Code),
                    new XAttribute("target", record.Target ?? string.Empty),
                    new XAttribute("thread", record.Thread ?? string.Empty),
                    new XAttribute("machine", record.Machine ?? string.Empty),
                    new XAttribute("process", record.Process ?? string.Empty),
                    new XAttribute("elapsed", record.Elapsed.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("methodName", record.MethodName ?? string.Empty),
                    new XAttribute("user", record.User ?? string.Empty),
                    record.Message ?? string.Empty));
            }
            // XDocument.ToString leaves out the declaration, so the returned text starts at the
            // Log element.
            return new XDocument(new XDeclaration("1.0", "utf-8", null), log).ToString();
        }

        public void UpdateLogSettings(string logPath, int logSize, int logLevel, int logMaxFiles)
        {
            // The four settings are sent as one property set, with the numbers written as
            // invariant-culture text; for example, logSize 10 becomes "10".
            IPropertySet settings = new PropertySetClass();
            settings.SetProperty("LogPath", logPath);
            settings.SetProperty("LogSize", logSize.ToString(CultureInfo.InvariantCulture));
            settings.SetProperty("LogLevel", logLevel.ToString(CultureInfo.InvariantCulture));
            settings.SetProperty("LogMaxFiles", logMaxFiles.ToString(CultureInfo.InvariantCulture));
            _svrAdmin.UpdateProperties(settings);
        }
    }
}
