// Stand-in for the GIS server's COM interfaces (ESRI.ArcGIS.Server): the members through which the
// Manager's server manager library administers the server (services, folders, service types,
// host machines, server directories, server properties and log).
using System;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Server
{
    public partial interface IServerObjectAdmin
    {
        /// <summary>
        /// The server's settings (LogPath, LogLevel, LogSize, LogMaxFiles, ...).
        /// </summary>
        IPropertySet Properties { get; }

        /// <summary>
        /// Changes the settings named in the set; the others keep their values.
        /// </summary>
        void UpdateProperties(IPropertySet properties);

        DateTime StartTime { get; }

        IEnumServerObjectConfiguration GetConfigurations();

        /// <summary>
        /// A new, empty configuration for AddConfiguration.
        /// </summary>
        IServerObjectConfiguration CreateConfiguration();

        void AddConfiguration(IServerObjectConfiguration configuration);

        void UpdateConfiguration(IServerObjectConfiguration configuration);

        void DeleteConfiguration(string name, string typeName);

        void StartConfiguration(string name, string typeName);

        void StopConfiguration(string name, string typeName);

        void PauseConfiguration(string name, string typeName);

        IEnumServerMachine GetMachines();

        IServerMachine CreateMachine();

        void AddMachine(IServerMachine machine);

        void UpdateMachine(IServerMachine machine);

        void DeleteMachine(string machineName);

        /// <summary>
        /// A new, empty server directory for AddServerDirectory.
        /// </summary>
        IServerDirectory3 CreateServerDirectory();

        void AddServerDirectory(IServerDirectory3 directory);

        void UpdateServerDirectory(IServerDirectory3 directory);

        void DeleteServerDirectory(string path);

        /// <summary>
        /// The log records from startTime to endTime at the level or more important (0: any), of
        /// a machine and a service ("" or null: all), the newest first, at most maxRecords.
        /// </summary>
        IEnumServerLogRecord GetLogRecords(int level, string machine, string configuration, DateTime startTime, DateTime endTime, int maxRecords);
    }

    public partial interface IServerObjectAdmin2 : IServerObjectAdmin
    {
        IEnumServerObjectType GetTypes();

        void CreateFolder(string folderName);

        void DeleteFolder(string folderName);

        /// <summary>
        /// Replaces a folder's info (WebEncrypted, ...); the root folder is "".
        /// </summary>
        void UpdateFolderInfo(string folderName, IPropertySet info);
    }

    public partial interface IServerObjectAdmin6 : IServerObjectAdmin2
    {
    }

    public partial interface IServerObjectManager2
    {
        /// <summary>
        /// What the server reports about itself (licensed level and edition, map account status,
        /// ...); a value the server doesn't report is missing.
        /// </summary>
        IPropertySet SystemInfo { get; }
    }

    public partial interface IServerObjectExtensionType3
    {
        string DisplayName { get; }
    }

    public partial interface IEnumServerObjectType
    {
        IServerObjectType4 Next();

        void Reset();
    }

    /// <summary>
    /// A service type the server offers.
    /// </summary>
    public partial interface IServerObjectType4
    {
        string Name { get; }

        string CLSID { get; }

        string Description { get; }

        string DisplayName { get; }

        ServerIsolationLevelEnum IsolationLevel { get; }

        IPropertySet Info { get; }
    }

    public enum ServerIsolationLevelEnum
    {
    }

    public partial interface IEnumServerObjectConfiguration
    {
        IServerObjectConfiguration Next();
    }

    /// <summary>
    /// A service's configuration as the admin reads and writes it.
    /// </summary>
    public partial interface IServerObjectConfiguration2 : IServerObjectConfiguration
    {
        string Name { get; set; }

        string TypeName { get; set; }

        string Description { get; set; }

        bool IsPooled { get; set; }

        int MinInstances { get; set; }

        int MaxInstances { get; set; }

        int WaitTimeout { get; set; }

        int UsageTimeout { get; set; }

        int IdleTimeout { get; set; }

        ServerIsolationLevelEnum IsolationLevel { get; set; }

        esriStartupType StartupType { get; set; }

        int InstancesPerContainer { get; set; }

        int ServiceKeepAliveInterval { get; set; }

        new IPropertySet Properties { get; set; }

        IPropertySet RecycleProperties { get; set; }

        IPropertySet Info { get; set; }
    }

    public partial interface IServerObjectConfiguration3 : IServerObjectConfiguration2
    {
        void set_ExtensionEnabled(string extensionTypeName, bool enabled);

        IPropertySet get_ExtensionProperties(string extensionTypeName);

        void set_ExtensionProperties(string extensionTypeName, IPropertySet properties);

        IPropertySet get_ExtensionInfo(string extensionTypeName);

        void set_ExtensionInfo(string extensionTypeName, IPropertySet info);
    }

    public partial interface IServerObjectConfigurationStatus
    {
        int InstanceCount { get; }

        int InstanceInUseCount { get; }
    }

    public enum esriStartupType
    {
        esriSTAutomatic,
        esriSTManual,
    }

    public partial interface IEnumServerMachine
    {
        IServerMachine Next();
    }

    /// <summary>
    /// A host machine of the server.
    /// </summary>
    public partial interface IServerMachine
    {
        string Name { get; set; }

        string Description { get; set; }

        int Capacity { get; set; }
    }

    /// <summary>
    /// A server directory as the admin reads and writes it.
    /// </summary>
    public partial interface IServerDirectory3 : IServerDirectory2
    {
        new string Path { get; set; }

        new esriServerDirectoryType Type { get; set; }

        string URL { get; set; }

        string Description { get; set; }

        esriServerDirectoryCleaningMode CleaningMode { get; set; }

        int MaxFileAge { get; set; }
    }

    public enum esriServerDirectoryCleaningMode
    {
        esriSDCNone,
        esriSDCSliding,
        esriSDCAbsolute,
    }

    public partial interface IEnumServerLogRecord
    {
        IServerLogRecord Next();
    }

    /// <summary>
    /// One record of the server's log.
    /// </summary>
    public partial interface IServerLogRecord
    {
        DateTime Time { get; }

        int Level { get; }

        int Code { get; }

        string Target { get; }

        string Machine { get; }

        string Thread { get; }

        string Process { get; }

        double Elapsed { get; }

        string MethodName { get; }

        string User { get; }

        string Message { get; }
    }
}

namespace ESRI.ArcGIS.Server
{
    /// <summary>
    /// A service's server object.
    /// </summary>
    public interface IServerObject
    {
    }
}
