// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the geoprocessing, mobile and globe services.
using System;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class GPParameterInfo
    {
    }

    [Serializable]
    public class GPResult
    {
    }

    [Serializable]
    public class GPResultOptions
    {
    }

    [Serializable]
    public class GPServerProxy
    {
    }

    [Serializable]
    public class GPToolInfo
    {
    }

    [Serializable]
    public class GlobeLayerInfo
    {
    }

    [Serializable]
    public class GlobeServerProxy
    {
    }

    [Serializable]
    public class MobileLayerInfo
    {
    }

    [Serializable]
    public class MobileMapInfo
    {
    }

    [Serializable]
    public class MobileServerProxy
    {
    }

    public enum esriExecutionType
    {
        esriExecutionTypeAsynchronous,
        esriExecutionTypeSynchronous,
    }

    public enum esriJobStatus
    {
        GetName,
        esriJobExecuting,
        esriJobSubmitted,
        esriJobSucceeded,
    }

    [Serializable]
    public class ETagCallBackType
    {
    }

    [Serializable]
    public class GPServerDcomProxy
    {
    }

    [Serializable]
    public class GlobeServerDcomProxy
    {
    }

    public interface IETagSupport
    {
    }

    [Serializable]
    public class MobileServerDcomProxy
    {
    }

    public enum esriGPParameterDirection
    {
        esriGPParameterDirectionInput,
    }

    public enum esriGPParameterType
    {
        esriGPParameterTypeRequired,
    }

    public enum esriJobMessageType
    {
        GetName,
    }

    [Serializable]
    public class GPBoolean
    {
    }

    [Serializable]
    public class GPDataFile
    {
    }

    [Serializable]
    public class GPDate
    {
    }

    [Serializable]
    public class GPDouble
    {
    }

    [Serializable]
    public class GPLinearUnit
    {
    }

    [Serializable]
    public class GPLong
    {
    }

    [Serializable]
    public class GPRasterData
    {
    }

    [Serializable]
    public class GPString
    {
    }

    [Serializable]
    public class GPValue
    {
    }

    [Serializable]
    public class GPFeatureRecordSetLayer
    {
    }

    [Serializable]
    public class GPMultiValue
    {
    }

    [Serializable]
    public class GPRasterDataLayer
    {
    }

    [Serializable]
    public class GPRecordSet
    {
    }

    [Serializable]
    public class JobMessage
    {
    }

    [Serializable]
    public class GPMessages
    {
    }

    [Serializable]
    public class GPMessage
    {
    }
}
