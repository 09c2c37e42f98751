/*
 * Holds the settings and runtime state of one service: identity, startup, pooling, instance
 * limits, timeouts, recycling, caching, web access and extensions. Free-form settings live in
 * name-value collections and are reached through setProperty and getProperty. The whole object can
 * be read from a parsed JSON dictionary and written back out as a JSON string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Security;
using ESRI.ArcGIS.Manager.Persistence;


namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface IServiceInfo
    {
        string Name { get; set; }

        string TypeName { get; }

        /// <summary>
        /// Read-only because it combines Name and TypeName.
        /// </summary>
        string NameAndType { get; }

        string Description { get; set; }

        StartupTypeEnum StartupType { get; set; }

        bool IsPooled { get; set; }

        ServerIsolationLevelEnum IsolationLevel { get; set; }

        int MaxInstances { get; set; }

        int MinInstances { get; set; }

        int UsageTimeout { get; set; }

        int WaitTimeout { get; set; }

        int IdleTimeout { get; set; }

        ServiceStatusEnum Status { get; set; }

        int InstanceCount { get; set; }

        int InstanceInUseCount { get; set; }

        string CacheDir { get; set; }

        string SOMCacheDir { get; set; }

        /// <summary>
        /// Properties, RecycleProperties and Info are separate collections, so a key set in one is
        /// not seen in another.
        /// </summary>
        NameValueCollection Properties { get; set; }

        NameValueCollection RecycleProperties { get; set; }

        NameValueCollection Info { get; set; }

        int RecycleInterval { get; set; }

        DateTime RecycleStartTime { get; set; }

        int InstancesPerContainer { get; set; }

        int ServiceKeepAliveInterval { get; set; }

        string Source { get; }

        bool WebEnabled { get; set; }

        string WebCapabilities { get; set; }

        bool HasExtensions { get; }

        List<IExtensionInfo> Extensions { get; }

        /// <summary>
        /// Returns the extension in Extensions that matches the given name.
        /// </summary>
        IExtensionInfo FindExtensionByName(string name);
        void setProperty(string propName, string value);
        string getProperty(string propName);
        void SetPublishDefault();

        /// <summary>
        /// Reads from an already parsed dictionary, not raw JSON; the extension manager is passed
        /// in to handle extension entries.
        /// </summary>
        void GetFromJSONStringDictionary(Dictionary<string, object> dict, IExtensionManager exensionManager);

        /// <summary>
        /// Serialises the service to JSON, the counterpart of GetFromJSONStringDictionary.
        /// </summary>
        string GetAsJSONString();

        /// <summary>
        /// Applies changes to a service that is already running; IServicesManager has a matching
        /// call taking the service.
        /// </summary>
        void UpdateServiceWhileRunning();
    }
}
