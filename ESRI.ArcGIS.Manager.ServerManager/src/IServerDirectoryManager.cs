namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Lists, adds, changes and removes the server directories (output, cache, jobs, index).
    /// </summary>
    public interface IServerDirectoryManager
    {
        IServerDirectoryInfo[] GetDirectories();

        IServerDirectoryInfo[] GetDirectories(DirectoryTypeEnum type);

        bool CanAddDirectory(DirectoryTypeEnum type);

        bool CanDeleteDirectory(DirectoryTypeEnum type);

        /// <summary>
        /// True when one of the services writes to the directory.
        /// </summary>
        bool IsDirectoryInUse(string path, DirectoryTypeEnum type, IServiceInfo[] services);

        void AddDirectory(IServerDirectoryInfo directory);

        void UpdateDirectory(IServerDirectoryInfo directory);

        void DeleteDirectory(string path);
    }
}
