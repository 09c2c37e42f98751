// Stand-in for the SDK's connection to a GIS server: it connects to the site of the GIS server
// stand-in (GISServerSite) when the host is the site's server name, and fails as an unreachable
// server for any other host. A connection with an identity logs on as that site account; one with
// user info ("user;role1,role2") sees only the folders and services those principals may use (and,
// with security on, gets server contexts only for those services).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.Connection.AGS
{
    [Serializable]
    public class AGSServerConnection : IDisposable
    {
        public AGSServerConnection(string host, Identity identity, bool useServiceConnection)
        {
            Connect(host, identity, null);
        }

        public AGSServerConnection(string host, Identity identity, string userInfo, bool useServiceConnection)
        {
            Connect(host, identity, userInfo);
        }

        public AGSServerConnection(string host, Identity identity, bool useServiceConnection, bool connect)
        {
            Connect(host, identity, null);
        }

        public AGSServerConnection(string host, Identity identity, string userInfo, bool useServiceConnection, bool connect)
        {
            Connect(host, identity, userInfo);
        }

        private SiteServerObjects server;

        private void Connect(string host, Identity identity, string userInfo)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            if (!site.IsServer(host))
                throw new System.Net.WebException("Unable to connect to the GIS server " + host);
            if (identity != null && !site.CheckPassword(identity.UserName, identity.Password))
                throw new UnauthorizedAccessException("Logon failure: unknown user name or bad password.");
            server = new SiteServerObjects(site, userInfo);
        }

        public IServerObjectManager ServerObjectManager
        {
            get { return server; }
        }

        public IServerObjectAdmin ServerObjectAdmin
        {
            get { return server; }
        }

        public bool IsConnected
        {
            get { return server != null; }
        }

        /// <summary>
        /// The enabled extensions of a service.
        /// </summary>
        public StringCollection GetExtensionsForServerObject(string serverObjectName, string serverObjectType)
        {
            StringCollection names = new StringCollection();
            names.AddRange(((SiteConfiguration)server.GetConfigurationInfo(serverObjectName, serverObjectType)).EnabledExtensions.ToArray());
            return names;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The server object manager and admin of the stand-in's site.
    /// </summary>
    internal partial class SiteServerObjects : IServerObjectManager2, IServerObjectAdmin, IServerObjectAdmin4, IServerObjectAdmin7, IPermissionsManager
    {
        private GISServerSite.Site site;

        /// <summary>
        /// The user and roles of a user connection, null for a service connection or a site without
        /// security (which see all).
        /// </summary>
        private readonly string[] principals;

        internal SiteServerObjects(GISServerSite.Site site, string userInfo)
        {
            this.site = site;
            // With the site's security off, every user may use everything, as a service connection.
            if (userInfo != null && site.SecurityEnabled)
            {
                string[] parts = userInfo.Split(new char[] { ';' }, 2);
                principals = new string[] { parts[0] }.Concat(parts.Length > 1 ? parts[1].Split(',') : new string[0])
                    .Where(p => p.Length > 0).ToArray();
            }
        }

        private bool MayUse(string resource)
        {
            return principals == null || site.CheckPermission(principals, resource) || site.HasDescendantsWithDifferentPermissions(principals, resource);
        }

        private static string[] Principals(string principals)
        {
            return (principals ?? string.Empty).Split(',');
        }

        public bool CheckPermission(string principals, string resource, string operation)
        {
            return site.CheckPermission(Principals(principals), resource);
        }

        public bool CheckForDescendentsWithDifferentPermissions(string principals, string resource, string operation)
        {
            return site.HasDescendantsWithDifferentPermissions(Principals(principals), resource);
        }

        /// <summary>
        /// The services of a folder ("/" or "" is the root); a user connection gets those it may use.
        /// </summary>
        public IEnumServerObjectConfigurationInfo GetConfigurationInfosEx(string folderName)
        {
            if (!site.FolderExists(folderName))
                throw new ArgumentException("The folder " + folderName + " does not exist.");
            return new SiteConfigurations(site.Services(folderName)
                .Where(s => principals == null || site.CheckPermission(principals, GISServerSite.Site.ResourceOf(s)))
                .Select(s => new SiteConfiguration(s)));
        }

        /// <summary>
        /// The folders in a folder; a user connection gets those it may use something in.
        /// </summary>
        public IEnumBSTR GetFolders(string folderName)
        {
            if (!site.FolderExists(folderName))
                throw new ArgumentException("The folder " + folderName + " does not exist.");
            return new EnumBSTRClass(site.GetFolders(folderName).Where(MayUse));
        }

        /// <summary>
        /// Each folder's info (WebEncrypted, ...) by name, the root as "".
        /// </summary>
        public IReadOnlyDictionary<string, IPropertySet> FolderInfo
        {
            get
            {
                Dictionary<string, IPropertySet> infos = new Dictionary<string, IPropertySet>(StringComparer.OrdinalIgnoreCase);
                infos[string.Empty] = new PropertySetClass();
                foreach (XElement folder in site.Folders)
                    infos[(string)folder.Attribute("name")] = SiteConfiguration.ToPropertySet(GISServerSite.Site.ReadValues(folder, "Info"));
                return infos;
            }
        }

        public bool IsSecurityEnabled
        {
            get { return site.SecurityEnabled; }
            set
            {
                site.SecurityEnabled = value;
                site.Save();
            }
        }

        public bool IsAdminUser(string userName)
        {
            return site.IsInGroup(userName, "agsadmin");
        }

        /// <summary>
        /// The context of a started service that these principals may use; empty name and type
        /// give a context that only creates objects.
        /// </summary>
        public IServerContext CreateServerContext(string name, string typeName)
        {
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(typeName))
                return new SiteServerContext(null);
            XElement service = Configuration(name, typeName).Service;
            if ((string)service.Attribute("status") != "Started")
                throw new InvalidOperationException("The service " + name + " (" + typeName + ") is not started.");
            SiteServerContext context = new SiteServerContext(service);
            if ((string)service.Attribute("type") == "GlobeServer")
                context.ServerObject = new SiteGlobeServer();
            else if ((string)service.Attribute("type") == "MapServer")
                context.ServerObject = new SiteMapServer(context.DataPath, service);
            else if ((string)service.Attribute("type") == "SearchServer")
                context.ServerObject = new SiteSearchServer(context.DataPath, context.SiteDirectory);
            return context;
        }

        public IServerObjectConfigurationInfo GetConfigurationInfo(string name, string typeName)
        {
            return Configuration(name, typeName);
        }

        public IServerObjectConfiguration GetConfiguration(string name, string typeName)
        {
            return Configuration(name, typeName);
        }

        public IServerObjectConfigurationStatus GetConfigurationStatus(string name, string typeName)
        {
            site = GISServerSite.Site.Load();
            return Configuration(name, typeName);
        }

        private SiteConfiguration Configuration(string name, string typeName)
        {
            XElement service = site.Service(name, typeName);
            if (service == null || (principals != null && site.SecurityEnabled && !site.CheckPermission(principals, GISServerSite.Site.ResourceOf(service))))
                throw new ArgumentException("The service " + name + " (" + typeName + ") does not exist or is inaccessible.");
            return new SiteConfiguration(service);
        }

        public IEnumServerDirectory GetServerDirectories()
        {
            return ServerDirectories();
        }
    }

    /// <summary>
    /// One service of the site as its configuration, configuration info and status.
    /// </summary>
    internal partial class SiteConfiguration : IServerObjectConfigurationInfo2, IServerObjectConfiguration, IServerObjectConfiguration3, IServerObjectConfigurationStatus
    {
        private readonly XElement service;

        internal SiteConfiguration(XElement service)
        {
            this.service = service;
        }

        internal XElement Service
        {
            get { return service; }
        }

        internal static IPropertySet ToPropertySet(IDictionary<string, string> values)
        {
            PropertySetClass set = new PropertySetClass();
            foreach (KeyValuePair<string, string> value in values)
                set.SetProperty(value.Key, value.Value);
            return set;
        }

        public string Name
        {
            get { return GISServerSite.Site.FullName(service); }
        }

        public string TypeName
        {
            get { return (string)service.Attribute("type"); }
        }

        public string Description
        {
            get { return (string)service.Attribute("description") ?? string.Empty; }
        }

        public bool IsPooled
        {
            get { return (bool?)service.Attribute("pooled") ?? true; }
        }

        public IPropertySet Info
        {
            get { return ToPropertySet(GISServerSite.Site.ReadValues(service, "Info")); }
        }

        public IPropertySet Properties
        {
            get
            {
                // A service's cache and output directories and its data document or raster resolve against the site folder, as the server sees them.
                IDictionary<string, string> values = GISServerSite.Site.ReadValues(service, "Properties");
                foreach (string key in new[] { "CacheDir", "OutputDir", "FilePath", "Path" })
                    if (values.ContainsKey(key))
                        values[key] = GISServerSite.Site.ResolvePath(values[key]);
                return ToPropertySet(values);
            }
        }

        /// <summary>
        /// The status kept in the site ("Started", "Stopped", ...).
        /// </summary>
        public esriConfigurationStatus Status
        {
            get { return (esriConfigurationStatus)Enum.Parse(typeof(esriConfigurationStatus), "esriCS" + ((string)service.Attribute("status") ?? "Stopped"), true); }
        }

        internal IEnumerable<string> EnabledExtensions
        {
            get
            {
                return GISServerSite.Site.Extensions(service)
                    .Where(e => (bool?)e.Attribute("enabled") ?? false)
                    .Select(e => (string)e.Attribute("type"));
            }
        }

        public IEnumBSTR Extensions
        {
            get { return new EnumBSTRClass(EnabledExtensions); }
        }

        public IPropertySet get_ExtensionInfo(string extensionTypeName)
        {
            return ToPropertySet(GISServerSite.Site.ReadValues(Extension(extensionTypeName), "Info"));
        }

        public bool get_ExtensionEnabled(string extensionTypeName)
        {
            return EnabledExtensions.Contains(extensionTypeName, StringComparer.OrdinalIgnoreCase);
        }

        private XElement Extension(string extensionTypeName)
        {
            return GISServerSite.Site.Extensions(service)
                .FirstOrDefault(e => string.Equals((string)e.Attribute("type"), extensionTypeName, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal class SiteConfigurations : IEnumServerObjectConfigurationInfo
    {
        private readonly List<IServerObjectConfigurationInfo> infos;
        private int next;

        internal SiteConfigurations(IEnumerable<IServerObjectConfigurationInfo> infos)
        {
            this.infos = infos.ToList();
        }

        public IServerObjectConfigurationInfo Next()
        {
            return next < infos.Count ? infos[next++] : null;
        }

        public void Reset()
        {
            next = 0;
        }
    }
}
