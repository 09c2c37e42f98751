/*
 * Summarises one server: host, start time, log settings, timeouts, folders, machines and services.
 * Log and timeout values are read-only here, while counts, folders, machines and services can also
 * be set.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{

    public interface IServerInfo
    {
        
        string Host{get;}
        
        DateTime StartTime { get;}
        
        int ServiceCount { get; set;}
        
        string[] Folders { get; set; }

        string LogPath { get;}

        int LogLevel { get;}

        int LogSize { get;}

        int LogMaxFiles { get;}

        int ConfigurationStartTimeout { get;}
        
        int EngineContextTimeout { get; }

        /// <summary>
        /// Machines and Services are arrays of the per-machine and per-service interfaces defined
        /// alongside.
        /// </summary>
        IMachineInfo[] Machines { get; set;}

        IServiceInfo[] Services { get; set;}
    }
}
