using System;
using System.Collections;
using System.IO;
using System.Xml;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.REST;
using LocalAccounts;
using WebServerMetabase;
using WebPostInstall.Properties;

namespace WebPostInstall
{
    /// <summary>
    /// Accounts, the web server's sites and the instance's config files.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Why the last ValidateUser or ValidateLogin failed.
        /// </summary>
        public static String ValidateError = "";

        /// <summary>
        /// When set, GetIISPath looks up this virtual directory in place of the instance name.
        /// </summary>
        public static String RemoteWebSiteDirectory = null;

        /// <summary>
        /// Logs the account on; an account without a domain is one of the machine's.
        /// </summary>
        public static bool ValidateUser(WebUser user, String machine)
        {
            ValidateError = "";
            try
            {
                IntPtr token;
                if (Impersonation.LogonUser(user.User, user.Password, String.IsNullOrEmpty(user.Domain) ? machine : user.Domain, Impersonation.LogonSessionType.Interactive, out token))
                {
                    return true;
                }
                ValidateError = Resources.UnknownUserPassword;
            }
            catch (Exception e)
            {
                ValidateError = String.Format(Resources.UnableToValidateSpecifiedUser, e.Message);
            }
            return false;
        }

        public static bool ValidateLogin(WebUser user)
        {
            return ValidateUser(user, Environment.MachineName);
        }

        /// <summary>
        /// Creates the account on the machine; false when it can't (it exists, or the machine
        /// can't be reached).
        /// </summary>
        public static bool AddUser(WebUser user, String machine)
        {
            try
            {
                return Machine.CreateUser(machine, user.User, user.Password);
            }
            catch
            {
                return false;
            }
        }

        public static void AddUserToGroup(String member, String group, String machine)
        {
            Machine.AddToGroup(machine, group, member);
        }

        public static void AddFileAccess(String file, WebUser user)
        {
            Machine.GrantAccess(file, user.ToUser());
        }

        /// <summary>
        /// Grants the account the web server runs its web apps as access to the folder.
        /// </summary>
        public static void SetAspNetPermissionOnFile(String webServer, String directory)
        {
            Machine.GrantAccess(directory, MetabaseEntry.Open(String.Format("IIS://{0}/W3SVC", webServer))["AppAccount"][0]);
        }

        /// <summary>
        /// One entry for each binding ("ip:port:header") of each of the machine's web sites.
        /// </summary>
        public static ArrayList GetIISWebsiteNames(String machine)
        {
            ArrayList websites = new ArrayList();
            foreach (MetabaseEntry site in MetabaseEntry.Open(String.Format("IIS://{0}/W3SVC", machine)).Children)
            {
                foreach (String binding in site["ServerBindings"])
                {
                    String[] parts = binding.Split(':');
                    WebsiteInformation info = new WebsiteInformation();
                    info.Name = site["ServerComment"][0];
                    info.ID = site.Name;
                    info.Path = site.Path;
                    info.IP = parts[0];
                    info.Port = parts[1];
                    info.Header = parts.Length > 2 ? parts[2] : "";
                    websites.Add(info);
                }
            }
            return websites;
        }

        /// <summary>
        /// The folder of the instance's virtual directory on the web site of that port ("port" or
        /// "port:header"); "" when there is none.
        /// </summary>
        public static String GetIISPath(String webServer, String instanceName, String port)
        {
            String httpPort = port.Split(':')[0];
            String directory = String.IsNullOrEmpty(RemoteWebSiteDirectory) ? instanceName : RemoteWebSiteDirectory;
            foreach (WebsiteInformation site in GetIISWebsiteNames(webServer))
            {
                if (site.Port != httpPort)
                    continue;
                foreach (MetabaseEntry entry in MetabaseEntry.Open(site.Path + "/ROOT").Children)
                {
                    if (String.Equals(entry.Name, directory, StringComparison.OrdinalIgnoreCase))
                        return entry["Path"][0];
                }
            }
            return "";
        }

        /// <summary>
        /// The SSL port of the first web site that has one, else 443.
        /// </summary>
        public static Int32 GetDefaultSSLPort(String webService)
        {
            foreach (MetabaseEntry site in MetabaseEntry.Open(webService).Children)
            {
                foreach (String binding in site["SecureBindings"])
                {
                    Int32 port;
                    if (Int32.TryParse(binding.Split(':')[1], out port))
                        return port;
                }
            }
            return 443;
        }

        /// <summary>
        /// The instance's services.config; null when the file (or the instance) isn't there.
        /// </summary>
        public static ServicesConfig ServicesConfiguration(String instancePath, out String file)
        {
            file = String.IsNullOrEmpty(instancePath) ? "" : Path.Combine(instancePath, "services.config");
            return ServicesConfig.LoadServicesConfig(file);
        }

        /// <summary>
        /// The REST app's rest.config; null when the file (or the instance) isn't there.
        /// </summary>
        public static RestConfig RestConfiguration(String instancePath, out String file)
        {
            file = String.IsNullOrEmpty(instancePath) ? "" : Path.Combine(Path.Combine(instancePath, "rest"), "rest.config");
            return RestConfig.LoadRestConfig(file);
        }

        /// <summary>
        /// Sets the appSettings key of a web.config, adding it when missing; a web app that isn't
        /// there (no web.config) is left alone.
        /// </summary>
        public static void UpdateWebConfigAppSetting(String file, String key, String value)
        {
            if (!File.Exists(file))
                return;
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.Load(file);
            XmlElement appSettings = doc.DocumentElement["appSettings"];
            if (appSettings == null)
            {
                appSettings = (XmlElement)doc.DocumentElement.PrependChild(doc.CreateElement("appSettings"));
            }
            XmlElement setting = (XmlElement)appSettings.SelectSingleNode(String.Format("add[@key='{0}']", key));
            if (setting == null)
            {
                setting = (XmlElement)appSettings.AppendChild(doc.CreateElement("add"));
                setting.SetAttribute("key", key);
            }
            setting.SetAttribute("value", value);
            doc.Save(file);
        }
    }
}
