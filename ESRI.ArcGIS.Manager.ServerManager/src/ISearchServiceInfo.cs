namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Service info for search services: the index directory.
    /// </summary>
    public interface ISearchServiceInfo : IServiceInfo
    {
        string IndexDir { get; set; }
    }
}
