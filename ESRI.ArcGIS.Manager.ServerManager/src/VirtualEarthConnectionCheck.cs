/*
 * Runs as a login action that adds a map data source named by VEDataSource to the connection
 * configuration when the server reports a usable key for it. It runs only for a user in the
 * built-in admin group, and only when App_Data/ServerConnectionInfo.xml exists. It connects to the
 * server named in the session as that user and reads the BingMapsStatus and BingMapsAppID system
 * properties. The source is added under a process-wide lock and impersonation, only if it is not
 * already present, and every failure is swallowed so login continues.
 */
using System;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.ADF.Web.DataSources;
using System.Web;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.esriSystem;
using System.IO;
using File = System.IO.File;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Checks to see if the Virtual Earth connection exists in the arcgis connections file.
    /// This class is only use to try and fix the error in V2.2 where the VE data source was not being
    /// saved correctly.
    /// </summary>
    public class VirtualEarthConnectionCheck : IModuleLogInActions
    {
        /// <summary>
        /// Static, so every instance in the process shares it. The existence check and the add run
        /// as one step, which stops two logins at once from both adding the source.
        /// </summary>
        private static object connectionFileLock = new Object(); 
        private const string VEDataSource = "Microsoft Virtual Earth";
        /// <summary>
        /// The BingMapsStatus value that allows the add; any other value, including the -1 default
        /// below, adds nothing.
        /// </summary>
        private const int BingMapsStatusValid = 0;

        public bool PerformLogInActions(FIPSCompliantIdentity identity)
        {
            try
            {
                string server = System.Web.HttpContext.Current.Session["ArcGISServer"] as string;
                // Without a current context or server utility the path is empty, File.Exists
                // returns false for it, and nothing is done.
                string serverConnectionInfoFile = (HttpContext.Current != null && HttpContext.Current.Server != null) ? HttpContext.Current.Server.MapPath(@"~/App_Data/ServerConnectionInfo.xml") : "";

                //add the Bing Maps data source if it is missing
                if (AdminPrivilegeHelper.IsUserInBuildInAdminGroup(identity) && File.Exists(serverConnectionInfoFile))
                {
                    using (AGSServerConnection svrConn = new AGSServerConnection(server, (ESRI.ArcGIS.ADF.Identity)identity, true))
                    {
                        if (svrConn.IsConnected)
                        {
                            IServerObjectManager2 soMgr = (IServerObjectManager2)svrConn.ServerObjectManager;
                            if (soMgr != null)
                            {
                                IPropertySet properties = soMgr.SystemInfo;
                                string bingAppID = string.Empty;
                                // Starts at -1, so a failed read below leaves the status unusable
                                // and skips the add.
                                int bingMapsStatus = -1;
                                try
                                {
                                    // The property value is unboxed to int, so a value of another
                                    // type throws and is caught below.
                                    bingMapsStatus = (int)properties.GetProperty("BingMapsStatus");

                                    //get the id if the map service has access to a bing key
                                    if (bingMapsStatus == BingMapsStatusValid)
                                    {                                       
                                        bingAppID = properties.GetProperty("BingMapsAppID") as string;
                                    }                                
                                }
                                catch 
                                { }

                                if (bingMapsStatus == BingMapsStatusValid && !string.IsNullOrEmpty(bingAppID))
                                {
                                    lock (connectionFileLock)
                                    {
                                        try
                                        {
                                            //add a VE data source
                                            DataSourceInfo dsInfo = new DataSourceInfo(VEDataSource, new FIPSCompliantIdentity(bingAppID, null, null), VEDataSource);
                                            // The data source carries the app ID inside its
                                            // identity and is added only when this check finds no
                                            // matching entry.
                                            if (!ServerConnectionInfoConfiguration.CheckDataSourceExsitst(dsInfo, false))
                                            {
                                                using (WindowsVistaImpersonation impersonation = new WindowsVistaImpersonation())
                                                {
                                                    // The file write happens while impersonating, and
                                                    // the using block disposes the impersonation object
                                                    // even if AddNewDataSource throws.
                                                    impersonation.Impersonate();
                                                    ServerConnectionInfoConfiguration.AddNewDataSource(dsInfo);
                                                    impersonation.UndoImpersonation();
                                                }
                                            }
                                        }catch
                                        {

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            
            // Returns true in every case, including when nothing was added or an error occurred.
            return true;
        }
    }
}
