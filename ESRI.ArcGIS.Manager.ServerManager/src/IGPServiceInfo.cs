namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Service info for geoprocessing services: the toolbox, the map it may work with and the jobs
    /// and output directories.
    /// </summary>
    public interface IGPServiceInfo : IServiceInfo
    {
        string ToolBox { get; set; }

        string MapFile { get; set; }

        string MapServer { get; set; }

        string DataFrame { get; set; }

        string JobsDir { get; set; }

        string VirtualJobsDir { get; set; }

        string OutputDir { get; set; }

        string VirtualOutputDir { get; set; }
    }
}
