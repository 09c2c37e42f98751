namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Service info for geodata services: the geodatabase, the map document it may come from and
    /// the output directory.
    /// </summary>
    public interface IGeoDataServiceInfo : IServiceInfo
    {
        string FilePath { get; set; }

        string MapFile { get; set; }

        string DataFrame { get; set; }

        string OutputDir { get; set; }

        string VirtualOutputDir { get; set; }

        int MaxRecordCount { get; set; }
    }
}
