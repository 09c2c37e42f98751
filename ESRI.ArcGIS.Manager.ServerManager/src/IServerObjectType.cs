/*
 * Describes a server object type by identifier, names, isolation level, extensions, extra info and
 * the file extensions it publishes. A separate provider interface maps type names to file
 * extensions in both directions and lists every publishable extension.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface IServerObjectType
    {
        string CLSID
        {
            get;
        }

        string Description
        {
            get;
        }

        string Name
        {
            get;
        }

        string DisplayName
        {
            get;
        }

        ServerIsolationLevelEnum IsolationLevel
        {
            get;
        }

        ExtensionInfoCollection Extensions
        {
            get;
        }

        List<string> FileExtensions
        {
            get;
        }

        string FileExtensionProvider
        {
            get;
        }

        NameValueCollection Info
        {
            get;
        }
    }

    /// <summary>
    /// Looks up file extensions for a type name and the type for an extension;
    /// GetServerObjectTypeForFileExtension is the reverse of GetFileExtensionsForServerObjectType.
    /// </summary>
    public interface IServerObjectTypeFileExtensionsProvider
    {
        List<string> GetFileExtensionsForServerObjectType(string typeName);
        string GetServerObjectTypeForFileExtension(string fileExtension);

        List<string> GetPublishableFileExtensions();
        /// <summary>
        /// Gives the whole mapping at once, keyed by type name with each type's extensions as the
        /// value.
        /// </summary>
        Dictionary<string, List<string>> GetServerObjectTypeFileExtensionMapping();
    }
}
