/*
 * Lists the states a service can be in, from starting through running, paused and stopped to
 * deleted.
 */
using ESRI.ArcGIS.ADF.BidirectionalRequests;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Persistence;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    public enum ServiceStatusEnum
    {
        Started = 0,
        /// <summary>
        /// Running is an alias of Started with value 0, so a switch cannot have separate cases for
        /// both.
        /// </summary>
        Running = Started,
        Paused = 1,
        Stopped = 2,
        Starting = 3,
        Stopping = 4,
        Deleted = 5
    }
}
