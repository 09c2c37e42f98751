using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The Manager's own settings for one extension (or service type): the configurator of its
    /// panel and the web capabilities it offers.
    /// </summary>
    [Serializable]
    public class ExtensionInfoSettings
    {
        public ExtensionInfoSettings(string name, string configuratorTypeName, WebCapabilityCollection webCapabilities)
        {
            Name = name;
            ConfiguratorTypeName = configuratorTypeName;
            WebCapabilities = webCapabilities;
        }

        public string Name { get; private set; }

        public string ConfiguratorTypeName { get; private set; }

        public WebCapabilityCollection WebCapabilities { get; private set; }
    }
}
