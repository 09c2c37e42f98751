namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Fixed name lists: the log record columns (in the order of the log page's LogColumn0 to
    /// LogColumn10 captions), and the properties that the OGC and network analysis configurators
    /// show.
    /// </summary>
    public static class Constants
    {
        private static readonly string[] LogColumnHeaders =
        {
            "type", "time", "target", "Msg_Text", "machine", "code", "thread", "process", "elapsed", "methodName", "user"
        };

        private static readonly string[] WCSPropertyNames =
        {
            "Name", "Title", "Abstract", "Keyword", "OnlineResource", "Fees", "AccessConstraints"
        };

        private static readonly string[] WFSPropertyNames =
        {
            "Title", "Abstract", "Keyword", "OnlineResource", "Fees", "AccessConstraints"
        };

        /// <summary>
        /// Solver limits, each under the prefix of its solver (Route_, VRP_, ...).
        /// </summary>
        private static readonly string[] NAPropertyNames =
        {
            "Route_MaxStops", "LocationAllocation_MaxFacilities", "LocationAllocation_MaxDemandPoints",
            "ClosestFacility_MaxFacilities", "ClosestFacility_MaxIncidents", "ODCostMatrix_MaxOrigins",
            "ODCostMatrix_MaxDestinations", "ServiceArea_MaxFacilities", "VRP_MaxOrders", "VRP_MaxRoutes"
        };

        public static string[] GetLogColumnHeaders()
        {
            return (string[])LogColumnHeaders.Clone();
        }

        public static string[] GetWCSPropertyNames()
        {
            return (string[])WCSPropertyNames.Clone();
        }

        public static string[] GetWFSPropertyNames()
        {
            return (string[])WFSPropertyNames.Clone();
        }

        public static string[] GetNAPropertyNames()
        {
            return (string[])NAPropertyNames.Clone();
        }
    }
}
