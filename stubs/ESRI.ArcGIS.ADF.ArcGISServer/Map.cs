// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the map service.
using System;
using System.Xml.Serialization;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class AttachmentFilter
    {
    }

    [Serializable]
    public class CacheStorageInfo
    {
        public esriMapCacheStorageFormat StorageFormat { get; set; }
        public int PacketSize { get; set; }
    }

    [Serializable]
    public class EnvelopeN : Envelope
    {
        public double XMin { get; set; }
        public double YMin { get; set; }
        public double XMax { get; set; }
        public double YMax { get; set; }
        /// <summary>
        /// The Z and M flags are declared here without the values they qualify. The SDK's EnvelopeN
        /// also carries ZMin, ZMax, MMin and MMax, so a Z or M range cannot be held by this stub,
        /// and setting a flag marks nothing.
        /// </summary>
        public bool ZMinSpecified { get; set; }
        public bool ZMaxSpecified { get; set; }
        public bool MMinSpecified { get; set; }
        public bool MMaxSpecified { get; set; }
        public SpatialReference SpatialReference { get; set; }
    }

    [Serializable]
    public class ImageDescription
    {
        public ImageType ImageType { get; set; }
        public ImageDisplay ImageDisplay { get; set; }
    }

    [Serializable]
    public class ImageDisplay
    {
        public int ImageHeight { get; set; }
        public int ImageWidth { get; set; }
        public double ImageDPI { get; set; }
    }

    [Serializable]
    public class LODInfo
    {
        public int LevelID { get; set; }
        public double Resolution { get; set; }
        public double Scale { get; set; }
    }

    [Serializable]
    public class LayerDescription : MapTableDescription
    {
        public int LayerID { get; set; }
        public string SourceID { get; set; }
        public bool Visible { get; set; }
        public string DefinitionExpression { get; set; }
        public LayerResultOptions LayerResultOptions { get; set; }
        public bool UseTime { get; set; }
        public bool UseTimeSpecified { get; set; }
        public bool TimeDataCumulative { get; set; }
        public bool TimeDataCumulativeSpecified { get; set; }
        public double TimeOffset { get; set; }
        public bool TimeOffsetSpecified { get; set; }
        public esriTimeUnits TimeOffsetUnits { get; set; }
        public bool TimeOffsetUnitsSpecified { get; set; }
    }

    [Serializable]
    public class MapDescription
    {
        public MapArea MapArea { get; set; }
        public SpatialReference SpatialReference { get; set; }
        public LayerDescription[] LayerDescriptions { get; set; }
        public Color TransparentColor { get; set; }
        public TimeValue TimeValue { get; set; }
    }

    [Serializable]
    public class MapImage
    {
        public byte[] ImageData { get; set; }
        public string ImageURL { get; set; }
        public int ImageHeight { get; set; }
        public int ImageWidth { get; set; }
        public double ImageDPI { get; set; }
        public string ImageType { get; set; }
        public Envelope Extent { get; set; }
        public double MapScale { get; set; }
    }

    [Serializable]
    public class MapLayerInfo : MapTableInfo
    {
        public int LayerID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LayerType { get; set; }
        public int ParentLayerID { get; set; }
        public int[] SubLayerIDs { get; set; }
        public bool IsFeatureLayer { get; set; }
        public string DisplayField { get; set; }
        public string CopyrightText { get; set; }
        public double MinScale { get; set; }
        public double MaxScale { get; set; }
        public Envelope Extent { get; set; }
        public Fields Fields { get; set; }
        public string[] FieldAliases { get; set; }
        public RelateInfo[] RelateInfos { get; set; }
        public bool HasLayerDrawingDescription { get; set; }
        public bool HasAttachments { get; set; }
        public bool HasAttachmentsSpecified { get; set; }
        public bool HasSubtype { get; set; }
        public bool HasSubtypeSpecified { get; set; }
        public esriServerHTMLPopupType HTMLPopupType { get; set; }
        public bool HTMLPopupTypeSpecified { get; set; }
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
    public class MapServerFindResult
    {
        public int LayerID { get; set; }
        public int FeatureID { get; set; }
        public string FieldName { get; set; }
        public string Value { get; set; }
        public PropertySet Properties { get; set; }
        public Geometry Shape { get; set; }
    }

    [Serializable]
    public class MapServerIdentifyResult
    {
        public int LayerID { get; set; }
        public string Name { get; set; }
        public PropertySet Properties { get; set; }
        public Geometry Shape { get; set; }
    }

    [Serializable]
    public class MapServerInfo
    {
        public string Description { get; set; }
        public string CopyrightText { get; set; }
        public MapDescription DefaultMapDescription { get; set; }
        public MapLayerInfo[] MapLayerInfos { get; set; }
        public StandaloneTableInfo[] StandaloneTableInfos { get; set; }
        public StandaloneTableDescription[] StandaloneTableDescriptions { get; set; }
        public EnvelopeN Extent { get; set; }
        public EnvelopeN FullExtent { get; set; }
        public SpatialReference SpatialReference { get; set; }
        public esriUnits Units { get; set; }
        public Color BackgroundColor { get; set; }
        public TimeExtent FullTimeExtent { get; set; }
    }

    [Serializable]
    public class MapServerLegendInfo
    {
        public int LayerID { get; set; }
        public string Name { get; set; }
        public MapServerLegendGroup[] LegendGroups { get; set; }
    }

    [Serializable]
    public partial class MapServerProxy
    {
    }

    [Serializable]
    [XmlInclude(typeof(LayerDescription))]
    [XmlInclude(typeof(StandaloneTableDescription))]
    public abstract class MapTableDescription
    {
    }

    [Serializable]
    [XmlInclude(typeof(MapLayerInfo))]
    [XmlInclude(typeof(StandaloneTableInfo))]
    public abstract class MapTableInfo
    {
    }

    [Serializable]
    public class MapTableSubtypeInfo
    {
        public int TableID { get; set; }
        public string SubtypeFieldName { get; set; }
        public SubtypeInfo[] SubtypeInfos { get; set; }
    }

    [Serializable]
    public class QueryFilter
    {
        public string WhereClause { get; set; }
        public string SubFields { get; set; }
        public FIDSet FIDSet { get; set; }
        public string SpatialReferenceFieldName { get; set; }
        public SpatialReference OutputSpatialReference { get; set; }
    }

    [Serializable]
    public class QueryResult
    {
        public object Object { get; set; }
        public byte[] MimeData { get; set; }
    }

    [Serializable]
    public class RelateInfo
    {
        public int RelationshipID { get; set; }
        public string Name { get; set; }
        public int RelatedTableID { get; set; }
    }

    [Serializable]
    public class RelatedRecordSet
    {
        public Fields RelatedRecordFields { get; set; }
        public RelatedRecordGroup[] RelatedRecordGroups { get; set; }
    }

    [Serializable]
    public class StandaloneTableDescription : MapTableDescription
    {
        public int ID { get; set; }
        public string DefinitionExpression { get; set; }
        public bool UseTime { get; set; }
        public bool UseTimeSpecified { get; set; }
        public bool TimeDataCumulative { get; set; }
        public bool TimeDataCumulativeSpecified { get; set; }
        public double TimeOffset { get; set; }
        public bool TimeOffsetSpecified { get; set; }
        public esriTimeUnits TimeOffsetUnits { get; set; }
        public bool TimeOffsetUnitsSpecified { get; set; }
    }

    [Serializable]
    public class StandaloneTableInfo : MapTableInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string DisplayField { get; set; }
        public Fields Fields { get; set; }
        public RelateInfo[] RelateInfos { get; set; }
        public bool HasAttachments { get; set; }
        public bool HasAttachmentsSpecified { get; set; }
        public bool HasSubtype { get; set; }
        public bool HasSubtypeSpecified { get; set; }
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
    public class TileCacheInfo
    {
        public SpatialReference SpatialReference { get; set; }
        public Point TileOrigin { get; set; }
        public int TileCols { get; set; }
        public int TileRows { get; set; }
        public int DPI { get; set; }
        public LODInfo[] LODInfos { get; set; }
    }

    [Serializable]
    public partial class TileImageInfo
    {
        public string CacheTileFormat { get; set; }
        public int CompressionQuality { get; set; }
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
        esriServerHTMLPopupTypeNone,
        esriServerHTMLPopupTypeAsHTMLText,
        esriServerHTMLPopupTypeAsURL,
    }

    public enum esriSpatialRelEnum
    {
        esriSpatialRelIntersects,
        esriSpatialRelContains,
        esriSpatialRelCrosses,
        esriSpatialRelEnvelopeIntersects,
        esriSpatialRelIndexIntersects,
        esriSpatialRelOverlaps,
        esriSpatialRelRelation,
        esriSpatialRelTouches,
        esriSpatialRelWithin,
    }

    [Serializable]
    public class CacheDescriptionInfo
    {
        public esriCachedMapServiceType ServiceType { get; set; }
        public TileCacheInfo TileCacheInfo { get; set; }
        public TileImageInfo TileImageInfo { get; set; }
        public CacheControlInfo CacheControlInfo { get; set; }
    }

    [Serializable]
    public class GeometryResultOptions
    {
        public bool DensifyGeometries { get; set; }
        public bool GeneralizeGeometries { get; set; }
        public double MaximumAllowableOffset { get; set; }
    }

    [Serializable]
    public class LayerResultOptions
    {
        public bool IncludeGeometry { get; set; }
        public bool ReturnFieldNamesInResults { get; set; }
        public GeometryResultOptions GeometryResultOptions { get; set; }
    }

    [Serializable]
    public partial class MapServerDcomProxy : MapServerProxy
    {
    }

    [Serializable]
    public class MapServerLegendClass
    {
        public string Label { get; set; }
        public ImageResult SymbolImage { get; set; }
    }

    [Serializable]
    public class MapServerLegendGroup
    {
        public MapServerLegendClass[] LegendClasses { get; set; }
    }

    [Serializable]
    public class MapServerLegendPatch
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public double ImageDPI { get; set; }
    }

    [Serializable]
    public class QueryResultOptions
    {
        public esriQueryResultFormat Format { get; set; }
    }

    [Serializable]
    public class RelateDescription
    {
        public int RelationshipID { get; set; }
        public string RelatedTableFields { get; set; }
        public string RelatedTableDefinitionExpression { get; set; }
        public esriRelateResultFormat ResultFormat { get; set; }
        public SpatialReference OutputSpatialReference { get; set; }
        public bool IncludeGeometry { get; set; }
        public GeometryResultOptions GeometryResultOptions { get; set; }
        public TimeReference OutputTimeReference { get; set; }
    }

    /// <summary>
    /// Only the day unit is declared here, while the SDK's esriTimeUnits lists many units, such as
    /// seconds, hours and years. Days is therefore the only time-offset or time-interval unit a
    /// layer or table can carry in this stub.
    /// </summary>
    public enum esriTimeUnits
    {
        esriTimeUnitsDays,
    }

    public enum esriQueryResultFormat
    {
        esriQueryResultAMFAsMime,
        esriQueryResultJSONAsMime,
        esriQueryResultJsonAsMime = esriQueryResultJSONAsMime,
        esriQueryResultJSONAsURL,
        esriQueryResultKMLAsMime,
    }

    /// <summary>
    /// Only spatial search order is declared here. The SDK's esriSearchOrder also has an attribute
    /// order, which this stub cannot express.
    /// </summary>
    public enum esriSearchOrder
    {
        esriSearchOrderSpatial,
    }

    [Serializable]
    public class MapArea
    {
        public EnvelopeN Extent { get; set; }
    }

    [Serializable]
    public class CacheControlInfo
    {
        public bool ClientCachingAllowed { get; set; }
    }

    public enum esriCachedMapServiceType
    {
        SingleFusedMapCache,
    }

    // The values are those of the server's own storage format (exploded 0, compact 1), which the
    // Manager's caching tab takes from a map service's storage info as a number.
    public enum esriMapCacheStorageFormat
    {
        esriMapCacheStorageFormatExploded,
        esriMapCacheStorageModeCompact,
    }

    /// <summary>
    /// Only the visible-layers option is declared here. The SDK's esriFindOption also offers a
    /// search across all layers, which cannot be requested through this stub.
    /// </summary>
    public enum esriFindOption
    {
        esriFindVisibleLayers,
    }
}
