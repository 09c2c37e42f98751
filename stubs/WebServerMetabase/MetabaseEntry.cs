// Stand-in for the web server's metabase as the directory paths IIS://machine/W3SVC[/id[/ROOT[/dir]]]
// reach it: the web service, its web sites (ServerComment, ServerBindings, SecureBindings) and
// their virtual directories (Path: the physical folder). It reads this machine's web server from
// the GIS server stand-in's site store (websites.xml); another machine can't be reached.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using GISServerSite;

namespace WebServerMetabase
{
    public class MetabaseEntry
    {
        private const string Scheme = "IIS://";
        private readonly Dictionary<string, string[]> properties = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        private readonly XElement element;

        // "service", "site" or "directory".
        private readonly string kind;

        private MetabaseEntry(string path, string name, string kind, XElement element)
        {
            Path = path;
            Name = name;
            this.kind = kind;
            this.element = element;
        }

        public string Path { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The values of a property; none when it isn't set.
        /// </summary>
        public string[] this[string property]
        {
            get
            {
                string[] values;
                return properties.TryGetValue(property, out values) ? values : new string[0];
            }
        }

        public MetabaseEntry[] Children
        {
            get
            {
                switch (kind)
                {
                    case "service":
                        return element.Elements("WebSite").Select(s => Site(Path, s)).ToArray();
                    case "site":
                        return new[] { Root(Path + "/ROOT", element) };
                    default:
                        return element.Elements("VirtualDirectory").Select(d => Directory(Path + "/" + (string)d.Attribute("name"), d)).ToArray();
                }
            }
        }

        /// <summary>
        /// The entry at the path; throws as for an unreachable machine or a path that isn't there.
        /// </summary>
        public static MetabaseEntry Open(string path)
        {
            if (!path.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
                throw new COMException("Unknown directory path: " + path, unchecked((int)0x80005000));
            string[] parts = path.Substring(Scheme.Length).TrimEnd('/').Split('/');
            string machine = parts[0];
            if (!string.Equals(machine, "localhost", StringComparison.OrdinalIgnoreCase) && !string.Equals(machine, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                throw new COMException("The network path was not found: " + machine, unchecked((int)0x80070035));
            if (parts.Length < 2 || !string.Equals(parts[1], "W3SVC", StringComparison.OrdinalIgnoreCase))
                throw new COMException("The path was not found: " + path, unchecked((int)0x80070003));
            MetabaseEntry entry = new MetabaseEntry(Scheme + machine + "/W3SVC", "W3SVC", "service", GISServerSite.Site.LoadWebServer());
            entry.properties["AppAccount"] = new[] { (string)entry.element.Attribute("appAccount") ?? string.Empty };
            for (int i = 2; i < parts.Length; i++)
            {
                MetabaseEntry child = entry.Children.FirstOrDefault(c => string.Equals(c.Name, parts[i], StringComparison.OrdinalIgnoreCase));
                if (child == null)
                    throw new COMException("The path was not found: " + path, unchecked((int)0x80070003));
                entry = child;
            }
            return entry;
        }

        private static MetabaseEntry Site(string parent, XElement site)
        {
            string id = (string)site.Attribute("id");
            MetabaseEntry entry = new MetabaseEntry(parent + "/" + id, id, "site", site);
            entry.properties["ServerComment"] = new[] { (string)site.Attribute("name") };
            entry.properties["ServerBindings"] = Values((string)site.Attribute("bindings"));
            entry.properties["SecureBindings"] = Values((string)site.Attribute("secureBindings"));
            return entry;
        }

        private static MetabaseEntry Root(string path, XElement site)
        {
            // The ROOT entry is given no properties, so its Path reads as no values in this stub.
            // In the IIS metabase, a site's ROOT virtual directory carries its physical Path.
            return new MetabaseEntry(path, "ROOT", "directory", site);
        }

        private static MetabaseEntry Directory(string path, XElement directory)
        {
            MetabaseEntry entry = new MetabaseEntry(path, (string)directory.Attribute("name"), "directory", directory);
            entry.properties["Path"] = new[] { GISServerSite.Site.WebServerPath((string)directory.Attribute("path")) };
            return entry;
        }

        /// <summary>
        /// Bindings are listed separated by spaces.
        /// </summary>
        private static string[] Values(string list)
        {
            return (list ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
