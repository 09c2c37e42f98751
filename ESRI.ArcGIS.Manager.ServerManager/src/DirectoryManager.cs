/*
 * Manages the Manager's input (catalog) and user directories through the server admin object.
 * Listing turns each server directory of the asked kind into a DirectoryInfoBase. Adding and
 * updating both build a fresh server directory from the given info through Fill before handing it
 * to the admin, and deleting passes the path straight through. The can-add and can-delete checks
 * limit changes to those two kinds and allow at most one input directory.
 */
using System.Linq;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The input (catalog) directory that services' data is published from, and the user
    /// directories, kept with the server's directories.
    /// </summary>
    internal class DirectoryManager : ServerManagerBase, IDirectoryManager
    {
        /// <summary>
        /// The Manager works with one input directory.
        /// </summary>
        private const int MaxInputDirectories = 1;

        /// <summary>
        /// Nothing is cached, so every call goes to the server again through this admin object.
        /// </summary>
        public DirectoryManager(IServerObjectAdmin2 svrAdmin)
        {
            _svrAdmin = svrAdmin;
        }

        private static bool IsManagerType(DirectoryTypeEnum type)
        {
            // The server's own output, cache, jobs and index kinds fail this test; the Input alias
            // has the same value as CatalogDirectory, so it passes.
            return type == DirectoryTypeEnum.CatalogDirectory || type == DirectoryTypeEnum.UserDirectory;
        }

        public IDirectoryInfo[] GetDirectories(DirectoryTypeEnum type)
        {
            // Each result is stamped with the requested type, not with a type read back from the
            // server directory.
            return ServerDirectoryManager.GetServerDirectories(_svrAdmin, type)
                .Select(d => (IDirectoryInfo)new DirectoryInfoBase(d.Path, type)).ToArray();
        }

        public bool CanAddDirectory(DirectoryTypeEnum type)
        {
            // An input directory can be added only while none exists, because 0 < 1 holds and 1 <
            // 1 does not.
            if (type == DirectoryTypeEnum.CatalogDirectory)
                return GetDirectories(type).Length < MaxInputDirectories;
            return IsManagerType(type);
        }

        public bool CanDeleteDirectory(DirectoryTypeEnum type)
        {
            return IsManagerType(type);
        }

        /// <summary>
        /// True when a service's data lies inside the directory.
        /// </summary>
        public bool IsDirectoryInUse(string path, DirectoryTypeEnum type, IServiceInfo[] services)
        {
            // Trailing separators are trimmed so that "D:\data\" and "D:\data" match alike. A null
            // path, or one made only of separators, becomes empty and returns false without
            // looking at any service.
            string directory = (path ?? string.Empty).TrimEnd('\\', '/');
            // The separator is appended before the prefix test. For "D:\data", the source
            // "D:\data\maps\a.mxd" counts as in use but "D:\database\a.mxd" does not.
            return directory.Length > 0 && services.Any(s => !string.IsNullOrEmpty(s.Source)
                && (ServerDirectoryManager.SamePath(s.Source, directory)
                    || s.Source.StartsWith(directory + "\\", System.StringComparison.OrdinalIgnoreCase)
                    || s.Source.StartsWith(directory + "/", System.StringComparison.OrdinalIgnoreCase)));
        }

        public void AddDirectory(IDirectoryInfo directory)
        {
            IServerDirectory3 serverDirectory = _svrAdmin.CreateServerDirectory();
            Fill(serverDirectory, directory);
            _svrAdmin.AddServerDirectory(serverDirectory);
        }

        public void UpdateDirectory(IDirectoryInfo directory)
        {
            IServerDirectory3 serverDirectory = _svrAdmin.CreateServerDirectory();
            Fill(serverDirectory, directory);
            _svrAdmin.UpdateServerDirectory(serverDirectory);
        }

        /// <summary>
        /// Fill writes an empty URL and description, so an update replaces whatever the server held
        /// for them.
        /// </summary>
        private static void Fill(IServerDirectory3 serverDirectory, IDirectoryInfo directory)
        {
            serverDirectory.Path = directory.Path;
            serverDirectory.Type = ServerDirectoryManager.ToServerDirectoryType(directory.Type);
            serverDirectory.URL = string.Empty;
            serverDirectory.Description = string.Empty;
        }

        public void DeleteDirectory(string path)
        {
            _svrAdmin.DeleteServerDirectory(path);
        }
    }
}
