namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Service info for globe services: the globe document.
    /// </summary>
    public interface IGlobeServiceInfo : IServiceInfo
    {
        string FilePath { get; set; }
    }
}
