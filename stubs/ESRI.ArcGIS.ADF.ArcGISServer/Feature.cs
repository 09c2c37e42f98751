// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the feature and geodata services.
using System;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class AttachmentData
    {
    }

    [Serializable]
    public class AttachmentInfo
    {
    }

    [Serializable]
    public class DataObject
    {
    }

    [Serializable]
    public class DataObjectGroups
    {
    }

    [Serializable]
    public class DataObjectTable
    {
    }

    [Serializable]
    public class DataObjectType
    {
    }

    [Serializable]
    public class DataObjects
    {
    }

    [Serializable]
    public class EditResult
    {
    }

    [Serializable]
    public class FeatureServerProxy
    {
    }

    [Serializable]
    public class GPReplica
    {
    }

    [Serializable]
    public class GPVersionInfo
    {
    }

    [Serializable]
    public class GeoDataServerProxy
    {
    }

    [Serializable]
    public class GraphicFeatureLayer
    {
    }

    [Serializable]
    public class LayerDrawingDescription
    {
    }

    [Serializable]
    public class PropertyInfo
    {
    }

    [Serializable]
    public class TableEditResult
    {
    }

    [Serializable]
    public class TemplateInfo
    {
    }

    [Serializable]
    public class TimeReference
    {
    }

    public enum esriWorkspaceType
    {
        esriRemoteDatabaseWorkspace,
    }

    [Serializable]
    public class DataObjectGroup
    {
    }

    [Serializable]
    public class DomainInfo
    {
    }

    [Serializable]
    public class FeatureServerDcomProxy
    {
    }

    [Serializable]
    public class GPReplicaDescription
    {
    }

    [Serializable]
    public class GeoDataServerDcomProxy
    {
    }

    [Serializable]
    public class GraphicFeature
    {
    }

    [Serializable]
    public class ServerSymbolOutputOptions
    {
    }

    [Serializable]
    public class ServiceData
    {
    }

    [Serializable]
    public class ServiceDataOptions
    {
    }

    [Serializable]
    public class SpatialFilter
    {
    }

    [Serializable]
    public class TableEdit
    {
    }

    [Serializable]
    public class TimeQueryFilter
    {
    }

    public enum esriFeatureEditTool
    {
    }

    public enum esriReplicaAccessType
    {
    }

    public enum esriReplicaModelType
    {
    }

    public enum esriReplicaReconcilePolicyType
    {
    }

    public enum esriReplicaRole
    {
    }

    public enum esriReplicaState
    {
    }

    public enum esriVersionAccess
    {
        GetName,
    }

    public enum esriTransportType
    {
        esriTransportTypeEmbedded,
        esriTransportTypeUrl,
    }
}
