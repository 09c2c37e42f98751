namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Lists, adds, changes and removes the Manager's input (catalog) and user directories.
    /// </summary>
    public interface IDirectoryManager
    {
        IDirectoryInfo[] GetDirectories(DirectoryTypeEnum type);

        bool CanAddDirectory(DirectoryTypeEnum type);

        bool CanDeleteDirectory(DirectoryTypeEnum type);

        /// <summary>
        /// True when one of the services reads its data from a path inside the directory.
        /// </summary>
        bool IsDirectoryInUse(string path, DirectoryTypeEnum type, IServiceInfo[] services);

        void AddDirectory(IDirectoryInfo directory);

        void UpdateDirectory(IDirectoryInfo directory);

        void DeleteDirectory(string path);
    }
}
