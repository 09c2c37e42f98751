using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A server directory (output, cache, jobs or index) with its URL and cleaning rule.
    /// </summary>
    [Serializable]
    public class ServerDirectoryInfo : DirectoryInfoBase, IServerDirectoryInfo
    {
        public ServerDirectoryInfo()
        {
        }

        public string Url { get; set; }

        public ServerDirectoryCleaningModeEnum CleaningMode { get; set; }

        public string Description { get; set; }

        public int MaxFileAge { get; set; }
    }
}
