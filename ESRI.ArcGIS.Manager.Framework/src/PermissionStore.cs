using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// Who may use a web application or a GIS server resource. On the services application (a
    /// copy from AGSInstanceUtil.GetClonedWritableSiteObjectForServicesDirectory) the site's Name
    /// is the GIS server resource: "" the root folder, a folder ("Public") or a service
    /// ("Public/Parcels.MapServer"), and the permissions are the GIS server's. On any other web
    /// application they are the authorization rules of its web.config: an allowed role (or the
    /// users "*", "?") is an &lt;allow&gt; ahead of the &lt;deny&gt; rules.
    /// </summary>
    public static class PermissionStore
    {
        public static void AllowPermission(string principal, ISite site, string operation)
        {
            if (IsServices(site))
                using (AGSServerConnection connection = ServerSecurityHelper.Connect())
                    ((IPermissionsManager)connection.ServerObjectAdmin).AllowPermission(principal, site.Name, operation);
            else
                SetAuthorization(site, principal, true);
        }

        public static void DenyPermission(string principal, ISite site, string operation)
        {
            if (IsServices(site))
                using (AGSServerConnection connection = ServerSecurityHelper.Connect())
                    ((IPermissionsManager)connection.ServerObjectAdmin).DenyPermission(principal, site.Name, operation);
            else
                SetAuthorization(site, principal, false);
        }

        public static string[] GetPrincipalsWithPermissionOnResource(ISite site, string operation)
        {
            if (IsServices(site))
                using (AGSServerConnection connection = ServerSecurityHelper.Connect())
                    return ((IPermissionsManager)connection.ServerObjectAdmin).GetPrincipalsWithPermissionOnResource(site.Name, operation);
            XElement authorization = Authorization(Read(site));
            if (authorization == null)
                return new string[0];
            return authorization.Elements(authorization.Name.Namespace + "allow")
                .SelectMany(rule => Names(rule, "roles").Concat(Names(rule, "users")))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        /// <summary>
        /// True when a folder or service below the resource answers otherwise for the principal; a
        /// web application has nothing below it.
        /// </summary>
        public static bool CheckForDescendantsWithDifferentPermissions(string principal, ISite site, string operation)
        {
            if (!IsServices(site))
                return false;
            using (AGSServerConnection connection = ServerSecurityHelper.Connect())
                return ((IPermissionsManager)connection.ServerObjectAdmin).CheckForDescendentsWithDifferentPermissions(principal, site.Name, operation);
        }

        private static bool IsServices(ISite site)
        {
            return string.Equals(site.ID, AGSInstanceUtil.GetWebApplicationForServicesDirectory().ID, StringComparison.OrdinalIgnoreCase);
        }

        private static string ConfigPath(ISite site)
        {
            return Path.Combine(site.PhysicalPath, "web.config");
        }

        private static XDocument Read(ISite site)
        {
            string path = ConfigPath(site);
            return File.Exists(path) ? XDocument.Load(path, LoadOptions.PreserveWhitespace) : new XDocument(new XElement("configuration"));
        }

        private static XElement Authorization(XDocument config)
        {
            XNamespace ns = config.Root.Name.Namespace;
            XElement web = config.Root.Element(ns + "system.web");
            return web == null ? null : web.Element(ns + "authorization");
        }

        private static string[] Names(XElement rule, string attribute)
        {
            return ((string)rule.Attribute(attribute) ?? string.Empty).Split(',').Select(n => n.Trim()).Where(n => n.Length > 0).ToArray();
        }

        /// <summary>
        /// Drops the principal from the rules, then allows it ahead of them or denies it after them.
        /// </summary>
        private static void SetAuthorization(ISite site, string principal, bool allow)
        {
            XDocument config = Read(site);
            XNamespace ns = config.Root.Name.Namespace;
            XElement web = config.Root.Element(ns + "system.web");
            if (web == null)
                config.Root.Add(web = new XElement(ns + "system.web"));
            XElement authorization = web.Element(ns + "authorization");
            if (authorization == null)
                web.Add(authorization = new XElement(ns + "authorization"));
            string attribute = principal == "*" || principal == "?" ? "users" : "roles";
            foreach (XElement rule in authorization.Elements().ToList())
            {
                string[] names = Names(rule, attribute);
                if (!names.Contains(principal, StringComparer.OrdinalIgnoreCase))
                    continue;
                string[] rest = names.Where(n => !string.Equals(n, principal, StringComparison.OrdinalIgnoreCase)).ToArray();
                if (rest.Length == 0 && rule.Attribute(attribute == "users" ? "roles" : "users") == null)
                    rule.Remove();
                else
                    rule.SetAttributeValue(attribute, rest.Length == 0 ? null : string.Join(",", rest));
            }
            XElement entry = new XElement(ns + (allow ? "allow" : "deny"), new XAttribute(attribute, principal));
            if (allow)
                authorization.AddFirst(entry);
            else
                authorization.Add(entry);
            if (Directory.Exists(site.PhysicalPath))
                config.Save(ConfigPath(site), SaveOptions.DisableFormatting);
        }
    }
}
