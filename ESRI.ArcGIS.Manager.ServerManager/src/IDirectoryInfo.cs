namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A directory known to the server or the Manager: its path and kind.
    /// </summary>
    public interface IDirectoryInfo
    {
        string Path { get; set; }

        DirectoryTypeEnum Type { get; set; }
    }
}
