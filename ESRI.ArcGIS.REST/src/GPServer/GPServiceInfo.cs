/*
 * Reads a geoprocessing service's metadata once, in the constructor. It connects to the server and
 * creates a context for the named GPServer. Through a DCOM proxy it then reads the task list, the
 * result map service name and the execution mode, followed by the configured description and
 * whether anonymous token access is allowed. The getters only hand back these captured values, so
 * a new instance is needed to see later changes on the server.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.REST.GPServer
{
    internal class GPServiceInfo
    {
        private esriExecutionType executionType;
        private string resultMapServer;
        /// <summary>
        /// Initialized empty so that Tasks is never null, even when the proxy returns no tasks.
        /// </summary>
        private List<GPToolInfo> tasks = new List<GPToolInfo>();
        private string description;
        /// <summary>
        /// True until the constructor replaces it with the connection's answer.
        /// </summary>
        private bool allowKml = true;

        public GPServiceInfo(string host, string serviceName, Identity identity, string userInfo)
        {
            AGSServerConnection connection = new AGSServerConnection(host, identity, userInfo, true);
            IServerContext context = connection.ServerObjectManager.CreateServerContext(serviceName, "GPServer");
            // The proxy is disposed when this block ends, so every read through it must happen
            // inside.
            using (GPServerDcomProxy proxy = new GPServerDcomProxy(context, true))
            {
                GPToolInfo[] mTools;
                mTools = proxy.GetTaskInfos();
                if (mTools != null)
                {
                    tasks.AddRange(mTools);
                }
                resultMapServer = proxy.GetResultMapServerName();
                // Null is normalized to an empty string, so callers can use the name without a
                // null check.
                if (resultMapServer == null)
                {
                    resultMapServer = String.Empty;
                }

                executionType = proxy.GetExecutionType();
                // A failure to read the configuration is swallowed, which leaves Description null
                // while the rest of the info is still filled in.
                try
                {
                    description = connection.ServerObjectManager.GetConfigurationInfo(serviceName, "GPServer").Description;
                }
                catch { }
                // KML is allowed only when the connection reports that anonymous token access is
                // allowed.
                allowKml = RestUtils.IsAnonymousTokenAccessAllowed(connection);
            }
        }

        public List<GPToolInfo> Tasks
        {
            get { return tasks; }
        }

        public string ResultMapServerName
        {
            get { return resultMapServer; }
        }

        public esriExecutionType ExecutionType
        {
            get { return executionType; }
        }

        public string Description
        {
            get { return description; }
        }

        public bool AllowKml
        {
            get { return allowKml; }
        }
    }
}
