namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The server as a whole: its overview, status, licensed level and edition, and account details
    /// it keeps for outside map data.
    /// </summary>
    public interface IArcGISServerManager
    {
        IServerInfo GetServerInfo();

        /// <summary>
        /// The overview, with the services, the folders and the host machines filled in only when
        /// asked for.
        /// </summary>
        IServerInfo GetServerInfo(bool includeServices, bool includeFolders, bool includeMachines);

        ISOMServerStatus GetServerStatus();

        /// <summary>
        /// The licensed level and edition as the server reports them; empty when it reports none.
        /// </summary>
        string GetServerLevel();

        string GetServerEdition();

        /// <summary>
        /// retCode 0 hands back the key; 1 not found, 2 expired, 3 not readable, 4 other error.
        /// </summary>
        void GetVEAccountDetails(out int retCode, out string key);
    }
}
