/*
 * Builds the catalog listing for one ArcGIS Server folder. CreateFolder opens a server connection
 * and collects the started, pooled services of known types, skipping any whose WebEnabled flag is
 * not true. It also adds an entry for each NAServer, FeatureServer or MobileServer extension. For
 * the root folder it also lists the subfolders and, when no userInfo is given, stores the
 * web-encrypted folder names in the cache under sslFolderKey. RequireSSL looks its name up in
 * SSLFolders, which reads that cache entry or, on a miss, rebuilds it from the server through
 * GetSSLFolders.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.REST.Catalog
{
    class Folder
    {
        /// <summary>
        /// Cache key shared by the SSLFolders getter and the root branch of CreateFolder, so a root
        /// listing and a later RequireSSL lookup use the same list.
        /// </summary>
        const string sslFolderKey = "sslFolders";

        private string name;
        private List<string> sslFolders;
        /// <summary>
        /// Nullable so the SSLFolders lookup runs only on the first get; a value assigned through
        /// the setter is returned as is and the lookup is skipped.
        /// </summary>
        private bool? requireSSL;
        private List<ServiceInfo> services = new List<ServiceInfo>(); 
        private List<string> folders = new List<string>();

        public Folder(string name)
        {
            // A null or empty name becomes "/", the same entry that GetSSLFolders and the root
            // branch store for the root folder.
            this.name = string.IsNullOrEmpty(name) ? "/" : name;
        }

        public string Name
        {
            get { return name; }
        }

        public List<ServiceInfo> Services
        {
            get { return services; }
        }

        public List<string> Folders
        {
            get { return folders; }
        }

        public bool RequireSSL
        {
            get
            {
                // Uses List.Contains, which is an exact and case-sensitive match: a folder named
                // "Secure" requires SSL only if "Secure" itself is in the list.
                if (!requireSSL.HasValue)
                    requireSSL = SSLFolders.Contains(name);

                return requireSSL.Value;
            }
            set
            {
                requireSSL = value;
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(name + "\n");
            if (folders.Count > 0)
            {
                builder.Append("Folders:\n");
                foreach (string folder in folders)
                {
                    builder.Append("\t" + folder + "\n");
                }
            }
            if (services.Count > 0)
            {
                builder.Append("Services:\n");
                foreach (ServiceInfo service in services)
                {
                    builder.Append("\t" + service + "\n");
                }
            }
            return builder.ToString();
        }

        public  List<string> SSLFolders
        {
            get {
                if (sslFolders == null)
                {
                    // On a cache hit, ReadFromCache fills sslFolders by ref. On a miss,
                    // GetSSLFolders queries the server and can throw, and the list returned by
                    // AddToCache is kept.
                    if (!RestUtils.ReadFromCache<List<string>>(sslFolderKey, ref sslFolders))
                    {
                        sslFolders = RestUtils.AddToCache<List<string>>(HttpContext.Current, sslFolderKey, GetSSLFolders());
                    }
                }

                return sslFolders;
            }
        }

        public static Folder CreateFolder(string name, string host, string identity)
        {
            return CreateFolder(name, host, identity, null);
        }

        public static Folder CreateFolder(string name, string host, string identity, string userInfo)
        {
            // Only null is rejected here. The raw name, not the "/" that Folder stores for an
            // empty one, goes to the server calls below, so an empty name does not match the root
            // branch.
            if (name == null)
                throw new ArgumentNullException("name");

            Folder folder = new Folder(name); 

            ESRI.ArcGIS.ADF.Identity id = RestUtils.GetIdentity();
            // Without userInfo, the shorter constructor is used. This choice also decides below
            // whether the SSL cache is rewritten.
            AGSServerConnection connection = userInfo == null
                                             ? new AGSServerConnection(host, id, true)
                                             : new AGSServerConnection(host, id, userInfo, true);

            try
            {
                IServerObjectManager2 som = connection.ServerObjectManager as IServerObjectManager2;
                IServerObjectAdmin soa = connection.ServerObjectAdmin;

                IEnumServerObjectConfigurationInfo configInfos = som.GetConfigurationInfosEx(name);
                configInfos.Reset();

                IServerObjectConfigurationInfo info = null;
                
                while ((info = configInfos.Next()) != null)
                {
                    // Configurations whose type is not in Constants.ServiceTypes, or that are not
                    // pooled, are skipped without a status query.
                    if (Constants.ServiceTypes.Contains(info.TypeName) && info.IsPooled)
                    {
                        // Only the two started statuses reach the listing code. Any other status
                        // matches no case, so the configuration is left out.
                        esriConfigurationStatus status = soa.GetConfigurationStatus(info.Name, info.TypeName).Status;
                        switch (status)
                        {
                            case esriConfigurationStatus.esriCSStarted:
                            case esriConfigurationStatus.esriCSStartedWithErrors:

                                IServerObjectConfigurationInfo2 soci = info as IServerObjectConfigurationInfo2;

                                // When Info is null, the service is listed with no WebEnabled
                                // check.
                                if (soci.Info != null)
                                {
                                    bool webEnabled = false;
                                    try
                                    {
                                        // A missing property throws and is logged. Text that will
                                        // not parse makes TryParse return false. Either way
                                        // webEnabled stays false and the continue skips to the
                                        // next configuration.
                                        bool.TryParse(soci.Info.GetProperty("WebEnabled").ToString(), out webEnabled);
                                    }
                                    catch
                                    {
                                        Logger.Append(string.Format("\"WebEnabled\" property is not available for {0} {1}", info.TypeName, info.Name), LogPriority.ERROR);
                                    }

                                    //only count Services that are Web Enabled in AGS REST 
                                    if (!webEnabled)
                                        continue;
                                }

                                // The service gets one entry, plus one more for each matching
                                // extension with the same name and description. For example, a
                                // MapServer "Roads" with a FeatureServer extension yields two
                                // entries.
                                folder.services.Add(new ServiceInfo(info.Name, info.TypeName, info.Description));
                                IEnumBSTR extensions= soci.Extensions;
                                extensions.Reset();
                                string extension = extensions.Next();
                                // Stops at the first null or empty string the enumerator returns.
                                while (!string.IsNullOrEmpty(extension))
                                {
                                    if (extension == "NAServer" ||
                                        extension == "FeatureServer" ||
                                        extension == "MobileServer")
                                    {
                                        folder.services.Add(new ServiceInfo(info.Name, extension, info.Description));
                                    }
                                    extension = extensions.Next();
                                }

                                // Leaves only the switch; the while loop goes on to the next
                                // configuration.
                                break;
                        }

                    }
                }

                // Subfolders and SSL flags are gathered only for the root folder.
                if ("/".Equals(name))
                {
                    List<string> tmpSSLFolders = null;

                    // The SSL list is built only for connections without userInfo. Otherwise
                    // tmpSSLFolders stays null and the cached list is left untouched.
                    if (userInfo == null) {
                        tmpSSLFolders = new List<string>();
                        // The root is queried with an empty folder name but recorded as "/", which
                        // matches the name the Folder stores.
                        if (IsFolderWebEncrypted(som, ""))
                            tmpSSLFolders.Add(name);
                    }

                    IEnumBSTR folders = som.GetFolders(name);
                    folders.Reset();

                    string subFolder = folders.Next();

                    while (!string.IsNullOrEmpty(subFolder))
                    {
                        folder.Folders.Add(subFolder);
                        if (tmpSSLFolders != null && IsFolderWebEncrypted(som, subFolder))
                            tmpSSLFolders.Add(subFolder);

                        subFolder = folders.Next();
                    }

                    // Replaces the cache entry, so a later SSLFolders read on a Folder with no
                    // list of its own gets this fresh list.
                    if (tmpSSLFolders != null)
                        RestUtils.AddToCache<List<string>>(HttpContext.Current, sslFolderKey, tmpSSLFolders);
                }
            }
            catch (Exception ex)
            {
                // Any failure inside the try, from the server calls onward, is rethrown as a
                // RestException with status 500 and a localized message that includes the folder
                // name.
                string mesg = string.Format(RestUtils.GetString("Rest_UnableToGetFolder"), name);
                throw new RestException(mesg, ex, System.Net.HttpStatusCode.InternalServerError);
            }
            finally
            {
                // Disposes the connection whether the listing succeeded or threw.
                if (connection != null)
                    connection.Dispose();
            }

            return folder; 
        }

        /// <summary>
        /// Runs the same root and subfolder SSL scan as CreateFolder, but uses the configured
        /// server name and no userInfo. Errors are logged and rethrown, so SSLFolders and
        /// RequireSSL pass them on.
        /// </summary>
        private static List<string> GetSSLFolders()
        {
            List<string> ssl = new List<string>();
            try
            {
                RestAppConfig rac = RestUtils.GetRestAppConfig(HttpContext.Current);
                ESRI.ArcGIS.ADF.Identity identity = RestUtils.GetIdentity();
                string host = rac.RestConfig.GISServer.ServerName;

                using (ESRI.ArcGIS.ADF.Connection.AGS.AGSServerConnection connection = new ESRI.ArcGIS.ADF.Connection.AGS.AGSServerConnection(host, identity, true))
                {
                    IServerObjectManager2 som = connection.ServerObjectManager as IServerObjectManager2;
                    if (IsFolderWebEncrypted(som, ""))
                        ssl.Add("/");

                    ESRI.ArcGIS.esriSystem.IEnumBSTR folders = som.GetFolders("/");
                    folders.Reset();
                    string subFolder = folders.Next();
                    while (!string.IsNullOrEmpty(subFolder))
                    {
                        if (IsFolderWebEncrypted(som, subFolder))
                            ssl.Add(subFolder);

                        subFolder = folders.Next();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error retrieving web-encrypted folders", ex);
                throw;
            }

            return ssl;
        }

        /// <summary>
        /// Returns true only when the folder's WebEncrypted property is the string "true" in any
        /// letter case. A missing folder or property, or a value that is not a string, yields false
        /// because every exception is swallowed.
        /// </summary>
        private static bool IsFolderWebEncrypted(ESRI.ArcGIS.Server.IServerObjectManager2 som, string name)
        {
            try
            {
                ESRI.ArcGIS.esriSystem.IPropertySet propSet = null;
                propSet = som.FolderInfo[name] as ESRI.ArcGIS.esriSystem.IPropertySet;

                string webEncrypted = propSet.GetProperty("WebEncrypted") as string;

                if (string.Compare(webEncrypted, "true", true) == 0)
                    return true;
            }
            catch { }

            return false;
        }

    }



}
