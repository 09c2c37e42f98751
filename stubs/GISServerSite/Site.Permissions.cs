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
        /// The principals with a grant of their own on the resource.
        /// </summary>
        public string[] PrincipalsAllowed(string resource)
        {
            string key = FolderKey(resource);
            return root.Elements("Permission")
                .Where(p => SameName(FolderKey((string)p.Attribute("resource")), key) && ((bool?)p.Attribute("allow") ?? true))
                .Select(p => (string)p.Attribute("principal"))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }
    }
}
