// Part of the GIS server stand-in's geometry work (ESRI.ArcGIS.ADF.ArcGISServer): the server's geometry
// engine is handed on to NetTopologySuite (geometries) and ProjNET (spatial references, projection, units).
// Converters between NTS and the SDK value geometries, the spatial-reference table and the unit table that
// the service objects share.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;
using NtsPoint = NetTopologySuite.Geometries.Point;
using NtsPolygon = NetTopologySuite.Geometries.Polygon;
using PnCoordinateSystem = ProjNet.CoordinateSystems.CoordinateSystem;
using PnGeographic = ProjNet.CoordinateSystems.GeographicCoordinateSystem;
using PnProjected = ProjNet.CoordinateSystems.ProjectedCoordinateSystem;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    /// <summary>Geometry work of the GIS server stand-in: NTS converters, spatial references by WKID/WKT, projection and units.</summary>
    public static class GeometryEngine
    {
        /// <summary>The factory every converted NTS geometry is made with (floating precision, no SRID).</summary>
        public static readonly GeometryFactory Factory = new GeometryFactory();

        private static readonly Dictionary<string, PnCoordinateSystem> systems = new Dictionary<string, PnCoordinateSystem>();

        // Linear units: meters per unit; angular units: radians per unit (by unit WKID).
        private static readonly Dictionary<int, double> linearUnits = new Dictionary<int, double>
        {
            { 9001, 1.0 }, { 9002, 0.3048 }, { 9003, 1200.0 / 3937.0 }, { 9030, 1852.0 }, { 9036, 1000.0 },
            { 9093, 1609.344 }, { 9096, 0.9144 },
        };

        private static readonly Dictionary<int, double> angularUnits = new Dictionary<int, double>
        {
            { 9101, 1.0 }, { 9102, Math.PI / 180.0 },
        };

        private static readonly Dictionary<esriAreaUnits, double> areaUnits = new Dictionary<esriAreaUnits, double>
        {
            { esriAreaUnits.esriSquareInches, 0.0254 * 0.0254 }, { esriAreaUnits.esriSquareFeet, 0.3048 * 0.3048 },
            { esriAreaUnits.esriSquareYards, 0.9144 * 0.9144 }, { esriAreaUnits.esriAcres, 4046.8564224 },
            { esriAreaUnits.esriSquareMiles, 1609.344 * 1609.344 }, { esriAreaUnits.esriSquareMillimeters, 1e-6 },
            { esriAreaUnits.esriSquareCentimeters, 1e-4 }, { esriAreaUnits.esriSquareDecimeters, 1e-2 },
            { esriAreaUnits.esriSquareMeters, 1.0 }, { esriAreaUnits.esriAres, 100.0 },
            { esriAreaUnits.esriHectares, 10000.0 }, { esriAreaUnits.esriSquareKilometers, 1e6 },
        };

        // ---- Converters -------------------------------------------------------------------------------

        /// <summary>The NTS form of an SDK geometry (PointN, MultipointN, PolylineN, PolygonN, EnvelopeN); null for null.</summary>
        public static NtsGeometry ToNts(Geometry geometry)
        {
            if (geometry == null)
                return null;
            if (geometry is PointN point)
                return double.IsNaN(point.X) || double.IsNaN(point.Y) ? Factory.CreatePoint() : Factory.CreatePoint(new Coordinate(point.X, point.Y));
            if (geometry is MultipointN multipoint)
                return Factory.CreateMultiPointFromCoords(Coordinates(multipoint.PointArray));
            if (geometry is PolylineN polyline)
                return Factory.CreateMultiLineString((polyline.PathArray ?? new Path[0])
                    .Select(p => Coordinates(p?.PointArray)).Where(c => c.Length > 1)
                    .Select(c => Factory.CreateLineString(c)).ToArray());
            if (geometry is PolygonN polygon)
                return ToNts(polygon);
            if (geometry is EnvelopeN envelope)
                return Factory.ToGeometry(new NetTopologySuite.Geometries.Envelope(envelope.XMin, envelope.XMax, envelope.YMin, envelope.YMax));
            throw new ArgumentException("Unsupported geometry: " + geometry.GetType().Name);
        }

        // Clockwise rings are outer rings; each counter-clockwise ring is a hole of the smallest outer ring holding it.
        private static NtsGeometry ToNts(PolygonN polygon)
        {
            var shells = new List<LinearRing>();
            var holes = new List<LinearRing>();
            foreach (Ring ring in polygon.RingArray ?? new Ring[0])
            {
                Coordinate[] coords = Coordinates(ring?.PointArray);
                if (coords.Length == 0)
                    continue;
                if (!coords[0].Equals2D(coords[coords.Length - 1]))
                    coords = coords.Concat(new[] { coords[0].Copy() }).ToArray();
                if (coords.Length < 4)
                    continue;
                LinearRing linearRing = Factory.CreateLinearRing(coords);
                (Orientation.IsCCW(coords) ? holes : shells).Add(linearRing);
            }
            var shellHoles = shells.ToDictionary(s => s, s => new List<LinearRing>());
            foreach (LinearRing hole in holes)
            {
                LinearRing owner = shells.Where(s => Factory.CreatePolygon(s).Covers(hole))
                    .OrderBy(s => s.EnvelopeInternal.Area).FirstOrDefault();
                if (owner != null)
                    shellHoles[owner].Add(hole);
                else
                    shellHoles[Factory.CreateLinearRing(Enumerable.Reverse(hole.Coordinates).ToArray())] = new List<LinearRing>();
            }
            NtsPolygon[] polygons = shellHoles.Select(kv => Factory.CreatePolygon(kv.Key, kv.Value.ToArray())).ToArray();
            return polygons.Length == 1 ? (NtsGeometry)polygons[0] : Factory.CreateMultiPolygon(polygons);
        }

        /// <summary>The SDK form of an NTS geometry, its class chosen by the NTS type (collections by their highest dimension), carrying sr.</summary>
        public static Geometry FromNts(NtsGeometry geometry, SpatialReference sr)
        {
            if (geometry is NtsPoint || geometry is MultiPoint)
                return geometry is NtsPoint ? ToPointN(geometry, sr) : ToMultipointN(geometry, sr);
            if (geometry is LineString || geometry is MultiLineString)
                return ToPolylineN(geometry, sr);
            if (geometry is NtsPolygon || geometry is MultiPolygon)
                return ToPolygonN(geometry, sr);
            switch (geometry.Dimension)
            {
                case Dimension.Surface: return ToPolygonN(geometry, sr);
                case Dimension.Curve: return ToPolylineN(geometry, sr);
                default: return ToMultipointN(geometry, sr);
            }
        }

        /// <summary>The SDK form of an NTS geometry in the class of <paramref name="like"/> (an envelope stays an EnvelopeN of the result's extent), carrying sr.</summary>
        public static Geometry FromNts(NtsGeometry geometry, SpatialReference sr, Geometry like)
        {
            if (like is EnvelopeN)
                return ToEnvelopeN(geometry, sr);
            if (like is PointN && geometry.NumPoints <= 1 && geometry.Dimension == Dimension.Point)
                return ToPointN(geometry, sr);
            if (like is MultipointN)
                return ToMultipointN(geometry, sr);
            if (like is PolylineN && geometry.Dimension != Dimension.Surface)
                return ToPolylineN(geometry, sr);
            if (like is PolygonN && (geometry.IsEmpty || geometry.Dimension == Dimension.Surface))
                return ToPolygonN(geometry, sr);
            return FromNts(geometry, sr);
        }

        /// <summary>The EnvelopeN of an NTS geometry's extent, carrying sr.</summary>
        public static EnvelopeN ToEnvelopeN(NtsGeometry geometry, SpatialReference sr)
        {
            NetTopologySuite.Geometries.Envelope e = geometry.EnvelopeInternal;
            return e.IsNull
                ? new EnvelopeN { XMin = double.NaN, YMin = double.NaN, XMax = double.NaN, YMax = double.NaN, SpatialReference = sr }
                : new EnvelopeN { XMin = e.MinX, YMin = e.MinY, XMax = e.MaxX, YMax = e.MaxY, SpatialReference = sr };
        }

        /// <summary>The spatial reference an SDK geometry carries, or null.</summary>
        public static SpatialReference SpatialReferenceOf(Geometry geometry)
        {
            switch (geometry)
            {
                case PointN p: return p.SpatialReference;
                case MultipointN m: return m.SpatialReference;
                case PolylineN l: return l.SpatialReference;
                case PolygonN a: return a.SpatialReference;
                case EnvelopeN e: return e.SpatialReference;
                default: return null;
            }
        }

        private static PointN ToPointN(NtsGeometry geometry, SpatialReference sr)
        {
            Coordinate c = geometry.IsEmpty ? new Coordinate(double.NaN, double.NaN) : geometry.Coordinate;
            return new PointN { X = c.X, Y = c.Y, SpatialReference = sr };
        }

        private static MultipointN ToMultipointN(NtsGeometry geometry, SpatialReference sr)
        {
            return new MultipointN { PointArray = Points(geometry.Coordinates), SpatialReference = sr };
        }

        private static PolylineN ToPolylineN(NtsGeometry geometry, SpatialReference sr)
        {
            var paths = new List<Path>();
            for (int i = 0; i < geometry.NumGeometries; i++)
            {
                NtsGeometry part = geometry.GetGeometryN(i);
                if (part is LineString line && !line.IsEmpty)
                    paths.Add(new Path { PointArray = Points(line.Coordinates) });
                else if (part is NtsPolygon polygon && !polygon.IsEmpty)
                    paths.AddRange(Rings(polygon).Select(r => new Path { PointArray = Points(r.Coordinates) }));
            }
            return new PolylineN { PathArray = paths.ToArray(), SpatialReference = sr };
        }

        // Outer rings are written clockwise, holes counter-clockwise.
        private static PolygonN ToPolygonN(NtsGeometry geometry, SpatialReference sr)
        {
            var rings = new List<Ring>();
            for (int i = 0; i < geometry.NumGeometries; i++)
                if (geometry.GetGeometryN(i) is NtsPolygon polygon && !polygon.IsEmpty)
                    rings.AddRange(Rings(polygon).Select((r, k) =>
                    {
                        Coordinate[] coords = r.Coordinates;
                        if (Orientation.IsCCW(coords) == (k == 0))
                            coords = Enumerable.Reverse(coords).ToArray();
                        return new Ring { PointArray = Points(coords) };
                    }));
            return new PolygonN { RingArray = rings.ToArray(), SpatialReference = sr };
        }

        private static IEnumerable<LineString> Rings(NtsPolygon polygon)
        {
            return new[] { polygon.ExteriorRing }.Concat(polygon.InteriorRings);
        }

        private static Coordinate[] Coordinates(Point[] points)
        {
            return (points ?? new Point[0]).OfType<PointN>().Select(p => new Coordinate(p.X, p.Y)).ToArray();
        }

        private static Point[] Points(Coordinate[] coordinates)
        {
            return coordinates.Select(c => (Point)new PointN { X = c.X, Y = c.Y }).ToArray();
        }

        // ---- Spatial references ------------------------------------------------------------------------

        /// <summary>Whether sr is geographic (its SDK class, or the class of the coordinate system its WKT names).</summary>
        public static bool IsGeographic(SpatialReference sr)
        {
            if (sr is GeographicCoordinateSystem)
                return true;
            if (sr is ProjectedCoordinateSystem || sr == null)
                return false;
            try { return CoordinateSystemOf(sr) is PnGeographic; }
            catch (ArgumentException) { return false; }
        }

        /// <summary>The ProjNET coordinate system of sr: WKID 4326, 3857/102100, 32601–32660/32701–32760, or WKT; others throw ArgumentException naming it.</summary>
        public static PnCoordinateSystem CoordinateSystemOf(SpatialReference sr)
        {
            if (sr == null)
                throw new ArgumentException("No spatial reference");
            string key = sr.WKIDSpecified || string.IsNullOrEmpty(sr.WKT) ? "wkid:" + sr.WKID : sr.WKT;
            lock (systems)
            {
                if (!systems.TryGetValue(key, out PnCoordinateSystem cs))
                    systems[key] = cs = CreateCoordinateSystem(sr, key);
                return cs;
            }
        }

        private static PnCoordinateSystem CreateCoordinateSystem(SpatialReference sr, string key)
        {
            if (!key.StartsWith("wkid:"))
            {
                try { return new CoordinateSystemFactory().CreateFromWkt(sr.WKT); }
                catch (Exception ex) { throw new ArgumentException("Spatial reference WKT not supported: " + sr.WKT, ex); }
            }
            int wkid = sr.WKID;
            if (wkid == 4326)
                return PnGeographic.WGS84;
            if (wkid == 3857 || wkid == 102100)
                return PnProjected.WebMercator;
            if (wkid >= 32601 && wkid <= 32660)
                return PnProjected.WGS84_UTM(wkid - 32600, true);
            if (wkid >= 32701 && wkid <= 32760)
                return PnProjected.WGS84_UTM(wkid - 32700, false);
            throw new ArgumentException("Spatial reference WKID not supported: " + wkid);
        }

        /// <summary>A spatial reference by WKID (its SDK class from the table: geographic, projected or unknown).</summary>
        public static SpatialReference FromWkid(int wkid)
        {
            SpatialReference sr = wkid == 4326 ? new GeographicCoordinateSystem()
                : wkid == 3857 || wkid == 102100 || (wkid >= 32601 && wkid <= 32760) ? new ProjectedCoordinateSystem()
                : (SpatialReference)new UnknownCoordinateSystem();
            sr.WKID = wkid;
            sr.WKIDSpecified = true;
            return sr;
        }

        /// <summary>Whether two spatial references are the same (same WKID, 3857 and 102100 alike, or the same WKT); null matches anything.</summary>
        public static bool SameSpatialReference(SpatialReference a, SpatialReference b)
        {
            if (a == null || b == null)
                return true;
            if (a.WKIDSpecified && b.WKIDSpecified)
                return Wkid(a.WKID) == Wkid(b.WKID);
            return !a.WKIDSpecified && !b.WKIDSpecified && a.WKT == b.WKT;
        }

        private static int Wkid(int wkid)
        {
            return wkid == 3857 ? 102100 : wkid;
        }

        /// <summary>The WGS84 UTM zone (326xx north / 327xx south) of the centre of a geometry given in geographic coordinates.</summary>
        public static SpatialReference UtmZone(NtsGeometry geographic)
        {
            Coordinate c = geographic.EnvelopeInternal.Centre ?? new Coordinate(0, 0);
            int zone = Math.Max(1, Math.Min(60, (int)Math.Floor((c.X + 180.0) / 6.0) + 1));
            return FromWkid((c.Y >= 0 ? 32600 : 32700) + zone);
        }

        /// <summary>The planar frame in which to measure a geometry of sr in meters: sr itself if projected, else the WGS84 UTM zone of its centre.</summary>
        public static SpatialReference MetricFrame(NtsGeometry geometry, SpatialReference sr)
        {
            return IsGeographic(sr) ? UtmZone(Project(geometry, sr, FromWkid(4326))) : sr;
        }

        // ---- Projection -------------------------------------------------------------------------------

        /// <summary>An SDK geometry projected from one spatial reference to another (an envelope: the envelope of its projected corners), carrying to.</summary>
        public static Geometry Project(Geometry geometry, SpatialReference from, SpatialReference to)
        {
            if (geometry == null)
                return null;
            NtsGeometry g = ToNts(geometry);
            if (geometry is EnvelopeN && !g.IsEmpty)
                g = Factory.CreateMultiPointFromCoords(g.Coordinates);
            return FromNts(Project(g, from, to), to, geometry);
        }

        /// <summary>A copy of an NTS geometry projected from one spatial reference to another (a copy alone when they are the same).</summary>
        public static NtsGeometry Project(NtsGeometry geometry, SpatialReference from, SpatialReference to)
        {
            NtsGeometry copy = geometry.Copy();
            if (SameSpatialReference(from, to))
                return copy;
            MathTransform transform = new CoordinateTransformationFactory()
                .CreateFromCoordinateSystems(CoordinateSystemOf(from), CoordinateSystemOf(to)).MathTransform;
            copy.Apply(new TransformFilter(transform));
            copy.GeometryChanged();
            return copy;
        }

        private sealed class TransformFilter : ICoordinateSequenceFilter
        {
            private readonly MathTransform transform;

            public TransformFilter(MathTransform transform)
            {
                this.transform = transform;
            }

            public bool Done => false;

            public bool GeometryChanged => true;

            public void Filter(CoordinateSequence seq, int i)
            {
                double x = seq.GetX(i), y = seq.GetY(i);
                transform.Transform(ref x, ref y);
                seq.SetX(i, x);
                seq.SetY(i, y);
            }
        }

        // ---- Units ------------------------------------------------------------------------------------

        /// <summary>The unit of a WKID: a LinearUnit (9001 m, 9002 ft, 9003 US ft, 9030 nmi, 9036 km, 9093 mi, 9096 yd) or AngularUnit (9101 rad, 9102 deg); others throw ArgumentException.</summary>
        public static Unit UnitOf(int wkid)
        {
            Unit unit = linearUnits.ContainsKey(wkid) ? new LinearUnit()
                : angularUnits.ContainsKey(wkid) ? (Unit)new AngularUnit()
                : throw new ArgumentException("Unit WKID not supported: " + wkid);
            unit.WKID = wkid;
            unit.WKIDSpecified = true;
            return unit;
        }

        /// <summary>Meters per unit of a linear unit; throws ArgumentException for an unknown one.</summary>
        public static double MetersPerUnit(LinearUnit unit)
        {
            if (unit != null && linearUnits.TryGetValue(unit.WKID, out double meters))
                return meters;
            throw new ArgumentException("Linear unit WKID not supported: " + unit?.WKID);
        }

        /// <summary>Radians per unit of an angular unit; throws ArgumentException for an unknown one.</summary>
        public static double RadiansPerUnit(AngularUnit unit)
        {
            if (unit != null && angularUnits.TryGetValue(unit.WKID, out double radians))
                return radians;
            throw new ArgumentException("Angular unit WKID not supported: " + unit?.WKID);
        }

        /// <summary>Meters per unit of a projected spatial reference's linear unit (through its coordinate system); throws ArgumentException otherwise.</summary>
        public static double MetersPerUnit(SpatialReference sr)
        {
            if (CoordinateSystemOf(sr) is PnProjected projected)
                return projected.LinearUnit.MetersPerUnit;
            throw new ArgumentException("Spatial reference is not projected: " + (sr.WKIDSpecified ? sr.WKID.ToString() : sr.WKT));
        }

        /// <summary>Square meters per area unit (esriSquareMeters, esriSquareKilometers, esriAcres, esriHectares, ...); throws ArgumentException for the unknown unit.</summary>
        public static double SquareMetersPerUnit(esriAreaUnits unit)
        {
            if (areaUnits.TryGetValue(unit, out double squareMeters))
                return squareMeters;
            throw new ArgumentException("Area unit not supported: " + unit);
        }
    }
}
