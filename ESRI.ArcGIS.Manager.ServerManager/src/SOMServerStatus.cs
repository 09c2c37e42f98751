/*
 * Holds one poll result of the GIS server, the status value and start time given to the
 * constructor, read-only afterwards and serializable.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class SOMServerStatus : ISOMServerStatus
    {
        public SOMServerStatus(SOMServerStatusEnum status, DateTime startTime)
        {
            Status = status;
            StartTime = startTime;
        }

        public SOMServerStatusEnum Status { get; private set; }

        public DateTime StartTime { get; private set; }
    }
}
