/*
 * Contract for listing service types with their extensions, creating extension info by name, and
 * loading and saving an extension's configuration panel for a named service and endpoint.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The service types with their extensions, and the configuration panels of the extensions.
    /// </summary>
    public interface IExtensionManager
    {
        List<IServerObjectType> GetServerObjectTypes();

        IExtensionInfo CreateNewExtensionInfo(string extensionName);

        ExtensionPropertiesMessage GetExtensionPropertyPanelHTML(IExtensionInfo exInfo, bool isEnabled, string serviceEndPoint, string serviceName, string serviceTypeName);

        /// <summary>
        /// The returned collection holds extension properties, and infoProps carries the info
        /// properties separately.
        /// </summary>
        NameValueCollection SaveExtensionPropertyPanel(IExtensionInfo exInfo, bool isEnabled, NameValueCollection request, out NameValueCollection infoProps, string serviceEndPoint, string serviceName, string serviceTypeName);
    }
}
