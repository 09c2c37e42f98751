// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the geometry and geocode services, and the geometry value classes.
using System;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class GeocodeServerProxy
    {
    }

    [Serializable]
    public class Geometry
    {
    }

    [Serializable]
    public class GeometryServerProxy
    {
    }

    [Serializable]
    public class LinearUnit
    {
    }

    [Serializable]
    public class Polyline
    {
    }

    [Serializable]
    public class PropertySet
    {
    }

    [Serializable]
    public class PropertySetProperty
    {
    }

    [Serializable]
    public class RelationResult
    {
    }

    [Serializable]
    public class Unit
    {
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
    public class AngularUnit
    {
    }

    [Serializable]
    public class GeocodeServerDcomProxy
    {
    }

    [Serializable]
    public class GeometryServerDcomProxy
    {
    }

    [Serializable]
    public class MatchingETagException
    {
    }

    [Serializable]
    public class Point
    {
    }

    [Serializable]
    public class PointN
    {
    }

    [Serializable]
    public class PolygonN
    {
    }

    [Serializable]
    public class PolylineN
    {
    }

    [Serializable]
    public class MultipointN
    {
    }

    [Serializable]
    public class Polygon
    {
    }

    [Serializable]
    public class Ring
    {
    }

    [Serializable]
    public class Path
    {
    }

    [Serializable]
    public class Envelope
    {
    }

    [Serializable]
    public class SpatialReference
    {
    }

    [Serializable]
    public class GeographicCoordinateSystem
    {
    }

    [Serializable]
    public class ProjectedCoordinateSystem
    {
    }

    [Serializable]
    public class UnknownCoordinateSystem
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
    }
}
