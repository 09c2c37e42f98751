// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the geometry and geocode services, and the geometry value classes.
using System;
using System.Xml.Serialization;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class GeocodeServerProxy : IDisposable
    {
        public static GeocodeServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            throw new NotImplementedException();
        }

        public RecordSet FindAddressCandidates(PropertySet addressFields, PropertySet outFields)
        {
            throw new NotImplementedException();
        }

        public QueryResult FindAddressCandidates2(PropertySet addressFields, PropertySet outFields, string resultFields, QueryResultOptions queryResultFormat)
        {
            throw new NotImplementedException();
        }

        public PropertySet ReverseGeocode(Point location, bool flag, PropertySet options)
        {
            throw new NotImplementedException();
        }

        public QueryResult ReverseGeocode2(Point location, bool flag, PropertySet options, QueryResultOptions queryResultOptions)
        {
            throw new NotImplementedException();
        }

        public Fields GetAddressFields()
        {
            throw new NotImplementedException();
        }

        public Field GetSingleLineAddressField()
        {
            throw new NotImplementedException();
        }

        public Fields GetCandidateFields(object options)
        {
            throw new NotImplementedException();
        }

        public Fields GetIntersectionCandidateFields(object options)
        {
            throw new NotImplementedException();
        }

        public PropertySet GetLocatorProperties()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }

    [Serializable]
    [XmlInclude(typeof(PointN))]
    [XmlInclude(typeof(MultipointN))]
    [XmlInclude(typeof(PolylineN))]
    [XmlInclude(typeof(PolygonN))]
    [XmlInclude(typeof(EnvelopeN))]
    public abstract class Geometry
    {
    }

    [Serializable]
    public class GeometryServerProxy : IDisposable
    {
        public static GeometryServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            throw new NotImplementedException();
        }

        public Geometry[] AutoComplete(SpatialReference sr, Polygon[] polygons, Polyline[] polylines)
        {
            throw new NotImplementedException();
        }

        public Geometry[] Buffer(SpatialReference inSR, SpatialReference bufferSR, SpatialReference outSR, double[] distances, Unit unit, bool unionResults, Geometry[] geometries)
        {
            throw new NotImplementedException();
        }

        public Geometry ConvexHull(SpatialReference sr, Geometry[] geometries)
        {
            throw new NotImplementedException();
        }

        public Geometry[] Cut(SpatialReference sr, Geometry[] target, Polyline cutter, out int[] cutIndexResults)
        {
            throw new NotImplementedException();
        }

        public Geometry[] Densify(SpatialReference sr, Geometry[] geometries, double maxSegmentLength, bool flag, double value)
        {
            throw new NotImplementedException();
        }

        public Geometry[] DensifyGeodesic(SpatialReference sr, Geometry[] geometries, double maxSegmentLength, LinearUnit lengthUnit)
        {
            throw new NotImplementedException();
        }

        public Geometry[] Difference(SpatialReference sr, Geometry[] geometries, Geometry geometry)
        {
            throw new NotImplementedException();
        }

        public Unit FindUnitsByWKID(object option, int wkid)
        {
            throw new NotImplementedException();
        }

        public Geometry[] Generalize(SpatialReference sr, Geometry[] geometries, double maxDeviation, LinearUnit deviationUnit)
        {
            throw new NotImplementedException();
        }

        public double[] GetAreasAndLengths2(SpatialReference sr, Polygon[] polygons, LinearUnit lengthUnit, LinearUnit areaUnit, esriAreaUnits areaUnitEnum, out double[] lengths)
        {
            throw new NotImplementedException();
        }

        public double GetDistance(SpatialReference sr, Geometry geometry1, Geometry geometry2, LinearUnit distanceUnit)
        {
            throw new NotImplementedException();
        }

        public double GetDistanceGeodesic(SpatialReference sr, Geometry geometry1, Geometry geometry2, LinearUnit distanceUnit)
        {
            throw new NotImplementedException();
        }

        public Point[] GetLabelPoints(SpatialReference sr, Polygon[] polygons)
        {
            throw new NotImplementedException();
        }

        public double[] GetLengths2(SpatialReference sr, Polyline[] polylines, LinearUnit lengthUnit)
        {
            throw new NotImplementedException();
        }

        public double[] GetLengthsGeodesic(SpatialReference sr, Polyline[] polylines, LinearUnit lengthUnit)
        {
            throw new NotImplementedException();
        }

        public Geometry[] Intersect(SpatialReference sr, Geometry[] geometries, Geometry geometry)
        {
            throw new NotImplementedException();
        }

        public Geometry[] Offset(SpatialReference sr, Geometry[] geometries, double offsetDistance, LinearUnit offsetUnit, esriGeometryOffsetEnum offsetHow, double bevelRatio, bool simplifyResult)
        {
            throw new NotImplementedException();
        }

        public Geometry[] Project(SpatialReference inSR, SpatialReference outSR, bool flag, object option1, object option2, Geometry[] geometries)
        {
            throw new NotImplementedException();
        }

        public RelationResult[] Relation(SpatialReference sr, Geometry[] geometries1, Geometry[] geometries2, esriGeometryRelationEnum relation, string relationParam)
        {
            throw new NotImplementedException();
        }

        public Geometry Reshape(SpatialReference sr, Geometry target, Polyline reshaper)
        {
            throw new NotImplementedException();
        }

        public Geometry[] Simplify(SpatialReference sr, Geometry[] geometries)
        {
            throw new NotImplementedException();
        }

        public Polyline[] TrimExtend(SpatialReference sr, Polyline[] polylines, Polyline trimExtendTo, int extendHow)
        {
            throw new NotImplementedException();
        }

        public Geometry Union(SpatialReference sr, Geometry[] geometries)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }

    [Serializable]
    public class LinearUnit : Unit
    {
    }

    [Serializable]
    [XmlInclude(typeof(PolylineN))]
    public abstract class Polyline : Geometry
    {
    }

    [Serializable]
    public class PropertySet
    {
        public PropertySetProperty[] PropertyArray { get; set; }
    }

    [Serializable]
    public class PropertySetProperty
    {
        public string Key { get; set; }

        public object Value { get; set; }
    }

    [Serializable]
    public class RelationResult
    {
        public int leftIndex { get; set; }

        public int rightIndex { get; set; }
    }

    [Serializable]
    [XmlInclude(typeof(LinearUnit))]
    [XmlInclude(typeof(AngularUnit))]
    public abstract class Unit
    {
        public int WKID { get; set; }

        public bool WKIDSpecified { get; set; }
    }

    public enum esriGeometryOffsetEnum
    {
        esriGeometryOffsetBevelled,
        esriGeometryOffsetMitered,
        esriGeometryOffsetRounded,
    }

    public enum esriGeometryRelationEnum
    {
        esriGeometryRelationCross,
        esriGeometryRelationDisjoint,
        esriGeometryRelationIn,
        esriGeometryRelationInteriorIntersection,
        esriGeometryRelationIntersection,
        esriGeometryRelationLineCoincidence,
        esriGeometryRelationLineTouch,
        esriGeometryRelationOverlap,
        esriGeometryRelationPointTouch,
        esriGeometryRelationRelation,
        esriGeometryRelationTouch,
        esriGeometryRelationWithin,
    }

    public enum esriGeometryType
    {
        esriGeometryMultipoint,
        esriGeometryNull,
        esriGeometryPoint,
        esriGeometryPolygon,
        esriGeometryPolyline,
    }

    [Serializable]
    public class AngularUnit : Unit
    {
    }

    [Serializable]
    public class GeocodeServerDcomProxy : GeocodeServerProxy
    {
        public GeocodeServerDcomProxy(IServerContext serverContext, bool flag)
        {
        }
    }

    [Serializable]
    public class GeometryServerDcomProxy : GeometryServerProxy
    {
        public GeometryServerDcomProxy(IServerContext serverContext, bool flag)
        {
        }
    }

    [Serializable]
    public class MatchingETagException : Exception
    {
    }

    [Serializable]
    [XmlInclude(typeof(PointN))]
    public abstract class Point : Geometry
    {
    }

    [Serializable]
    public class PointN : Point
    {
        public double X { get; set; }

        public double Y { get; set; }

        public SpatialReference SpatialReference { get; set; }

        public bool ZSpecified { get; set; }

        public bool MSpecified { get; set; }

        public bool IDSpecified { get; set; }
    }

    [Serializable]
    public class PolygonN : Polygon
    {
        public Ring[] RingArray { get; set; }

        public SpatialReference SpatialReference { get; set; }

        public bool HasID { get; set; }

        public bool HasM { get; set; }

        public bool HasZ { get; set; }
    }

    [Serializable]
    public class PolylineN : Polyline
    {
        public Path[] PathArray { get; set; }

        public SpatialReference SpatialReference { get; set; }

        public bool HasID { get; set; }

        public bool HasM { get; set; }

        public bool HasZ { get; set; }
    }

    [Serializable]
    public class MultipointN : Geometry
    {
        public Point[] PointArray { get; set; }

        public SpatialReference SpatialReference { get; set; }

        public bool HasID { get; set; }

        public bool HasM { get; set; }

        public bool HasZ { get; set; }
    }

    [Serializable]
    [XmlInclude(typeof(PolygonN))]
    public abstract class Polygon : Geometry
    {
    }

    [Serializable]
    public class Ring
    {
        public Point[] PointArray { get; set; }
    }

    [Serializable]
    public class Path
    {
        public Point[] PointArray { get; set; }
    }

    [Serializable]
    [XmlInclude(typeof(EnvelopeN))]
    public abstract class Envelope : Geometry
    {
    }

    [Serializable]
    [XmlInclude(typeof(GeographicCoordinateSystem))]
    [XmlInclude(typeof(ProjectedCoordinateSystem))]
    [XmlInclude(typeof(UnknownCoordinateSystem))]
    public abstract class SpatialReference
    {
        public int WKID { get; set; }

        public bool WKIDSpecified { get; set; }

        public string WKT { get; set; }
    }

    [Serializable]
    public class GeographicCoordinateSystem : SpatialReference
    {
    }

    [Serializable]
    public class ProjectedCoordinateSystem : SpatialReference
    {
    }

    [Serializable]
    public class UnknownCoordinateSystem : SpatialReference
    {
    }

    public enum esriUnits
    {
        esriCentimeters,
        esriDecimalDegrees,
        esriDecimeters,
        esriFeet,
        esriInches,
        esriKilometers,
        esriMeters,
        esriMiles,
        esriMillimeters,
        esriNauticalMiles,
        esriPoints,
        esriUnknownUnits,
        esriYards,
    }

    public enum esriAreaUnits
    {
        esriUnknownAreaUnits,
        esriSquareInches,
        esriSquareFeet,
        esriSquareYards,
        esriAcres,
        esriSquareMiles,
        esriSquareMillimeters,
        esriSquareCentimeters,
        esriSquareDecimeters,
        esriSquareMeters,
        esriAres,
        esriHectares,
        esriSquareKilometers,
    }
}
