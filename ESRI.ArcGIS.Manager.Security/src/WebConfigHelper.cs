/*
 * Edits web.config files directly as XML: Read loads the file or an empty configuration root,
 * Element walks or creates a section path, and Write saves only into an existing folder. Each
 * query reads the file anew on every call, while each change reads, alters and writes the whole
 * document within one method. OpenConfiguration goes through the configuration system instead.
 * CreateProvider turns a section's default provider entry into a live provider object.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.IO;
using System.Linq;
using System.Web.Configuration;
using System.Xml.Linq;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.Security
{
    /// <summary>
    /// Reads and changes the web.config of the instance's web applications: app settings, the
    /// security sections (authentication, membership, roleManager, authorization, connection
    /// strings, mail settings) and the providers they name. A web application the instance does
    /// not have reads as an empty configuration, and changes to it are dropped.
    /// </summary>
    public static class WebConfigHelper
    {
        /// <summary>
        /// Must match the name RoleInfo gives a connection string taken from JSON.
        /// </summary>
        private const string SqlConnectionName = "AgsUserStore";

        #region Reading and writing

        private static string ConfigPath(string physicalPath)
        {
            return Path.Combine(physicalPath, "web.config");
        }

        /// <summary>
        /// A missing file reads as an empty configuration root, so lookups return null or defaults
        /// and changes build sections from scratch; whitespace is kept so that Write with
        /// DisableFormatting leaves untouched parts of the file laid out as before.
        /// </summary>
        private static XDocument Read(string physicalPath)
        {
            string path = ConfigPath(physicalPath);
            return File.Exists(path) ? XDocument.Load(path, LoadOptions.PreserveWhitespace) : new XDocument(new XElement("configuration"));
        }

        /// <summary>
        /// A folder without a web.config still gets one written, holding only what the change
        /// added.
        /// </summary>
        private static void Write(ISite site, XDocument config)
        {
            if (Directory.Exists(site.PhysicalPath))
                config.Save(ConfigPath(site.PhysicalPath), SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The element at a path of names below the root ("system.web/roleManager"), made when
        /// create is set, else null when missing.
        /// </summary>
        private static XElement Element(XDocument config, string path, bool create)
        {
            // Every step uses the root's namespace, so a web.config whose root declares an xmlns
            // is searched and extended in that namespace. For example, "system.web/roleManager"
            // with create set on an empty root adds system.web and then roleManager inside it;
            // only the first element of each name is followed.
            XElement current = config.Root;
            XNamespace ns = current.Name.Namespace;
            foreach (string name in path.Split('/'))
            {
                XElement next = current.Element(ns + name);
                if (next == null)
                {
                    if (!create)
                        return null;
                    current.Add(next = new XElement(ns + name));
                }
                current = next;
            }
            return current;
        }

        private static string Attribute(XElement element, string name)
        {
            // Gives null both for a missing element and for a missing attribute, which callers
            // turn into "" or false.
            return element == null ? null : (string)element.Attribute(name);
        }

        /// <summary>
        /// The providers/add entry of a section by name, null when the section lists none.
        /// </summary>
        private static XElement Provider(XElement section, string name)
        {
            if (section == null || string.IsNullOrEmpty(name))
                return null;
            XElement providers = section.Element(section.Name.Namespace + "providers");
            // Names match ignoring case, and the first matching add wins; clear and remove entries
            // are not considered.
            return providers == null ? null : providers.Elements(section.Name.Namespace + "add")
                .FirstOrDefault(p => string.Equals(Attribute(p, "name"), name, StringComparison.OrdinalIgnoreCase));
        }

        private static string DefaultProviderType(ISite site, string section)
        {
            XElement element = Element(Read(site.PhysicalPath), "system.web/" + section, false);
            // Gives "" when the section, its defaultProvider or the matching entry's type is
            // missing, so the callers' Contains tests then give false.
            return Attribute(Provider(element, Attribute(element, "defaultProvider")), "type") ?? string.Empty;
        }

        /// <summary>
        /// The site's configuration as the configuration system reads it.
        /// </summary>
        public static System.Configuration.Configuration OpenConfiguration(ISite site)
        {
            // The mapped file is read as an executable's configuration, layered on the machine
            // configuration rather than on the chain of parent web.config files.
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = ConfigPath(site.PhysicalPath);
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// The default provider of a section ("membership", "roleManager") of the web.config in
        /// this folder, made from its type and initialised with its attributes.
        /// </summary>
        internal static T CreateProvider<T>(string physicalPath, string section) where T : ProviderBase
        {
            XElement element = Element(Read(physicalPath), "system.web/" + section, false);
            string name = Attribute(element, "defaultProvider");
            XElement entry = Provider(element, name);
            if (entry == null)
                throw new ProviderException(string.Format("No default {0} provider is configured in {1}.", section, ConfigPath(physicalPath)));
            // Type.GetType is told to throw when the type name cannot be resolved, and the cast
            // throws when the type is not a T; for example, a role section naming a membership
            // provider type fails here.
            T provider = (T)Activator.CreateInstance(Type.GetType(Attribute(entry, "type"), true));
            NameValueCollection parameters = new NameValueCollection();
            // Every attribute except name and type becomes a parameter; an entry SetSqlProvider
            // wrote gives connectionStringName="AgsUserStore" and applicationName="/".
            foreach (XAttribute attribute in entry.Attributes().Where(a => a.Name != "name" && a.Name != "type"))
                parameters[attribute.Name.LocalName] = attribute.Value;
            provider.Initialize(name, parameters);
            return provider;
        }

        #endregion

        #region App settings

        /// <summary>
        /// The value of an appSettings key, "" when the key is missing.
        /// </summary>
        public static string GetAppSettingsKeyFromConfig(ISite site, string key)
        {
            XElement appSettings = Element(Read(site.PhysicalPath), "appSettings", false);
            // Keys match case-sensitively and the first add with the key wins; remove and clear
            // entries are ignored.
            XElement entry = appSettings == null ? null : appSettings.Elements(appSettings.Name.Namespace + "add").FirstOrDefault(a => Attribute(a, "key") == key);
            return Attribute(entry, "value") ?? string.Empty;
        }

        public static void SetAppSettingsKeyInConfig(ISite site, string key, string value)
        {
            XDocument config = Read(site.PhysicalPath);
            XElement appSettings = Element(config, "appSettings", true);
            XElement entry = appSettings.Elements(appSettings.Name.Namespace + "add").FirstOrDefault(a => Attribute(a, "key") == key);
            if (entry == null)
                appSettings.Add(entry = new XElement(appSettings.Name.Namespace + "add", new XAttribute("key", key)));
            entry.SetAttributeValue("value", value ?? string.Empty);
            Write(site, config);
        }

        #endregion

        #region Security state

        public static bool IsRoleManagerEnabled(ISite site)
        {
            string enabled = Attribute(Element(Read(site.PhysicalPath), "system.web/roleManager", false), "enabled");
            // Only an explicit enabled="true", in any letter case, counts; a missing section or
            // attribute gives false.
            return string.Equals(enabled, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the site's authorization allows some user or role.
        /// </summary>
        public static bool HasPermissions(ISite site)
        {
            XElement authorization = Element(Read(site.PhysicalPath), "system.web/authorization", false);
            // Any allow element counts, whatever users or roles it names; a section with only deny
            // rules gives false.
            return authorization != null && authorization.Elements(authorization.Name.Namespace + "allow").Any();
        }

        /// <summary>
        /// Windows authentication, which is also what a site without an authentication mode uses.
        /// </summary>
        public static bool IsWindowsAuth(ISite site)
        {
            string mode = Attribute(Element(Read(site.PhysicalPath), "system.web/authentication", false), "mode");
            // Modes compare ignoring case, so "windows" counts, while "Forms" or "None" give
            // false.
            return string.IsNullOrEmpty(mode) || string.Equals(mode, "Windows", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsActiveDirectoryProvider(ISite site)
        {
            return DefaultProviderType(site, "membership").Contains("ActiveDirectoryMembershipProvider");
        }

        public static bool IsSqlServerProvider(ISite site)
        {
            // The type test is a case-sensitive substring match; the built-in provider name also
            // counts when it is the default, even if no entry for it is listed in this file.
            return DefaultProviderType(site, "membership").Contains("SqlMembershipProvider")
                || string.Equals(GetDefaultProviderForMembership(site), "AspNetSqlMembershipProvider", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The roles are the machine's (Windows) groups.
        /// </summary>
        public static bool UseWindowsRoles(ISite site)
        {
            return DefaultProviderType(site, "roleManager").Contains("WindowsTokenRoleProvider")
                || string.Equals(GetDefaultProviderForRoles(site), "AspNetWindowsTokenRoleProvider", StringComparison.OrdinalIgnoreCase);
        }

        public static string GetDefaultProviderForMembership(ISite site)
        {
            return Attribute(Element(Read(site.PhysicalPath), "system.web/membership", false), "defaultProvider") ?? string.Empty;
        }

        public static string GetDefaultProviderForRoles(ISite site)
        {
            return Attribute(Element(Read(site.PhysicalPath), "system.web/roleManager", false), "defaultProvider") ?? string.Empty;
        }

        /// <summary>
        /// The membership providers the site lists, other than the built-in SQL and directory ones.
        /// </summary>
        public static List<ProviderListItem> GetCustomMembershipProviders(ISite site)
        {
            return CustomProviders(site, "membership", "SqlMembershipProvider", "ActiveDirectoryMembershipProvider");
        }

        /// <summary>
        /// The role providers the site lists, other than the built-in SQL and Windows token ones.
        /// </summary>
        public static List<ProviderListItem> GetCustomRoleProviders(ISite site)
        {
            return CustomProviders(site, "roleManager", "SqlRoleProvider", "WindowsTokenRoleProvider");
        }

        private static List<ProviderListItem> CustomProviders(ISite site, string section, params string[] builtInTypes)
        {
            XElement element = Element(Read(site.PhysicalPath), "system.web/" + section + "/providers", false);
            if (element == null)
                return new List<ProviderListItem>();
            return element.Elements(element.Name.Namespace + "add")
                .Where(p => !builtInTypes.Any(t => (Attribute(p, "type") ?? string.Empty).Contains(t)))
                .Select(p => new ProviderListItem(Attribute(p, "name")))
                .ToList();
        }

        /// <summary>
        /// The site's web.config can be written by this process.
        /// </summary>
        public static bool CanEditWebConfig(ISite site)
        {
            try
            {
                // Opening for read and write proves access; a missing file throws
                // FileNotFoundException, which is an IOException and so gives false, as does a
                // file another process holds without sharing.
                using (File.Open(ConfigPath(site.PhysicalPath), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        #endregion

        #region Changes

        private static readonly string[] SecuritySections = { "system.web/authentication", "system.web/membership", "system.web/roleManager", "connectionStrings", "system.net/mailSettings" };

        /// <summary>
        /// Gives the target the source's security settings (authentication, membership, role
        /// manager, connection strings, mail settings); its authorization stays its own.
        /// </summary>
        public static void CopySecuritySettings(ISite source, ISite target)
        {
            XDocument from = Read(source.PhysicalPath);
            XDocument to = Read(target.PhysicalPath);
            foreach (string path in SecuritySections)
            {
                XElement section = Element(from, path, false);
                XElement existing = Element(to, path, false);
                // The target's section is removed even when the source has none, so a section
                // absent in the source ends up absent in the target as well.
                if (existing != null)
                    existing.Remove();
                if (section != null)
                {
                    XElement copy = new XElement(section);
                    int slash = path.LastIndexOf('/');
                    // The parent path is created when missing, for example "system.net" for
                    // "system.net/mailSettings"; a path with no slash hangs off the root.
                    XElement parent = slash < 0 ? to.Root : Element(to, path.Substring(0, slash), true);
                    // Only the copied element is renamed into the target's namespace, so that
                    // Element can find it there by its local name.
                    copy.Name = parent.Name.Namespace + copy.Name.LocalName;
                    parent.Add(copy);
                }
            }
            Write(target, to);
        }

        /// <summary>
        /// Turns the site's security off: its authorization rules, role manager and membership go.
        /// </summary>
        public static void RemoveAllSecuritySettings(ISite site)
        {
            XDocument config = Read(site.PhysicalPath);
            // Authentication, connection strings and mail settings stay, so the file keeps its
            // mode and store entries after security is turned off.
            foreach (string path in new[] { "system.web/authorization", "system.web/roleManager", "system.web/membership" })
            {
                XElement section = Element(config, path, false);
                if (section != null)
                    section.Remove();
            }
            Write(site, config);
        }

        /// <summary>
        /// Writes the security wizard's settings into the site's web.config.
        /// </summary>
        internal static void SaveSecuritySettings(ISite site, AuthenticationMode mode, string membershipProvider, bool membershipIsSql,
            bool rolesEnabled, string roleProvider, bool rolesAreSql, ConnectionStringInfo sqlStore, SmtpInfo smtp)
        {
            XDocument config = Read(site.PhysicalPath);
            XNamespace ns = config.Root.Name.Namespace;
            // Existing sections are reused, so attributes and children this method does not set
            // stay as they were.
            Element(config, "system.web/authentication", true).SetAttributeValue("mode", mode.ToString());

            XElement membership = Element(config, "system.web/membership", true);
            // Setting an attribute to null removes it, so an empty provider name drops
            // defaultProvider instead of writing "".
            membership.SetAttributeValue("defaultProvider", string.IsNullOrEmpty(membershipProvider) ? null : membershipProvider);
            if (membershipIsSql)
                SetSqlProvider(membership, membershipProvider, "System.Web.Security.SqlMembershipProvider, System.Web");

            XElement roleManager = Element(config, "system.web/roleManager", true);
            roleManager.SetAttributeValue("enabled", rolesEnabled ? "true" : "false");
            roleManager.SetAttributeValue("defaultProvider", string.IsNullOrEmpty(roleProvider) ? null : roleProvider);
            if (rolesAreSql)
                SetSqlProvider(roleManager, roleProvider, "System.Web.Security.SqlRoleProvider, System.Web");

            if (sqlStore != null)
            {
                XElement strings = Element(config, "connectionStrings", true);
                // Any earlier remove or add for the store name is dropped first, so the file ends
                // with exactly one add for it, carrying the new connection string.
                strings.Elements(ns + "remove").Where(e => Attribute(e, "name") == SqlConnectionName).Remove();
                strings.Elements(ns + "add").Where(e => Attribute(e, "name") == SqlConnectionName).Remove();
                strings.Add(new XElement(ns + "add", new XAttribute("name", SqlConnectionName),
                    new XAttribute("connectionString", sqlStore.ConnectionString), new XAttribute("providerName", "System.Data.SqlClient")));
            }

            if (smtp != null)
            {
                // Creates system.net, mailSettings and smtp as needed; port is stored through
                // SetAttributeValue in its text form.
                XElement mail = Element(config, "system.net/mailSettings/smtp", true);
                mail.SetAttributeValue("from", smtp.FromAddress);
                XElement network = mail.Element(ns + "network");
                if (network == null)
                    mail.Add(network = new XElement(ns + "network"));
                network.SetAttributeValue("host", smtp.Server);
                network.SetAttributeValue("port", smtp.Port);
                // An empty user name or password removes the attribute rather than leaving the old
                // value in place.
                network.SetAttributeValue("userName", string.IsNullOrEmpty(smtp.UserName) ? null : smtp.UserName);
                network.SetAttributeValue("password", string.IsNullOrEmpty(smtp.Password) ? null : smtp.Password);
            }
            Write(site, config);
        }

        private static void SetSqlProvider(XElement section, string name, string type)
        {
            XNamespace ns = section.Name.Namespace;
            XElement providers = section.Element(ns + "providers");
            if (providers == null)
                section.Add(providers = new XElement(ns + "providers"));
            // Any child carrying the same name, add or remove, is dropped before the new add, so
            // repeated saves do not pile up entries; the new entry points at the shared connection
            // string with applicationName "/".
            providers.Elements().Where(e => Attribute(e, "name") == name).Remove();
            providers.Add(new XElement(ns + "add", new XAttribute("name", name), new XAttribute("type", type),
                new XAttribute("connectionStringName", SqlConnectionName), new XAttribute("applicationName", "/")));
        }

        /// <summary>
        /// Makes the web application start over (and so read its changed configuration) by
        /// touching its web.config.
        /// </summary>
        public static void RestartSite(ISite site)
        {
            string path = ConfigPath(site.PhysicalPath);
            // ASP.NET restarts a web application when its web.config changes, so a new write time
            // is enough; a site without the file is left alone.
            if (File.Exists(path))
                File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
        }

        #endregion
    }
}
