using System.Web.Configuration;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// The Manager's own settings in its web.config appSettings.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// "ShowNonRegisteredServerObjectTypes": list service types that have no extension
        /// configuration too (default false).
        /// </summary>
        public static bool ShowNonRegisteredServerObjectTypes
        {
            get
            {
                bool value;
                return bool.TryParse(WebConfigurationManager.AppSettings["ShowNonRegisteredServerObjectTypes"], out value) && value;
            }
        }

        /// <summary>
        /// "DisconnectedSOMServerLogPath": where to read the server's logs when it cannot be asked
        /// (default "").
        /// </summary>
        public static string DisconnectedSOMServerLogPath
        {
            get { return WebConfigurationManager.AppSettings["DisconnectedSOMServerLogPath"] ?? string.Empty; }
        }
    }
}
