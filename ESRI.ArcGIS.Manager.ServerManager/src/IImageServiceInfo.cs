/*
 * Adds a path and a service definition string to the common service settings.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface IImageServiceInfo : IServiceInfo
    {
        string Path
        {
            get;
            set;
        }

        string ServiceDefinition
        {
            get;
            set;
        }
    }
}
