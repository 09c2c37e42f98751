// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the feature and geodata services.
using System;
using System.Xml.Serialization;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class AttachmentData
    {
        public AttachmentInfo AttachmentInfo { get; set; }
        public byte[] Data { get; set; }
        public string URL { get; set; }
    }

    [Serializable]
    public class AttachmentInfo
    {
        public int AttachmentID { get; set; }
        public int ParentID { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public int Size { get; set; }
    }

    [Serializable]
    public class DataObject
    {
        public PropertySet Properties { get; set; }
    }

    [Serializable]
    public class DataObjectGroups
    {
        public DataObjectGroup[] DataObjectGroupArray { get; set; }
    }

    [Serializable]
    public class DataObjectTable
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string DisplayPropName { get; set; }
        public string Description { get; set; }
        public string CopyrightText { get; set; }
        public RelateInfo[] Relations { get; set; }
        public string OIDPropName { get; set; }
        public string GlobalIDPropName { get; set; }
        public string TypeIDPropName { get; set; }
        public PropertyInfo[] PropertyInfos { get; set; }
        public DataObjectType[] Types { get; set; }
        public TemplateInfo[] Templates { get; set; }
        public bool HasAttachments { get; set; }
        public bool HasAttachmentsSpecified { get; set; }
        public esriServerHTMLPopupType HTMLPopupType { get; set; }
        public bool SupportsTime { get; set; }
        public bool SupportsTimeSpecified { get; set; }
        public string StartTimeFieldName { get; set; }
        public string EndTimeFieldName { get; set; }
        public string TrackIDFieldName { get; set; }
        public TimeExtent FullTimeExtent { get; set; }
        public TimeReference TimeReference { get; set; }
        public double TimeInterval { get; set; }
        public esriTimeUnits TimeIntervalUnits { get; set; }
        public bool TimeIntervalUnitsSpecified { get; set; }
    }

    [Serializable]
    [XmlInclude(typeof(DomainInfo))]
    public class DataObjectType
    {
        public object TypeID { get; set; }
        public string Name { get; set; }
        public PropertySet PropDomains { get; set; }
        public TemplateInfo[] Templates { get; set; }
    }

    [Serializable]
    public class DataObjects
    {
        public DataObject[] DataObjectArray { get; set; }
        public SpatialReference SpatialReference { get; set; }
        public TimeReference TimeReference { get; set; }
    }

    [Serializable]
    public class EditResult
    {
        public int OID { get; set; }
        public string GlobalID { get; set; }
        public bool Succeeded { get; set; }
        public int Code { get; set; }
        public string Description { get; set; }
    }

    [Serializable]
    public class GPReplica
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string ReplicaVersion { get; set; }
        public string CreationDate { get; set; }
        public string GUID { get; set; }
        public esriReplicaRole Role { get; set; }
        public esriReplicaAccessType AccessType { get; set; }
        public int MyGenerationNumber { get; set; }
        public int SibGenerationNumber { get; set; }
        public int SibMyGenerationNumber { get; set; }
        public esriReplicaState ReplicaState { get; set; }
        public string SibConnectionString { get; set; }
        public GPReplicaDescription GPReplicaDescription { get; set; }
        public esriReplicaReconcilePolicyType ReconcilePolicy { get; set; }
    }

    [Serializable]
    public class GPVersionInfo
    {
        public string VersionName { get; set; }
        public string Description { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        public esriVersionAccess Access { get; set; }
        public string ParentName { get; set; }
        public string[] ChildrenNames { get; set; }
        public string[] AncestorNames { get; set; }
    }

    [Serializable]
    public class GeoDataServerProxy : ETagSupport, IDisposable
    {
        // The geodata service's data: services/[folder/]name.GeoDataServer/ with WorkspaceType.xml,
        // DefaultWorkingVersion.xml, Versions.xml and Replicas.xml (laid out for one over a map document, MapDocumentData).
        [NonSerialized]
        private readonly ESRI.ArcGIS.ADF.Connection.AGS.SiteServerContext context;

        internal GeoDataServerProxy(IServerContext serverContext)
        {
            context = SiteData.Context(serverContext);
            // The constructor also lays out the geodata service's files from its map document,
            // where the ArcGIS SDK's proxy only connects to the service.
            MapDocumentData.LayOutGeodatabase(context);
        }

        public static GeoDataServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            return new GeoDataServerProxy(ESRI.ArcGIS.ADF.Connection.AGS.SiteServerContext.Open(server, service, "GeoDataServer", identity, userInfo));
        }

        /// <summary>
        /// This getter and the three after it read their answer from the service's XML file on
        /// every call, instead of sending a SOAP request to the server as the SDK's proxy does.
        /// </summary>
        public esriWorkspaceType GetWrappedWorkspaceType()
        {
            return Answer(SiteData.Read<esriWorkspaceType>(context, "WorkspaceType.xml"));
        }

        public string GetDefaultWorkingVersion()
        {
            return Answer(SiteData.Read<string>(context, "DefaultWorkingVersion.xml"));
        }

        public GPVersionInfo[] GetVersions()
        {
            return Answer(SiteData.Read<GPVersionInfo[]>(context, "Versions.xml"));
        }

        public GPReplica[] GetReplicas()
        {
            return Answer(SiteData.Read<GPReplica[]>(context, "Replicas.xml"));
        }

        public void Dispose()
        {
        }
    }

    [Serializable]
    public class GraphicFeatureLayer : DataObjectTable
    {
        public esriGeometryType GeometryType { get; set; }
        public string GeometryFieldName { get; set; }
        public double MinScale { get; set; }
        public double MaxScale { get; set; }
        public Envelope SpatialExtent { get; set; }
        public SpatialReference SpatialReference { get; set; }
        public FeatureLayerDrawingDescription LayerDrawingDescription { get; set; }
    }

    [Serializable]
    [XmlInclude(typeof(FeatureLayerDrawingDescription))]
    public abstract class LayerDrawingDescription
    {
    }

    [Serializable]
    public class PropertyInfo
    {
        public string Name { get; set; }
        public string AliasName { get; set; }
        public esriFieldType Type { get; set; }
        public int Length { get; set; }
        public bool Editable { get; set; }
        public Domain Domain { get; set; }
    }

    [Serializable]
    public class TableEditResult
    {
        public EditResult[] AddResults { get; set; }
        public EditResult[] UpdateResults { get; set; }
        public EditResult[] DeleteResults { get; set; }
    }

    [Serializable]
    public class TemplateInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        // The code names no tool, so the enum has no members and the data file can't hold one.
        [XmlIgnore]
        public esriFeatureEditTool DefaultTool { get; set; }
        public DataObject Prototype { get; set; }
    }

    [Serializable]
    public class TimeReference
    {
        public string TimeZoneNameID { get; set; }
        public bool RespectsDaylightSavingTime { get; set; }
    }

    public enum esriWorkspaceType
    {
        /// <summary>
        /// This enum has only the remote-database member, while the SDK's also has file-system and
        /// local-database workspaces, so WorkspaceType.xml can't hold those here.
        /// </summary>
        esriRemoteDatabaseWorkspace,
    }

    [Serializable]
    public class DataObjectGroup
    {
        public int GroupID { get; set; }
        public DataObject[] DataObjectArray { get; set; }
    }

    [Serializable]
    public class DomainInfo
    {
        public Domain Domain { get; set; }
        public bool Inherited { get; set; }
        public bool InheritedSpecified { get; set; }
    }

    [Serializable]
    public partial class FeatureServerDcomProxy : FeatureServerProxy
    {
    }

    [Serializable]
    public class GPReplicaDescription
    {
        public esriReplicaModelType ModelType { get; set; }
        public bool SingleGeneration { get; set; }
        public esriSpatialRelEnum SpatialRelation { get; set; }
        public Geometry QueryGeometry { get; set; }
        public bool TransferRelatedObjects { get; set; }
    }

    [Serializable]
    public class GeoDataServerDcomProxy : GeoDataServerProxy
    {
        /// <summary>
        /// In this stub releaseContext is ignored and Dispose is empty, so the proxy never releases
        /// the server context, unlike the SDK's DCOM proxy, which releases it on disposal when
        /// releaseContext is true.
        /// </summary>
        public GeoDataServerDcomProxy(IServerContext serverContext, bool releaseContext)
            : base(serverContext)
        {
        }
    }

    [Serializable]
    public class GraphicFeature : DataObject
    {
        public Geometry Geometry { get; set; }
    }

    [Serializable]
    public class ServerSymbolOutputOptions
    {
        public esriServerPictureOutputType PictureOutputType { get; set; }
        public bool PictureOutputTypeSpecified { get; set; }
    }

    [Serializable]
    public class ServiceData
    {
        public object Object { get; set; }
        public byte[] EmbeddedData { get; set; }
    }

    [Serializable]
    public class ServiceDataOptions
    {
        public string Format { get; set; }
        public esriTransportType TransportType { get; set; }
        public bool TransportTypeSpecified { get; set; }
    }

    [Serializable]
    public class SpatialFilter : QueryFilter
    {
        public Geometry FilterGeometry { get; set; }
        public esriSpatialRelEnum SpatialRel { get; set; }
        public string SpatialRelDescription { get; set; }
        public esriSearchOrder SearchOrder { get; set; }
        public string GeometryFieldName { get; set; }
    }

    [Serializable]
    public class TableEdit
    {
        public int LayerOrTableID { get; set; }
        public DataObjects Adds { get; set; }
        public DataObjects Updates { get; set; }
        public int[] Deletes { get; set; }
    }

    [Serializable]
    public class TimeQueryFilter : SpatialFilter
    {
        public TimeReference OutputTimeReference { get; set; }
        public TimeValue TimeValue { get; set; }
    }

    public enum esriFeatureEditTool
    {
    }

    /// <summary>
    /// The replica enums here have one member each, while the SDK's have several (none, simple and
    /// full access; none, parent and child roles), so stored replicas can only carry these values.
    /// </summary>
    public enum esriReplicaAccessType
    {
        esriReplicaAccessFull,
    }

    public enum esriReplicaModelType
    {
        esriModelTypeFullGeodatabase,
    }

    public enum esriReplicaReconcilePolicyType
    {
        esriReplicaResolveConflictsNone,
    }

    public enum esriReplicaRole
    {
        esriReplicaRoleParent,
    }

    public enum esriReplicaState
    {
        esriReplicaStateReady,
    }

    public enum esriVersionAccess
    {
        esriVersionAccessPublic,
        esriVersionAccessProtected,
        esriVersionAccessPrivate,
    }

    public enum esriTransportType
    {
        esriTransportTypeEmbedded,
        esriTransportTypeUrl,
    }

    public enum esriServerPictureOutputType
    {
        esriServerPictureImageURL,
        esriServerPictureReference,
    }
}
