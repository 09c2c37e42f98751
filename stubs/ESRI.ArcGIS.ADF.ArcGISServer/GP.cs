// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the geoprocessing, mobile and globe services.
// The geoprocessing proxies answer from the service's data through GPService.
using System;
using System.Xml.Serialization;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class GPParameterInfo
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string DataType { get; set; }
        public string Category { get; set; }
        public esriGPParameterDirection Direction { get; set; }
        public esriGPParameterType ParamType { get; set; }
        public string[] ChoiceList { get; set; }
        public GPValue Value { get; set; }
    }

    [Serializable]
    public class GPResult
    {
        public GPValue[] Values { get; set; }
        public JobMessage[] Messages { get; set; }
    }

    [Serializable]
    public class GPResultOptions
    {
        public bool DensifyFeatures { get; set; }
        public bool DensifyFeaturesSpecified { get; set; }
        public string Format { get; set; }
        public SpatialReference SpatialReference { get; set; }
        public esriGDSTransportType TransportType { get; set; }
        public bool TransportTypeSpecified { get; set; }
    }

    [Serializable]
    public class GPServerProxy : IDisposable
    {
        private readonly GPService service;

        /// <summary>
        /// A proxy that answers from the service of a stand-in's server context (GPService).
        /// </summary>
        protected GPServerProxy(SiteServerContext context)
        {
            service = new GPService(context);
        }

        public static GPServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            return new GPServerProxy(SiteServerContext.Open(server, service, "GPServer", identity, userInfo));
        }

        public GPToolInfo[] GetTaskInfos()
        {
            return service.TaskInfos;
        }

        public string GetResultMapServerName()
        {
            return service.ResultMapServerName;
        }

        public esriExecutionType GetExecutionType()
        {
            return service.ExecutionType;
        }

        public GPResult Execute(string toolName, GPValue[] values, GPResultOptions options, PropertySet environment)
        {
            return service.Execute(toolName, values, options, environment);
        }

        public string SubmitJob(string toolName, GPValue[] values, GPResultOptions options, PropertySet environment)
        {
            return service.SubmitJob(toolName, values, options, environment);
        }

        public esriJobStatus GetJobStatus(string jobID)
        {
            return service.GetJobStatus(jobID);
        }

        public GPResult GetJobResult(string jobID, string[] parameterNames, GPResultOptions options)
        {
            return service.GetJobResult(jobID, parameterNames, options);
        }

        public GPValue[] GetJobInputValues(string jobID, string[] parameterNames)
        {
            return service.GetJobInputValues(jobID, parameterNames);
        }

        public JobMessage[] GetJobMessages(string jobID)
        {
            return service.GetJobMessages(jobID);
        }

        public void Dispose()
        {
        }
    }

    [Serializable]
    public class GPToolInfo
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public string Help { get; set; }
        public GPParameterInfo[] ParameterInfo { get; set; }
    }

    [Serializable]
    public class GlobeLayerInfo
    {
        public int LayerID { get; set; }
        public string Name { get; set; }
        public string LayerType { get; set; }
        public string Description { get; set; }
        public string DisplayField { get; set; }
        public string CopyrightText { get; set; }
        public Envelope Extent { get; set; }
        public Fields Fields { get; set; }
        public bool IsComposite { get; set; }
        public bool IsGroup { get; set; }
        public int Transparency { get; set; }
        public double MinDistance { get; set; }
        public double MaxDistance { get; set; }
        public esriGlobeDataType DataType { get; set; }
        public esriGlobeImageSamplingMode SamplingMode { get; set; }
        public int BaseID { get; set; }
        public esriGlobeLayerBaseOption BaseOption { get; set; }
        public esriExtrusionType ExtrusionType { get; set; }
        public string ExtrusionExpression { get; set; }
        public esri3DFaceCulling CullMode { get; set; }
    }

    [Serializable]
    public class GlobeServerProxy : ETagSupport, IDisposable
    {
        // The globe service's data: services/[folder/]name.GlobeServer/Layers.xml, the layers'
        // GlobeLayerInfos in order, each with its parent layer's id (-1: top) as attribute parentLayerID.
        [NonSerialized]
        private readonly ESRI.ArcGIS.ADF.Connection.AGS.SiteServerContext context;

        /// <summary>
        /// The objects that the REST app's layer file (f=lyr) asks of a globe service's context: the
        /// map service's, a group layer and globe service layers.
        /// </summary>
        static GlobeServerProxy()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(MapServerProxy).TypeHandle);
            ESRI.ArcGIS.ADF.Connection.AGS.SiteServerContext.ObjectFactories["esriCarto.GroupLayer.1"] = () => new ESRI.ArcGIS.Carto.GroupLayer();
            ESRI.ArcGIS.ADF.Connection.AGS.SiteServerContext.ObjectFactories["esriGlobeCore.GlobeServerLayer.1"] = () => new ESRI.ArcGIS.GlobeCore.GlobeServerLayer();
        }

        internal GlobeServerProxy(IServerContext serverContext)
        {
            context = SiteData.Context(serverContext);
        }

        public static GlobeServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            return new GlobeServerProxy(ESRI.ArcGIS.ADF.Connection.AGS.SiteServerContext.Open(server, service, "GlobeServer", identity, userInfo));
        }

        /// <summary>
        /// The layers under that parent (-1: the top layers), in data order.
        /// </summary>
        public GlobeLayerInfo[] GetLayerInfos(int parentLayerID)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(GlobeLayerInfo));
            System.Collections.Generic.List<GlobeLayerInfo> layers = new System.Collections.Generic.List<GlobeLayerInfo>();
            foreach (System.Xml.Linq.XElement layer in System.Xml.Linq.XDocument.Load(System.IO.Path.Combine(context.DataPath, "Layers.xml")).Root.Elements())
                if ((int)layer.Attribute("parentLayerID") == parentLayerID)
                    layers.Add((GlobeLayerInfo)serializer.Deserialize(layer.CreateReader()));
            return Answer(layers.ToArray());
        }

        public void Dispose()
        {
        }
    }

    [Serializable]
    public class MobileLayerInfo
    {
        public int LayerID { get; set; }
        public string Name { get; set; }
        public string LayerType { get; set; }
        public string DataType { get; set; }
        public string Description { get; set; }
        public string DisplayField { get; set; }
        public bool IsFeatureLayer { get; set; }
        public esriGeometryType GeometryType { get; set; }
        public string FeatureDatasetName { get; set; }
        public string FeatureClassName { get; set; }
        public double MinScale { get; set; }
        public double MaxScale { get; set; }
        public Envelope Extent { get; set; }
        public Fields Fields { get; set; }
    }

    [Serializable]
    public class MobileMapInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public SpatialReference SpatialReference { get; set; }
        public Envelope Extent { get; set; }
        public Envelope FullExtent { get; set; }
        public esriUnits Units { get; set; }
        public MobileLayerInfo[] MobileLayerInfos { get; set; }
    }

    [Serializable]
    public partial class MobileServerProxy : IDisposable
    {
        public static MobileServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }

    public enum esriExecutionType
    {
        esriExecutionTypeAsynchronous,
        esriExecutionTypeSynchronous,
    }

    /// <summary>
    /// Only four statuses are declared in this stub, and their order gives them other numbers than
    /// the library's esriJobStatus. The library's enum also has states such as new, waiting, timed
    /// out and cancelled.
    /// </summary>
    public enum esriJobStatus
    {
        esriJobExecuting,
        esriJobSubmitted,
        esriJobSucceeded,
        esriJobFailed,
    }

    public delegate void ETagCallBackType(string etag);

    [Serializable]
    public class GPServerDcomProxy : GPServerProxy
    {
        /// <summary>
        /// The releaseContext argument is ignored in this stub. In the library's DCOM proxy it
        /// decides whether disposing the proxy also releases the server context.
        /// </summary>
        public GPServerDcomProxy(IServerContext serverContext, bool releaseContext)
            : base(SiteData.Context(serverContext))
        {
        }
    }

    [Serializable]
    public class GlobeServerDcomProxy : GlobeServerProxy
    {
        /// <summary>
        /// As in GPServerDcomProxy, releaseContext is ignored here. The library uses it to decide
        /// whether the server context is released when the proxy is disposed.
        /// </summary>
        public GlobeServerDcomProxy(IServerContext serverContext, bool releaseContext)
            : base(serverContext)
        {
        }
    }

    public interface IETagSupport
    {
        void SetETagCallBack(ETagCallBackType callBack);
        void SetETagToMatch(string etag);
    }

    [Serializable]
    public class MobileServerDcomProxy : MobileServerProxy
    {
        public MobileServerDcomProxy(IServerContext serverContext)
        {
            Open(serverContext);
        }
    }

    public enum esriGPParameterDirection
    {
        esriGPParameterDirectionInput,
        esriGPParameterDirectionOutput,
    }

    /// <summary>
    /// This stub lacks the library's derived parameter type and has only required and optional.
    /// </summary>
    public enum esriGPParameterType
    {
        esriGPParameterTypeRequired,
        esriGPParameterTypeOptional,
    }

    /// <summary>
    /// Only the informative type is declared in this stub. The library's enum also has warning and
    /// error message types.
    /// </summary>
    public enum esriJobMessageType
    {
        esriJobMessageTypeInformative,
    }

    [Serializable]
    public class GPBoolean : GPValue
    {
        public bool Value { get; set; }
    }

    [Serializable]
    public class GPDataFile : GPValue
    {
        public GDSData Data { get; set; }
        public string DataType { get; set; }
    }

    [Serializable]
    public class GPDate : GPValue
    {
        public DateTime Value { get; set; }
    }

    [Serializable]
    public class GPDouble : GPValue
    {
        public double Value { get; set; }
    }

    [Serializable]
    public class GPLinearUnit : GPValue
    {
        public esriUnits Units { get; set; }
        public double Value { get; set; }
    }

    [Serializable]
    public class GPLong : GPValue
    {
        public int Value { get; set; }
    }

    [Serializable]
    public class GPRasterData : GPValue
    {
        public GDSData Data { get; set; }
        public string Format { get; set; }
    }

    [Serializable]
    public class GPString : GPValue
    {
        public string Value { get; set; }
    }

    [Serializable]
    [XmlInclude(typeof(GPBoolean)), XmlInclude(typeof(GPDataFile)), XmlInclude(typeof(GPDate)), XmlInclude(typeof(GPDouble)), XmlInclude(typeof(GPLinearUnit)), XmlInclude(typeof(GPLong))]
    [XmlInclude(typeof(GPRasterData)), XmlInclude(typeof(GPString)), XmlInclude(typeof(GPFeatureRecordSetLayer)), XmlInclude(typeof(GPMultiValue)), XmlInclude(typeof(GPRasterDataLayer)), XmlInclude(typeof(GPRecordSet))]
    public abstract class GPValue
    {
    }

    [Serializable]
    public class GPFeatureRecordSetLayer : GPValue
    {
        public RecordSet RecordSet { get; set; }
        public string OIDFieldName { get; set; }
        public string ShapeFieldName { get; set; }
        public bool ExceededTransferLimit { get; set; }
        public bool ExceededTransferLimitSpecified { get; set; }
        public LayerDrawingDescription LayerDrawingDescription { get; set; }
    }

    [Serializable]
    public class GPMultiValue : GPValue
    {
        public string MemberDataType { get; set; }
        public GPValue[] Values { get; set; }
    }

    [Serializable]
    public class GPRasterDataLayer : GPValue
    {
        public GDSData Data { get; set; }
        public string Format { get; set; }
    }

    [Serializable]
    public class GPRecordSet : GPValue
    {
        public RecordSet RecordSet { get; set; }
        public string OIDFieldName { get; set; }
        public bool ExceededTransferLimit { get; set; }
        public bool ExceededTransferLimitSpecified { get; set; }
    }

    [Serializable]
    public class JobMessage
    {
        public esriJobMessageType MessageType { get; set; }
        public string MessageDesc { get; set; }
    }

    [Serializable]
    public class GPMessages
    {
        public GPMessage[] GPMessages1 { get; set; }
    }

    [Serializable]
    public class GPMessage
    {
        public int MessageType { get; set; }
        public string MessageDesc { get; set; }
    }
}
