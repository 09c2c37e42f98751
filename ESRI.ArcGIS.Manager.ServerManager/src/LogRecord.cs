namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// This class encapsulates a single log record
    /// Indices into the LogFields[] correspond to the following fields
    /// 0 Application Name or Instance Name
    /// 1 Application Username
    /// 2 GIS Server Username
    /// 3 Log Level
    /// 4 Log Message
    /// 5 Log Code (unique integer that IDs a message before localization)
    /// 6 Source (service name, code file)
    /// 7 Process ID (thread ID was used in earlier releases)
    /// 8 Timestamp (double.ToString())
    /// 9 Time (from time stamp, double.ToString())
    /// 10 Machine (of where log was generated)
    /// </summary>
    public class LogRecord
    {
        /// <summary>
        /// Indices into the LogFields[] correspond to the following fields
        /// 0 Application Name or Instance Name
        /// 1 Application Username
        /// 2 GIS Server Username
        /// 3 Log Level
        /// 4 Log Message
        /// 5 Log Code (unique integer that IDs a message before localization)
        /// 6 Source (service name, code file)
        /// 7 Process ID (thread ID was used in earlier releases)
        /// 8 Timestamp (double.ToString())
        /// 9 Time (from time stamp, double.ToString())
        /// 10 Machine (of where log was generated)
        /// </summary>
        public string[] LogRecordFields = null;

        /// <summary>
        /// A log record that is available for use. 
        /// </summary>
        public LogRecord()
        {
            // There is one slot per field index, 0 to 10, as listed above. All of them start as
            // null.
            LogRecordFields = new string[11];                 
        }
    }
}
