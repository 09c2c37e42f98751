using System.Collections.Specialized;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Helpers for the extension configurators.
    /// </summary>
    internal static class ExtensionHelper
    {
        /// <summary>
        /// Sets a property; a null value is stored as empty, and typed input is trimmed when asked.
        /// </summary>
        public static void SetExtensionProperty(NameValueCollection properties, string name, string value, bool trim)
        {
            value = value ?? string.Empty;
            properties[name] = trim ? value.Trim() : value;
        }
    }
}
