/*
 * Gathers the authentication mode, token use, and the membership, role and mail settings into one
 * object. Load reads the security application's configuration through
 * WebConfigHelper.OpenConfiguration and hands it to each part's LoadFromConfig. Save passes the
 * parts' fields to WebConfigHelper.SaveSecuritySettings. The JSON constructor and ToJSON use the
 * same five top-level keys.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.Security
{
    /// <summary>
    /// The security settings of the instance as the security wizard edits them: kept in the
    /// security web application's web.config (authentication, membership, roleManager, mail
    /// settings) plus whether the token application requires tokens. As JSON:
    /// {"AuthenticationMode":"Forms","EnableTokens":false,"MembershipSettings":{...},
    ///  "RoleSettings":{...},"SmtpSettings":{...}}.
    /// </summary>
    [Serializable]
    public class SecuritySettings
    {
        /// <summary>
        /// Starts with Windows authentication and default parts, so an object that is only
        /// constructed and then saved writes Windows mode.
        /// </summary>
        public SecuritySettings()
        {
            AuthenticationMode = AuthenticationMode.Windows;
            MembershipSettings = new MembershipInfo();
            RoleSettings = new RoleInfo();
            SmtpSettings = new SmtpInfo();
        }

        public SecuritySettings(string json)
            : this()
        {
            Dictionary<string, object> dict = new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>;
            // Parsing ignores case, so "forms" and "Forms" both give Forms; an unknown name throws
            // ArgumentException, and each of the five keys must be present.
            AuthenticationMode = (AuthenticationMode)Enum.Parse(typeof(AuthenticationMode), Convert.ToString(dict["AuthenticationMode"]), true);
            EnableTokens = Convert.ToBoolean(dict["EnableTokens"]);
            MembershipSettings = new MembershipInfo(dict["MembershipSettings"] as Dictionary<string, object>);
            RoleSettings = new RoleInfo(dict["RoleSettings"] as Dictionary<string, object>);
            SmtpSettings = new SmtpInfo(dict["SmtpSettings"] as Dictionary<string, object>);
        }

        public AuthenticationMode AuthenticationMode { get; set; }

        public bool EnableTokens { get; set; }

        public MembershipInfo MembershipSettings { get; set; }

        public RoleInfo RoleSettings { get; set; }

        public SmtpInfo SmtpSettings { get; set; }

        /// <summary>
        /// Reads the settings from the security web application (and RequireToken from the token
        /// application).
        /// </summary>
        public void Load()
        {
            ISite security = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();
            System.Configuration.Configuration config = WebConfigHelper.OpenConfiguration(security);
            AuthenticationSection authentication = config.GetSection("system.web/authentication") as AuthenticationSection;
            // Without an authentication section, the mode stays as it was, which is Windows for a
            // new object.
            if (authentication != null)
                AuthenticationMode = authentication.Mode;
            MembershipSettings.LoadFromConfig(config);
            RoleSettings.LoadFromConfig(config);
            SmtpSettings.LoadFromConfig(config);
            bool requireToken;
            // Tokens count as enabled only when the token application's RequireToken parses as
            // true; a missing key yields "", which fails to parse and gives false.
            EnableTokens = bool.TryParse(WebConfigHelper.GetAppSettingsKeyFromConfig(AGSInstanceUtil.GetWebApplicationForTokensDirectory(), "RequireToken"), out requireToken) && requireToken;
        }

        /// <summary>
        /// Writes the settings into the security web application's web.config; a SQL store gets
        /// its provider entry over the connection string "AgsUserStore".
        /// </summary>
        public void Save()
        {
            ISite security = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();
            // Only one connection string is written: the membership one when membership uses SQL,
            // else the role one when roles do, else none. Both SQL providers point to the same
            // "AgsUserStore" entry, so with both on SQL the role settings' connection string is
            // not used.
            WebConfigHelper.SaveSecuritySettings(security, AuthenticationMode,
                MembershipSettings.Name, MembershipSettings.IsSql, RoleSettings.IsEnabled, RoleSettings.Name, RoleSettings.IsSql,
                (MembershipSettings.IsSql ? MembershipSettings.ConnectionStringInfo : null) ?? (RoleSettings.IsSql ? RoleSettings.ConnectionStringInfo : null),
                SmtpSettings);
        }

        public string ToJSON()
        {
            StringBuilder sb = new StringBuilder();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            sb.Append("{");
            // Built by hand so that the mode goes out as its name, for example "Forms", which the
            // JSON constructor parses back; JavaScriptSerializer alone would emit the enum's
            // number.
            sb.AppendFormat("\"AuthenticationMode\":{0},", serializer.Serialize(AuthenticationMode.ToString()));
            sb.AppendFormat("\"EnableTokens\":{0},", serializer.Serialize(EnableTokens));
            sb.AppendFormat("\"MembershipSettings\":{0},", MembershipSettings.ToJSON());
            sb.AppendFormat("\"RoleSettings\":{0},", RoleSettings.ToJSON());
            sb.AppendFormat("\"SmtpSettings\":{0}", SmtpSettings.ToJSON());
            sb.Append("}");
            return sb.ToString();
        }
    }
}
