/*
 * Lists the locators found at a path and returns their connection string.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface ILocatorInfoProvider
    {
        string[] GetLocatorsFromPath(string path, out string connectionString);
    }
}
