// Stand-in for the GIS server's COM interfaces (ESRI.ArcGIS.Server).
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Server
{
    public interface IServerContext
    {
        object ServerObject { get; }

        object CreateObject(string progID);

        void ReleaseContext();
    }

    public interface IServerObjectManager
    {
        IServerContext CreateServerContext(string name, string typeName);

        IServerObjectConfigurationInfo GetConfigurationInfo(string name, string typeName);
    }

    public interface IServerObjectManager2 : IServerObjectManager
    {
        IReadOnlyDictionary<string, IPropertySet> FolderInfo { get; }

        IEnumServerObjectConfigurationInfo GetConfigurationInfosEx(string folderName);

        IEnumBSTR GetFolders(string folderName);
    }

    public interface IEnumServerObjectExtensionType
    {
        IServerObjectExtensionType3 Next();
    }

    public interface IPermissionsManager
    {
        bool CheckPermission(string principals, string resource, string operation);

        bool CheckForDescendentsWithDifferentPermissions(string principals, string resource, string operation);
    }

    public interface IServerObjectAdmin
    {
        IServerObjectConfiguration GetConfiguration(string name, string typeName);

        IServerObjectConfigurationStatus GetConfigurationStatus(string name, string typeName);

        IEnumServerDirectory GetServerDirectories();
    }

    public interface IServerObjectAdmin2 : IServerObjectAdmin
    {
        IEnumServerObjectExtensionType GetExtensionTypes(string serverObjectTypeName);
    }

    public interface IServerObjectAdmin4
    {
        bool IsSecurityEnabled { get; }
    }

    public interface IServerObjectAdmin7
    {
        bool IsAdminUser(string userName);
    }

    public interface IServerObjectConfiguration
    {
        IPropertySet Properties { get; }
    }

    public interface IServerObjectConfiguration3
    {
        bool get_ExtensionEnabled(string extensionTypeName);
    }

    public interface IServerObjectConfigurationStatus
    {
        esriConfigurationStatus Status { get; }
    }

    public interface IServerObjectConfigurationInfo
    {
        string Name { get; }

        string TypeName { get; }

        string Description { get; }

        bool IsPooled { get; }
    }

    public interface IServerObjectConfigurationInfo2 : IServerObjectConfigurationInfo
    {
        IPropertySet Info { get; }

        IEnumBSTR Extensions { get; }

        IPropertySet get_ExtensionInfo(string extensionTypeName);
    }

    public interface IServerObjectExtensionType3
    {
        string Name { get; }

        IPropertySet Info { get; }
    }

    public interface IEnumServerDirectory
    {
        IServerDirectory2 Next();
    }

    public interface IEnumServerObjectConfigurationInfo
    {
        IServerObjectConfigurationInfo Next();

        void Reset();
    }

    public interface IServerDirectory2
    {
        string Path { get; }

        esriServerDirectoryType Type { get; }
    }

    public enum esriConfigurationStatus
    {
        esriCSStarted,
        esriCSStartedWithErrors,
    }

    public enum esriServerDirectoryType
    {
        esriSDTOutput,
    }
}
