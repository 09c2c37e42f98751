using System;
using System.Web;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    public class SOMStatusProvider :  ISOMStatusProvider
    {
        #region ISOMStatusProvider Members
        /// <summary>
        /// Makes a call to the server to fetch the latest SOM status value. 
        /// If connection to server cannot be established, returns null
        /// </summary>
        /// <returns></returns>
        public ISOMServerStatus GetSOMStatusPollResponse()
        {
            // The server is only queried once the user's session holds the server the user has logged on to.
            ISOMServerStatus serverStatus = null;
            
            // Until the session holds a logged-on server, no call is made and null is returned.
            string arcgisServer = HttpContext.Current.Session["ArcGISServer"] as string;
            if (arcgisServer != null)
            {
                try
                {
                    IArcGISServerManager mgr = ServerManagerFactory.GetArcGISServerManager();
                    serverStatus = mgr.GetServerStatus();
                }
                catch 
                { 
                }
            }

            return serverStatus;
        }

        /// <summary>
        /// Makes a call to the server to fetch the SOM ServerLevel value
        /// </summary>
        /// <returns></returns>
        public ESRI.ArcGIS.Manager.Framework.ServerLevel GetSOMServerLevel()
        {
            ESRI.ArcGIS.Manager.Framework.ServerLevel level = ESRI.ArcGIS.Manager.Framework.ServerLevel.Undefined;
            try
            {
                IArcGISServerManager serverManager = ServerManagerFactory.GetArcGISServerManager();
                string somlevel = serverManager.GetServerLevel();
                // Enum.Parse throws on a name the enum does not define. That lands in the catch,
                // so the result stays Undefined.
                level = (ESRI.ArcGIS.Manager.Framework.ServerLevel)Enum.Parse(typeof(ESRI.ArcGIS.Manager.Framework.ServerLevel), somlevel);
            }
            catch
            { }

            return level;
        }

        /// <summary>
        /// Makes a call to the server to fetch the SOM ServerEdition value
        /// </summary>
        /// <returns></returns>
        public ESRI.ArcGIS.Manager.Framework.ServerEdition GetSOMServerEdition()
        {
            ESRI.ArcGIS.Manager.Framework.ServerEdition somValue = ESRI.ArcGIS.Manager.Framework.ServerEdition.Undefined;
            try
            {
                IArcGISServerManager serverManager = ServerManagerFactory.GetArcGISServerManager(); 
                string somedition = serverManager.GetServerEdition();
                // An unknown or missing edition name also falls back to Undefined.
                somValue = (ESRI.ArcGIS.Manager.Framework.ServerEdition)Enum.Parse(typeof(ESRI.ArcGIS.Manager.Framework.ServerEdition), somedition);
            }
            catch
            { }
            return somValue;
        }

        /// <summary>
        /// Makes a call to the server to fetch the Server Log path
        /// </summary>
        /// <returns></returns>
        public string GetServerLogPath()
        {
            string logPath = string.Empty;
            try
            {
                IArcGISServerManager mgr = ServerManagerFactory.GetArcGISServerManager();
                // Any failure, including a null LogPath, yields an empty string instead of an
                // exception.
                logPath = mgr.GetServerInfo().LogPath.ToString() ;
            }
            catch
            {
            }
            return logPath;
        }
        
        /// <summary>
        /// Makes a call to the server to fetch the SOM Startup Time
        /// </summary>
        /// <returns></returns>
        public string GetSOMStartUpTime()
        {
            string startTime = string.Empty;
            try
            {
                startTime = SOMStatusProviderFactory.GetSOMStatus().StartTime.ToString();
            }
            catch
            {
            }
            return startTime;
        }

        #endregion
    }
}
