/*
 * Loads the Manager's XML configuration once and looks up service types and extensions by name,
 * ignoring case. It turns their attributes into settings objects. An unknown name yields null, and
 * a missing attribute gets a default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The Manager's configuration of service types and extensions, read once from the embedded
    /// resource ExtensionConfiguration.xml:
    ///   &lt;ServerObjectType name="MapServer" fileExtensions=".mxd,.msd" fileExtensionProvider="" /&gt;
    ///   &lt;Extension name="KmlServer" configurator="type, assembly"&gt;
    ///     &lt;WebCapability name="Vectors" enabled="true" allowChange="true" /&gt;
    ///   &lt;/Extension&gt;
    /// Only the registered service types are offered, unless the application settings say
    /// otherwise.
    /// </summary>
    internal static class ExtensionConfiguration
    {
        /// <summary>
        /// The field is set when the type is initialised. If the resource is missing or is not
        /// valid XML, that initialisation fails, and every later use of the class throws
        /// TypeInitializationException.
        /// </summary>
        private static readonly XElement _root = Load();

        private static XElement Load()
        {
            // The name must match the resource's full manifest name. The stream is disposed once
            // parsing is done, because the XElement keeps the parsed content.
            using (System.IO.Stream stream = typeof(ExtensionConfiguration).Assembly.GetManifestResourceStream("ESRI.ArcGIS.Manager.ServerManager.Resources.ExtensionConfiguration.xml"))
                return XElement.Load(stream);
        }

        private static XElement Find(string elementName, string name)
        {
            // Only direct children of the root are searched, and the first match wins when names
            // repeat. An element without a name attribute casts to null and matches only a null
            // name.
            return _root.Elements(elementName).FirstOrDefault(e => string.Compare((string)e.Attribute("name"), name, true) == 0);
        }

        public static bool IsServerObjectTypeRegistered(string typeName)
        {
            return Find("ServerObjectType", typeName) != null;
        }

        public static ServerObjectTypeSettings FindServerObjectTypeSettingsByTypeName(string typeName)
        {
            XElement type = Find("ServerObjectType", typeName);
            if (type == null)
                return null;
            // Entries are split on commas, with empty ones dropped and the rest trimmed, so ".mxd,
            // .msd," gives ".mxd" and ".msd". A missing attribute gives an empty list.
            List<string> extensions = ((string)type.Attribute("fileExtensions") ?? string.Empty)
                .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim()).ToList();
            return new ServerObjectTypeSettings((string)type.Attribute("name"), extensions, (string)type.Attribute("fileExtensionProvider") ?? string.Empty);
        }

        public static ExtensionInfoSettings FindExtensionSettingsByName(string name)
        {
            XElement extension = Find("Extension", name);
            if (extension == null)
                return null;
            WebCapabilityCollection capabilities = new WebCapabilityCollection();
            foreach (XElement c in extension.Elements("WebCapability"))
                capabilities.Add(new WebCapability((string)c.Attribute("name"), (bool?)c.Attribute("enabled") ?? true, (bool?)c.Attribute("allowChange") ?? true));
            // An empty configurator leaves an extension's own ConfiguratorTypeName unchanged when
            // ExtensionInfo.ApplyCustomSettings applies these settings.
            return new ExtensionInfoSettings((string)extension.Attribute("name"), (string)extension.Attribute("configurator") ?? string.Empty, capabilities);
        }
    }
}
