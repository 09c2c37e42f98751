// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the all services.
using System;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class ClassBreakInfo
    {
    }

    [Serializable]
    public class ClassBreaksRenderer
    {
    }

    [Serializable]
    public class CodedValueDomain
    {
    }

    [Serializable]
    public class Color
    {
    }

    [Serializable]
    public class Domain
    {
    }

    [Serializable]
    public class FeatureLayerDrawingDescription
    {
    }

    [Serializable]
    public class FeatureRenderer
    {
    }

    [Serializable]
    public class Field
    {
    }

    [Serializable]
    public class Fields
    {
    }

    [Serializable]
    public class GDSData
    {
    }

    [Serializable]
    public class LabelPlacementDescription
    {
    }

    [Serializable]
    public class LabelingDescription
    {
    }

    [Serializable]
    public class PictureFillSymbol
    {
    }

    [Serializable]
    public class PictureMarkerSymbol
    {
    }

    [Serializable]
    public class RangeDomain
    {
    }

    [Serializable]
    public class RecordSet
    {
    }

    [Serializable]
    public class SimpleFillSymbol
    {
    }

    [Serializable]
    public class SimpleLineSymbol
    {
    }

    [Serializable]
    public class SimpleMarkerSymbol
    {
    }

    [Serializable]
    public class SimpleRenderer
    {
    }

    [Serializable]
    public class SimpleTextSymbol
    {
    }

    [Serializable]
    public class SubtypeInfo
    {
    }

    [Serializable]
    public class Symbol
    {
    }

    [Serializable]
    public class TimeExtent
    {
    }

    [Serializable]
    public class TimeValue
    {
    }

    [Serializable]
    public class UniqueValueInfo
    {
    }

    [Serializable]
    public class UniqueValueRenderer
    {
    }

    public enum esriFieldType
    {
        esriFieldTypeDate,
        esriFieldTypeDouble,
        esriFieldTypeGUID,
        esriFieldTypeGeometry,
        esriFieldTypeGlobalID,
        esriFieldTypeInteger,
        esriFieldTypeOID,
        esriFieldTypeRaster,
        esriFieldTypeSingle,
        esriFieldTypeSmallInteger,
        esriFieldTypeString,
        esriFieldTypeXML,
    }

    [Serializable]
    public class Catalog
    {
    }

    [Serializable]
    public class CodedValue
    {
    }

    [Serializable]
    public class FieldDomainInfo
    {
    }

    [Serializable]
    public class GeometryDef
    {
    }

    [Serializable]
    public class LabelClassDescription
    {
    }

    [Serializable]
    public class LineLabelPlacementDescription
    {
    }

    [Serializable]
    public class PointLabelPlacementDescription
    {
    }

    [Serializable]
    public class PolygonLabelPlacementDescription
    {
    }

    [Serializable]
    public class RelatedRecordGroup
    {
    }

    [Serializable]
    public class RgbColor
    {
    }

    [Serializable]
    public class TimeInstant
    {
    }

    public enum esri3DFaceCulling
    {
    }

    public enum esriExtrusionType
    {
    }

    public enum esriFontDecoration
    {
    }

    public enum esriFontStyle
    {
    }

    public enum esriFontWeight
    {
    }

    public enum esriGlobeDataType
    {
    }

    public enum esriGlobeImageSamplingMode
    {
    }

    public enum esriGlobeLayerBaseOption
    {
    }

    public enum esriServerLineLabelPlacementType
    {
    }

    public enum esriServerPointLabelPlacementType
    {
    }

    public enum esriServerPolygonLabelPlacementType
    {
    }

    public enum esriSimpleFillStyle
    {
    }

    public enum esriSimpleLineStyle
    {
    }

    public enum esriSimpleMarkerStyle
    {
    }

    public enum esriSimpleTextHorizontalAlignment
    {
    }

    public enum esriSimpleTextVerticalAlignment
    {
    }

    [Serializable]
    public class Converter
    {
    }

    [Serializable]
    public class Record
    {
    }
}
