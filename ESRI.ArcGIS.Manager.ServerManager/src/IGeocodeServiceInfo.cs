namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Service info for geocode services: the locator and where it lives, a folder path or a
    /// geodatabase connection.
    /// </summary>
    public interface IGeocodeServiceInfo : IServiceInfo
    {
        string Locator { get; set; }

        string LocatorWorkspacePath { get; set; }

        string LocatorWorkspaceConnectionString { get; set; }
    }
}
