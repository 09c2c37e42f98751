using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A plain directory (input or user directory); the directories page reads it from JSON, so it
    /// keeps a parameterless constructor and settable properties.
    /// </summary>
    [Serializable]
    public class DirectoryInfoBase : IDirectoryInfo
    {
        public DirectoryInfoBase()
        {
        }

        public DirectoryInfoBase(string path, DirectoryTypeEnum type)
        {
            Path = path;
            Type = type;
        }

        public string Path { get; set; }

        public DirectoryTypeEnum Type { get; set; }
    }
}
