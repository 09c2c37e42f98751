using System.Collections.Generic;
using System.Collections.Specialized;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Draws the configuration panel of one extension in the service wizard and reads its inputs
    /// back into extension properties.
    /// </summary>
    public interface IServerObjectExtensionConfigurator
    {
        /// <summary>
        /// The panel's HTML for the extension's current properties.
        /// </summary>
        string LoadConfigurator(IServerContext serverContext, NameValueCollection ServerObjectProperties,
            NameValueCollection ExtensionProperties, NameValueCollection InfoProperties, bool isEnabled, string servicesEndPoint, string serviceName, string serviceTypeName);

        /// <summary>
        /// The ids of the panel's inputs, whose values the page posts back to SaveProperties.
        /// </summary>
        List<string> HtmlElementIds { get; }

        /// <summary>
        /// Client script the panel needs.
        /// </summary>
        string SupportingJavaScript { get; }

        void SaveProperties(IServerContext serverContext, NameValueCollection Request, bool isEnabled,
            out NameValueCollection ExtensionProperties, out NameValueCollection InfoProperties);
    }
}
