// The GIS server stand-in's site store: the state of one GIS server site (its name, security
// setting, accounts, folders, services and permissions), kept as the file site.xml in one folder.
// Every program finds the folder through the environment variable GIS_SITE_DIR. A plain stand-in,
// not a rebuilt server.
//
// site.xml:
//   <Site serverName="localhost" securityEnabled="false">
//     <Account name="gisadmin" password="..." groups="agsadmin" />
//     <Folder name="Secure"><Info><WebEncrypted>true</WebEncrypted></Info></Folder>
//     <Service name="World" type="MapServer" folder="" status="Started" pooled="true" description="...">
//       <Info><WebEnabled>true</WebEnabled><WebCapabilities>Map,Query,Data</WebCapabilities></Info>
//       <Properties><FilePath>...</FilePath></Properties>
//       <Extension type="FeatureServer" enabled="true"><Info>...</Info><Properties>...</Properties></Extension>
//     </Service>
//     <Permission principal="users" resource="Public" allow="true" />
//   </Site>
// A service's full name is "folder/name" ("name" in the root folder). A permission's resource is
// "" (the root folder), a folder "Public", or a service "Public/Parcels.MapServer"; its principal
// is a role (account group), an account name, or "*" for everyone. A resource without its own
// permission for a principal takes its parent's (service, folder, root); none at all is a denial.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GISServerSite
{
    public partial class Site
    {
        public const string DirectorySetting = "GIS_SITE_DIR";

        private readonly XElement root;

        private Site(XElement root)
        {
            this.root = root;
        }

        /// <summary>
        /// The folder named by GIS_SITE_DIR: an application domain's datum of that name (so that
        /// web apps in one process can each have their own site), else the environment variable.
        /// </summary>
        public static string Directory
        {
            get
            {
                string dir = AppDomain.CurrentDomain.GetData(DirectorySetting) as string ?? Environment.GetEnvironmentVariable(DirectorySetting);
                if (string.IsNullOrEmpty(dir))
                    throw new InvalidOperationException("The site folder is not set: " + DirectorySetting);
                return dir;
            }
        }

        /// <summary>
        /// The site as its file stands now.
        /// </summary>
        public static Site Load()
        {
            return new Site(XElement.Load(Path.Combine(Directory, "site.xml")));
        }

        /// <summary>
        /// Writes the site back to its file.
        /// </summary>
        public void Save()
        {
            root.Save(Path.Combine(Directory, "site.xml"));
        }

        public string ServerName
        {
            get { return (string)root.Attribute("serverName"); }
        }

        public bool SecurityEnabled
        {
            get { return (bool?)root.Attribute("securityEnabled") ?? false; }
            set { root.SetAttributeValue("securityEnabled", value ? "true" : "false"); }
        }

        /// <summary>
        /// True for the site's own server name, in any case.
        /// </summary>
        public bool IsServer(string host)
        {
            return string.Equals(host, ServerName, StringComparison.OrdinalIgnoreCase);
        }

        private XElement Account(string name)
        {
            int slash = name.IndexOf('\\');
            if (slash >= 0)
                name = name.Substring(slash + 1);
            return root.Elements("Account").FirstOrDefault(a => string.Equals((string)a.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
        }

        public bool CheckPassword(string name, string password)
        {
            XElement account = Account(name ?? string.Empty);
            return account != null && (string)account.Attribute("password") == password;
        }

        public bool IsInGroup(string name, string group)
        {
            return GroupsOf(name).Any(g => string.Equals(g, group, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The names of the site's accounts.
        /// </summary>
        public IEnumerable<string> AccountNames
        {
            get { return root.Elements("Account").Select(a => (string)a.Attribute("name")); }
        }

        /// <summary>
        /// The groups (roles) of an account, none for a name the site doesn't know.
        /// </summary>
        /// <summary>
        /// An account that administers the machine (machineAdmin="true"): the machine's
        /// Administrators group has it.
        /// </summary>
        public bool IsMachineAdministrator(string name)
        {
            XElement account = Account(name ?? string.Empty);
            return account != null && (bool?)account.Attribute("machineAdmin") == true;
        }

        public string[] GroupsOf(string name)
        {
            XElement account = Account(name ?? string.Empty);
            return account == null ? new string[0] : ((string)account.Attribute("groups") ?? string.Empty)
                .Split(',').Select(g => g.Trim()).Where(g => g.Length > 0).ToArray();
        }

        /// <summary>
        /// The root folder's name is "" (callers may also say "/").
        /// </summary>
        private static string FolderKey(string folder)
        {
            return folder == null || folder == "/" ? string.Empty : folder.Trim('/');
        }

        private static bool SameName(string a, string b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The folder elements; the root folder has none unless it carries an Info of its own.
        /// </summary>
        public IEnumerable<XElement> Folders
        {
            get { return root.Elements("Folder"); }
        }

        public XElement Folder(string name)
        {
            string key = FolderKey(name);
            return Folders.FirstOrDefault(f => SameName((string)f.Attribute("name"), key));
        }

        public bool FolderExists(string name)
        {
            return FolderKey(name).Length == 0 || Folder(name) != null;
        }

        /// <summary>
        /// The names of the folders directly inside a folder, as full paths ("A", "A/B").
        /// </summary>
        public IEnumerable<string> GetFolders(string parent)
        {
            string key = FolderKey(parent);
            return Folders.Select(f => (string)f.Attribute("name"))
                .Where(n => !string.IsNullOrEmpty(n) && SameName(ParentOf(n), key));
        }

        public XElement AddFolder(string name)
        {
            XElement folder = new XElement("Folder", new XAttribute("name", FolderKey(name)));
            root.Add(folder);
            return folder;
        }

        /// <summary>
        /// Removes a folder with its services and the permissions on them.
        /// </summary>
        public void RemoveFolder(string name)
        {
            string key = FolderKey(name);
            foreach (XElement service in Services(key).ToList())
                RemoveService(FullName(service), (string)service.Attribute("type"));
            root.Elements("Permission").Where(p => SameName((string)p.Attribute("resource"), key)).Remove();
            XElement folder = Folder(key);
            if (folder != null)
                folder.Remove();
        }

        /// <summary>
        /// All services of the site.
        /// </summary>
        public IEnumerable<XElement> AllServices
        {
            get { return root.Elements("Service"); }
        }

        /// <summary>
        /// The services in one folder.
        /// </summary>
        public IEnumerable<XElement> Services(string folder)
        {
            string key = FolderKey(folder);
            return AllServices.Where(s => SameName((string)s.Attribute("folder"), key));
        }

        /// <summary>
        /// A service by its full name ("folder/name") and type, null if the site has none.
        /// </summary>
        public XElement Service(string fullName, string type)
        {
            return AllServices.FirstOrDefault(s => SameName(FullName(s), fullName) && SameName((string)s.Attribute("type"), type));
        }

        public static string FullName(XElement service)
        {
            string folder = FolderKey((string)service.Attribute("folder"));
            string name = (string)service.Attribute("name");
            return folder.Length == 0 ? name : folder + "/" + name;
        }

        /// <summary>
        /// Removes a service and the permissions on it.
        /// </summary>
        public void RemoveService(string fullName, string type)
        {
            string resource = fullName + "." + type;
            root.Elements("Permission").Where(p => SameName((string)p.Attribute("resource"), resource)).Remove();
            XElement service = Service(fullName, type);
            if (service != null)
                service.Remove();
        }

        /// <summary>
        /// The named values kept as the child elements of a part ("Info", "Properties") of a folder,
        /// service or extension element.
        /// </summary>
        public static IDictionary<string, string> ReadValues(XElement owner, string part)
        {
            XElement values = owner == null ? null : owner.Element(part);
            return values == null ? new Dictionary<string, string>()
                : values.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
        }

        public static void WriteValue(XElement owner, string part, string name, string value)
        {
            XElement values = owner.Element(part);
            if (values == null)
                owner.Add(values = new XElement(part));
            values.SetElementValue(name, value);
        }

        /// <summary>
        /// The extension elements of a service.
        /// </summary>
        public static IEnumerable<XElement> Extensions(XElement service)
        {
            return service.Elements("Extension");
        }

        private static string ParentOf(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? string.Empty : path.Substring(0, slash);
        }

        /// <summary>
        /// The permission resource of a service: "folder/name.type".
        /// </summary>
        public static string ResourceOf(XElement service)
        {
            return FullName(service) + "." + (string)service.Attribute("type");
        }

        /// <summary>
        /// True when one of the principals (roles or account names; "?" is the anonymous user) may
        /// use the resource: the nearest permissions that name one of them or "*", on the resource
        /// or else on its folders up to the root, decide; any grant among them allows.
        /// </summary>
        public bool CheckPermission(IEnumerable<string> principals, string resource)
        {
            List<string> names = principals.Select(LocalName).ToList();
            string current = FolderKey(resource);
            while (true)
            {
                List<XElement> matching = root.Elements("Permission")
                    .Where(p => SameName(FolderKey((string)p.Attribute("resource")), current))
                    .Where(p => (string)p.Attribute("principal") == "*" || names.Any(n => SameName(n, LocalName((string)p.Attribute("principal")))))
                    .ToList();
                if (matching.Count > 0)
                    return matching.Any(p => (bool?)p.Attribute("allow") ?? true);
                if (current.Length == 0)
                    return false;
                current = ParentOf(current);
            }
        }

        /// <summary>
        /// True when some folder or service below the resource has, for these principals, another
        /// answer than the resource itself.
        /// </summary>
        public bool HasDescendantsWithDifferentPermissions(IEnumerable<string> principals, string resource)
        {
            string key = FolderKey(resource);
            bool own = CheckPermission(principals, key);
            string prefix = key.Length == 0 ? string.Empty : key + "/";
            IEnumerable<string> below = Folders.Select(f => (string)f.Attribute("name"))
                .Concat(AllServices.Select(ResourceOf))
                .Where(r => !string.IsNullOrEmpty(r) && !SameName(r, key) && r.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return below.Any(r => CheckPermission(principals, r) != own);
        }

        /// <summary>
        /// A name without its domain ("HOST\user" gives "user").
        /// </summary>
        private static string LocalName(string name)
        {
            name = (name ?? string.Empty).Trim();
            return name.Substring(name.IndexOf('\\') + 1);
        }
    }
}
