/*
 * Reads server state: polled status, level, edition, log path and startup time.
 */
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface ISOMStatusProvider
    {
        ISOMServerStatus GetSOMStatusPollResponse();
        ServerLevel GetSOMServerLevel();
        ServerEdition GetSOMServerEdition();
        string GetServerLogPath();
        string GetSOMStartUpTime();
    }
}
