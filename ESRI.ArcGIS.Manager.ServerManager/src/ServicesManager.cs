/*
 * Wraps the server's admin interface so the Manager can list, build, save and control services.
 * Reads turn each server configuration into a service object with its status from a second admin
 * call and one copied extension per extension of its type. Writes go the other way through Fill,
 * after a fresh configuration for adding or the stored one for updating. Start, stop, pause,
 * delete and status calls pass the name and type straight to the admin, and the preview image is
 * drawn from the status alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The services (service configurations) of the server, through the admin: listing them with
    /// their status and extensions, and adding, changing, starting, stopping and deleting them.
    /// </summary>
    internal class ServicesManager : ServerManagerBase, IServicesManager
    {
        /// <summary>
        /// Kept only to build extension managers together with the admin handle.
        /// </summary>
        private readonly IServerObjectManager2 _svrManager;

        public ServicesManager(IServerObjectAdmin2 svrAdmin, IServerObjectManager2 svrManager)
        {
            _svrAdmin = svrAdmin;
            _svrManager = svrManager;
        }

        private IExtensionManager NewExtensionManager()
        {
            return new ExtensionManager(_svrAdmin, _svrManager);
        }

        public IServiceInfo CreateServiceInfoFromJSON(string typeName, string jsonString)
        {
            // The instance starts from the type's publishing defaults and extensions, so any
            // setting the JSON leaves out keeps its default value.
            IServiceInfo info = CreateNewServiceInstance(typeName);
            // A JSON array or scalar does not deserialize to a dictionary, so dict is null in that
            // case.
            Dictionary<string, object> dict = new JavaScriptSerializer().DeserializeObject(jsonString) as Dictionary<string, object>;
            info.GetFromJSONStringDictionary(dict, NewExtensionManager());
            return info;
        }

        /// <summary>
        /// A new service of the type with its publishing defaults and the type's extensions, the
        /// type itself first and enabled, the others disabled.
        /// </summary>
        public IServiceInfo CreateNewServiceInstance(string typeName)
        {
            IServiceInfo info = ServiceInfoFactory.CreateInstance(typeName);
            info.SetPublishDefault();
            NewExtensionManager();
            IServerObjectType type = ExtensionManager.GetServerObjectTypeByName(typeName);
            if (type != null)
            {
                foreach (IExtensionInfo typeExtension in type.Extensions)
                {
                    IExtensionInfo extension = CopyExtension(typeExtension);
                    extension.SetPublishDefault();
                    // The match ignores case, so for type "MapServer" an extension of type
                    // "mapserver" is enabled and every other extension starts disabled.
                    extension.Enabled = string.Compare(extension.TypeName, typeName, true) == 0;
                    info.Extensions.Add(extension);
                }
            }
            return info;
        }

        /// <summary>
        /// A copy of a service type's extension that shares nothing with it.
        /// </summary>
        private static IExtensionInfo CopyExtension(IExtensionInfo typeExtension)
        {
            IExtensionInfo extension = ExtensionFactory.CloneExtensionInfo(typeExtension);
            // The collection constructor copies the entries, so later edits to the service's
            // extension cannot change the type's shared defaults.
            extension.Properties = new NameValueCollection(typeExtension.Properties);
            extension.Info = new NameValueCollection(typeExtension.Info);
            return extension;
        }

        public IServiceInfo[] GetServices(string folder)
        {
            // Passing null for type and extension turns both of those filters off.
            return GetServices(folder, null, null);
        }

        public IServiceInfo[] GetServices(string folder, string typeName)
        {
            return GetServices(folder, typeName, null);
        }

        /// <summary>
        /// The services of a folder ("" the root, null every folder), of a type (null any) with an
        /// extension enabled (null any).
        /// </summary>
        public IServiceInfo[] GetServices(string folder, string typeName, string extension)
        {
            NewExtensionManager();
            List<IServiceInfo> services = new List<IServiceInfo>();
            IEnumServerObjectConfiguration configurations = _svrAdmin.GetConfigurations();
            IServerObjectConfiguration configuration;
            while ((configuration = configurations.Next()) != null)
            {
                IServerObjectConfiguration3 config = (IServerObjectConfiguration3)configuration;
                // Folder names match without regard to case after their outer slashes are trimmed,
                // so "/Maps/" selects "maps/Roads" but not "maps/sub/Roads", whose folder is
                // "maps/sub".
                if (folder != null && string.Compare(FolderOf(config.Name), folder.Trim('/'), true) != 0)
                    continue;
                // The folder and type checks run before ToServiceInfo, so services skipped here
                // cost no status call or extension lookup.
                if (typeName != null && string.Compare(config.TypeName, typeName, true) != 0)
                    continue;
                IServiceInfo info = ToServiceInfo(config);
                // The extension filter needs the extensions that ToServiceInfo builds, so each
                // service that reaches it has already been built in full, status included.
                if (extension != null)
                {
                    IExtensionInfo found = info.FindExtensionByName(extension);
                    if (found == null || !found.Enabled)
                        continue;
                }
                services.Add(info);
            }
            // No matching service gives an empty array, not null.
            return services.ToArray();
        }

        private static string FolderOf(string serviceName)
        {
            // Only the last slash splits, so "a/b/c" lies in folder "a/b" and a name with no slash
            // lies in the root, "".
            int slash = serviceName.LastIndexOf('/');
            return slash < 0 ? string.Empty : serviceName.Substring(0, slash);
        }

        public IServiceInfo GetService(string serviceName, string typeName)
        {
            NewExtensionManager();
            return ToServiceInfo((IServerObjectConfiguration3)_svrAdmin.GetConfiguration(serviceName, typeName));
        }

        /// <summary>
        /// The service as the Manager shows it: its settings, status, and every extension of its
        /// type with the service's own settings for it.
        /// </summary>
        private IServiceInfo ToServiceInfo(IServerObjectConfiguration3 config)
        {
            IServiceInfo info = ServiceInfoFactory.CreateInstance(config.TypeName);
            info.Name = config.Name;
            info.Description = config.Description;
            info.IsPooled = config.IsPooled;
            info.MinInstances = config.MinInstances;
            info.MaxInstances = config.MaxInstances;
            info.WaitTimeout = config.WaitTimeout;
            info.UsageTimeout = config.UsageTimeout;
            info.IdleTimeout = config.IdleTimeout;
            // The cast goes through int, so it holds only while both isolation enums use the same
            // numeric values.
            info.IsolationLevel = (ServerIsolationLevelEnum)(int)config.IsolationLevel;
            // Any startup type other than automatic reads as Manual, so Stopped never comes out of
            // this mapping.
            info.StartupType = config.StartupType == esriStartupType.esriSTAutomatic ? StartupTypeEnum.Automatic : StartupTypeEnum.Manual;
            info.InstancesPerContainer = config.InstancesPerContainer;
            info.ServiceKeepAliveInterval = config.ServiceKeepAliveInterval;
            info.Properties = ToNameValueCollection(config.Properties);
            info.RecycleProperties = ToNameValueCollection(config.RecycleProperties);
            info.Info = ToNameValueCollection(config.Info);

            // Status is a separate admin call made for each service converted, after the
            // configuration has been read.
            IServerObjectConfigurationStatus status = _svrAdmin.GetConfigurationStatus(config.Name, config.TypeName);
            info.Status = ToServiceStatus(status.Status);
            info.InstanceCount = status.InstanceCount;
            info.InstanceInUseCount = status.InstanceInUseCount;

            // Extensions come from the service type, not from the configuration, so a service
            // lists every extension its type defines, whether or not the configuration mentions
            // it.
            IServerObjectType type = ExtensionManager.GetServerObjectTypeByName(config.TypeName);
            if (type != null)
            {
                foreach (IExtensionInfo typeExtension in type.Extensions)
                {
                    IExtensionInfo extension = CopyExtension(typeExtension);
                    if (string.Compare(extension.TypeName, config.TypeName, true) == 0)
                    {
                        // The type's own extension is always enabled and takes the service's Info,
                        // and it keeps the type's default Properties from CopyExtension.
                        extension.Enabled = true;
                        extension.Info = new NameValueCollection(info.Info);
                    }
                    else
                    {
                        // Other extensions take the enabled flag, properties and info that the
                        // configuration stores under their type name.
                        extension.Enabled = config.get_ExtensionEnabled(extension.TypeName);
                        extension.Properties = ToNameValueCollection(config.get_ExtensionProperties(extension.TypeName));
                        extension.Info = ToNameValueCollection(config.get_ExtensionInfo(extension.TypeName));
                    }
                    info.Extensions.Add(extension);
                }
            }
            return info;
        }

        private static ServiceStatusEnum ToServiceStatus(esriConfigurationStatus status)
        {
            switch (status)
            {
                case esriConfigurationStatus.esriCSStarted:
                // Started with errors is still reported as Started.
                case esriConfigurationStatus.esriCSStartedWithErrors:
                    return ServiceStatusEnum.Started;
                case esriConfigurationStatus.esriCSPaused:
                    return ServiceStatusEnum.Paused;
                // Stopped and every status not named above fall through to Stopped.
                default:
                    return ServiceStatusEnum.Stopped;
            }
        }

        /// <summary>
        /// Writes the service's settings and extensions into a configuration. The service's web
        /// capabilities are those of its own extension.
        /// </summary>
        private static void Fill(IServerObjectConfiguration3 config, IServiceInfo service)
        {
            IExtensionInfo own = service.FindExtensionByName(service.TypeName);
            if (own != null)
            {
                // This changes the service object passed in, so the caller sees the copied web
                // settings after an add or update.
                service.WebCapabilities = own.WebCapabilitesToString();
                service.WebEnabled = own.WebEnabled;
            }
            config.Name = service.Name;
            config.TypeName = service.TypeName;
            config.Description = service.Description;
            config.IsPooled = service.IsPooled;
            config.MinInstances = service.MinInstances;
            config.MaxInstances = service.MaxInstances;
            config.WaitTimeout = service.WaitTimeout;
            config.UsageTimeout = service.UsageTimeout;
            config.IdleTimeout = service.IdleTimeout;
            config.IsolationLevel = (ESRI.ArcGIS.Server.ServerIsolationLevelEnum)(int)service.IsolationLevel;
            // Every value except Automatic, Stopped included, is saved as manual startup.
            config.StartupType = service.StartupType == StartupTypeEnum.Automatic ? esriStartupType.esriSTAutomatic : esriStartupType.esriSTManual;
            config.InstancesPerContainer = service.InstancesPerContainer;
            config.ServiceKeepAliveInterval = service.ServiceKeepAliveInterval;
            config.Properties = ToPropertySet(service.Properties);
            config.RecycleProperties = ToPropertySet(service.RecycleProperties);
            config.Info = ToPropertySet(service.Info);
            foreach (IExtensionInfo extension in service.Extensions)
            {
                // The service's own extension is matched by reference and skipped, because its
                // settings were written at service level above.
                if (extension == own)
                    continue;
                // A copy is written, so the WebEnabled and WebCapabilities entries never land in
                // the extension's own Info; WebEnabled is stored as "true" or "false".
                NameValueCollection info = new NameValueCollection(extension.Info);
                info["WebEnabled"] = extension.WebEnabled.ToString().ToLower();
                info["WebCapabilities"] = extension.WebCapabilitesToString();
                config.set_ExtensionEnabled(extension.TypeName, extension.Enabled);
                config.set_ExtensionProperties(extension.TypeName, ToPropertySet(extension.Properties));
                config.set_ExtensionInfo(extension.TypeName, ToPropertySet(info));
            }
        }

        /// <summary>
        /// Names are compared without regard to case, within the type.
        /// </summary>
        public bool DoesServiceAlreadyExist(string serviceName, string typeName)
        {
            // Scans every configuration on the server, so the cost grows with the number of
            // services.
            IEnumServerObjectConfiguration configurations = _svrAdmin.GetConfigurations();
            IServerObjectConfiguration configuration;
            while ((configuration = configurations.Next()) != null)
            {
                IServerObjectConfiguration2 config = (IServerObjectConfiguration2)configuration;
                // The same name under a different type does not count as existing.
                if (string.Compare(config.Name, serviceName, true) == 0 && string.Compare(config.TypeName, typeName, true) == 0)
                    return true;
            }
            return false;
        }

        public ServiceStatusEnum GetServiceStatus(string serviceName, string typeName)
        {
            return ToServiceStatus(_svrAdmin.GetConfigurationStatus(serviceName, typeName).Status);
        }

        public void StartService(string serviceName, string typeName)
        {
            _svrAdmin.StartConfiguration(serviceName, typeName);
        }

        public void StopService(string serviceName, string typeName)
        {
            _svrAdmin.StopConfiguration(serviceName, typeName);
        }

        public void PauseService(string serviceName, string typeName)
        {
            _svrAdmin.PauseConfiguration(serviceName, typeName);
        }

        public void DeleteService(string serviceName, string typeName)
        {
            _svrAdmin.DeleteConfiguration(serviceName, typeName);
        }

        public void AddService(IServiceInfo service)
        {
            // The configuration has to be filled before AddConfiguration, which receives the
            // finished object.
            IServerObjectConfiguration3 config = (IServerObjectConfiguration3)_svrAdmin.CreateConfiguration();
            Fill(config, service);
            _svrAdmin.AddConfiguration(config);
        }

        public void UpdateService(IServiceInfo service)
        {
            // The stored configuration is fetched by the service's name and type, then overwritten
            // field by field, so settings Fill does not write keep their stored values.
            IServerObjectConfiguration3 config = (IServerObjectConfiguration3)_svrAdmin.GetConfiguration(service.Name, service.TypeName);
            Fill(config, service);
            _svrAdmin.UpdateConfiguration(config);
        }

        /// <summary>
        /// The server takes the changed settings at once; the service then applies its own.
        /// </summary>
        public void UpdateServiceWhileRunning(IServiceInfo service)
        {
            // The server-side update comes first, so the service applies its running changes only
            // after the configuration has been saved.
            UpdateService(service);
            service.UpdateServiceWhileRunning();
        }

        /// <summary>
        /// A PNG of the requested size naming the service, its type and its status.
        /// </summary>
        public byte[] GetPreviewImage(string serviceType, string serviceName, int height, int width)
        {
            // The status is looked up before any drawing, so a failed lookup leaves no bitmap to
            // dispose.
            ServiceStatusEnum status = GetServiceStatus(serviceName, serviceType);
            // A width or height of zero or less becomes 1, so a request of 0 by 0 still returns a
            // 1 by 1 image.
            using (Bitmap bitmap = new Bitmap(Math.Max(width, 1), Math.Max(height, 1)))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (Font font = new Font(FontFamily.GenericSansSerif, 10))
                {
                    graphics.Clear(Color.White);
                    // The text wraps inside the whole bitmap and is clipped by it, for example
                    // "Roads (MapServer): Started".
                    graphics.DrawString(string.Format("{0} ({1}): {2}", serviceName, serviceType, status), font, Brushes.Black, new RectangleF(0, 0, bitmap.Width, bitmap.Height));
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    // ToArray returns the bytes while the stream is still open, before both using
                    // blocks dispose.
                    return stream.ToArray();
                }
            }
        }
    }
}
