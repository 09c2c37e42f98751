/*
 * Adds a URL, description, cleaning mode and maximum file age to directory settings.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface IServerDirectoryInfo : IDirectoryInfo
    {
        string Url { get; set; }

        ServerDirectoryCleaningModeEnum CleaningMode { get; set; }

        string Description { get; set; }

        int MaxFileAge { get; set; }
    }
}
