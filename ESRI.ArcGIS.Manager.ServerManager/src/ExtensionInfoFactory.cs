using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Represents a list of WebCapabilities supported by a given extension
    /// </summary>
    [Serializable()]
    public class WebCapabilityCollection : List<WebCapability>
    {
        /// <summary>
        /// Given a name of the web capability - finds it and returns it
        /// </summary>
        /// <param name="capabilityName">name of the capability</param>
        /// <returns>WebCapability object</returns>
        public WebCapability Find(string capabilityName)
        {
            // Lookup ignores case; the first match wins when duplicates differ only in case.
            foreach (WebCapability entry in this)
            {
                if (String.Compare(entry.Name, capabilityName, true) == 0)
                    return entry;
            }
            return null;
        }

        /// <summary>
        /// Clones the WebCapabilityCollection and returns it
        /// </summary>
        /// <returns>WebCapabilityCollection object</returns>
        public WebCapabilityCollection Clone()
        {
            WebCapabilityCollection coll = new WebCapabilityCollection();
            foreach (WebCapability entry in this)
            {
                // Each entry is copied, so toggling Enabled on the clone leaves the source
                // collection unchanged.
                WebCapability webCap = new WebCapability(entry.Name, entry.Enabled, entry.AllowChange);
                webCap.DisplayName = entry.DisplayName;
                coll.Add(webCap);
            }
            return coll;
        }
    }

    /// <summary>
    /// Factory class to create instance of ExtensionInfo
    /// </summary>
    abstract class ExtensionFactory
    {
        /// <summary>
        /// Creates an instance of ExtensionInfo implementation
        /// </summary>
        /// <param name="extensionTypeName">name of the extension - used to create the concrete implementation</param>
        /// <returns>IExtensionInfo object</returns>
        public static IExtensionInfo CreateNewExtensionInfo(string extensionTypeName)
        {
            IExtensionInfo extInfo = null;
            // Service type names appear here as well as extension names, so a service's own
            // capabilities are handled as an extension of that type; unmatched names get a generic
            // ExtensionInfo.
            switch (extensionTypeName)
            {
                case "WCSServer":
                    extInfo = new WCSExtensionInfo(extensionTypeName);
                    break;
                case "WFSServer":
                    extInfo = new WFSExtensionInfo(extensionTypeName);
                    break;
                case "WMSServer":
                    extInfo = new WMSExtensionInfo(extensionTypeName);
                    break;
                case "MobileServer":
                    extInfo = new MobileExtensionInfo(extensionTypeName);
                    break;
                case "KmlServer":
                    extInfo = new KMLExtensionInfo(extensionTypeName);
                    break;
                case "NAServer":
                    extInfo = new NAExtensionInfo(extensionTypeName);
                    break;

                case "MapServer":
                    extInfo = new MapServerExtensionInfo(extensionTypeName);
                    break;
                case "GeocodeServer":
                    extInfo = new GeocodeServerExtensionInfo(extensionTypeName);
                    break;
                case "GeoDataServer":
                    extInfo = new GeoDataServerExtensionInfo(extensionTypeName);
                    break;
                case "GPServer":
                    extInfo = new GPServerExtensionInfo(extensionTypeName);
                    break;
                case "GlobeServer":
                    extInfo = new GlobeServerExtensionInfo(extensionTypeName);
                    break;
                case "ImageServer":
                    extInfo = new ImageServerExtensionInfo(extensionTypeName);
                    break;
                case "GeometryServer":
                    extInfo = new GeometryServerExtensionInfo(extensionTypeName);
                    break;
                default:
                    extInfo = new ExtensionInfo(extensionTypeName);
                    break;
            }
            // New extensions always start disabled whatever the concrete type.
            extInfo.Enabled = false;
            return extInfo;
        }

        /// <summary>
        /// Clones the IExtensionInfo object and returns the cloned object
        /// </summary>
        /// <param name="exInfo">IExtensionInfo object that needs to be cloned</param>
        /// <returns>cloned IExtensionInfo object</returns>
        public static IExtensionInfo CloneExtensionInfo(IExtensionInfo exInfo)
        {
            // The clone is created from the same type name, so it gets the same concrete class.
            IExtensionInfo clonedInfo = CreateNewExtensionInfo(exInfo.TypeName);
            clonedInfo.ConfiguratorTypeName = exInfo.ConfiguratorTypeName;
            clonedInfo.Enabled = exInfo.Enabled;
            // Info and Properties are shared by reference with the source; only WebCapabilities is
            // deep copied, so edits to properties on the clone also show on the original.
            clonedInfo.Info = exInfo.Info;
            clonedInfo.Properties = exInfo.Properties;
            // Throws NullReferenceException if the source has no capability collection.
            clonedInfo.WebCapabilities = exInfo.WebCapabilities.Clone();
            clonedInfo.WebEnabled = exInfo.WebEnabled;
            clonedInfo.DisplayName = exInfo.DisplayName;
            return clonedInfo;
        }  
    }
}
