/*
 * Holds a snapshot of one server's settings and contents, identified by a host name that is fixed
 * at construction. One constructor takes only the host. The other also reads log and timeout
 * settings out of an IPropertySet by matching each known key and converting its value. Every other
 * field keeps its default until a caller sets it through the matching property.
 */
using System;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class ServerInfo : IServerInfo
    {
        public ServerInfo(string Host)
        {
            _host = Host;
        }

        /// <summary>
        /// Walks the names and values in one pass. Keys outside the switch are ignored, and a null
        /// property set leaves all six settings at their defaults. If a key appears twice, the
        /// later value wins.
        /// </summary>
        public ServerInfo(string Host, IPropertySet props)
        {
            _host = Host;
            if (props != null)
            {
                object propArray, valueArray;
                props.GetAllProperties(out propArray, out valueArray);

                // The casts assume GetAllProperties yields a string array of names and an object
                // array of values at matching indices. Any other array type throws
                // InvalidCastException here.
                string[] propKeys = (string[])propArray;
                object[] values = (object[])valueArray;
                if (propKeys != null && values != null)
                {
                    for (int i = 0; i < propKeys.Length; i++)
                    {
                        string propKey = propKeys[i];
                        if (propKey != null)
                        {
                            switch (propKey)
                            {
                                case "LogPath":
                                    // LogPath is cast rather than converted, so a non-string value
                                    // throws InvalidCastException and stops the constructor.
                                    _logPath = (string)values[i];
                                    break;
                                case "LogLevel":
                                    _logLevel = ConvertObjectToInteger(values[i]);
                                    break;
                                case "LogSize":
                                    _logSize = ConvertObjectToInteger(values[i]);
                                    break;
                                case "ConfigurationStartTimeout":
                                    _configurationStartTimeout = ConvertObjectToInteger(values[i]);
                                    break;
                                case "EngineContextTimeout":
                                    _engineContextTimeout = ConvertObjectToInteger(values[i]);
                                    break;
                                case "LogMaxFiles":
                                    _logMaxFiles = ConvertObjectToInteger(values[i]);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a boxed int or a numeric string gives a number. For example, "30" gives 30, while
        /// "abc", null, or a boxed long or short falls through to 0. A failed parse therefore looks
        /// the same as a real setting of 0.
        /// </summary>
        private static int ConvertObjectToInteger(object obj)
        {
            if (obj is int)
            {
                return (int)obj;
            }
            else if (obj is string)
            {
                int value = -1;
                if (int.TryParse((string)obj, out value))
                {
                    return value;
                }
            }
            return 0;
        }

        private string _host;
        private DateTime _startTime;
        private IMachineInfo[] _machines;
        private int _serviceCount;
        private IServiceInfo[] _services;
        private string[] _folders;
        private string _logPath;
        private int _logLevel;
        private int _logSize;
        private int _configurationStartTimeout;
        private int _engineContextTimeout;
        private int _logMaxFiles;
		
        /// <summary>
        /// Read-only, so the host cannot change after construction.
        /// </summary>
        public string Host
        {
            get { return _host; }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }
        /// <summary>
        /// The setter keeps the caller's array reference, so later changes to that array show
        /// through this property.
        /// </summary>
        public IMachineInfo[] Machines
        {
            get { return _machines; }
            set { _machines = value; }
        }
        public int ServiceCount
        {
            get { return _serviceCount; }
            set { _serviceCount = value; }
        }
        public IServiceInfo[] Services
        {
            get { return _services; }
            set { _services = value; }
        }
        public string[] Folders
        {
            get { return _folders; }
            set { _folders = value; }
        }
        public string LogPath
        {
            get { return _logPath; }
            set { _logPath = value; }
        }
        public int LogLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; }
        }
        public int LogSize
        {
            get { return _logSize; }
            set { _logSize = value; }
        }
        public int LogMaxFiles
        {
            get { return _logMaxFiles; }
            set { _logMaxFiles = value; }
        }
        public int ConfigurationStartTimeout
        {
            get { return _configurationStartTimeout; }
            set { _configurationStartTimeout = value; }
        }
        public int EngineContextTimeout
        {
            get { return _engineContextTimeout; }
            set { _engineContextTimeout = value; }
        }
    }
}
