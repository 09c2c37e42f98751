// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of all the services,
// and the converter of their envelopes to the server's geometry objects.
using System;
using System.Xml.Serialization;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class ClassBreakInfo
    {
        public double ClassMaximumValue { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public Symbol Symbol { get; set; }
    }

    [Serializable]
    public class ClassBreaksRenderer : FeatureRenderer
    {
        public string Field { get; set; }
        public double MinimumValue { get; set; }
        public Symbol BackgroundSymbol { get; set; }
        public ClassBreakInfo[] ClassBreakInfos { get; set; }
    }

    [Serializable]
    public class CodedValueDomain : Domain
    {
        public CodedValue[] CodedValues { get; set; }
    }

    [Serializable]
    [XmlInclude(typeof(RgbColor))]
    public abstract class Color
    {
    }

    [Serializable]
    [XmlInclude(typeof(CodedValueDomain))]
    [XmlInclude(typeof(RangeDomain))]
    public abstract class Domain
    {
        public string DomainName { get; set; }
        public esriFieldType FieldType { get; set; }
    }

    [Serializable]
    public class FeatureLayerDrawingDescription : LayerDrawingDescription
    {
        public int SourceLayerID { get; set; }
        public FeatureRenderer FeatureRenderer { get; set; }
        public int Transparency { get; set; }
        public bool TransparencySpecified { get; set; }
        public LabelingDescription LabelingDescription { get; set; }
    }

    [Serializable]
    [XmlInclude(typeof(SimpleRenderer))]
    [XmlInclude(typeof(UniqueValueRenderer))]
    [XmlInclude(typeof(ClassBreaksRenderer))]
    public abstract class FeatureRenderer
    {
    }

    [Serializable]
    public class Field
    {
        public string Name { get; set; }
        public string AliasName { get; set; }
        public esriFieldType Type { get; set; }
        public int Length { get; set; }
        public bool Required { get; set; }
        public bool Editable { get; set; }
        public bool IsNullable { get; set; }
        public object DefaultValue { get; set; }
        public Domain Domain { get; set; }
        public GeometryDef GeometryDef { get; set; }
    }

    [Serializable]
    public class Fields
    {
        public Field[] FieldArray { get; set; }
    }

    [Serializable]
    public class GDSData
    {
        public esriGDSTransportType TransportType { get; set; }
        public string URL { get; set; }
        public byte[] EmbeddedData { get; set; }
    }

    [Serializable]
    public abstract class LabelPlacementDescription
    {
    }

    [Serializable]
    public class LabelingDescription
    {
        public LabelClassDescription[] LabelClassDescriptions { get; set; }
    }

    [Serializable]
    public class PictureFillSymbol : Symbol
    {
        public byte[] Picture { get; set; }
        public string PictureUri { get; set; }
        public Color Color { get; set; }
        public Symbol Outline { get; set; }
        public double Width { get; set; }
        public bool WidthSpecified { get; set; }
        public double Height { get; set; }
        public bool HeightSpecified { get; set; }
        public double Angle { get; set; }
        public bool AngleSpecified { get; set; }
        public double XOffset { get; set; }
        public bool XOffsetSpecified { get; set; }
        public double YOffset { get; set; }
        public bool YOffsetSpecified { get; set; }
        public double XScale { get; set; }
        public double YScale { get; set; }
    }

    [Serializable]
    public class PictureMarkerSymbol : Symbol
    {
        public byte[] Picture { get; set; }
        public string PictureUri { get; set; }
        public Color Color { get; set; }
        public double Width { get; set; }
        public bool WidthSpecified { get; set; }
        public double Size { get; set; }
        public double Angle { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }
    }

    [Serializable]
    public class RangeDomain : Domain
    {
        public object MinValue { get; set; }
        public object MaxValue { get; set; }
    }

    [Serializable]
    public class RecordSet
    {
        public Fields Fields { get; set; }
        public Record[] Records { get; set; }
    }

    [Serializable]
    public class SimpleFillSymbol : Symbol
    {
        public esriSimpleFillStyle Style { get; set; }
        public Color Color { get; set; }
        public Symbol Outline { get; set; }
    }

    [Serializable]
    public class SimpleLineSymbol : Symbol
    {
        public esriSimpleLineStyle Style { get; set; }
        public Color Color { get; set; }
        public double Width { get; set; }
    }

    [Serializable]
    public class SimpleMarkerSymbol : Symbol
    {
        public esriSimpleMarkerStyle Style { get; set; }
        public Color Color { get; set; }
        public double Size { get; set; }
        public double Angle { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }
        public Color OutlineColor { get; set; }
        public double OutlineSize { get; set; }
    }

    [Serializable]
    public class SimpleRenderer : FeatureRenderer
    {
        public Symbol Symbol { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
    }

    [Serializable]
    public class SimpleTextSymbol : Symbol
    {
        public Color Color { get; set; }
        public Color BackgroundColor { get; set; }
        public Color OutlineColor { get; set; }
        public esriSimpleTextVerticalAlignment VerticalAlignment { get; set; }
        public esriSimpleTextHorizontalAlignment HorizontalAlignment { get; set; }
        public bool HorizontalAlignmentSpecified { get; set; }
        public bool RightToLeft { get; set; }
        public double Angle { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }
        public string FontFamilyName { get; set; }
        public double Size { get; set; }
        public bool SizeSpecified { get; set; }
        public esriFontStyle FontStyle { get; set; }
        public bool FontStyleSpecified { get; set; }
        public esriFontWeight FontWeight { get; set; }
        public bool FontWeightSpecified { get; set; }
        public esriFontDecoration FontDecoration { get; set; }
        public bool FontDecorationSpecified { get; set; }
    }

    [Serializable]
    public class SubtypeInfo
    {
        public int SubtypeCode { get; set; }
        public string SubtypeName { get; set; }
        public FieldDomainInfo[] FieldDomainInfos { get; set; }
    }

    /// <summary>
    /// SimpleMarkerSymbol and SimpleTextSymbol are not listed as XmlInclude types in this stub.
    /// XmlSerializer therefore cannot write or read them through a Symbol-typed member, unlike the
    /// SDK class, which declares its symbol subclasses.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SimpleLineSymbol))]
    [XmlInclude(typeof(SimpleFillSymbol))]
    [XmlInclude(typeof(PictureMarkerSymbol))]
    [XmlInclude(typeof(PictureFillSymbol))]
    public abstract class Symbol
    {
    }

    [Serializable]
    public class TimeExtent : TimeValue
    {
        public bool Empty { get; set; }
        public DateTime StartTime { get; set; }
        public bool StartTimeSpecified { get; set; }
        public DateTime EndTime { get; set; }
        public bool EndTimeSpecified { get; set; }
    }

    [Serializable]
    [XmlInclude(typeof(TimeExtent))]
    [XmlInclude(typeof(TimeInstant))]
    public abstract class TimeValue
    {
        public TimeReference TimeReference { get; set; }
    }

    [Serializable]
    public class UniqueValueInfo
    {
        public string Value { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public Symbol Symbol { get; set; }
    }

    [Serializable]
    public class UniqueValueRenderer : FeatureRenderer
    {
        public string Field1 { get; set; }
        public string Field2 { get; set; }
        public string Field3 { get; set; }
        public string FieldDelimiter { get; set; }
        public Symbol DefaultSymbol { get; set; }
        public string DefaultLabel { get; set; }
        public UniqueValueInfo[] UniqueValueInfos { get; set; }
    }

    /// <summary>
    /// The members here are in alphabetical order and esriFieldTypeBlob is absent, so their numeric
    /// values differ from the SDK enum, where esriFieldTypeSmallInteger is 0 and esriFieldTypeDate
    /// is 5. Only the member names line up, so integer casts of field types do not carry over.
    /// </summary>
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
        public static Catalog Create(string server, Identity identity, string userInfo, object options)
        {
            throw new NotImplementedException();
        }
    }

    [Serializable]
    public class CodedValue
    {
        public string Name { get; set; }
        public object Code { get; set; }
    }

    [Serializable]
    public class FieldDomainInfo
    {
        public string FieldName { get; set; }
        public bool IsInherited { get; set; }
        public Domain Domain { get; set; }
    }

    [Serializable]
    public class GeometryDef
    {
        public esriGeometryType GeometryType { get; set; }
        public SpatialReference SpatialReference { get; set; }
        public bool HasM { get; set; }
        public bool HasZ { get; set; }
    }

    [Serializable]
    public class LabelClassDescription
    {
        public LabelPlacementDescription LabelPlacementDescription { get; set; }
        public string LabelExpression { get; set; }
        public bool UseCodedValue { get; set; }
        public bool UseCodedValueSpecified { get; set; }
        public Symbol Symbol { get; set; }
        public double MinimumScale { get; set; }
        public bool MinimumScaleSpecified { get; set; }
        public double MaximumScale { get; set; }
        public bool MaximumScaleSpecified { get; set; }
    }

    [Serializable]
    public class LineLabelPlacementDescription : LabelPlacementDescription
    {
        public esriServerLineLabelPlacementType Type { get; set; }
    }

    [Serializable]
    public class PointLabelPlacementDescription : LabelPlacementDescription
    {
        public esriServerPointLabelPlacementType Type { get; set; }
    }

    [Serializable]
    public class PolygonLabelPlacementDescription : LabelPlacementDescription
    {
        public esriServerPolygonLabelPlacementType Type { get; set; }
    }

    [Serializable]
    public class RelatedRecordGroup
    {
        public int SourceRowID { get; set; }
        public Record[] Records { get; set; }
    }

    [Serializable]
    public class RgbColor : Color
    {
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        public byte AlphaValue { get; set; }
    }

    [Serializable]
    public class TimeInstant : TimeValue
    {
        public DateTime Time { get; set; }
    }

    public enum esri3DFaceCulling
    {
        esri3DFaceCullingNone,
    }

    public enum esriExtrusionType
    {
        esriExtrusionNone,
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
        esriGlobeDataElevation,
    }

    public enum esriGlobeImageSamplingMode
    {
        esriGlobeImageSamplingNearest,
    }

    public enum esriGlobeLayerBaseOption
    {
        esriGlobeLayerBaseNone,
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
        esriSFSSolid,
    }

    public enum esriSimpleLineStyle
    {
        esriSLSSolid,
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

    public enum esriGDSTransportType
    {
        esriGDSTransportEmbedded,
        esriGDSTransportTypeEmbedded = esriGDSTransportEmbedded,
        esriGDSTransportHTTP,
        esriGDSTransportSOAP,
        esriGDSTransportBinary,
        esriGDSTransportObjectRef,
    }

    /// <summary>
    /// Between the value objects and the server's geometry objects: an envelope (EnvelopeN) becomes
    /// one that projects through GeometryEngine to a spatial reference of the context's spatial
    /// reference environment (esriGeometry.SpatialReferenceEnvironment), and back.
    /// </summary>
    public static class Converter
    {
        static Converter()
        {
            ESRI.ArcGIS.ADF.Connection.AGS.SiteServerContext.ObjectFactories["esriGeometry.SpatialReferenceEnvironment"] = () => new SpatialReferenceEnvironment();
        }

        /// <summary>
        /// Both conversions handle only envelopes in this stub. A value object must be an EnvelopeN
        /// and a COM object a ComEnvelope, or the cast throws. The server context and the requested
        /// value-object type are ignored. The SDK's Converter converts any value-object type
        /// through the server context.
        /// </summary>
        public static object ValueObjectToComObject(object valueObject, IServerContext serverContext)
        {
            return new ComEnvelope { Value = (EnvelopeN)valueObject };
        }

        public static object ComObjectToValueObject(object comObject, IServerContext serverContext, Type valueObjectType)
        {
            return ((ComEnvelope)comObject).Value;
        }

        private class ComEnvelope : ESRI.ArcGIS.Geometry.IEnvelope
        {
            public EnvelopeN Value;

            public double XMin => Value.XMin;

            public double XMax => Value.XMax;

            public double YMin => Value.YMin;

            public double YMax => Value.YMax;

            /// <summary>
            /// UpperLeft and Expand throw NotSupportedException in this stub, unlike an ArcObjects
            /// envelope, which gives its upper-left corner point and grows in place.
            /// </summary>
            public ESRI.ArcGIS.Geometry.IPoint UpperLeft => throw new NotSupportedException("A converted envelope has no corner points.");

            public void Expand(double dx, double dy, bool asRatio) => throw new NotSupportedException("A converted envelope is not expanded.");

            public void Project(ESRI.ArcGIS.Geometry.ISpatialReference newReferenceSystem)
            {
                Value = (EnvelopeN)GeometryEngine.Project(Value, Value.SpatialReference, ((ComSpatialReference)newReferenceSystem).Value);
            }
        }

        /// <summary>Geographic coordinate systems by their factory code (esriSRGeoCSType).</summary>
        private class SpatialReferenceEnvironment : ESRI.ArcGIS.Geometry.ISpatialReferenceFactory
        {
            public ESRI.ArcGIS.Geometry.ISpatialReference CreateGeographicCoordinateSystem(int gcsType)
            {
                return new ComSpatialReference { Value = GeometryEngine.FromWkid(gcsType) };
            }
        }

        private class ComSpatialReference : ESRI.ArcGIS.Geometry.ISpatialReference
        {
            public SpatialReference Value;

            public string Name => GeometryEngine.CoordinateSystemOf(Value).Name;

            /// <summary>
            /// GetDomain throws NotSupportedException in this stub, whereas an ArcObjects spatial
            /// reference returns the bounds of its XY domain.
            /// </summary>
            public void GetDomain(out double xMin, out double xMax, out double yMin, out double yMax) => throw new NotSupportedException("A created spatial reference has no domain.");
        }
    }

    [Serializable]
    [XmlInclude(typeof(PointN))]
    [XmlInclude(typeof(MultipointN))]
    [XmlInclude(typeof(PolylineN))]
    [XmlInclude(typeof(PolygonN))]
    [XmlInclude(typeof(EnvelopeN))]
    public class Record
    {
        public object[] Values { get; set; }
    }
}
