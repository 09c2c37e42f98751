// Stand-in for the GIS server's COM interfaces (ESRI.ArcGIS.Server).
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Server
{
    public partial interface IServerContext
    {
        IServerObject ServerObject { get; }

        object CreateObject(string progID);

        void ReleaseContext();
    }

    public partial interface IServerObjectManager
    {
        IServerContext CreateServerContext(string name, string typeName);

        IServerObjectConfigurationInfo GetConfigurationInfo(string name, string typeName);
    }

    public partial interface IServerObjectManager2 : IServerObjectManager
    {
        IReadOnlyDictionary<string, IPropertySet> FolderInfo { get; }

        IEnumServerObjectConfigurationInfo GetConfigurationInfosEx(string folderName);

        IEnumBSTR GetFolders(string folderName);
    }

    public partial interface IEnumServerObjectExtensionType
    {
        IServerObjectExtensionType3 Next();
    }

    public partial interface IPermissionsManager
    {
        bool CheckPermission(string principals, string resource, string operation);

        bool CheckForDescendentsWithDifferentPermissions(string principals, string resource, string operation);
    }

    public partial interface IServerObjectAdmin
    {
        IServerObjectConfiguration GetConfiguration(string name, string typeName);

        IServerObjectConfigurationStatus GetConfigurationStatus(string name, string typeName);

        IEnumServerDirectory GetServerDirectories();
    }

    public partial interface IServerObjectAdmin2 : IServerObjectAdmin
    {
        IEnumServerObjectExtensionType GetExtensionTypes(string serverObjectTypeName);
    }

    public partial interface IServerObjectAdmin4
    {
        bool IsSecurityEnabled { get; set; }
    }

    public partial interface IServerObjectAdmin7
    {
        bool IsAdminUser(string userName);
    }

    public partial interface IServerObjectConfiguration
    {
        IPropertySet Properties { get; }
    }

    public partial interface IServerObjectConfiguration3
    {
        bool get_ExtensionEnabled(string extensionTypeName);
    }

    public partial interface IServerObjectConfigurationStatus
    {
        esriConfigurationStatus Status { get; }
    }

    public partial interface IServerObjectConfigurationInfo
    {
        string Name { get; }

        string TypeName { get; }

        string Description { get; }

        bool IsPooled { get; }
    }

    public partial interface IServerObjectConfigurationInfo2 : IServerObjectConfigurationInfo
    {
        IPropertySet Info { get; }

        IEnumBSTR Extensions { get; }

        IPropertySet get_ExtensionInfo(string extensionTypeName);
    }

    public partial interface IServerObjectExtensionType3
    {
        string Name { get; }

        IPropertySet Info { get; }
    }

    public partial interface IEnumServerDirectory
    {
        IServerDirectory2 Next();
    }

    public partial interface IEnumServerObjectConfigurationInfo
    {
        IServerObjectConfigurationInfo Next();

        void Reset();
    }

    public partial interface IServerDirectory2
    {
        string Path { get; }

        esriServerDirectoryType Type { get; }
    }

    public enum esriConfigurationStatus
    {
        esriCSStarted,
        esriCSStartedWithErrors,
        esriCSStopped,
        esriCSPaused,
    }

    public enum esriServerDirectoryType
    {
        esriSDTOutput,
        esriSDTCache, esriSDTJobs, esriSDTIndex, esriSDTInput, esriSDTUser,
    }
}
