using System;
using System.Configuration;
using System.Web;
using System.ServiceModel.Web;

using System.Globalization;
using System.Security.Cryptography;
using ESRI.ArcGIS.ADF.Connection.AGS;
using System.Web.Configuration;
using System.Collections.Specialized;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.REST
{
    /// <summary>
    /// Stores configuration of the ArcGIS REST web application. This includes settings read from the config file, plus some additional
    /// values determined at runtime (such as the MembershipProviderConfigured, which is true if a membership provider is set up
    /// in the config file for the current folder. 
    /// </summary>
    public class RestAppConfig
    {
        /// <summary>
        /// REST configuration of the current application.
        /// </summary>
        private RestConfig m_restConfig;

        /// <summary>
        /// Is a membership provider configured for the application.
        /// </summary>
        private bool m_isMembershipProviderConfigured = false;

        /// <summary>
        /// Is ArcGIS Server "Security" enabled.
        /// </summary>
        private bool m_isSecurityEnabled;

        /// <summary>
        /// Failed to check security because of connection or permission issue.
        /// </summary>
        private bool m_securityCheckFailed;

        /// <summary>
        /// Admin cache key - taken from the REST configuration or generated.
        /// </summary>
        private string m_adminCacheKey = "";

        /// <summary>
        /// Token key - stored in app config.
        /// </summary>
        private string m_tokenKey;

        /// <summary>
        /// Token service URL.
        /// </summary>
        private string m_tokenServiceURL = "";

        /// <summary>
        /// Require security token to use services.
        /// </summary>
        private bool m_requireToken;

        private bool m_useTileETags = true;

        /// <summary>
        /// This is static, so it is generated once per process from a fresh Rijndael key. Every
        /// instance in that process shares it, and it changes when the process restarts.
        /// </summary>
        private static string adminCacheKey = Convert.ToBase64String(new RijndaelManaged().Key);

        /// <summary>
        /// Order matters. CheckSecuritySetting reads m_restConfig for Impersonate, the identity and
        /// the server name, so it must run after RestConfig.GetCurrentConfig. The finished object
        /// is cached under "restAppConfig" with a dependency on the config file, so editing that
        /// file evicts it.
        /// </summary>
        public RestAppConfig(HttpContext context)
        {
            LoadApplicationSettings();

            m_restConfig = RestConfig.GetCurrentConfig(context);

            CheckSecuritySetting(context);

            System.Web.Caching.CacheDependency fileDep = new System.Web.Caching.CacheDependency(RestConfig.GetFilename(context));
            HttpRuntime.Cache.Insert("restAppConfig", this, fileDep);
            
        }
        public RestConfig RestConfig
        {
            get { return m_restConfig; }
        }

        /// <summary>
        /// Is ArcGIS Server "Security" enabled.
        /// </summary>
        public bool SecurityEnabled
        {
            get { return m_isSecurityEnabled; }
        }

        internal bool SecurityCheckFailed
        {
            get { return m_securityCheckFailed; }
        }

        public string TokenKey
        {
            get { return m_tokenKey; }
        }

        public string AdminKey
        {
            // The key is resolved on first read and then kept. A key from the REST configuration
            // wins over the process-wide random key.
            get
            {
                if (String.IsNullOrEmpty(m_adminCacheKey))
                {
                    if (!String.IsNullOrEmpty(m_restConfig.AdminCacheKey))
                    {
                        m_adminCacheKey = m_restConfig.AdminCacheKey;
                    }
                    else
                    {
                        Logger.Info("Admin Cache key not specified. A random key will be generated.");
                        m_adminCacheKey = adminCacheKey;
                    }
                
                }
                return m_adminCacheKey;
            }
        }
        public string TokenServiceURL
        {
            get
            {

                return m_tokenServiceURL;
            }
        }
        public bool IsMembershipProviderConfigured
        {
            get
            {
                return m_isMembershipProviderConfigured;
            }
        }

        public bool RequireToken
        {
            get { return m_requireToken; }
        }
        public bool UseTileETags
        {
            get { return m_useTileETags; }
        }
        /// <summary>
        /// Without impersonation the identity passed to the connection is null. If the admin object
        /// is not an IServerObjectAdmin4, SecurityEnabled stays false and SecurityCheckFailed is
        /// set instead.
        /// </summary>
        private void CheckSecuritySetting(HttpContext ctx)
        {
            CheckForMembershipProvider(ctx);
            Identity identity = null;
            if (this.RestConfig.Impersonate)
            {
                identity = Identity.FromString(this.RestConfig.GISServer.Identity.EncodedString);
            }
            using (AGSServerConnection conn = new AGSServerConnection(m_restConfig.GISServer.ServerName, identity, true))
            {
                ESRI.ArcGIS.Server.IServerObjectAdmin4 admin = conn.ServerObjectAdmin as ESRI.ArcGIS.Server.IServerObjectAdmin4;
                if (admin != null)
                {
                    m_isSecurityEnabled = admin.IsSecurityEnabled;
                }
                else
                {
                    m_securityCheckFailed = true;
                }
            }
        }

        private void CheckForMembershipProvider(HttpContext ctx)
        {
            System.Configuration.Configuration config =
                WebConfigurationManager.OpenWebConfiguration(ctx.Request.ApplicationPath);
            if (config != null)
            {
                MembershipSection membershipSection = config.GetSection("system.web/membership") as MembershipSection;
                if (membershipSection != null)
                {
                    //iterate membership providers
                    foreach (ProviderSettings provider in membershipSection.Providers)
                    {
                        // Only a provider whose element is present in the configuration counts.
                        // The first such provider ends the loop, and with none the flag stays
                        // false.
                        if (provider.ElementInformation.IsPresent)
                        {
                            m_isMembershipProviderConfigured = true;
                            break;
                        }
                    }
                }
            }
        }

        private void LoadApplicationSettings()
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            if (settings["TokenServiceURL"] != null)
            {
                // Trailing slashes are removed, so a configured ".../tokens/" is stored as
                // ".../tokens".
                m_tokenServiceURL = settings["TokenServiceURL"].ToString().TrimEnd('/');
            }
            if (settings["TokenKey"] != null)
            {
                m_tokenKey = Convert.ToString(settings["TokenKey"], CultureInfo.InvariantCulture);
            }
            if (settings["RequireToken"] != null)
            {
                // Convert.ToBoolean accepts only "true" or "false" in any case and throws
                // FormatException otherwise, which fails construction. A missing key leaves
                // RequireToken false and UseTileETags true.
                m_requireToken = Convert.ToBoolean(settings["RequireToken"]);
            }
            if (settings["UseTileETags"] != null)
            {
                m_useTileETags = Convert.ToBoolean(settings["UseTileETags"]);
            }
        }
    }
}
