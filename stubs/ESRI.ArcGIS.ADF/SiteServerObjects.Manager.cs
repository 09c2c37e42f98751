// Stand-in for the SDK's connection to a GIS server: the administration of the stand-in's server
// objects (see AGSServerConnection.cs) that the Manager uses - services, folders, service types,
// host machines, server directories, server settings and log - read from and written to the site
// store (GISServerSite, Site.Manager.cs) at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.Connection.AGS
{
    internal partial class SiteServerObjects : IServerObjectAdmin6
    {
        private const int LogLevelNormal = 2;

        /// <summary>
        /// The server's settings, as text.
        /// </summary>
        public IPropertySet Properties
        {
            get { return SiteConfiguration.ToPropertySet(GISServerSite.Site.Load().ServerSettings); }
        }

        public void UpdateProperties(IPropertySet properties)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            object names, values;
            properties.GetAllProperties(out names, out values);
            for (int i = 0; i < ((string[])names).Length; i++)
                site.SetServerSetting(((string[])names)[i], Convert.ToString(((object[])values)[i], CultureInfo.InvariantCulture));
            site.Log(LogLevelNormal, 0, "Server", "The server settings were changed.");
            site.Save();
        }

        public DateTime StartTime
        {
            get { return GISServerSite.Site.Load().StartTime; }
        }

        /// <summary>
        /// What the server reports about itself. Like any licence answer here, the stand-in reports
        /// no licensed level or edition, whatever the site's file holds.
        /// </summary>
        public IPropertySet SystemInfo
        {
            get
            {
                IDictionary<string, string> info = GISServerSite.Site.Load().SystemInfo;
                info.Remove("ServerLevel");
                info.Remove("ServerEdition");
                return SiteConfiguration.ToPropertySet(info);
            }
        }

        public IEnumServerObjectConfiguration GetConfigurations()
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            return new SiteEnum<IServerObjectConfiguration>(site.AllServices.Select(s => (IServerObjectConfiguration)new SiteConfiguration(s)));
        }

        /// <summary>
        /// A configuration outside the site until AddConfiguration.
        /// </summary>
        public IServerObjectConfiguration CreateConfiguration()
        {
            return new SiteConfiguration(new XElement("Service", new XAttribute("name", string.Empty), new XAttribute("type", string.Empty),
                new XAttribute("folder", string.Empty), new XAttribute("status", "Stopped"), new XAttribute("pooled", "true"), new XAttribute("description", string.Empty)));
        }

        /// <summary>
        /// Adds a new service, stopped, to an existing folder.
        /// </summary>
        public void AddConfiguration(IServerObjectConfiguration configuration)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            SiteConfiguration config = (SiteConfiguration)configuration;
            IServerObjectConfiguration2 values = config;
            if (string.IsNullOrEmpty(values.Name) || string.IsNullOrEmpty(values.TypeName))
                throw new ArgumentException("A service needs a name and a type.");
            if (site.Service(values.Name, values.TypeName) != null)
                throw new ArgumentException("The service " + values.Name + " (" + values.TypeName + ") already exists.");
            if (!site.FolderExists((string)config.Element.Attribute("folder")))
                throw new ArgumentException("The folder " + (string)config.Element.Attribute("folder") + " does not exist.");
            XElement service = new XElement(config.Element);
            service.SetAttributeValue("status", "Stopped");
            site.AddElement(service);
            site.Log(LogLevelNormal, 0, values.Name + "." + values.TypeName, "The service was added.");
            site.Save();
        }

        /// <summary>
        /// Writes a service's configuration (as read, then changed) over the service as the site
        /// now holds it.
        /// </summary>
        public void UpdateConfiguration(IServerObjectConfiguration configuration)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            SiteConfiguration config = (SiteConfiguration)configuration;
            XElement service = ExistingService(site, config.OriginalName, config.OriginalTypeName);
            XElement other = site.Service(config.Name, config.TypeName);
            if (other != null && other != service)
                throw new ArgumentException("The service " + config.Name + " (" + config.TypeName + ") already exists.");
            service.ReplaceWith(new XElement(config.Element));
            site.Log(LogLevelNormal, 0, config.Name + "." + config.TypeName, "The service was changed.");
            site.Save();
        }

        private static XElement ExistingService(GISServerSite.Site site, string name, string typeName)
        {
            XElement service = site.Service(name, typeName);
            if (service == null)
                throw new ArgumentException("The service " + name + " (" + typeName + ") does not exist.");
            return service;
        }

        public void DeleteConfiguration(string name, string typeName)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            ExistingService(site, name, typeName);
            site.RemoveService(name, typeName);
            site.Log(LogLevelNormal, 0, name + "." + typeName, "The service was deleted.");
            site.Save();
        }

        public void StartConfiguration(string name, string typeName)
        {
            // This stub only marks the service Started, unlike a real server, which also creates
            // the service's instances when it starts it.
            SetStatus(name, typeName, "Started");
            if (typeName == "MapServer")
                SiteMapServer.LoadCacheConfiguration(ExistingService(GISServerSite.Site.Load(), name, typeName));
        }

        public void StopConfiguration(string name, string typeName)
        {
            SetStatus(name, typeName, "Stopped");
        }

        /// <summary>
        /// Only a started service can be paused.
        /// </summary>
        public void PauseConfiguration(string name, string typeName)
        {
            if ((string)ExistingService(GISServerSite.Site.Load(), name, typeName).Attribute("status") != "Started")
                throw new InvalidOperationException("The service " + name + " (" + typeName + ") is not started.");
            SetStatus(name, typeName, "Paused");
        }

        private void SetStatus(string name, string typeName, string status)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            ExistingService(site, name, typeName).SetAttributeValue("status", status);
            site.Log(LogLevelNormal, 0, name + "." + typeName, "The service is " + status.ToLowerInvariant() + ".");
            site.Save();
        }

        public IEnumServerObjectType GetTypes()
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            return new SiteServerObjectTypes(site.ServerObjectTypes.Select(t => new SiteServerObjectType(t)));
        }

        /// <summary>
        /// The extension types of a service type; none for a type the server doesn't offer.
        /// </summary>
        public IEnumServerObjectExtensionType GetExtensionTypes(string serverObjectTypeName)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            XElement type = site.ServerObjectTypes.FirstOrDefault(t => string.Equals((string)t.Attribute("name"), serverObjectTypeName, StringComparison.OrdinalIgnoreCase));
            return new SiteExtensionTypes(type == null ? new SiteExtensionType[0] : type.Elements("ExtensionType").Select(e => new SiteExtensionType(e)));
        }

        /// <summary>
        /// Creates a folder in an existing folder ("A/B" in "A").
        /// </summary>
        public void CreateFolder(string folderName)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            string name = (folderName ?? string.Empty).Trim('/');
            int slash = name.LastIndexOf('/');
            if (name.Length == 0 || site.FolderExists(name))
                throw new ArgumentException("The folder " + folderName + " already exists.");
            if (slash > 0 && !site.FolderExists(name.Substring(0, slash)))
                throw new ArgumentException("The folder " + name.Substring(0, slash) + " does not exist.");
            site.AddFolder(name);
            site.Log(LogLevelNormal, 0, name, "The folder was created.");
            site.Save();
        }

        /// <summary>
        /// Deletes a folder with its services; the root folder stays.
        /// </summary>
        public void DeleteFolder(string folderName)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            string name = (folderName ?? string.Empty).Trim('/');
            if (name.Length == 0 || !site.FolderExists(name))
                throw new ArgumentException("The folder " + folderName + " does not exist.");
            foreach (string inner in site.GetFolders(name).ToList())
                DeleteFolder(inner);
            site.RemoveFolder(name);
            site.Log(LogLevelNormal, 0, name, "The folder was deleted.");
            site.Save();
        }

        /// <summary>
        /// Sets the folder info values named in the set.
        /// </summary>
        public void UpdateFolderInfo(string folderName, IPropertySet info)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            string name = (folderName ?? string.Empty).Trim('/');
            if (!site.FolderExists(name))
                throw new ArgumentException("The folder " + folderName + " does not exist.");
            XElement folder = site.Folder(name) ?? site.AddFolder(name);
            object names, values;
            info.GetAllProperties(out names, out values);
            for (int i = 0; i < ((string[])names).Length; i++)
                GISServerSite.Site.WriteValue(folder, "Info", ((string[])names)[i], Convert.ToString(((object[])values)[i], CultureInfo.InvariantCulture));
            site.Save();
        }

        public IEnumServerMachine GetMachines()
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            return new SiteMachines(site.Machines.Select(m => (IServerMachine)new SiteMachine
            {
                Name = (string)m.Attribute("name"),
                Description = (string)m.Attribute("description") ?? string.Empty,
                Capacity = (int?)m.Attribute("capacity") ?? 0
            }));
        }

        public IServerMachine CreateMachine()
        {
            return new SiteMachine();
        }

        public void AddMachine(IServerMachine machine)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            if (string.IsNullOrEmpty(machine.Name) || site.Machine(machine.Name) != null)
                throw new ArgumentException("The machine " + machine.Name + " is already a host of the server.");
            site.AddElement(new XElement("Machine", new XAttribute("name", machine.Name), new XAttribute("capacity", machine.Capacity),
                new XAttribute("description", machine.Description ?? string.Empty)));
            site.Log(LogLevelNormal, 0, machine.Name, "The host machine was added.");
            site.Save();
        }

        public void UpdateMachine(IServerMachine machine)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            XElement element = site.Machine(machine.Name);
            if (element == null)
                throw new ArgumentException("The machine " + machine.Name + " is not a host of the server.");
            element.SetAttributeValue("capacity", machine.Capacity);
            element.SetAttributeValue("description", machine.Description ?? string.Empty);
            site.Save();
        }

        public void DeleteMachine(string machineName)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            XElement element = site.Machine(machineName);
            if (element == null)
                throw new ArgumentException("The machine " + machineName + " is not a host of the server.");
            element.Remove();
            site.Log(LogLevelNormal, 0, machineName, "The host machine was removed.");
            site.Save();
        }

        private IEnumServerDirectory ServerDirectories()
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            return new SiteServerDirectories(site.ServerDirectories.Select(ToServerDirectory));
        }

        private static SiteServerDirectory ToServerDirectory(XElement d)
        {
            return new SiteServerDirectory
            {
                Path = GISServerSite.Site.ResolvePath((string)d.Attribute("path")),
                Type = (esriServerDirectoryType)Enum.Parse(typeof(esriServerDirectoryType), (string)d.Attribute("type") ?? "esriSDTOutput"),
                URL = (string)d.Attribute("url") ?? string.Empty,
                Description = (string)d.Attribute("description") ?? string.Empty,
                CleaningMode = (esriServerDirectoryCleaningMode)Enum.Parse(typeof(esriServerDirectoryCleaningMode), (string)d.Attribute("cleaningMode") ?? "esriSDCNone"),
                MaxFileAge = (int?)d.Attribute("maxFileAge") ?? 0
            };
        }

        public IServerDirectory3 CreateServerDirectory()
        {
            return new SiteServerDirectory();
        }

        public void AddServerDirectory(IServerDirectory3 directory)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            if (string.IsNullOrEmpty(directory.Path))
                throw new ArgumentException("The directory path is required.");
            if (site.ServerDirectory(directory.Path) != null)
                throw new ArgumentException("The directory " + directory.Path + " is already a server directory.");
            XElement element = new XElement("ServerDirectory");
            WriteServerDirectory(element, directory);
            site.AddElement(element);
            site.Save();
        }

        public void UpdateServerDirectory(IServerDirectory3 directory)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            XElement element = site.ServerDirectory(directory.Path);
            if (element == null)
                throw new ArgumentException("The directory " + directory.Path + " is not a server directory.");
            WriteServerDirectory(element, directory);
            site.Save();
        }

        private static void WriteServerDirectory(XElement element, IServerDirectory3 directory)
        {
            // A directory that is there keeps its path as the site holds it (a relative one stays relative).
            if (element.Attribute("path") == null)
                element.SetAttributeValue("path", directory.Path);
            element.SetAttributeValue("type", directory.Type.ToString());
            element.SetAttributeValue("url", directory.URL ?? string.Empty);
            element.SetAttributeValue("description", directory.Description ?? string.Empty);
            element.SetAttributeValue("cleaningMode", directory.CleaningMode.ToString());
            element.SetAttributeValue("maxFileAge", directory.MaxFileAge);
        }

        public void DeleteServerDirectory(string path)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            XElement element = site.ServerDirectory(path);
            if (element == null)
                throw new ArgumentException("The directory " + path + " is not a server directory.");
            element.Remove();
            site.Save();
        }

        public IEnumServerLogRecord GetLogRecords(int level, string machine, string configuration, DateTime startTime, DateTime endTime, int maxRecords)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            IEnumerable<SiteLogRecord> records = site.LogRecords.Reverse().Select(r => new SiteLogRecord(r))
                .Where(r => level <= 0 || r.Level <= level)
                .Where(r => string.IsNullOrEmpty(machine) || string.Equals(r.Machine, machine, StringComparison.OrdinalIgnoreCase))
                .Where(r => string.IsNullOrEmpty(configuration) || string.Equals(r.Target, configuration, StringComparison.OrdinalIgnoreCase))
                .Where(r => r.Time >= startTime && r.Time <= endTime)
                .OrderByDescending(r => r.Time)
                .Take(Math.Max(maxRecords, 0));
            return new SiteLogRecords(records);
        }
    }

    /// <summary>
    /// A service's configuration as the admin writes it, straight into its element.
    /// </summary>
    internal partial class SiteConfiguration
    {
        private string originalName;
        private string originalTypeName;

        internal XElement Element
        {
            get { return service; }
        }

        /// <summary>
        /// The service's name and type as read, before any change through the admin.
        /// </summary>
        internal string OriginalName
        {
            get { return originalName ?? Name; }
        }

        internal string OriginalTypeName
        {
            get { return originalTypeName ?? TypeName; }
        }

        private void KeepOriginal()
        {
            if (originalName == null)
            {
                originalName = Name;
                originalTypeName = TypeName;
            }
        }

        private int Number(string attribute, int missing)
        {
            return (int?)service.Attribute(attribute) ?? missing;
        }

        private static IDictionary<string, string> ToValues(IPropertySet properties)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (properties != null)
            {
                object names, objects;
                properties.GetAllProperties(out names, out objects);
                for (int i = 0; i < ((string[])names).Length; i++)
                    values[((string[])names)[i]] = Convert.ToString(((object[])objects)[i], CultureInfo.InvariantCulture);
            }
            return values;
        }

        /// <summary>
        /// Replaces a part (Properties, Info, ...) of an element with the set's values.
        /// </summary>
        private static void WritePart(XElement owner, string part, IPropertySet properties)
        {
            owner.Elements(part).Remove();
            foreach (KeyValuePair<string, string> value in ToValues(properties))
                GISServerSite.Site.WriteValue(owner, part, value.Key, value.Value);
        }

        /// <summary>
        /// The full name ("folder/name") sets the service's folder and name.
        /// </summary>
        string IServerObjectConfiguration2.Name
        {
            get { return Name; }
            set
            {
                KeepOriginal();
                string name = (value ?? string.Empty).Trim('/');
                int slash = name.LastIndexOf('/');
                service.SetAttributeValue("folder", slash < 0 ? string.Empty : name.Substring(0, slash));
                service.SetAttributeValue("name", name.Substring(slash + 1));
            }
        }

        string IServerObjectConfiguration2.TypeName
        {
            get { return TypeName; }
            set
            {
                KeepOriginal();
                service.SetAttributeValue("type", value);
            }
        }

        string IServerObjectConfiguration2.Description
        {
            get { return Description; }
            set { service.SetAttributeValue("description", value ?? string.Empty); }
        }

        bool IServerObjectConfiguration2.IsPooled
        {
            get { return IsPooled; }
            set { service.SetAttributeValue("pooled", value ? "true" : "false"); }
        }

        public int MinInstances
        {
            get { return Number("minInstances", 1); }
            set { service.SetAttributeValue("minInstances", value); }
        }

        public int MaxInstances
        {
            get { return Number("maxInstances", 2); }
            set { service.SetAttributeValue("maxInstances", value); }
        }

        public int WaitTimeout
        {
            get { return Number("waitTimeout", 60); }
            set { service.SetAttributeValue("waitTimeout", value); }
        }

        public int UsageTimeout
        {
            get { return Number("usageTimeout", 600); }
            set { service.SetAttributeValue("usageTimeout", value); }
        }

        public int IdleTimeout
        {
            get { return Number("idleTimeout", 1800); }
            set { service.SetAttributeValue("idleTimeout", value); }
        }

        public ServerIsolationLevelEnum IsolationLevel
        {
            get { return (ServerIsolationLevelEnum)Number("isolation", 0); }
            set { service.SetAttributeValue("isolation", (int)value); }
        }

        public esriStartupType StartupType
        {
            get { return (string)service.Attribute("startupType") == "Manual" ? esriStartupType.esriSTManual : esriStartupType.esriSTAutomatic; }
            set { service.SetAttributeValue("startupType", value == esriStartupType.esriSTManual ? "Manual" : "Automatic"); }
        }

        public int InstancesPerContainer
        {
            get { return Number("instancesPerContainer", 8); }
            set { service.SetAttributeValue("instancesPerContainer", value); }
        }

        public int ServiceKeepAliveInterval
        {
            get { return Number("keepAliveInterval", 0); }
            set { service.SetAttributeValue("keepAliveInterval", value); }
        }

        IPropertySet IServerObjectConfiguration2.Properties
        {
            get { return Properties; }
            set { WritePart(service, "Properties", value); }
        }

        public IPropertySet RecycleProperties
        {
            get { return ToPropertySet(GISServerSite.Site.ReadValues(service, "RecycleProperties")); }
            set { WritePart(service, "RecycleProperties", value); }
        }

        IPropertySet IServerObjectConfiguration2.Info
        {
            get { return Info; }
            set { WritePart(service, "Info", value); }
        }

        /// <summary>
        /// The service's element for an extension, added when missing.
        /// </summary>
        private XElement EnsureExtension(string extensionTypeName)
        {
            XElement extension = Extension(extensionTypeName);
            if (extension == null)
                service.Add(extension = new XElement("Extension", new XAttribute("type", extensionTypeName), new XAttribute("enabled", "false")));
            return extension;
        }

        public void set_ExtensionEnabled(string extensionTypeName, bool enabled)
        {
            EnsureExtension(extensionTypeName).SetAttributeValue("enabled", enabled ? "true" : "false");
        }

        public IPropertySet get_ExtensionProperties(string extensionTypeName)
        {
            return ToPropertySet(GISServerSite.Site.ReadValues(Extension(extensionTypeName), "Properties"));
        }

        public void set_ExtensionProperties(string extensionTypeName, IPropertySet properties)
        {
            WritePart(EnsureExtension(extensionTypeName), "Properties", properties);
        }

        public void set_ExtensionInfo(string extensionTypeName, IPropertySet info)
        {
            WritePart(EnsureExtension(extensionTypeName), "Info", info);
        }

        /// <summary>
        /// A started pooled service holds its minimum of instances, a started unpooled one one.
        /// </summary>
        public int InstanceCount
        {
            get
            {
                if (Status != esriConfigurationStatus.esriCSStarted && Status != esriConfigurationStatus.esriCSPaused)
                    return 0;
                // This stub gives the configured minimum whatever the load, unlike a real server,
                // which reports the instances actually running; under load a pooled service there
                // can grow past the minimum toward MaxInstances.
                return IsPooled ? MinInstances : 1;
            }
        }

        /// <summary>
        /// The stand-in serves each request at once, so no instance stays in use.
        /// </summary>
        public int InstanceInUseCount
        {
            // This stub always gives zero, unlike a real server, which counts the instances
            // currently checked out by clients.
            get { return 0; }
        }
    }

    /// <summary>
    /// A list handed out one item at a time, null after the last.
    /// </summary>
    internal class SiteEnum<T> : IEnumServerObjectConfiguration where T : class
    {
        private readonly List<T> items;
        private int next;

        internal SiteEnum(IEnumerable<T> items)
        {
            this.items = items.ToList();
        }

        internal T NextItem()
        {
            return next < items.Count ? items[next++] : null;
        }

        public IServerObjectConfiguration Next()
        {
            return NextItem() as IServerObjectConfiguration;
        }

        public void Reset()
        {
            next = 0;
        }
    }

    internal class SiteServerObjectType : IServerObjectType4
    {
        private readonly XElement type;

        internal SiteServerObjectType(XElement type)
        {
            this.type = type;
        }

        public string Name
        {
            get { return (string)type.Attribute("name"); }
        }

        public string CLSID
        {
            get { return (string)type.Attribute("clsid") ?? string.Empty; }
        }

        public string Description
        {
            get { return (string)type.Attribute("description") ?? string.Empty; }
        }

        public string DisplayName
        {
            get { return (string)type.Attribute("displayName") ?? Name; }
        }

        public ServerIsolationLevelEnum IsolationLevel
        {
            get { return (ServerIsolationLevelEnum)((int?)type.Attribute("isolation") ?? 0); }
        }

        public IPropertySet Info
        {
            get { return SiteConfiguration.ToPropertySet(GISServerSite.Site.ReadValues(type, "Info")); }
        }
    }

    internal class SiteServerObjectTypes : SiteEnum<IServerObjectType4>, IEnumServerObjectType
    {
        internal SiteServerObjectTypes(IEnumerable<IServerObjectType4> types)
            : base(types)
        {
        }

        IServerObjectType4 IEnumServerObjectType.Next()
        {
            return NextItem();
        }
    }

    internal class SiteExtensionType : IServerObjectExtensionType3
    {
        private readonly XElement extension;

        internal SiteExtensionType(XElement extension)
        {
            this.extension = extension;
        }

        public string Name
        {
            get { return (string)extension.Attribute("name"); }
        }

        public string DisplayName
        {
            get { return (string)extension.Attribute("displayName") ?? Name; }
        }

        public IPropertySet Info
        {
            get { return SiteConfiguration.ToPropertySet(GISServerSite.Site.ReadValues(extension, "Info")); }
        }
    }

    internal class SiteExtensionTypes : SiteEnum<IServerObjectExtensionType3>, IEnumServerObjectExtensionType
    {
        internal SiteExtensionTypes(IEnumerable<IServerObjectExtensionType3> types)
            : base(types)
        {
        }

        IServerObjectExtensionType3 IEnumServerObjectExtensionType.Next()
        {
            return NextItem();
        }
    }

    internal class SiteMachine : IServerMachine
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public int Capacity { get; set; }
    }

    internal class SiteMachines : SiteEnum<IServerMachine>, IEnumServerMachine
    {
        internal SiteMachines(IEnumerable<IServerMachine> machines)
            : base(machines)
        {
        }

        IServerMachine IEnumServerMachine.Next()
        {
            return NextItem();
        }
    }

    internal class SiteServerDirectory : IServerDirectory3
    {
        public string Path { get; set; }

        public esriServerDirectoryType Type { get; set; }

        public string URL { get; set; }

        public string Description { get; set; }

        public esriServerDirectoryCleaningMode CleaningMode { get; set; }

        public int MaxFileAge { get; set; }
    }

    internal class SiteServerDirectories : SiteEnum<IServerDirectory2>, IEnumServerDirectory
    {
        internal SiteServerDirectories(IEnumerable<IServerDirectory2> directories)
            : base(directories)
        {
        }

        IServerDirectory2 IEnumServerDirectory.Next()
        {
            return NextItem();
        }
    }

    internal class SiteLogRecord : IServerLogRecord
    {
        private readonly XElement record;

        internal SiteLogRecord(XElement record)
        {
            this.record = record;
        }

        public DateTime Time
        {
            get { return (DateTime?)record.Attribute("time") ?? DateTime.MinValue; }
        }

        public int Level
        {
            get { return (int?)record.Attribute("level") ?? 0; }
        }

        public int Code
        {
            get { return (int?)record.Attribute("code") ?? 0; }
        }

        public string Target
        {
            get { return (string)record.Attribute("target") ?? string.Empty; }
        }

        public string Machine
        {
            get { return (string)record.Attribute("machine") ?? string.Empty; }
        }

        public string Thread
        {
            get { return (string)record.Attribute("thread") ?? string.Empty; }
        }

        public string Process
        {
            get { return (string)record.Attribute("process") ?? string.Empty; }
        }

        public double Elapsed
        {
            get { return (double?)record.Attribute("elapsed") ?? 0; }
        }

        public string MethodName
        {
            get { return (string)record.Attribute("methodName") ?? string.Empty; }
        }

        public string User
        {
            get { return (string)record.Attribute("user") ?? string.Empty; }
        }

        public string Message
        {
            get { return record.Value; }
        }
    }

    internal class SiteLogRecords : SiteEnum<IServerLogRecord>, IEnumServerLogRecord
    {
        internal SiteLogRecords(IEnumerable<IServerLogRecord> records)
            : base(records)
        {
        }

        IServerLogRecord IEnumServerLogRecord.Next()
        {
            return NextItem();
        }
    }
}
