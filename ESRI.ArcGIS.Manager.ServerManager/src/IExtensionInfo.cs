using System.Collections.Generic;
using System.Collections.Specialized;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// An extension of a service (or the service type itself, listed first): whether it is enabled
    /// and on the web, its web capabilities, its properties and info, and the class that draws its
    /// configuration panel.
    /// </summary>
    public interface IExtensionInfo
    {
        string TypeName { get; }

        string DisplayName { get; set; }

        bool Enabled { get; set; }

        bool WebEnabled { get; set; }

        /// <summary>
        /// False for extensions that are never offered on the web by themselves.
        /// </summary>
        bool CanEnableWebAccess { get; }

        NameValueCollection Properties { get; set; }

        NameValueCollection Info { get; set; }

        WebCapabilityCollection WebCapabilities { get; set; }

        /// <summary>
        /// The assembly-qualified name of the IServerObjectExtensionConfigurator for the panel;
        /// empty for the default panel.
        /// </summary>
        string ConfiguratorTypeName { get; set; }

        /// <summary>
        /// The enabled web capabilities as a comma-separated list.
        /// </summary>
        string WebCapabilitesToString();

        void SetPublishDefault();

        void ApplyCustomSettings(ExtensionInfoSettings settings);

        void GetFromJSONStringDictionary(Dictionary<string, object> dict);

        string GetAsJSONString();
    }
}
