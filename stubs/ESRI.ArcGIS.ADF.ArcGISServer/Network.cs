// Stand-in for the GIS server's network analysis extension of a map service (behind NAServerProxy and
// its DCOM form): plain engines over the service's data folder (services/<name>.MapServer/: the network
// description, the Streets edges as a RecordSet of polylines, and NALayers/<layer>.xml, the solver
// parameters of each network layer, whose type gives the layer type). Every solve locates its inputs
// on the nearest edge point (beyond MaxSnapTolerance a location fails, or is dropped with a warning
// when IgnoreInvalidLocations); a route joins its stops in order (nearest unvisited next with
// FindBestSequence) by straight legs; closest facility takes each incident's nearest facilities within
// the cutoff; a service area is the buffer of each facility per break (rings with
// SplitPolygonsAtBreaks) and the edge parts inside it. Barriers are returned, not routed around.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ADF.Connection.AGS;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Distance;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;
using NtsPoint = NetTopologySuite.Geometries.Point;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    internal class Network
    {
        private const int WarningMessage = 50;

        private readonly SiteServerContext site;

        internal Network(ESRI.ArcGIS.Server.IServerContext context)
        {
            site = SiteData.Context(context);
            if (site.Extension("NAServer") == null)
                throw new InvalidOperationException("The service " + site.Name + " has no network analysis capability.");
        }

        private IEnumerable<string> Layers
        {
            get
            {
                string folder = System.IO.Path.Combine(site.DataPath, "NALayers");
                return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").Select(System.IO.Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal) : Enumerable.Empty<string>();
            }
        }

        internal string[] LayerNames(esriNAServerLayerType type)
        {
            return Layers.Where(layer => LayerType(SolverParameters(layer)) == type).ToArray();
        }

        internal NAServerNetworkDescription Description(string layer)
        {
            SolverParameters(layer);
            return SiteData.Read<NAServerNetworkDescription>(site, "NetworkDescription.xml");
        }

        internal NAServerSolverParams SolverParameters(string layer)
        {
            if (!Layers.Contains(layer))
                throw new ArgumentException("Network Layer '" + layer + "' not found.");
            return SiteData.Read<NAServerSolverParams>(site, System.IO.Path.Combine("NALayers", layer + ".xml"));
        }

        private static esriNAServerLayerType LayerType(NAServerSolverParams solverParams)
        {
            if (solverParams is NAServerRouteParams)
                return esriNAServerLayerType.esriNAServerRouteLayer;
            return solverParams is NAServerClosestFacilityParams ? esriNAServerLayerType.esriNAServerClosestFacilityLayer : esriNAServerLayerType.esriNAServerServiceAreaLayer;
        }

        internal NAServerSolverResults Solve(NAServerSolverParams solverParams)
        {
            Solver solver = new Solver(this, solverParams);
            NAServerSolverResults results;
            if (solverParams is NAServerRouteParams)
                results = solver.Route((NAServerRouteParams)solverParams);
            else if (solverParams is NAServerClosestFacilityParams)
                results = solver.ClosestFacility((NAServerClosestFacilityParams)solverParams);
            else
                results = solver.ServiceArea((NAServerServiceAreaParams)solverParams);
            results.Barriers = solverParams.ReturnBarriers ? solver.Unlocated(solverParams.Barriers) : null;
            results.PolylineBarriers = solverParams.ReturnPolylineBarriers ? solver.Unlocated(solverParams.PolylineBarriers) : null;
            results.PolygonBarriers = solverParams.ReturnPolygonBarriers ? solver.Unlocated(solverParams.PolygonBarriers) : null;
            results.SolveMessages = new GPMessages { GPMessages1 = solver.Messages.ToArray() };
            return results;
        }

        /// <summary>
        /// A location as the solver uses it: its name and its point on the network.
        /// </summary>
        private class Location
        {
            internal string Name;
            internal NtsGeometry Shape;
            internal int ID;
        }

        /// <summary>
        /// One solve: the network's edges and spatial reference, the output reference and the
        /// messages.
        /// </summary>
        private class Solver
        {
            private readonly Network network;
            private readonly NAServerSolverParams solverParams;
            private readonly List<LineString> edges = new List<LineString>();
            private readonly SpatialReference networkSR;
            private readonly SpatialReference outSR;
            private readonly double metersPerUnit;
            private readonly string impedance;
            internal readonly List<GPMessage> Messages = new List<GPMessage>();

            internal Solver(Network network, NAServerSolverParams solverParams)
            {
                this.network = network;
                this.solverParams = solverParams;
                NAServerNetworkDescription description = SiteData.Read<NAServerNetworkDescription>(network.site, "NetworkDescription.xml");
                IEnumerable<string> named = new[] { solverParams.ImpedanceAttributeName }
                    .Concat(solverParams.RestrictionAttributeNames ?? new string[0])
                    .Concat(solverParams.AccumulateAttributeNames ?? new string[0])
                    .Concat((solverParams.AttributeParameterValues ?? new NAAttributeParameterValue[0]).Select(a => a.AttributeName));
                foreach (string name in named)
                    if (!description.NetworkAttributes.Any(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)))
                        throw new ArgumentException("The attribute " + name + " is not part of the network " + description.Name + ".");
                // The restriction, accumulate and parameter attribute names are only checked
                // against the network description. Unlike the ArcGIS Server network solver, which
                // applies restrictions and accumulates attributes along the traversed edges, this
                // stub does neither.
                impedance = solverParams.ImpedanceAttributeName;
                RecordSet streets = SiteData.Read<RecordSet>(network.site, "Streets.xml");
                int shape = Array.FindIndex(streets.Fields.FieldArray, f => f.Type == esriFieldType.esriFieldTypeGeometry);
                networkSR = streets.Fields.FieldArray[shape].GeometryDef.SpatialReference;
                foreach (Record record in streets.Records)
                    foreach (LineString line in Lines(GeometryEngine.ToNts((Geometry)record.Values[shape])))
                        edges.Add(line);
                outSR = solverParams.OutputSpatialReference ?? networkSR;
                metersPerUnit = GeometryEngine.MetersPerUnit(networkSR);
            }

            private static IEnumerable<LineString> Lines(NtsGeometry geometry)
            {
                for (int i = 0; i < geometry.NumGeometries; i++)
                    if (geometry.GetGeometryN(i) is LineString && !geometry.GetGeometryN(i).IsEmpty)
                        yield return (LineString)geometry.GetGeometryN(i);
            }

            internal NAServerRouteResults Route(NAServerRouteParams routeParams)
            {
                List<Location> stops = Locate(routeParams.Stops, "Stops");
                if (stops.Count < 2)
                    throw new InvalidOperationException("A route needs at least two located stops; " + stops.Count + " found.");
                List<Location> order = routeParams.FindBestSequence ? BestSequence(stops, routeParams.PreserveFirstStop, routeParams.PreserveLastStop) : stops;
                // The route shape joins the snapped stops with straight segments. The real solver
                // traces the route along the network's edges, so shapes and totals here differ
                // from what the actual service returns.
                NtsGeometry line = GeometryEngine.Factory.CreateLineString(order.Select(s => s.Shape.Coordinate).ToArray());
                string name = order[0].Name + " - " + order[order.Count - 1].Name;
                Table routes = RoutesTable();
                routes.Add(routeParams.OutputLines == esriNAOutputLineType.esriNAOutputLineNone ? null : line, name, Impedance(line));
                Table stopsTable = NewTable(esriGeometryType.esriGeometryPoint, "Name", "Sequence");
                foreach (Location stop in stops)
                    stopsTable.Add(stop.Shape, stop.Name, order.IndexOf(stop) + 1);
                return new NAServerRouteResults
                {
                    Routes = routes.RecordSet,
                    Stops = stopsTable.RecordSet,
                    CompactDirections = routeParams.ReturnCompactDirections
                        ? new[] { Directions(1, name, order, routeParams.DirectionsLengthUnits, routeParams.StartTime) } : null,
                };
            }

            /// <summary>
            /// Nearest unvisited stop next, from the first stop when it is kept, else from the
            /// start that gives the shortest tour; a kept last stop stays last.
            /// </summary>
            private static List<Location> BestSequence(List<Location> stops, bool preserveFirst, bool preserveLast)
            {
                Location last = preserveLast ? stops[stops.Count - 1] : null;
                List<Location> candidates = stops.Where(s => s != last).ToList();
                List<Location> best = null;
                // The sequence is chosen by straight-line distance between stops. The real solver
                // orders stops by network travel cost under the chosen impedance.
                foreach (Location start in preserveFirst ? candidates.Take(1) : candidates)
                {
                    List<Location> tour = new List<Location> { start };
                    List<Location> rest = candidates.Where(s => s != start).ToList();
                    while (rest.Count > 0)
                    {
                        Location next = rest.OrderBy(s => s.Shape.Distance(tour[tour.Count - 1].Shape)).First();
                        tour.Add(next);
                        rest.Remove(next);
                    }
                    if (last != null)
                        tour.Add(last);
                    if (best == null || Length(tour) < Length(best))
                        best = tour;
                }
                return best;
            }

            private static double Length(List<Location> tour)
            {
                double length = 0;
                for (int i = 1; i < tour.Count; i++)
                    length += tour[i - 1].Shape.Distance(tour[i].Shape);
                return length;
            }

            internal NAServerClosestFacilityResults ClosestFacility(NAServerClosestFacilityParams cfParams)
            {
                List<Location> incidents = Locate(cfParams.Incidents, "Incidents");
                List<Location> facilities = Locate(cfParams.Facilities, "Facilities");
                if (incidents.Count == 0 || facilities.Count == 0)
                    throw new InvalidOperationException("Closest facility needs at least one located incident and one located facility.");
                double? cutoff = cfParams.DefaultCutoff == null ? (double?)null : Convert.ToDouble(cfParams.DefaultCutoff, CultureInfo.InvariantCulture);
                bool toFacility = cfParams.TravelDirection == esriNATravelDirection.esriNATravelDirectionToFacility;
                Table routes = RoutesTable("IncidentID", "FacilityID", "FacilityRank");
                List<NACompactStreetDirections> directions = new List<NACompactStreetDirections>();
                foreach (Location incident in incidents)
                {
                    int rank = 0;
                    // Facilities are filtered by the cutoff and ranked by straight-line distance
                    // to the incident. The real closest facility solver measures both as network
                    // cost along the edges, with the layer's impedance.
                    foreach (Location facility in facilities
                        .Where(f => cutoff == null || Impedance(f.Shape, incident.Shape) <= cutoff.Value)
                        .OrderBy(f => f.Shape.Distance(incident.Shape))
                        .Take(Math.Max(1, cfParams.DefaultTargetFacilityCount)))
                    {
                        Location[] ends = toFacility ? new[] { incident, facility } : new[] { facility, incident };
                        NtsGeometry line = GeometryEngine.Factory.CreateLineString(new[] { ends[0].Shape.Coordinate, ends[1].Shape.Coordinate });
                        string name = ends[0].Name + " - " + ends[1].Name;
                        routes.Add(cfParams.OutputLines == esriNAOutputLineType.esriNAOutputLineNone ? null : line, name, Impedance(line), incident.ID, facility.ID, ++rank);
                        directions.Add(Directions(routes.Count, name, ends.ToList(), cfParams.DirectionsLengthUnits, DateTime.MinValue));
                    }
                }
                return new NAServerClosestFacilityResults
                {
                    CFRoutes = routes.RecordSet,
                    Incidents = Points(incidents),
                    Facilities = Points(facilities),
                    CompactDirections = cfParams.ReturnCompactDirections ? directions.ToArray() : null,
                };
            }

            internal NAServerServiceAreaResults ServiceArea(NAServerServiceAreaParams saParams)
            {
                List<Location> facilities = Locate(saParams.Facilities, "Facilities");
                if (facilities.Count == 0)
                    throw new InvalidOperationException("A service area needs at least one located facility.");
                Table polygons = NewTable(esriGeometryType.esriGeometryPolygon, "FacilityID", "Name", "FromBreak", "ToBreak");
                Table lines = NewTable(esriGeometryType.esriGeometryPolyline, "FacilityID", "FromBreak", "ToBreak");
                foreach (Location facility in facilities)
                {
                    double from = 0;
                    NtsGeometry inner = null;
                    foreach (double to in (saParams.DefaultBreaks ?? new double[0]).OrderBy(b => b))
                    {
                        // Each area is a circle whose radius is the break value taken as meters,
                        // whatever the impedance attribute is. The real service area solver builds
                        // its polygons from the part of the network reachable within the break's
                        // cost.
                        NtsGeometry disk = facility.Shape.Buffer(to / metersPerUnit);
                        bool ring = saParams.SplitPolygonsAtBreaks && inner != null;
                        NtsGeometry area = ring ? disk.Difference(inner) : disk;
                        double start = saParams.SplitPolygonsAtBreaks ? from : 0;
                        polygons.Add(area, facility.ID, facility.Name + " : " + start.ToString(CultureInfo.InvariantCulture) + " - " + to.ToString(CultureInfo.InvariantCulture), start, to);
                        foreach (LineString edge in edges)
                        {
                            NtsGeometry part = edge.Intersection(area);
                            if (Lines(part).Any())
                                lines.Add(GeometryEngine.Factory.CreateMultiLineString(Lines(part).ToArray()), facility.ID, start, to);
                        }
                        from = to;
                        inner = disk;
                    }
                }
                return new NAServerServiceAreaResults
                {
                    SAPolygons = saParams.OutputPolygons != esriNAOutputPolygonType.esriNAOutputPolygonNone ? polygons.RecordSet : null,
                    SALines = saParams.OutputLines != esriNAOutputLineType.esriNAOutputLineNone ? lines.RecordSet : null,
                    Facilities = Points(facilities),
                };
            }

            private Table RoutesTable(params string[] more)
            {
                string[] fields = new[] { "Name", "Total_" + impedance }.Concat(more).ToArray();
                return NewTable(esriGeometryType.esriGeometryPolyline, fields);
            }

            private Table NewTable(esriGeometryType geometryType, params string[] names)
            {
                return new Table(geometryType, outSR, g => GeometryEngine.FromNts(GeometryEngine.Project(g, networkSR, outSR), outSR), names);
            }

            private RecordSet Points(List<Location> locations)
            {
                Table table = NewTable(esriGeometryType.esriGeometryPoint, "Name");
                foreach (Location location in locations)
                    table.Add(location.Shape, location.Name);
                return table.RecordSet;
            }

            /// <summary>
            /// Barriers as they were given, named as locations are.
            /// </summary>
            internal RecordSet Unlocated(NAServerLocations locations)
            {
                if (locations == null)
                    return null;
                List<Location> given = Given(locations);
                Table table = NewTable(given.Count == 0 ? esriGeometryType.esriGeometryPoint : GeometryType(given[0].Shape), "Name");
                foreach (Location location in given)
                    table.Add(location.Shape, location.Name);
                return table.RecordSet;
            }

            private static esriGeometryType GeometryType(NtsGeometry geometry)
            {
                if (geometry is IPolygonal)
                    return esriGeometryType.esriGeometryPolygon;
                return geometry is ILineal ? esriGeometryType.esriGeometryPolyline : esriGeometryType.esriGeometryPoint;
            }

            private NACompactStreetDirections Directions(int id, string name, List<Location> order, esriNetworkAttributeUnits units, DateTime startTime)
            {
                double perUnit = MetersPer(units);
                List<NACompactStreetDirection> legs = new List<NACompactStreetDirection>();
                for (int i = 1; i < order.Count; i++)
                    legs.Add(new NACompactStreetDirection
                    {
                        Text = "Go from " + order[i - 1].Name + " to " + order[i].Name,
                        Length = order[i - 1].Shape.Distance(order[i].Shape) * metersPerUnit / perUnit,
                        ETA = startTime,
                        ManeuverType = "esriDMTStraight",
                    });
                NtsGeometry line = GeometryEngine.Factory.CreateLineString(order.Select(s => s.Shape.Coordinate).ToArray());
                return new NACompactStreetDirections
                {
                    RouteID = id,
                    RouteName = name,
                    Summary = new NACompactStreetDirectionSummary
                    {
                        TotalLength = legs.Sum(l => l.Length),
                        Envelope = GeometryEngine.ToEnvelopeN(GeometryEngine.Project(line, networkSR, outSR), outSR),
                    },
                    Directions = legs.ToArray(),
                };
            }

            private static double MetersPer(esriNetworkAttributeUnits units)
            {
                switch (units)
                {
                    case esriNetworkAttributeUnits.esriNAUKilometers: return 1000;
                    case esriNetworkAttributeUnits.esriNAUMiles: return 1609.344;
                    case esriNetworkAttributeUnits.esriNAUNauticalMiles: return 1852;
                    default: return 1;
                }
            }

            /// <summary>
            /// The impedance (the network's length in meters) of a line, or between two points.
            /// </summary>
            private double Impedance(NtsGeometry line)
            {
                // This is plain geometric length in meters, and ImpedanceAttributeName is ignored
                // here. The real solver sums the cost of that network attribute, such as time or
                // distance, over the edges it traverses.
                return line.Length * metersPerUnit;
            }

            private double Impedance(NtsGeometry a, NtsGeometry b)
            {
                return a.Distance(b) * metersPerUnit;
            }

            /// <summary>
            /// The locations on the nearest edge point; one beyond MaxSnapTolerance fails, or is
            /// dropped with a warning when IgnoreInvalidLocations.
            /// </summary>
            private List<Location> Locate(NAServerLocations locations, string className)
            {
                double tolerance = solverParams.MaxSnapTolerance * MetersPer(solverParams.SnapToleranceUnits) / metersPerUnit;
                List<Location> located = new List<Location>();
                foreach (Location location in Given(locations))
                {
                    Coordinate nearest = null;
                    double distance = double.MaxValue;
                    foreach (LineString edge in edges)
                    {
                        Coordinate[] points = DistanceOp.NearestPoints(edge, location.Shape.Centroid);
                        double d = points[0].Distance(points[1]);
                        if (d < distance)
                        {
                            distance = d;
                            nearest = points[0];
                        }
                    }
                    if (nearest == null || distance > tolerance)
                    {
                        string text = "Location \"" + location.Name + "\" in \"" + className + "\" is unlocated: it is farther than the snap tolerance from the network.";
                        if (!solverParams.IgnoreInvalidLocations)
                            throw new InvalidOperationException(text);
                        Messages.Add(new GPMessage { MessageType = WarningMessage, MessageDesc = text });
                        continue;
                    }
                    location.Shape = GeometryEngine.Factory.CreatePoint(nearest);
                    location.ID = located.Count + 1;
                    located.Add(location);
                }
                return located;
            }

            private static double MetersPer(esriUnits units)
            {
                switch (units)
                {
                    case esriUnits.esriKilometers: return 1000;
                    case esriUnits.esriFeet: return 0.3048;
                    case esriUnits.esriMiles: return 1609.344;
                    case esriUnits.esriYards: return 0.9144;
                    case esriUnits.esriNauticalMiles: return 1852;
                    default: return 1;
                }
            }

            /// <summary>
            /// The given locations in the network's reference: X/Y sets, Shapes with attributes,
            /// or a map layer's features; named by their Name, else "Location n".
            /// </summary>
            private List<Location> Given(NAServerLocations locations)
            {
                List<Location> given = new List<Location>();
                if (locations is NAServerPropertySets)
                {
                    foreach (PropertySet set in ((NAServerPropertySets)locations).PropertySets ?? new PropertySet[0])
                    {
                        Dictionary<string, object> values = (set.PropertyArray ?? new PropertySetProperty[0])
                            .GroupBy(p => p.Key, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First().Value, StringComparer.OrdinalIgnoreCase);
                        object shape, x, y, name;
                        NtsGeometry geometry;
                        if (values.TryGetValue("Shape", out shape) && shape is Geometry)
                            geometry = GeometryEngine.Project(GeometryEngine.ToNts((Geometry)shape), GeometryEngine.SpatialReferenceOf((Geometry)shape) ?? networkSR, networkSR);
                        else if (values.TryGetValue("X", out x) && values.TryGetValue("Y", out y))
                            geometry = GeometryEngine.Factory.CreatePoint(new Coordinate(Convert.ToDouble(x, CultureInfo.InvariantCulture), Convert.ToDouble(y, CultureInfo.InvariantCulture)));
                        else
                            throw new ArgumentException("Location " + (given.Count + 1) + " has neither a Shape nor X and Y.");
                        values.TryGetValue("Name", out name);
                        given.Add(new Location { Name = name as string ?? "Location " + (given.Count + 1), Shape = geometry });
                    }
                }
                else if (locations is NAServerDataLayer)
                {
                    NAServerDataLayer layer = (NAServerDataLayer)locations;
                    foreach (KeyValuePair<string, NtsGeometry> feature in network.LayerFeatures(layer.DataLayerName, layer.QueryFilter, networkSR))
                        given.Add(new Location { Name = feature.Key ?? "Location " + (given.Count + 1), Shape = feature.Value });
                }
                return given;
            }
        }

        /// <summary>
        /// The named map layer's features that the filter selects: their Name and shape.
        /// </summary>
        private IEnumerable<KeyValuePair<string, NtsGeometry>> LayerFeatures(string layerName, QueryFilter filter, SpatialReference networkSR)
        {
            MapLayerInfo layer = (SiteData.Read<MapServerInfo>(site, "MapServerInfo.xml").MapLayerInfos ?? new MapLayerInfo[0]).FirstOrDefault(l => l.Name == layerName);
            if (layer == null)
                throw new ArgumentException("The map has no layer " + layerName + ".");
            RecordSet rows = SiteData.Read<RecordSet>(site, "Table" + layer.LayerID.ToString(CultureInfo.InvariantCulture) + ".xml");
            int name = RecordSelection.FieldIndex(rows.Fields, "Name");
            foreach (Record record in RecordSelection.Select(rows, filter, null))
                yield return new KeyValuePair<string, NtsGeometry>(name < 0 ? null : record.Values[name] as string,
                    GeometryEngine.Project(GeometryEngine.ToNts(RecordSelection.Shape(rows.Fields, record)), RecordSelection.SpatialReferenceOf(rows.Fields), networkSR));
        }

        /// <summary>
        /// A RecordSet being built: ObjectID, the named fields, then Shape (null for a route
        /// without lines); shapes go from the network's reference to the output reference.
        /// </summary>
        private class Table
        {
            private readonly List<Record> records = new List<Record>();
            private readonly esriGeometryType geometryType;
            private readonly SpatialReference sr;
            private readonly Func<NtsGeometry, Geometry> output;
            private readonly string[] names;

            internal Table(esriGeometryType geometryType, SpatialReference sr, Func<NtsGeometry, Geometry> output, string[] names)
            {
                this.geometryType = geometryType;
                this.sr = sr;
                this.output = output;
                this.names = names;
            }

            internal int Count { get { return records.Count; } }

            internal void Add(NtsGeometry shape, params object[] values)
            {
                List<object> row = new List<object> { records.Count + 1 };
                row.AddRange(values);
                row.Add(shape == null ? null : output(shape));
                records.Add(new Record { Values = row.ToArray() });
            }

            internal RecordSet RecordSet
            {
                get
                {
                    List<Field> fields = new List<Field> { new Field { Name = "ObjectID", AliasName = "ObjectID", Type = esriFieldType.esriFieldTypeOID } };
                    object[] first = records.Count > 0 ? records[0].Values : null;
                    for (int i = 0; i < names.Length; i++)
                        fields.Add(new Field { Name = names[i], AliasName = names[i], Type = FieldType(first == null ? null : first[i + 1]) });
                    fields.Add(new Field { Name = "Shape", AliasName = "Shape", Type = esriFieldType.esriFieldTypeGeometry, GeometryDef = new GeometryDef { GeometryType = geometryType, SpatialReference = sr } });
                    return new RecordSet { Fields = new Fields { FieldArray = fields.ToArray() }, Records = records.ToArray() };
                }
            }

            private static esriFieldType FieldType(object value)
            {
                if (value is int)
                    return esriFieldType.esriFieldTypeInteger;
                return value is double ? esriFieldType.esriFieldTypeDouble : esriFieldType.esriFieldTypeString;
            }
        }
    }
}
