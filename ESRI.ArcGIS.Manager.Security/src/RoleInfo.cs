/*
 * Holds the role store choices the manager edits and moves them between a deserialized JSON
 * dictionary, the roleManager section of a loaded configuration, and JSON output. SecuritySettings
 * fills one from either source and passes its fields to WebConfigHelper when saving.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.Security
{
    /// <summary>
    /// The role store settings the manager edits (system.web/roleManager), the counterpart of
    /// MembershipInfo; as JSON: Name, IsEnabled, IsSql, UseExistingCatalog, AddBuiltInRoles and
    /// ConnectionStringInfo.
    /// </summary>
    [Serializable]
    public class RoleInfo : IConfigInitializable
    {
        /// <summary>
        /// Defaults for when nothing supplies values: an empty name, disabled, not SQL, and reuse
        /// of an existing catalog.
        /// </summary>
        public RoleInfo()
        {
            Name = string.Empty;
            UseExistingCatalog = true;
        }

        /// <summary>
        /// Name, IsEnabled, IsSql and UseExistingCatalog must be present, or the indexer throws
        /// KeyNotFoundException; AddBuiltInRoles and ConnectionStringInfo may be absent, and
        /// Convert.ToBoolean turns a null value into false.
        /// </summary>
        public RoleInfo(Dictionary<string, object> dict)
            : this()
        {
            Name = dict["Name"] as string ?? string.Empty;
            IsEnabled = Convert.ToBoolean(dict["IsEnabled"]);
            IsSql = Convert.ToBoolean(dict["IsSql"]);
            UseExistingCatalog = Convert.ToBoolean(dict["UseExistingCatalog"]);
            object value;
            if (dict.TryGetValue("AddBuiltInRoles", out value))
                AddBuiltInRoles = Convert.ToBoolean(value);
            if (dict.TryGetValue("ConnectionStringInfo", out value) && value != null)
            {
                ConnectionStringInfo = new ConnectionStringInfo(value as Dictionary<string, object>);
                // Forced to the name WebConfigHelper writes the SQL connection string under,
                // whatever the dictionary held.
                ConnectionStringInfo.Name = "AgsUserStore";
            }
        }

        public string Name { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsSql { get; set; }

        public bool UseExistingCatalog { get; set; }

        /// <summary>
        /// Create the special roles "?", "*" and "@" in the store after saving.
        /// </summary>
        public bool AddBuiltInRoles { get; set; }

        public ConnectionStringInfo ConnectionStringInfo { get; set; }

        public void LoadFromConfig(System.Configuration.Configuration config)
        {
            RoleManagerSection section = config == null ? null : config.GetSection("system.web/roleManager") as RoleManagerSection;
            if (section == null)
                return;
            IsEnabled = section.Enabled;
            Name = section.DefaultProvider ?? string.Empty;
            // Only the built-in SQL provider name counts, ignoring case: "aspnetsqlroleprovider"
            // gives true, while a SQL-backed provider under another name gives false.
            IsSql = string.Compare(Name, "AspNetSqlRoleProvider", true) == 0;
            ProviderSettings provider = section.Providers[Name];
            if (provider == null)
                return;
            // A found provider always yields a fresh ConnectionStringInfo, but it is filled only
            // for a SQL provider whose connectionStringName exists in the configuration.
            ConnectionStringInfo = new ConnectionStringInfo();
            string connectionStringName = provider.Parameters["connectionStringName"];
            if (!string.IsNullOrEmpty(connectionStringName) && IsSql && config.ConnectionStrings.ConnectionStrings[connectionStringName] != null)
                ConnectionStringInfo.ConnectionStringSettings = config.ConnectionStrings.ConnectionStrings[connectionStringName];
        }

        public string ToJSON()
        {
            return new JavaScriptSerializer().Serialize(this);
        }
    }
}
