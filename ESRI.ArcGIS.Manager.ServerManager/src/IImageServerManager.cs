/*
 * Declares the operations for checking, reading, registering and unregistering the image server
 * host and the JPIP server host. The register and unregister calls return success as a bool and
 * give a human-readable status string through an out parameter.
 */
using System.Security.Permissions;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface IImageServerManager {

        
        bool IsImageServerHostRegistered();

        IImageServerHost GetRegisteredImageServerHostDetails();

        IJPIPServerHost GetRegisteredJPIPServerHostDetails();
        
        bool RegisterImageServerHost(
            string host,
            int port,
            out string status);

        /// <summary>
        /// Unlike the image server host, a JPIP host also takes a user name and password at
        /// registration.
        /// </summary>
        bool RegisterJPIPServerHost(
            string host,
            int port,
            string userName,
            string password,
            out string status);

        /// <summary>
        /// Unregistering takes only the host name; no port is needed to identify the entry.
        /// </summary>
        bool UnRegisterImageServerHost(
            string host,
            out string status);

        bool UnRegisterJPIPServerHost(
            string host,            
            out string status);
    }
}
