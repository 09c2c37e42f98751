/*
 * Reads account and machine settings and writes them into a web instance's services and REST
 * configuration, then sets the file permissions, web.config ports and admin group membership that
 * go with them. WebUser carries a domain, user name and password, splits "DOMAIN\name" text into
 * parts and joins the parts back. WPISilentConfig.Configure loads both configuration files before
 * it writes anything, fills in server names, ports, identity and any empty URLs, and saves both.
 * Then it runs the permission, web.config and group steps. Any exception along the way makes
 * Configure return false, and steps that already finished are not undone.
 */
using System;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.REST;
using System.Reflection;
using WebPostInstall.Properties;
namespace WebPostInstall
{
    /// <summary>
    /// Encapsulates an ESRI Web user - we need a set of simple APIs to go along with it...
    /// </summary>
    public class WebUser
    {
        // Variables
        public string Domain;
        public string User;
        /// <summary>
        /// Held as plain text. EncodedIdentity returns null while this field or User is null.
        /// </summary>
        public string Password;

        /// <summary>
        /// Splits at the first backslash, so "CORP\jsmith" gives Domain "CORP" and User "jsmith",
        /// and "a\b\c" gives "a" and "b\c". Without a backslash only User is set and Domain keeps
        /// its earlier value, which matters because IdentityPage reparses the same instance again
        /// and again. A null argument throws from IndexOf.
        /// </summary>
        public void ParseUser(String user)
        {
            Int32 sep = user.IndexOf('\\');
            if (sep > -1)
            {
                Domain = user.Substring(0, sep);
                User = user.Substring(sep + 1);
            }
            else
            {
                User = user;
            }
        }

        /// <summary>
        /// Joins the parts the way ParseUser splits them: with no domain it returns User alone, and
        /// with a domain it returns "Domain\User", for example "CORP\jsmith". An empty User gives
        /// "". A null User with no domain is returned as null.
        /// </summary>
        public String ToUser()
        {
            if (Domain == null || Domain == "")
            {
                if (User != "")
                {
                    return User;
                }
                return "";
            }
            if (Domain != null || Domain != "")
            {
                if (User != "")
                {
                    return String.Format("{0}\\{1}", Domain, User);
                }
            }

            return "";
        }

        /// <summary>
        /// A valid ESRI identity string for the arcgis.conf or services.conf file
        /// </summary>
        /// <returns></returns>
        public string EncodedIdentity()
        {
            // Domain may be null here and is passed on as it is.
            if (User == null || Password == null) 
                return null;
            // The result is what Configure stores as EncodedString in both configuration objects.
            ESRI.ArcGIS.ADF.Identity ident = new ESRI.ArcGIS.ADF.Identity(User, Password, Domain);
            return ident.ToString();
        }

