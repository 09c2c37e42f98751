// Stand-in for the GIS server's COM interfaces (ESRI.ArcGIS.Server).
using System;

namespace ESRI.ArcGIS.Server
{
    public interface IServerContext
    {
    }

    public interface IServerObjectManager2
    {
    }

    public interface IEnumServerObjectExtensionType
    {
    }

    public interface IPermissionsManager
    {
    }

    public interface IServerObjectAdmin
    {
    }

    public interface IServerObjectAdmin2
    {
    }

    public interface IServerObjectAdmin4
    {
    }

    public interface IServerObjectAdmin7
    {
    }

    public interface IServerObjectConfiguration
    {
    }

    public interface IServerObjectConfiguration3
    {
    }

    public interface IServerObjectConfigurationInfo
    {
    }

    public interface IServerObjectConfigurationInfo2
    {
    }

    public interface IServerObjectExtensionType3
    {
    }

    public interface IEnumServerDirectory
    {
    }

    public interface IEnumServerObjectConfigurationInfo
    {
    }

    public interface IServerDirectory2
    {
    }

    public enum esriConfigurationStatus
    {
        esriCSStarted,
        esriCSStartedWithErrors,
    }
}
