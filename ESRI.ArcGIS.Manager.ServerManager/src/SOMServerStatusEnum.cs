/*
 * Two states for the server: online or offline.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public enum SOMServerStatusEnum
    {
        Online = 0,
        Offline = 1
    }
}