        /// <summary>
        /// Is this a valid user set?
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            throw new Exception(Resources.NotYetImplemented);
        }
    }

    public class WPISilentConfig : IWPISilentConfig
    {
        /// <summary>
        /// Used when no port is supplied. Configure parses this text into the HTTP port.
        /// </summary>
        private String instancePort = "80";
        #region IWPISilentConfig Members

        public WPISilentConfig() { }

        public String Port
        {
            get
            {
                return instancePort;
            }
            set
            {
                instancePort = value;
            }
        }

        /// <summary>
        /// Returns true only when every step finished without an exception. A missing services or
        /// REST configuration returns false before any file is written.
        /// </summary>
        public Boolean Configure(String WebServerName, String instanceName, String computerName, String UserName, String userPass, String DomainName, String port)
        {
            Boolean bResult = false;

            try
            {
                // An empty argument keeps the Port already set on the object. Program sets it to
                // the same value just before calling.
                if (!String.IsNullOrEmpty(port))
                {
                    Port = port;
                }
                String servicesConfigFile = "";
                // The instance path found here is also the base folder for the rest, Manager and
                // Security paths used later.
                String instancePath = Util.GetIISPath(WebServerName, instanceName, Port);
                ServicesConfig servicesConfig = Util.ServicesConfiguration(instancePath, out servicesConfigFile);
                if (servicesConfig == null)
                    return false;

                String restConfigFile = "";
                ESRI.ArcGIS.REST.RestConfig restConfig = Util.RestConfiguration(instancePath, out restConfigFile);
                if (restConfig == null)
                {
                    return false;
                }
                String soapRESTMachineName = WebServerName;
                // Port 80 is left out of URLs. For example, web01 with port 8080 becomes
                // "web01:8080".
                if (!String.IsNullOrEmpty(Port) && Port != "80")
                {
                    soapRESTMachineName = String.Format("{0}:{1}", WebServerName, Port);
                }

                Int32 httpPort = 80;

                // Only the text before a colon is parsed, so "8080:x" gives 8080. Non-numeric text
                // throws FormatException, which makes Configure return false.
                if (Port.Contains(":"))
                {
                    httpPort = Int32.Parse(Port.Substring(0, Port.IndexOf(":")));
                }
                else
                {
                    httpPort = Int32.Parse(Port);
                }
                // Look up the default ssl port of the web server
                Int32 sslPort = Util.GetDefaultSSLPort(String.Format("IIS://{0}/W3SVC", WebServerName));
                // The SSL host name always carries an explicit port, for example "web01:443".
                String soapRESTSSLMachineName = String.Format("{0}:{1}", WebServerName, sslPort);

                // Set the server names and the http and ssl ports
                servicesConfig.GISServers[0].ServerNames[0] = computerName;
                // Only the first GIS server entry, and only its first server name, are replaced.
                restConfig.GISServer.ServerName = computerName;
                restConfig.Port = httpPort;
                restConfig.SslPort = sslPort;

                // Set the identities
                WebUser user = new WebUser();
                user.Domain = DomainName;
                user.User = UserName;
                user.Password = userPass;
                // Both configurations get the same encoded identity. It is null if the user or the
                // password is null.
                servicesConfig.GISServers[0].Identity.EncodedString = user.EncodedIdentity();
                restConfig.GISServer.Identity.EncodedString = user.EncodedIdentity();

                // Set the Soap and HTML Machine names
                if (String.IsNullOrEmpty(restConfig.GISServer.SoapUrl))
                {
                    restConfig.GISServer.SoapUrl = String.Format("http://{0}/{1}/services",soapRESTMachineName,instanceName);
                }
                if (String.IsNullOrEmpty(restConfig.GISServer.SoapSslUrl))
                {
                    restConfig.GISServer.SoapSslUrl = String.Format("https://{0}/{1}/services",soapRESTSSLMachineName,instanceName);
                }
                if (String.IsNullOrEmpty(restConfig.Help.BaseUrl))
                {
                    restConfig.Help.BaseUrl = String.Format("http://{0}/{1}/SDK/REST/index.html?", soapRESTMachineName, instanceName);
                }
                if (String.IsNullOrEmpty(restConfig.ServicesDirectoryHelpUrl))
                {
                    restConfig.ServicesDirectoryHelpUrl = String.Format("http://{0}/{1}/SDK/REST/servicesdirectory.html",soapRESTMachineName,instanceName);
                }

                // Set the rest version appropriately
                Version newVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                // The minor part is fixed at "03", so assembly version 9.x gives "9.03".
                restConfig.CurrentVersion = String.Format("{0}.{1}", newVersion.Major,"03");

                // Save everything
                ServicesConfig.SaveServicesConfig(servicesConfig, servicesConfigFile);
                // The services file is saved first. If this save throws, the services file stays
                // changed.
                RestConfig.SaveRestConfig(restConfig, restConfigFile);

                // Set permissions appropriately
                Util.AddFileAccess(restConfigFile, user);

                // Set aspnet permission
                String restDirectory = String.Format("{0}\\rest",instancePath);
                // Uses the rest subfolder of the instance path.
                Util.SetAspNetPermissionOnFile(WebServerName, restDirectory);

                // Set the deploy port in the Manager web.config
                String managerWebConfigPath = System.IO.Path.Combine(instancePath, @"Manager\web.config");
                // Only the numeric HTTP port is written. Any text after a colon in Port is
                // dropped.
                Util.UpdateWebConfigAppSetting(managerWebConfigPath, "DeployPort", httpPort.ToString());

                // Set the http and ssl ports in the Security web.config
                String securityWebConfigPath = System.IO.Path.Combine(instancePath, @"Security\web.config");
                Util.UpdateWebConfigAppSetting(securityWebConfigPath, "HttpPort", httpPort.ToString());
                Util.UpdateWebConfigAppSetting(securityWebConfigPath, "SSLPort", sslPort.ToString());

                // Add the identity to the AGS Admin Users Group
                String adminName = String.Format("{0}/{1}",user.Domain,user.User);
                // Uses a forward slash, unlike ToUser. With no domain the computer name takes its
                // place, for example "web01/jsmith".
                if (String.IsNullOrEmpty(user.Domain))
                {
                    adminName = String.Format("{0}/{1}", computerName, user.User);
                }

                // Adds the user to the group on computerName, the same machine that is written
                // into the configurations.
                Util.AddUserToGroup(adminName, "agsadmin", computerName);
                    
                // All is fine and well
                bResult = true;
            }
            catch 
            {
            }

            // False when a configuration was missing or any step threw, because the catch swallows
            // every exception.
            return bResult;
        }
        #endregion
    }
}
