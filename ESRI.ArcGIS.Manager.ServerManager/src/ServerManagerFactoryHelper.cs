using ESRI.ArcGIS.ServerManager;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Helper for the ServerManagerFactory that checks the server connection and its SOC machines.
    /// </summary>
    public class ServerManagerFactoryHelper : ESRI.ArcGIS.Manager.Framework.IServerManagerFactoryHelper
    {
        /// <summary>
        /// Determines whether there are any SOC machines.
        /// </summary>
        /// <returns>Whether or not the IArcGISServerManager has any SOC machines</returns>
        public bool HasSOCMachines()
        {
            IArcGISServerManager asm = ServerManagerFactory.GetArcGISServerManager();
            if (asm != null)
            {
                IServerInfo serverInfo = null;
                // The third argument differs from the call in TryServerConnection. The result is
                // used without a null check, so a null serverInfo or Machines array throws instead
                // of returning false.
                serverInfo = asm.GetServerInfo(false, false, true);
                // An empty machine list means the server has no SOC machines to host services.
                if (serverInfo.Machines.Length == 0)
                    return false;
                else
                    return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns true when the server returns any info object. The manager is used without a null
        /// check, so failures may come out as exceptions rather than false.
        /// </summary>
        public bool TryServerConnection(string ArcGISServer)
        {
            IServerInfo si = null;
            IArcGISServerManager asm = ServerManagerFactory.GetArcGISServerManager(ArcGISServer);
            si = asm.GetServerInfo(false, false, false);
            
            if (si != null) return true;
            else return false;
        }
    }
}
