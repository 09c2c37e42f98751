/*
 * Reports whether the server is online and when it started.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface ISOMServerStatus
    {
        SOMServerStatusEnum Status { get; }
        DateTime StartTime { get; }
    }
}
