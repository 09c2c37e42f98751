// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the geometry and geocode services, and the geometry value classes.
using System;
using System.Xml.Serialization;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class GeocodeServerProxy : ETagSupport, IDisposable
    {
        [NonSerialized]
        internal Locator Locator;

        public static GeocodeServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            return new GeocodeServerDcomProxy(ESRI.ArcGIS.ADF.Connection.AGS.SiteServerContext.Open(server, service, "GeocodeServer", identity, userInfo), true);
        }

        public RecordSet FindAddressCandidates(PropertySet addressFields, PropertySet outFields)
        {
            return Answer(Locator.FindAddressCandidates(addressFields, outFields));
        }

        /// <summary>
        /// queryResultFormat is ignored, so the answer is always JSON bytes in MimeData, whereas
        /// the real proxy sends every argument to the server in its SOAP request.
        /// </summary>
        public QueryResult FindAddressCandidates2(PropertySet addressFields, PropertySet outFields, string resultFields, QueryResultOptions queryResultFormat)
        {
            return Answer(Locator.FindAddressCandidates2(addressFields, outFields, resultFields));
        }

        /// <summary>
        /// flag is ignored, so the answer is always the nearest row's address fields plus Shape,
        /// whereas the real proxy passes every argument on to the server.
        /// </summary>
        public PropertySet ReverseGeocode(Point location, bool flag, PropertySet options)
        {
            return Answer(Locator.ReverseGeocode(location, options));
        }

        /// <summary>
        /// flag and queryResultOptions are both ignored, so the reply is always the JSON that
        /// Locator writes.
        /// </summary>
        public QueryResult ReverseGeocode2(Point location, bool flag, PropertySet options, QueryResultOptions queryResultOptions)
        {
            return Answer(Locator.ReverseGeocode2(location, options));
        }

        public Fields GetAddressFields()
        {
            return Locator.AddressFields;
        }

        public Field GetSingleLineAddressField()
        {
            return Locator.SingleLineAddressField;
        }

        /// <summary>
        /// options is ignored, so the same field list comes back whatever is asked.
        /// </summary>
        public Fields GetCandidateFields(object options)
        {
            return Locator.CandidateFields;
        }

        /// <summary>
        /// This returns the ordinary candidate fields, where the real service answers its own
        /// intersection candidate fields, which can differ from them.
        /// </summary>
        public Fields GetIntersectionCandidateFields(object options)
        {
            return Locator.CandidateFields;
        }

        public PropertySet GetLocatorProperties()
        {
            return Locator.LocatorProperties;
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
        esriGeometryPoint,
        esriGeometryMultipoint,
        esriGeometryNull,
        esriGeometryPolygon,
        esriGeometryPolyline,
        esriGeometryEnvelope,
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
            Locator = new Locator(serverContext);
        }
    }

    [Serializable]
    public class GeometryServerDcomProxy : GeometryServerProxy
    {
        public GeometryServerDcomProxy(IServerContext serverContext, bool flag)
        {
            context = SiteData.Context(serverContext);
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

        /// <summary>
        /// These flags stand here without the Z, M and ID values that the real PointN carries, so
        /// any such values are lost.
        /// </summary>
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
