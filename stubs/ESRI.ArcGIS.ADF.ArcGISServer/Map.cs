// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the map service.
using System;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class AttachmentFilter
    {
    }

    [Serializable]
    public class CacheStorageInfo
    {
    }

    [Serializable]
    public class EnvelopeN
    {
    }

    [Serializable]
    public class ImageDescription
    {
    }

    [Serializable]
    public class ImageDisplay
    {
    }

    [Serializable]
    public class LODInfo
    {
    }

    [Serializable]
    public class LayerDescription
    {
    }

    [Serializable]
    public class MapDescription
    {
    }

    [Serializable]
    public class MapImage
    {
    }

    [Serializable]
    public class MapLayerInfo
    {
    }

    [Serializable]
    public class MapServerFindResult
    {
    }

    [Serializable]
    public class MapServerIdentifyResult
    {
    }

    [Serializable]
    public class MapServerInfo
    {
    }

    [Serializable]
    public class MapServerLegendInfo
    {
    }

    [Serializable]
    public class MapServerProxy
    {
    }

    [Serializable]
    public class MapTableDescription
    {
    }

    [Serializable]
    public class MapTableInfo
    {
    }

    [Serializable]
    public class MapTableSubtypeInfo
    {
    }

    [Serializable]
    public class QueryFilter
    {
    }

    [Serializable]
    public class QueryResult
    {
    }

    [Serializable]
    public class RelateInfo
    {
    }

    [Serializable]
    public class RelatedRecordSet
    {
    }

    [Serializable]
    public class StandaloneTableDescription
    {
    }

    [Serializable]
    public class StandaloneTableInfo
    {
    }

    [Serializable]
    public class TileCacheInfo
    {
    }

    [Serializable]
    public class TileImageInfo
    {
    }

    public enum esriIdentifyOption
    {
        esriIdentifyAll,
        esriIdentifyTop,
        esriIdentifyVisible,
    }

    public enum esriRelateResultFormat
    {
        esriRelateResultAMFAsMime,
        esriRelateResultJSONAsMime,
        esriRelateResultRelatedRecordSetObject,
    }

    public enum esriServerHTMLPopupType
    {
        esriServerHTMLPopupNone,
        esriServerHTMLPopupTypeAsHTMLText,
        esriServerHTMLPopupTypeAsURL,
        esriServerHTMLPopupTypeNone,
    }

    public enum esriSpatialRelEnum
    {
        esriSpatialRelContains,
        esriSpatialRelCrosses,
        esriSpatialRelEnvelopeIntersects,
        esriSpatialRelIndexIntersects,
        esriSpatialRelIntersects,
        esriSpatialRelOverlaps,
        esriSpatialRelRelation,
        esriSpatialRelTouches,
        esriSpatialRelWithin,
    }

    [Serializable]
    public class CacheDescriptionInfo
    {
    }

    [Serializable]
    public class GeometryResultOptions
    {
    }

    [Serializable]
    public class LayerResultOptions
    {
    }

    [Serializable]
    public class MapServerDcomProxy
    {
    }

    [Serializable]
    public class MapServerLegendClass
    {
    }

    [Serializable]
    public class MapServerLegendGroup
    {
    }

    [Serializable]
    public class MapServerLegendPatch
    {
    }

    [Serializable]
    public class QueryResultOptions
    {
    }

    [Serializable]
    public class RelateDescription
    {
    }

    public enum esriTimeUnits
    {
    }

    public enum esriQueryResultFormat
    {
        esriQueryResultAMFAsMime,
        esriQueryResultJSONAsMime,
        esriQueryResultJSONAsURL,
        esriQueryResultJsonAsMime,
        esriQueryResultKMLAsMime,
    }

    public enum esriSearchOrder
    {
        esriSearchOrderSpatial,
    }
}
