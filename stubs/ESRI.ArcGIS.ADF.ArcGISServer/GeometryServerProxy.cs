// Stand-in for the GIS server's geometry service (ESRI.ArcGIS.ADF.ArcGISServer.GeometryServerProxy): a
// started GeometryServer service of the stand-in's site; its operations are handed on to NetTopologySuite
// and ProjNET through GeometryEngine. TrimExtend and Reshape, which neither package has, are plain
// stand-ins that return their input unchanged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.ADF.Connection.AGS;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Operation.Union;
using NetTopologySuite.Simplify;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    /// <summary>
    /// Each operation runs locally. ToNts turns the ADF geometries into NetTopologySuite
    /// geometries, the NTS operation runs, and FromNts turns the result back, mostly with the input
    /// as a template so that its class is kept. Distances and measures in a linear unit go through
    /// InLinearUnit and Measure. On a geographic spatial reference, or when geodesic, those two
    /// work planar in the WGS84 UTM zone of the geometry's centre and project back.
    /// </summary>
    [Serializable]
    public class GeometryServerProxy : IDisposable
    {
        [NonSerialized]
        protected SiteServerContext context;

        private static readonly SpatialReference wgs84 = GeometryEngine.FromWkid(4326);

        public static GeometryServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            return new GeometryServerProxy { context = SiteServerContext.Open(server, service, "GeometryServer", identity, userInfo) };
        }

        public Geometry[] AutoComplete(SpatialReference sr, Polygon[] polygons, Polyline[] polylines)
        {
            List<NtsGeometry> areas = polygons.Select(GeometryEngine.ToNts).ToList();
            NtsGeometry lines = UnaryUnionOp.Union(areas.Select(a => a.Boundary).Concat(polylines.Select(GeometryEngine.ToNts)).ToList());
            return Faces(lines).Where(f => !areas.Any(a => a.Covers(f.InteriorPoint)))
                .Select(f => GeometryEngine.FromNts(f, sr)).ToArray();
        }

        public Geometry[] Buffer(SpatialReference inSR, SpatialReference bufferSR, SpatialReference outSR, double[] distances, Unit unit, bool unionResults, Geometry[] geometries)
        {
            SpatialReference workSR = bufferSR ?? inSR;
            List<NtsGeometry> inputs = geometries.Select(g => GeometryEngine.Project(GeometryEngine.ToNts(g), inSR, workSR)).ToList();
            var results = new List<NtsGeometry>();
            foreach (double distance in distances)
            {
                List<NtsGeometry> buffers = inputs.Select(g => unit is AngularUnit angular
                    ? g.Buffer(distance * GeometryEngine.RadiansPerUnit(angular) / RadiansPerUnit(workSR))
                    : InLinearUnit(g, workSR, distance, (LinearUnit)unit, false, (h, d) => h.Buffer(d))).ToList();
                if (unionResults)
                    results.Add(UnaryUnionOp.Union(buffers));
                else
                    results.AddRange(buffers);
            }
            SpatialReference sr = outSR ?? inSR;
            return results.Select(g => GeometryEngine.FromNts(GeometryEngine.Project(g, workSR, sr), sr, new PolygonN())).ToArray();
        }

        public Geometry ConvexHull(SpatialReference sr, Geometry[] geometries)
        {
            // The hull of envelopes stays an envelope (the html page casts it).
            NtsGeometry hull = GeometryEngine.Factory.BuildGeometry(geometries.Select(GeometryEngine.ToNts).ToList()).ConvexHull();
            return GeometryEngine.FromNts(hull, sr, geometries.FirstOrDefault() as EnvelopeN);
        }

        public Geometry[] Cut(SpatialReference sr, Geometry[] target, Polyline cutter, out int[] cutIndexResults)
        {
            NtsGeometry blade = GeometryEngine.ToNts(cutter);
            var pieces = new List<Geometry>();
            var indexes = new List<int>();
            for (int i = 0; i < target.Length; i++)
            {
                NtsGeometry g = GeometryEngine.ToNts(target[i]);
                List<NtsGeometry> parts = g.Dimension == Dimension.Surface
                    ? Faces(UnaryUnionOp.Union(new List<NtsGeometry> { g.Boundary, blade })).Where(f => g.Covers(f.InteriorPoint)).ToList()
                    : g.Dimension == Dimension.Curve ? Parts(g.Difference(blade)) : new List<NtsGeometry>();
                if (parts.Count < 2)
                    continue;
                pieces.AddRange(parts.Select(p => GeometryEngine.FromNts(p, sr, target[i])));
                indexes.AddRange(parts.Select(p => i));
            }
            cutIndexResults = indexes.ToArray();
            return pieces.ToArray();
        }

        /// <summary>
        /// flag and value are ignored here, so only maxSegmentLength drives the densification; the
        /// service uses them to switch to deviation-based densification and to set its parameter.
        /// </summary>
        public Geometry[] Densify(SpatialReference sr, Geometry[] geometries, double maxSegmentLength, bool flag, double value)
        {
            return Each(sr, geometries, g => NetTopologySuite.Densify.Densifier.Densify(g, maxSegmentLength));
        }

        /// <summary>
        /// The geodesic densify here works in the UTM zone of the geometry's centre, not on the
        /// ellipsoid as the service does, so results drift for geometries far from that zone's
        /// middle.
        /// </summary>
        public Geometry[] DensifyGeodesic(SpatialReference sr, Geometry[] geometries, double maxSegmentLength, LinearUnit lengthUnit)
        {
            return Each(sr, geometries, g => InLinearUnit(g, sr, maxSegmentLength, lengthUnit, true, NetTopologySuite.Densify.Densifier.Densify));
        }

        public Geometry[] Difference(SpatialReference sr, Geometry[] geometries, Geometry geometry)
        {
            NtsGeometry other = GeometryEngine.ToNts(geometry);
            return Each(sr, geometries, g => g.Difference(other));
        }

        public Unit FindUnitsByWKID(object option, int wkid)
        {
            return GeometryEngine.UnitOf(wkid);
        }

        public Geometry[] Generalize(SpatialReference sr, Geometry[] geometries, double maxDeviation, LinearUnit deviationUnit)
        {
            return Each(sr, geometries, g => InLinearUnit(g, sr, maxDeviation, deviationUnit, false, DouglasPeuckerSimplifier.Simplify));
        }

        public double[] GetAreasAndLengths2(SpatialReference sr, Polygon[] polygons, LinearUnit lengthUnit, LinearUnit areaUnit, esriAreaUnits areaUnitEnum, out double[] lengths)
        {
            List<NtsGeometry> areas = polygons.Select(GeometryEngine.ToNts).ToList();
            double? squareRoot = areaUnit != null ? GeometryEngine.MetersPerUnit(areaUnit)
                : areaUnitEnum != esriAreaUnits.esriUnknownAreaUnits ? Math.Sqrt(GeometryEngine.SquareMetersPerUnit(areaUnitEnum)) : (double?)null;
            lengths = areas.Select(a => Measure(a, sr, MetersPer(lengthUnit), false, 1, g => g.Length)).ToArray();
            return areas.Select(a => Measure(a, sr, squareRoot, false, 2, g => g.Area)).ToArray();
        }

        public double GetDistance(SpatialReference sr, Geometry geometry1, Geometry geometry2, LinearUnit distanceUnit)
        {
            return Distance(sr, geometry1, geometry2, distanceUnit, false);
        }

        /// <summary>
        /// Geodesic distance here is a planar distance in the UTM zone of the pair's centre. The
        /// service measures along the ellipsoid, so the two part for widely spread geometries.
        /// </summary>
        public double GetDistanceGeodesic(SpatialReference sr, Geometry geometry1, Geometry geometry2, LinearUnit distanceUnit)
        {
            return Distance(sr, geometry1, geometry2, distanceUnit, true);
        }

        public Point[] GetLabelPoints(SpatialReference sr, Polygon[] polygons)
        {
            return polygons.Select(p => (Point)GeometryEngine.FromNts(GeometryEngine.ToNts(p).InteriorPoint, sr)).ToArray();
        }

        public double[] GetLengths2(SpatialReference sr, Polyline[] polylines, LinearUnit lengthUnit)
        {
            return polylines.Select(l => Measure(GeometryEngine.ToNts(l), sr, MetersPer(lengthUnit), false, 1, g => g.Length)).ToArray();
        }

        /// <summary>
        /// These lengths are measured planar in the UTM zone of each polyline's centre, unlike the
        /// service's ellipsoidal lengths, so long lines crossing zones come out differently.
        /// </summary>
        public double[] GetLengthsGeodesic(SpatialReference sr, Polyline[] polylines, LinearUnit lengthUnit)
        {
            return polylines.Select(l => Measure(GeometryEngine.ToNts(l), sr, MetersPer(lengthUnit), true, 1, g => g.Length)).ToArray();
        }

        // The intersection keeps the parts of the lower dimension of the two inputs, in that input's class (envelopes stay envelopes).
        public Geometry[] Intersect(SpatialReference sr, Geometry[] geometries, Geometry geometry)
        {
            NtsGeometry other = GeometryEngine.ToNts(geometry);
            return geometries.Select(input =>
            {
                NtsGeometry g = GeometryEngine.ToNts(input);
                Dimension lower = g.Dimension < other.Dimension ? g.Dimension : other.Dimension;
                NtsGeometry result = GeometryEngine.Factory.BuildGeometry(Parts(g.Intersection(other)).Where(p => p.Dimension == lower).ToList());
                return GeometryEngine.FromNts(result, sr, g.Dimension <= other.Dimension || input is EnvelopeN ? input : geometry);
            }).ToArray();
        }

        public Geometry[] Offset(SpatialReference sr, Geometry[] geometries, double offsetDistance, LinearUnit offsetUnit, esriGeometryOffsetEnum offsetHow, double bevelRatio, bool simplifyResult)
        {
            JoinStyle join = offsetHow == esriGeometryOffsetEnum.esriGeometryOffsetBevelled ? JoinStyle.Bevel
                : offsetHow == esriGeometryOffsetEnum.esriGeometryOffsetRounded ? JoinStyle.Round : JoinStyle.Mitre;
            return Each(sr, geometries, g =>
            {
                if (g.Dimension == Dimension.Point)
                    return g;
                NtsGeometry result = InLinearUnit(g, sr, offsetDistance, offsetUnit, false, (h, d) => h.Dimension == Dimension.Surface
                    ? h.Buffer(d, new BufferParameters { JoinStyle = join, MitreLimit = bevelRatio })
                    : OffsetCurve.GetCurve(h, d, BufferParameters.DefaultQuadrantSegments, join, bevelRatio));
                return simplifyResult ? GeometryFixer.Fix(result) : result;
            });
        }

        /// <summary>
        /// flag, option1 and option2 are ignored, so GeometryEngine.Project alone decides the
        /// result; the service takes them as the transform direction, a datum transformation and an
        /// extent.
        /// </summary>
        public Geometry[] Project(SpatialReference inSR, SpatialReference outSR, bool flag, object option1, object option2, Geometry[] geometries)
        {
            return geometries.Select(g => GeometryEngine.Project(g, inSR, outSR)).ToArray();
        }

        public RelationResult[] Relation(SpatialReference sr, Geometry[] geometries1, Geometry[] geometries2, esriGeometryRelationEnum relation, string relationParam)
        {
            Func<NtsGeometry, NtsGeometry, bool> holds = Predicate(relation, relationParam);
            List<NtsGeometry> right = geometries2.Select(GeometryEngine.ToNts).ToList();
            var results = new List<RelationResult>();
            for (int i = 0; i < geometries1.Length; i++)
            {
                NtsGeometry left = GeometryEngine.ToNts(geometries1[i]);
                for (int j = 0; j < right.Count; j++)
                    if (holds(left, right[j]))
                        results.Add(new RelationResult { leftIndex = i, rightIndex = j });
            }
            return results.ToArray();
        }

        /// <summary>Plain stand-in: returns the target unchanged.</summary>
        public Geometry Reshape(SpatialReference sr, Geometry target, Polyline reshaper)
        {
            return GeometryEngine.FromNts(GeometryEngine.ToNts(target), sr, target);
        }

        public Geometry[] Simplify(SpatialReference sr, Geometry[] geometries)
        {
            return Each(sr, geometries, GeometryFixer.Fix);
        }

        /// <summary>Plain stand-in: returns the polylines unchanged.</summary>
        public Polyline[] TrimExtend(SpatialReference sr, Polyline[] polylines, Polyline trimExtendTo, int extendHow)
        {
            return polylines.Select(p => (Polyline)GeometryEngine.FromNts(GeometryEngine.ToNts(p), sr, p)).ToArray();
        }

        public Geometry Union(SpatialReference sr, Geometry[] geometries)
        {
            return GeometryEngine.FromNts(UnaryUnionOp.Union(geometries.Select(GeometryEngine.ToNts).ToList()), sr, geometries.FirstOrDefault());
        }

        public void Dispose()
        {
        }

        // Each geometry through an NTS operation, keeping its class and carrying sr.
        private static Geometry[] Each(SpatialReference sr, Geometry[] geometries, Func<NtsGeometry, NtsGeometry> operation)
        {
            return geometries.Select(g => GeometryEngine.FromNts(operation(GeometryEngine.ToNts(g)), sr, g)).ToArray();
        }

        private static double? MetersPer(LinearUnit unit)
        {
            return unit == null ? (double?)null : GeometryEngine.MetersPerUnit(unit);
        }

        // An operation taking a distance in a linear unit (null: the sr's own units): on a geographic sr or
        // geodesic, done in meters in the WGS84 UTM zone of the geometry's centre and projected back.
        private static NtsGeometry InLinearUnit(NtsGeometry g, SpatialReference sr, double distance, LinearUnit unit, bool geodesic, Func<NtsGeometry, double, NtsGeometry> operation)
        {
            if (unit == null && !geodesic)
                return operation(g, distance);
            double meters = distance * (MetersPer(unit) ?? 1.0);
            if (!geodesic && !GeometryEngine.IsGeographic(sr))
                return operation(g, meters / GeometryEngine.MetersPerUnit(sr));
            SpatialReference frame = UtmFrame(g, sr);
            return GeometryEngine.Project(operation(GeometryEngine.Project(g, sr, frame), meters), frame, sr);
        }

        // A length (power 1) or area (power 2) in a unit of metersPerUnit meters (null: the sr's own units, or
        // meters if geodesic); on a geographic sr or geodesic, measured in the WGS84 UTM zone of the centre.
        private static double Measure(NtsGeometry g, SpatialReference sr, double? metersPerUnit, bool geodesic, int power, Func<NtsGeometry, double> measure)
        {
            if (metersPerUnit == null && !geodesic)
                return measure(g);
            double perUnit = metersPerUnit ?? 1.0;
            if (!geodesic && !GeometryEngine.IsGeographic(sr))
                return measure(g) * Math.Pow(GeometryEngine.MetersPerUnit(sr) / perUnit, power);
            return measure(GeometryEngine.Project(g, sr, UtmFrame(g, sr))) / Math.Pow(perUnit, power);
        }

        private static double Distance(SpatialReference sr, Geometry geometry1, Geometry geometry2, LinearUnit unit, bool geodesic)
        {
            NtsGeometry pair = GeometryEngine.Factory.CreateGeometryCollection(new[] { GeometryEngine.ToNts(geometry1), GeometryEngine.ToNts(geometry2) });
            return Measure(pair, sr, MetersPer(unit), geodesic, 1, g => g.GetGeometryN(0).Distance(g.GetGeometryN(1)));
        }

        private static SpatialReference UtmFrame(NtsGeometry g, SpatialReference sr)
        {
            return GeometryEngine.UtmZone(GeometryEngine.Project(g, sr, wgs84));
        }

        private static double RadiansPerUnit(SpatialReference sr)
        {
            if (GeometryEngine.CoordinateSystemOf(sr) is ProjNet.CoordinateSystems.GeographicCoordinateSystem geographic)
                return geographic.AngularUnit.RadiansPerUnit;
            throw new ArgumentException("An angular unit needs a geographic spatial reference, not " + (sr.WKIDSpecified ? sr.WKID.ToString() : sr.WKT));
        }

        // The polygons that the noded linework bounds.
        private static IEnumerable<NtsGeometry> Faces(NtsGeometry lines)
        {
            var polygonizer = new Polygonizer();
            polygonizer.Add(lines);
            return polygonizer.GetPolygons();
        }

        // The simple parts of a geometry (collections flattened).
        private static List<NtsGeometry> Parts(NtsGeometry g)
        {
            var parts = new List<NtsGeometry>();
            for (int i = 0; i < g.NumGeometries; i++)
            {
                NtsGeometry part = g.GetGeometryN(i);
                if (part is GeometryCollection)
                    parts.AddRange(Parts(part));
                else if (!part.IsEmpty)
                    parts.Add(part);
            }
            return parts;
        }

        // The linework of a geometry: a polygon's boundary, a line itself.
        private static NtsGeometry Lines(NtsGeometry g)
        {
            return g.Dimension == Dimension.Surface ? g.Boundary : g;
        }

        private static Func<NtsGeometry, NtsGeometry, bool> Predicate(esriGeometryRelationEnum relation, string relationParam)
        {
            switch (relation)
            {
                case esriGeometryRelationEnum.esriGeometryRelationCross: return (a, b) => a.Crosses(b);
                case esriGeometryRelationEnum.esriGeometryRelationDisjoint: return (a, b) => a.Disjoint(b);
                case esriGeometryRelationEnum.esriGeometryRelationIn: return (a, b) => a.CoveredBy(b);
                case esriGeometryRelationEnum.esriGeometryRelationWithin: return (a, b) => a.Within(b);
                case esriGeometryRelationEnum.esriGeometryRelationOverlap: return (a, b) => a.Overlaps(b);
                case esriGeometryRelationEnum.esriGeometryRelationTouch: return (a, b) => a.Touches(b);
                case esriGeometryRelationEnum.esriGeometryRelationIntersection: return (a, b) => a.Intersects(b);
                case esriGeometryRelationEnum.esriGeometryRelationInteriorIntersection: return (a, b) => a.Relate(b, "T********");
                case esriGeometryRelationEnum.esriGeometryRelationLineTouch: return (a, b) => a.Touches(b) && a.Intersection(b).Dimension == Dimension.Curve;
                case esriGeometryRelationEnum.esriGeometryRelationPointTouch: return (a, b) => a.Touches(b) && a.Intersection(b).Dimension == Dimension.Point;
                case esriGeometryRelationEnum.esriGeometryRelationLineCoincidence:
                    return (a, b) => a.Dimension > Dimension.Point && b.Dimension > Dimension.Point && Lines(a).Intersection(Lines(b)).Dimension == Dimension.Curve;
                default:
                    Match pattern = Regex.Match(relationParam ?? string.Empty, @"^\s*(?:RELATE\s*\(\s*G1\s*,\s*G2\s*,\s*'([TF*012]{9})'\s*\)|([TF*012]{9}))\s*$", RegexOptions.IgnoreCase);
                    if (!pattern.Success)
                        throw new ArgumentException("Invalid relation parameter: " + relationParam);
                    string matrix = (pattern.Groups[1].Success ? pattern.Groups[1].Value : pattern.Groups[2].Value).ToUpperInvariant();
                    return (a, b) => a.Relate(b, matrix);
            }
        }
    }
}
