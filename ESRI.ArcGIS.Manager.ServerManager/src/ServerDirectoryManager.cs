/*
 * Lists, adds, updates and deletes the GIS server's directories through the server object admin
 * handed to the constructor. Reads enumerate the admin's directories, keep those whose translated
 * kind matches, and turn each into a ServerDirectoryInfo; writes go the other way through Fill,
 * which copies an info onto a directory object freshly created by the admin. Listing all kinds and
 * the add and delete checks cover only output, cache, jobs and index, while the two conversion
 * methods also map catalog and user directories. The static helpers take the admin as a parameter,
 * so they run without an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The server directories (output, cache, jobs, index), through the admin.
    /// </summary>
    internal class ServerDirectoryManager : ServerManagerBase, IServerDirectoryManager
    {
        /// <summary>
        /// GetDirectories() lists these kinds in this order, and CanAddDirectory and
        /// CanDeleteDirectory accept only them, so catalog and user directories are never offered
        /// for adding or deleting here.
        /// </summary>
        private static readonly DirectoryTypeEnum[] ServerTypes =
        {
            DirectoryTypeEnum.OutputDirectory, DirectoryTypeEnum.CacheDirectory, DirectoryTypeEnum.JobsDirectory, DirectoryTypeEnum.IndexDirectory
        };

        /// <summary>
        /// The admin goes into the base class's field, and the base Dispose releases it.
        /// </summary>
        public ServerDirectoryManager(IServerObjectAdmin2 svrAdmin)
        {
            _svrAdmin = svrAdmin;
        }

        /// <summary>
        /// The server's directories of a kind, as the admin lists them.
        /// </summary>
        internal static List<IServerDirectory3> GetServerDirectories(IServerObjectAdmin svrAdmin, DirectoryTypeEnum type)
        {
            List<IServerDirectory3> directories = new List<IServerDirectory3>();
            IEnumServerDirectory enumDirectories = svrAdmin.GetServerDirectories();
            IServerDirectory2 directory;
            // Next returns null after the last directory, which ends the loop; a server with none
            // yields an empty list.
            while ((directory = enumDirectories.Next()) != null)
            {
                // The match is on the translated kind, so any server type without its own case
                // counts as output; the cast to IServerDirectory3 throws InvalidCastException if
                // the object lacks that interface.
                if (ToDirectoryType(directory.Type) == type)
                    directories.Add((IServerDirectory3)directory);
            }
            return directories;
        }

        internal static DirectoryTypeEnum ToDirectoryType(esriServerDirectoryType type)
        {
            switch (type)
            {
                case esriServerDirectoryType.esriSDTCache:
                    return DirectoryTypeEnum.CacheDirectory;
                case esriServerDirectoryType.esriSDTJobs:
                    return DirectoryTypeEnum.JobsDirectory;
                case esriServerDirectoryType.esriSDTIndex:
                    return DirectoryTypeEnum.IndexDirectory;
                case esriServerDirectoryType.esriSDTInput:
                    return DirectoryTypeEnum.CatalogDirectory;
                case esriServerDirectoryType.esriSDTUser:
                    return DirectoryTypeEnum.UserDirectory;
                // Every value not named above, esriSDTOutput included, maps to OutputDirectory.
                default:
                    return DirectoryTypeEnum.OutputDirectory;
            }
        }

        internal static esriServerDirectoryType ToServerDirectoryType(DirectoryTypeEnum type)
        {
            switch (type)
            {
                case DirectoryTypeEnum.CacheDirectory:
                    return esriServerDirectoryType.esriSDTCache;
                case DirectoryTypeEnum.JobsDirectory:
                    return esriServerDirectoryType.esriSDTJobs;
                case DirectoryTypeEnum.IndexDirectory:
                    return esriServerDirectoryType.esriSDTIndex;
                case DirectoryTypeEnum.CatalogDirectory:
                    return esriServerDirectoryType.esriSDTInput;
                case DirectoryTypeEnum.UserDirectory:
                    return esriServerDirectoryType.esriSDTUser;
                // The reverse of ToDirectoryType: every kind not named, OutputDirectory included,
                // becomes esriSDTOutput.
                default:
                    return esriServerDirectoryType.esriSDTOutput;
            }
        }

        /// <summary>
        /// True when the paths name the same directory, whatever the case and trailing separator.
        /// </summary>
        internal static bool SamePath(string a, string b)
        {
            // Null becomes empty and trailing slashes and backslashes are trimmed before a
            // case-insensitive compare under the current culture: C:\Out\ and c:\out are equal,
            // but C:\Out and C:/Out are not, as inner separators stay.
            return string.Compare((a ?? string.Empty).TrimEnd('\\', '/'), (b ?? string.Empty).TrimEnd('\\', '/'), true) == 0;
        }

        public IServerDirectoryInfo[] GetDirectories()
        {
            // Queries the admin once per kind, four enumerations in all, and concatenates them as
            // output, cache, jobs, index.
            return ServerTypes.SelectMany(t => GetDirectories(t)).ToArray();
        }

        public IServerDirectoryInfo[] GetDirectories(DirectoryTypeEnum type)
        {
            return GetServerDirectories(_svrAdmin, type).Select(d => (IServerDirectoryInfo)new ServerDirectoryInfo
            {
                // CleaningMode passes through its numeric value, so the two enums must keep
                // matching numbers.
                Path = d.Path,
                Type = type,
                Url = d.URL,
                Description = d.Description,
                CleaningMode = (ServerDirectoryCleaningModeEnum)(int)d.CleaningMode,
                MaxFileAge = d.MaxFileAge
            }).ToArray();
        }

        public bool CanAddDirectory(DirectoryTypeEnum type)
        {
            return ServerTypes.Contains(type);
        }

        public bool CanDeleteDirectory(DirectoryTypeEnum type)
        {
            return ServerTypes.Contains(type);
        }

        /// <summary>
        /// True when a service setting (its output, cache, jobs or index directory) names the
        /// directory.
        /// </summary>
        public bool IsDirectoryInUse(string path, DirectoryTypeEnum type, IServiceInfo[] services)
        {
            // Checks every property of every service, not just directory settings, and ignores
            // type; an empty services array gives false, and an empty property value matches an
            // empty path.
            return services.Any(s => s.Properties.AllKeys.Any(k => SamePath(s.Properties[k], path)));
        }

        public void AddDirectory(IServerDirectoryInfo directory)
        {
            IServerDirectory3 serverDirectory = _svrAdmin.CreateServerDirectory();
            // Fill sets every field before the add, so no default from the new object reaches the
            // server.
            Fill(serverDirectory, directory);
            _svrAdmin.AddServerDirectory(serverDirectory);
        }

        public void UpdateDirectory(IServerDirectoryInfo directory)
        {
            // Starts from a new object rather than the stored directory, so every field, URL and
            // description included, is replaced by the info's values.
            IServerDirectory3 serverDirectory = _svrAdmin.CreateServerDirectory();
            Fill(serverDirectory, directory);
            _svrAdmin.UpdateServerDirectory(serverDirectory);
        }

        private static void Fill(IServerDirectory3 serverDirectory, IServerDirectoryInfo directory)
        {
            serverDirectory.Path = directory.Path;
            serverDirectory.Type = ToServerDirectoryType(directory.Type);
            // Null URL and description are sent as empty strings; Path is passed as given.
            serverDirectory.URL = directory.Url ?? string.Empty;
            serverDirectory.Description = directory.Description ?? string.Empty;
            // Cast through int, relying on both cleaning-mode enums sharing their numbers.
            serverDirectory.CleaningMode = (esriServerDirectoryCleaningMode)(int)directory.CleaningMode;
            serverDirectory.MaxFileAge = directory.MaxFileAge;
        }

        public void DeleteDirectory(string path)
        {
            // Only the path is passed; the kind plays no part, and CanDeleteDirectory is a
            // separate check this method does not call.
            _svrAdmin.DeleteServerDirectory(path);
        }
    }
}
