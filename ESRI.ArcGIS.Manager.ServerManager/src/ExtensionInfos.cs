/*
 * Defines nine subclasses of ExtensionInfo, one for each extension or service type. Each one only
 * passes its type name to the base, which uses it as both TypeName and the starting DisplayName.
 * None of them overrides CanEnableWebAccess or any other member, so they all behave exactly like
 * the base class.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// SerializableAttribute is not inherited, so each subclass carries it itself for its instances
    /// to serialize the way ExtensionInfo does.
    /// </summary>
    [Serializable]
    public class WMSExtensionInfo : ExtensionInfo
    {
        public WMSExtensionInfo(string typename)
            : base(typename)
        {
        }
    }

    [Serializable]
    public class MobileExtensionInfo : ExtensionInfo
    {
        public MobileExtensionInfo(string typename)
            : base(typename)
        {
        }
    }

    [Serializable]
    public class KMLExtensionInfo : ExtensionInfo
    {
        public KMLExtensionInfo(string typename)
            : base(typename)
        {
        }
    }

    [Serializable]
    public class NAExtensionInfo : ExtensionInfo
    {
        public NAExtensionInfo(string typename)
            : base(typename)
        {
        }
    }

    [Serializable]
    public class GeocodeServerExtensionInfo : ExtensionInfo
    {
        public GeocodeServerExtensionInfo(string typename)
            : base(typename)
        {
        }
    }

    [Serializable]
    public class GeoDataServerExtensionInfo : ExtensionInfo
    {
        public GeoDataServerExtensionInfo(string typename)
            : base(typename)
        {
        }
    }

    [Serializable]
    public class GPServerExtensionInfo : ExtensionInfo
    {
        public GPServerExtensionInfo(string typename)
            : base(typename)
        {
        }
    }

    [Serializable]
    public class ImageServerExtensionInfo : ExtensionInfo
    {
        public ImageServerExtensionInfo(string typename)
            : base(typename)
        {
        }
    }

    [Serializable]
    public class GeometryServerExtensionInfo : ExtensionInfo
    {
        public GeometryServerExtensionInfo(string typename)
            : base(typename)
        {
        }
    }
}
