using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Shortcuts to the status provider of the session's GIS server.
    /// </summary>
    public static class SOMStatusProviderFactory
    {
        /// <summary>
        /// Null until the user has logged on, or when the server cannot be reached.
        /// </summary>
        public static ISOMServerStatus GetSOMStatus()
        {
            return new SOMStatusProvider().GetSOMStatusPollResponse();
        }

        public static ServerLevel GetSOMServerLevel()
        {
            return new SOMStatusProvider().GetSOMServerLevel();
        }

        public static ServerEdition GetSOMServerEdition()
        {
            return new SOMStatusProvider().GetSOMServerEdition();
        }
    }
}
