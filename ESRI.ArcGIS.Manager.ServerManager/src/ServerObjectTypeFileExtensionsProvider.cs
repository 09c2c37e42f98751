/*
 * Answers lookups between service type names and the file extensions they list, over one list of
 * types given at construction. Name and extension matches ignore case and take the first matching
 * type. A null extension list counts as none.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Which file extensions each service type publishes, from the service types' settings.
    /// </summary>
    internal class ServerObjectTypeFileExtensionsProvider : IServerObjectTypeFileExtensionsProvider
    {
        private readonly List<IServerObjectType> _types;

        public ServerObjectTypeFileExtensionsProvider(List<IServerObjectType> types)
        {
            _types = types;
        }

        public List<string> GetFileExtensionsForServerObjectType(string typeName)
        {
            IServerObjectType type = _types.FirstOrDefault(t => string.Compare(t.Name, typeName, true) == 0);
            // Returns a copy and never null: an unknown name or a null extension list gives an
            // empty list.
            return type == null || type.FileExtensions == null ? new List<string>() : new List<string>(type.FileExtensions);
        }

        /// <summary>
        /// The first type that publishes the extension (".mxd"); null for none.
        /// </summary>
        public string GetServerObjectTypeForFileExtension(string fileExtension)
        {
            IServerObjectType type = _types.FirstOrDefault(t => t.FileExtensions != null
                && t.FileExtensions.Any(e => string.Compare(e, fileExtension, true) == 0));
            return type == null ? null : type.Name;
        }

        public List<string> GetPublishableFileExtensions()
        {
            // Extensions listed by several types, in any case, appear once, so ".MXD" and ".mxd"
            // yield one entry.
            return _types.Where(t => t.FileExtensions != null).SelectMany(t => t.FileExtensions)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        public Dictionary<string, List<string>> GetServerObjectTypeFileExtensionMapping()
        {
            Dictionary<string, List<string>> mapping = new Dictionary<string, List<string>>();
            foreach (IServerObjectType type in _types)
                mapping[type.Name] = GetFileExtensionsForServerObjectType(type.Name);
            return mapping;
        }
    }
}
