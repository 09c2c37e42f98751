/*
 * Serves the whole server's details and access settings through the two server objects passed in
 * at construction. The object admin supplies properties, start time, permissions and the security
 * switch, and the object manager supplies the system info properties. GetServerInfo builds a
 * ServerInfo and, for each flag set, fills in services, folders or machines through a new helper
 * manager built over the same two objects. The permission calls and the security switch cast the
 * admin to a wider server interface on every call and pass straight through to it.
 */
using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The server as a whole, through its admin and server object manager; its permissions and
    /// security switch through the admin.
    /// </summary>
    internal class ArcGISServerManager : ServerManagerBase, IArcGISServerManager, IPermissionsManager
    {
        /// <summary>
        /// Codes read from the BingMapsStatus property: 0 means the server holds a key, and 1 is
        /// also the code reported when the server gives no status at all.
        /// </summary>
        private const int BingMapsStatusValid = 0;
        private const int BingMapsKeyNotFound = 1;

        private readonly string _host;
        private readonly IServerObjectManager2 _svrManager;

        public ArcGISServerManager(string host, IServerObjectAdmin2 svrAdmin, IServerObjectManager2 svrManager)
        {
            _host = host;
            _svrAdmin = svrAdmin;
            _svrManager = svrManager;
        }

        public IServerInfo GetServerInfo()
        {
            return GetServerInfo(false, false, false);
        }

        /// <summary>
        /// With all three flags false, only the admin's properties and start time are read; each
        /// flag set adds a call through its own new helper.
        /// </summary>
        public IServerInfo GetServerInfo(bool includeServices, bool includeFolders, bool includeMachines)
        {
            ServerInfo info = new ServerInfo(_host, _svrAdmin.Properties);
            info.StartTime = _svrAdmin.StartTime;
            if (includeServices)
            {
                info.Services = new ServicesManager(_svrAdmin, _svrManager).GetServices(null);
                // ServiceCount is set only here, so it is filled in only when services are
                // requested.
                info.ServiceCount = info.Services.Length;
            }
            if (includeFolders)
                info.Folders = new FolderManager(_svrAdmin, _svrManager).GetFolders();
            if (includeMachines)
                info.Machines = new HostMachinesManager(_svrAdmin).GetMachines();
            return info;
        }

        /// <summary>
        /// A server that answers is online.
        /// </summary>
        public ISOMServerStatus GetServerStatus()
        {
            // The status is always Online; only reading StartTime touches the server.
            return new SOMServerStatus(SOMServerStatusEnum.Online, _svrAdmin.StartTime);
        }

        public string GetServerLevel()
        {
            // A missing or non-string property yields an empty string rather than null, as does
            // the edition below.
            return _svrManager.SystemInfo.GetProperty("ServerLevel") as string ?? string.Empty;
        }

        public string GetServerEdition()
        {
            return _svrManager.SystemInfo.GetProperty("ServerEdition") as string ?? string.Empty;
        }

        /// <summary>
        /// The map account key the server holds; a server that reports no status has none.
        /// </summary>
        public void GetVEAccountDetails(out int retCode, out string key)
        {
            IPropertySet info = _svrManager.SystemInfo;
            object status = info.GetProperty("BingMapsStatus");
            // No status gives 1 and an empty key; a status of 0 reads BingMapsAppID; any other
            // number, such as 2, is returned as it is with an empty key.
            retCode = status == null ? BingMapsKeyNotFound : Convert.ToInt32(status);
            key = retCode == BingMapsStatusValid ? info.GetProperty("BingMapsAppID") as string ?? string.Empty : string.Empty;
        }

        private ESRI.ArcGIS.Server.IPermissionsManager Permissions
        {
            // The admin is cast on each use; an admin that does not implement this interface
            // throws InvalidCastException here.
            get { return (ESRI.ArcGIS.Server.IPermissionsManager)_svrAdmin; }
        }

        public void AllowPermission(string principal, string resource, string operation)
        {
            Permissions.AllowPermission(principal, resource, operation);
        }

        public void DenyPermission(string principal, string resource, string operation)
        {
            Permissions.DenyPermission(principal, resource, operation);
        }

        public bool CheckPermission(string principal, string resource, string operation)
        {
            return Permissions.CheckPermission(principal, resource, operation);
        }

        public string[] GetPrincipalsWithPermissionOnResource(string resource, string operation)
        {
            return Permissions.GetPrincipalsWithPermissionOnResource(resource, operation);
        }

        public bool CheckForDescendantsWithDifferentPermissions(string principal, string resource, string operation)
        {
            return Permissions.CheckForDescendentsWithDifferentPermissions(principal, resource, operation);
        }

        public bool IsSecurityEnabled()
        {
            // Security is read and written through the IServerObjectAdmin4 view of the admin, cast
            // the same way on each call.
            return ((IServerObjectAdmin4)_svrAdmin).IsSecurityEnabled;
        }

        public void EnableSecurity(bool enableSecurity)
        {
            ((IServerObjectAdmin4)_svrAdmin).IsSecurityEnabled = enableSecurity;
        }
    }
}
