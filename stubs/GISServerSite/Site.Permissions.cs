// The GIS server stand-in's site store, its part for changing permissions: a principal's grant or
// denial on a resource (the Permission elements described in Site.cs) and the principals granted
// a resource.
using System;
using System.Linq;
using System.Xml.Linq;

namespace GISServerSite
{
    public partial class Site
    {
        /// <summary>
        /// Gives the principal its own grant (allow) or denial on the resource, replacing the one it had there.
        /// </summary>
        public void SetPermission(string principal, string resource, bool allow)
        {
            string key = FolderKey(resource);
            root.Elements("Permission")
                .Where(p => SameName(FolderKey((string)p.Attribute("resource")), key) && SameName((string)p.Attribute("principal"), principal))
                .Remove();
            root.Add(new XElement("Permission", new XAttribute("principal", principal), new XAttribute("resource", key), new XAttribute("allow", allow ? "true" : "false")));
        }

        /// <summary>
        /// The principals named on the resource or its folders that CheckPermission lets use it (a
        /// service without a grant of its own takes its folder's).
        /// </summary>
        public string[] PrincipalsAllowed(string resource)
        {
            string key = FolderKey(resource);
            return root.Elements("Permission")
                .Select(p => new { principal = (string)p.Attribute("principal"), on = FolderKey((string)p.Attribute("resource")) })
                .Where(p => p.on.Length == 0 || (key + "/").StartsWith(p.on + "/", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.principal)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(principal => CheckPermission(new[] { principal }, key))
                .ToArray();
        }
    }
}
