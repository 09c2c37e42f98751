/*
 * Runs the GeometryServer operations as HTTP GET requests against one shared WebHost and checks
 * their answers, then checks the rules behind those answers. CreateHost builds the host once and
 * edits its site.xml before any test sends a request. Call builds each request: it fills in
 * default parameters, URL-encodes the values and picks the service path. Json, Geometry, Array and
 * Numbers unpack the JSON answers, and Area gives a signed ring area for checking orientation. One
 * test instead runs InApp.BevelRatio inside the app through host.Run, to read a handler field that
 * no answer shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Xunit;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// The GeometryServer's jobs, each a request through the app as RestModule joins it, on a copy of
    /// the seed site (with a stopped geometry service added), then its rules: the spatial-reference
    /// and unit tables, ring orientation, envelopes, the service lookup and the mended slips.
    /// </summary>
    public class GeometryServerTests
    {
        /// <summary>
        /// Built once, when the class is first used, and shared by every test, so the added Resting
        /// service is already in site.xml before any request is sent.
        /// </summary>
        private static readonly WebHost host = CreateHost();

        /// <summary>
        /// The ring runs clockwise, (0,0) up to (0,10) and then right, so Area gives it +100.
        /// </summary>
        private const string SQ = "{\"rings\":[[[0,0],[0,10],[10,10],[10,0],[0,0]]]}";
        /// <summary>
        /// The same square moved by 5 on both axes. It overlaps SQ in a 5x5 square, so the
        /// intersect is 25, the difference 100-25=75 and the union 100+100-25=175.
        /// </summary>
        private const string SQ2 = "{\"rings\":[[[5,5],[5,15],[15,15],[15,5],[5,5]]]}";
        private const string PG = "{\"geometryType\":\"esriGeometryPolygon\",\"geometries\":[" + SQ + "]}";
        /// <summary>
        /// A horizontal line at y=5 from x=-5 to x=15. It crosses the whole of SQ, so a cut gives
        /// two 10x5 halves of area 50 each.
        /// </summary>
        private const string LN = "{\"paths\":[[[-5,5],[15,5]]]}";
        /// <summary>
        /// The same 0..10 square as SQ, sent as an envelope, for the tests that check envelope
        /// input.
        /// </summary>
        private const string ENV = "{\"geometryType\":\"esriGeometryEnvelope\",\"geometries\":[{\"xmin\":0,\"ymin\":0,\"xmax\":10,\"ymax\":10}]}";

        /// <summary>
        /// Inserts a GeometryServer service named Resting right after the Geometry service. Its
        /// status is Stopped while WebEnabled is true, so the lookup test can tell a stopped but
        /// reachable service apart from a started one.
        /// </summary>
        private static WebHost CreateHost()
        {
            WebHost created = RestHost.Create();
            string file = Path.Combine(created.SiteDir, "site.xml");
            XDocument site = XDocument.Load(file);
            // First throws if the site has no service named Geometry, so the seed site must
            // contain one.
            site.Root.Elements("Service").First(s => (string)s.Attribute("name") == "Geometry")
                .AddAfterSelf(new XElement("Service", new XAttribute("name", "Resting"), new XAttribute("type", "GeometryServer"),
                    new XAttribute("folder", ""), new XAttribute("status", "Stopped"), new XElement("Info", new XElement("WebEnabled", "true"))));
            // Saved back to the same file before the host is returned, so requests read the edited
            // site.
            site.Save(file);
            return created;
        }

        /// <summary>
        /// Runs inside the web app.
        /// </summary>
        private static class InApp
        {
            internal static string BevelRatio()
            {
                System.Web.HttpContext context = System.Web.HttpContext.Current;
                // Called for its effect on the current context before the factory builds a
                // handler; its return value is discarded.
                RestRequest.GetRestRequest(context);
                // The cast only succeeds when the request path routes to the offset operation; any
                // other handler type throws InvalidCastException.
                var handler = (GeometryServer.OffsetGeometryRequestHandler)new RequestHandlerFactory(context).CreateHandler();
                handler.ProcessRequest();
                // Invariant culture keeps the decimal point, so a ratio of 1.1 comes back as "1.1"
                // on any server culture.
                return handler.BevelRatio.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The body of an operation's answer: f=json and sr=3857 unless given; values are URL-encoded.
        /// </summary>
        private static string Call(string operation, params string[] parameters)
        {
            var all = new List<string>(parameters);
            // A caller's own f, such as f=html or f=help, replaces the default.
            if (!all.Any(p => p.StartsWith("f=")))
                all.Add("f=json");
            // Any parameter starting with "sr=" counts as given, even an empty "sr=". That is how
            // the bad-parameter test sends a missing sr.
            if (!all.Any(p => p.StartsWith("sr=")))
                all.Add("sr=3857");
            // Each parameter is split at its first '='. The name is kept as written and only the
            // value is escaped, so JSON braces, quotes and commas arrive intact. A parameter with
            // no '=' gives IndexOf -1, so the name part is empty and the whole string is escaped.
            string query = string.Join("&", all.Select(p => p.Substring(0, p.IndexOf('=') + 1) + Uri.EscapeDataString(p.Substring(p.IndexOf('=') + 1))));
            // An operation containing '/' is used as a full path under services/, such as
            // "Nope/GeometryServer/project". A bare name goes to the Geometry service.
            return host.Send("GET", "services/" + (operation.Contains("/") ? operation : "Geometry/GeometryServer/" + operation) + "?" + query, null).Body;
        }

        private static Dictionary<string, object> Json(string operation, params string[] parameters)
        {
            string body = Call(operation, parameters);
            // DeserializeObject gives dictionaries for JSON objects and object arrays for JSON
            // arrays. Numbers come back as int or decimal, which is why Numbers converts them.
            var json = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(body);
            // The whole body is the failure message, so a failed test shows the server's answer.
            Assert.False(json.ContainsKey("error"), body);
            return json;
        }

        private static object[] Array(object value)
        {
            return (object[])value;
        }

        private static double[] Numbers(object value)
        {
            return Array(value).Select(Convert.ToDouble).ToArray();
        }

        private static Dictionary<string, object> Geometry(Dictionary<string, object> json, int index = 0)
        {
            // Handles both answer shapes: a "geometries" array, read at index, or a single
            // "geometry".
            return (Dictionary<string, object>)(json.ContainsKey("geometries") ? Array(json["geometries"])[index] : json["geometry"]);
        }

        // The signed area of the rings: clockwise (outer) rings count positive, counter-clockwise (holes) negative.
        private static double Area(Dictionary<string, object> polygon)
        {
            // Uses the shoelace formula on each closed ring; the last pair is the second-to-last
            // point to the closing point, which repeats the first. For SQ the cross terms sum to
            // -200, and negating and halving gives +100. The hole [2,2],[4,2],[4,4],[2,4] sums to
            // +8, giving -4.
            return Array(polygon["rings"]).Select(r => Array(r).Select(Numbers).ToArray()).Sum(ring =>
                -Enumerable.Range(0, ring.Length - 1).Sum(i => ring[i][0] * ring[i + 1][1] - ring[i + 1][0] * ring[i][1]) / 2);
        }

        private static string Points(string geometryType, string coordinates)
        {
            // The coordinates are one or more comma-separated geometry objects, placed as they are
            // into the geometries array.
            return "{\"geometryType\":\"" + geometryType + "\",\"geometries\":[" + coordinates + "]}";
        }

        // ---- Jobs -------------------------------------------------------------------------------

        [Fact]
        public void ServiceDescribesItselfAndListsItsOperations()
        {
            Assert.Equal("{\"serviceDescription\":\"Geometry operations\"}", Call("Geometry/GeometryServer"));
            // Splitting on the link prefix gives one more piece than there are links, so the page
            // must hold 19 links to operations under this service.
            Assert.Equal(19, Call("Geometry/GeometryServer", "f=html").Split(new[] { "href=\"/rest/services/Geometry/GeometryServer/" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void ProjectTakesAPointToWebMercator()
        {
            // At 10°E, 50°N the expected x is 6378137 × 10 × π/180 ≈ 1113194.91. The answer's wkid
            // is 102100 even though 3857 was asked.
            var point = Geometry(Json("project", "inSR=4326", "outSR=3857", "geometries=" + Points("esriGeometryPoint", "{\"x\":10,\"y\":50}")));
            Assert.Equal(1113194.91, Convert.ToDouble(point["x"]), 2);
            Assert.Equal(6446275.84, Convert.ToDouble(point["y"]), 2);
            Assert.Equal(102100, ((Dictionary<string, object>)point["spatialReference"])["wkid"]);
        }

        [Fact]
        public void ProjectReadsNoGeometriesFromAnotherServerOnThisMachine()
        {
            // The point served from the site's output directory, on another local port than this web server's.
            WebHost web = OutputHost.Create(config => config);
            // The geometries parameter gives a URL on that host instead of inline coordinates. The
            // answer must be an error with no x, so the point was never read from that URL.
            string url = OutputHost.Serve(web, "point.json", Points("esriGeometryPoint", "{\"x\":10,\"y\":50}"));
            string body = web.Send("GET", "services/Geometry/GeometryServer/project?f=json&inSR=4326&outSR=3857&geometries="
                + Uri.EscapeDataString("{\"url\":\"" + url + "\"}"), null).Body;
            Assert.Contains("\"error\"", body);
            Assert.DoesNotContain("\"x\"", body);
        }

        [Fact]
        public void SimplifySplitsABowTie()
        {
            // The ring crosses itself at (5,5). Simplify must give two triangles of 25 each, both
            // clockwise, so their signed areas add up to 50 and do not cancel to 0.
            var polygon = Geometry(Json("simplify", "geometries=" + Points("esriGeometryPolygon", "{\"rings\":[[[0,0],[10,10],[10,0],[0,10],[0,0]]]}")));
            Assert.Equal(2, Array(polygon["rings"]).Length);
            Assert.Equal(50, Area(polygon), 6);
        }

        [Fact]
        public void SimplifyGivesAnEnvelopeBack()
        {
            // The envelope comes back unchanged, with its spatialReference taken from sr=4326.
            Assert.Equal("{\"geometryType\":\"esriGeometryEnvelope\",\"geometries\":[{\"xmin\":0,\"ymin\":0,\"xmax\":10,\"ymax\":10,\"spatialReference\":{\"wkid\":4326}}]}",
                Call("simplify", "sr=4326", "geometries={\"geometryType\":\"esriGeometryEnvelope\",\"geometries\":[{\"xmin\":0,\"ymin\":0,\"xmax\":10,\"ymax\":10}]}"));
        }

        [Fact]
        public void BufferMakesAPolygonPerGeometryAndDistance()
        {
            string points = Points("esriGeometryPoint", "{\"x\":0,\"y\":0},{\"x\":15,\"y\":0}");
            // Two points 15 m apart, buffered by 10 m and then by 20 m. The results are ordered by
            // distance and then by geometry. Each area is slightly under πr² (314.16 for r=10),
            // since the circle comes back as a polygon.
            var json = Json("buffer", "inSR=3857", "distances=10,20", "unit=9001", "geometries=" + points);
            Assert.Equal(new[] { 312.1, 312.1, 1248.6, 1248.6 }, Array(json["geometries"]).Select(g => Math.Round(Area((Dictionary<string, object>)g), 1)));
            // With unionResults the buffers made for the same distance are merged, so two
            // distances give two geometries.
            Assert.Equal(2, Array(Json("buffer", "inSR=3857", "distances=10,20", "unit=9001", "unionResults=true", "geometries=" + points)["geometries"]).Length);
        }

        [Fact]
        public void BufferInMetersOnAGeographicReferenceGoesThroughUtm()
        {
            // A 1000 m buffer around 10°E, 50°N, returned in degrees.
            var ring = Array(Array(Geometry(Json("buffer", "inSR=4326", "distances=1000", "unit=9001", "geometries=10,50"))["rings"])[0]).Select(Numbers).ToArray();
            // The ring's height is 2000 m over 111320 m per degree of latitude.
            Assert.Equal(2 * 1000 / 111320.0, ring.Max(p => p[1]) - ring.Min(p => p[1]), 3);
            // The width is divided further by cos 50°, since degrees of longitude shrink with
            // latitude.
            Assert.Equal(2 * 1000 / (111320.0 * Math.Cos(50 * Math.PI / 180)), ring.Max(p => p[0]) - ring.Min(p => p[0]), 3);
        }

        [Fact]
        public void AreasAndLengthsConvertToTheUnitsAsked()
        {
            // The 10x10 square in 3857 has area 100 m² and perimeter 40 m; 40 / 0.3048 ≈ 131.2336
            // feet for unit 9002. The area unit is given as a JSON object rather than a wkid.
            Assert.Equal("{\"areas\":[100],\"lengths\":[131.233595800525]}",
                Call("areasAndLengths", "polygons=[" + SQ + "]", "lengthUnit=9002", "areaUnit={\"areaUnit\":\"esriSquareMeters\"}"));
        }

        [Fact]
        public void LengthsConvertToTheUnitAsked()
        {
            // The segment from (0,0) to (300,400) is 500 m long; in unit 9036 that gives 0.5.
            Assert.Equal("{\"lengths\":[0.5]}", Call("lengths", "lengthUnit=9036", "polylines=[{\"paths\":[[[0,0],[300,400]]]}]"));
        }

        [Fact]
        public void LabelPointLiesInside()
        {
            var point = (Dictionary<string, object>)Array(Json("labelPoints", "polygons=[" + SQ + "]")["labelPoints"])[0];
            // The 0.001 margin requires a point strictly inside the square, not on its edge.
            Assert.InRange(Convert.ToDouble(point["x"]), 0.001, 9.999);
            Assert.InRange(Convert.ToDouble(point["y"]), 0.001, 9.999);
        }

        [Theory]
        [InlineData("relation=esriGeometryRelationWithin", "relationParam=")]
        [InlineData("relation=esriGeometryRelationRelation", "relationParam=T********")]
        [InlineData("relation=esriGeometryRelationRelation", "relationParam=RELATE(G1, G2, 'T*F**F***')")]
        public void RelationPairsThePointInsideThePolygon(string relation, string relationParam)
        {
            // Of the two points, only (5,5) lies in the square and (20,20) does not, so only pair
            // 0/0 may be listed. The cases ask the same question as a named relation, a bare
            // nine-character matrix and a RELATE(...) expression.
            Assert.Equal("{\"relations\":[{\"geometry1Index\":0,\"geometry2Index\":0}]}",
                Call("relation", relation, relationParam, "geometries1=" + Points("esriGeometryPoint", "{\"x\":5,\"y\":5},{\"x\":20,\"y\":20}"), "geometries2=" + PG));
        }

        [Fact]
        public void CutSplitsTheSquareInTwo()
        {
            var json = Json("cut", "target=" + PG, "cutter=" + LN);
            Assert.Equal(new[] { 50.0, 50.0 }, Array(json["geometries"]).Select(g => Area((Dictionary<string, object>)g)));
            // Both pieces come from target 0, the only geometry cut.
            Assert.Equal(new[] { 0.0, 0.0 }, Numbers(json["cutIndexes"]));
        }

        [Fact]
        public void DifferenceIntersectAndUnionOverlay()
        {
            string other = "geometry={\"geometryType\":\"esriGeometryPolygon\",\"geometry\":" + SQ2 + "}";
            Assert.Equal(75, Area(Geometry(Json("difference", "geometries=" + PG, other))), 6);
            Assert.Equal(25, Area(Geometry(Json("intersect", "geometries=" + PG, other))), 6);
            // Intersecting the square with LN clips the line to the square's sides at x=0 and
            // x=10.
            Assert.Equal("{\"geometryType\":\"esriGeometryPolyline\",\"geometries\":[{\"paths\":[[[0,5],[10,5]]]}]}",
                Call("intersect", "geometries=" + PG, "geometry={\"geometryType\":\"esriGeometryPolyline\",\"geometry\":" + LN + "}"));
            Assert.Equal(175, Area(Geometry(Json("union", "geometries=" + Points("esriGeometryPolygon", SQ + "," + SQ2)))), 6);
        }

        [Fact]
        public void ConvexHullAndAutoCompleteBuildPolygons()
        {
            // The hull of (0,0), (10,0) and (5,10) has area 10×10/2 = 50; the point (5,5) lies
            // inside and adds nothing.
            Assert.Equal(50, Area(Geometry(Json("convexHull", "geometries=" + Points("esriGeometryPoint", "{\"x\":0,\"y\":0},{\"x\":10,\"y\":0},{\"x\":5,\"y\":5},{\"x\":5,\"y\":10}")))), 6);
            // The two lines close the 10-wide gap between the squares along y=0 and y=10. The
            // result is one new polygon of area 100.
            var json = Json("autoComplete", "polygons=[" + SQ + ",{\"rings\":[[[20,0],[20,10],[30,10],[30,0],[20,0]]]}]",
                "polylines=[{\"paths\":[[[10,0],[20,0]]]},{\"paths\":[[[10,10],[20,10]]]}]");
            Assert.Single(Array(json["geometries"]));
            Assert.Equal(100, Area(Geometry(json)), 6);
        }

        [Fact]
        public void DensifyGeneralizeAndOffsetReshapeALine()
        {
            string line = "geometries=" + Points("esriGeometryPolyline", "{\"paths\":[[[0,0],[10,0]]]}");
            // A 10-long line at a 2.5 limit becomes four equal segments.
            Assert.Contains("\"paths\":[[[0,0],[2.5,0],[5,0],[7.5,0],[10,0]]]", Call("densify", "maxSegmentLength=2.5", line));
            // The middle vertex deviates by 0.1, below 0.5, so it is dropped.
            Assert.Contains("\"paths\":[[[0,0],[10,0]]]", Call("generalize", "maxDeviation=0.5", "geometries=" + Points("esriGeometryPolyline", "{\"paths\":[[[0,0],[5,0.1],[10,0]]]}")));
            // An offset of 2 moves the line heading along +x to y=2.
            Assert.Contains("\"paths\":[[[0,2],[10,2]]]", Call("offset", "offsetDistance=2", line));
        }

        [Fact]
        public void DistanceConvertsToTheUnitAsked()
        {
            string[] pair = { "geometry1={\"geometryType\":\"esriGeometryPoint\",\"geometry\":{\"x\":0,\"y\":0}}", "geometry2={\"geometryType\":\"esriGeometryPoint\",\"geometry\":{\"x\":300,\"y\":400}}" };
            Assert.Equal("{\"distance\":500}", Call("distance", pair));
            // The same 500 m distance, reported in unit 9036 as 0.5.
            Assert.Equal("{\"distance\":0.5}", Call("distance", pair.Concat(new[] { "distanceUnit=9036" }).ToArray()));
        }

        [Fact]
        public void TrimExtendAndReshapeReturnTheirInput()
        {
            // With extendHow=0, the line comes back unchanged even though the trimExtendTo line
            // lies at x=20, past its end at 15.
            Assert.Contains("\"paths\":[[[-5,5],[15,5]]]", Call("trimExtend", "extendHow=0", "polylines=[" + LN + "]", "trimExtendTo={\"paths\":[[[20,0],[20,10]]]}"));
            // The reshaper line enters the square but does not cross it, and the area stays 100.
            Assert.Equal(100, Area(Geometry(Json("reshape", "target={\"geometryType\":\"esriGeometryPolygon\",\"geometry\":" + SQ + "}", "reshaper={\"paths\":[[[5,-5],[5,5]]]}"))), 6);
        }

        [Fact]
        public void HtmlPageShowsTheFormAndTheResults()
        {
            string page = Call("cut", "f=html", "target=" + PG, "cutter=" + LN);
            Assert.Contains("<form", page);
            // Tags become spaces and whitespace runs collapse to one space, so the text matches
            // however the markup splits it.
            Assert.Contains("Cut Indexes: 0, 0", System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(page, "<[^>]*>", " "), @"\s+", " "));
        }

        [Theory]
        [InlineData("sr=", "The parameter sr is not specified.")]
        [InlineData("polylines=[{\"paths\":[[[0,0],[300", "JSON syntax error.")]
        [InlineData("lengthUnit=9099", "Linear unit WKID not supported: 9099")]
        public void BadParametersGiveTheCodesError(string parameter, string error)
        {
            // The broken polylines case is sent alone, so it is the polylines value that gets
            // read. The other cases add valid polylines, so only the parameter under test is
            // wrong.
            Assert.Contains(error, Call("lengths", parameter.StartsWith("polylines") ? new[] { parameter } : new[] { parameter, "polylines=[{\"paths\":[[[0,0],[300,400]]]}]" }));
        }

        // ---- Rules ------------------------------------------------------------------------------

        [Theory]
        [InlineData("Geometry/GeometryServer", "Geometry")]
        [InlineData("Nope/GeometryServer", "Nope")]
        [InlineData("Resting/GeometryServer", "Resting")]
        [InlineData("Map1/GeometryServer", "Map1")]
        public void LookupFindsOnlyAStartedGeometryService(string path, string name)
        {
            // The path contains '/', so Call sends it as given, to a service other than Geometry
            // where the name differs.
            string body = Call(path + "/project", "inSR=4326", "outSR=4326", "geometries=1,2");
            // Only the started Geometry service may answer without the not-available message.
            // Every other name must get it, including Resting, which CreateHost adds as Stopped.
            Assert.Equal(name == "Geometry", !body.Contains("Service " + name + " (GeometryServer) is not available."));
        }

        [Theory]
        [InlineData(4326, 3857, 10, 50, 1113194.91, 6446275.84, 102100)]
        public void ProjectKnowsTheWkidTable(int inSR, int outSR, double x, double y, double outX, double outY, int wkid)
        {
            // The geometries parameter is a plain "x,y" pair, written in invariant culture so the
            // decimal point does not depend on the machine.
            var point = Geometry(Json("project", "inSR=" + inSR, "outSR=" + outSR, "geometries=" + x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + y.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            Assert.Equal(outX, Convert.ToDouble(point["x"]), 2);
            Assert.Equal(outY, Convert.ToDouble(point["y"]), 2);
            Assert.Equal(wkid, ((Dictionary<string, object>)point["spatialReference"])["wkid"]);
        }

        [Theory]
        [InlineData("outSR=27700")]
        [InlineData("outSR={\"wkt\":\"PROJCS[nonsense\"}")]
        public void ProjectRefusesAnUnknownSpatialReference(string outSR)
        {
            // Both a wkid outside the table and malformed WKT must end in an error answer.
            Assert.Contains("\"error\"", Call("project", "inSR=4326", outSR, "geometries=9,50"));
        }

        [Fact]
        public void ProjectReadsAWktSpatialReference()
        {
            string wkt = "PROJCS[\"WGS 84 / UTM zone 32N\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],"
                + "PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",9],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1]]";
            // The quotes in the WKT are escaped so it can sit as a JSON string inside outSR. The
            // point at 9°E lies on the zone's central meridian, so only its northing is checked.
            var point = Geometry(Json("project", "inSR=4326", "outSR={\"wkt\":\"" + wkt.Replace("\"", "\\\"") + "\"}", "geometries=9,50"));
            Assert.Equal(5538630.70, Convert.ToDouble(point["y"]), 1);
        }

        [Fact]
        public void ProjectTurnsAnEnvelopeIntoTheExtentOfItsCorners()
        {
            // The envelope spans 10°E and 50°N, so its corners project to the same numbers as the
            // point test. The regex rounds each decimal number, exponent included, to two places
            // so floating-point digits do not matter. The zero corners stay integers.
            Assert.Equal("{\"geometries\":[{\"xmin\":0,\"ymin\":0,\"xmax\":1113194.91,\"ymax\":6446275.84,\"spatialReference\":{\"wkid\":102100}}]}",
                System.Text.RegularExpressions.Regex.Replace(Call("project", "inSR=4326", "outSR=3857", "geometries={\"geometryType\":\"esriGeometryEnvelope\",\"geometries\":[{\"xmin\":0,\"ymin\":0,\"xmax\":10,\"ymax\":50}]}"),
                    @"-?\d+\.\d+(E-?\d+)?", m => Math.Round(double.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture), 2).ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        [Theory]
        [InlineData("areaUnit=9036", 1e-4)]
        [InlineData("areaUnit={\"areaUnit\":\"esriHectares\"}", 1e-2)]
        [InlineData("areaUnit=", 100)]
        public void AreaUnitsGoByWkidOrByName(string areaUnit, double area)
        {
            // The 100 m² square gives 1e-4 in unit 9036 and 1e-2 in hectares. An empty areaUnit
            // leaves the value at 100.
            Assert.Equal(area, Numbers(Json("areasAndLengths", "polygons=[" + SQ + "]", areaUnit)["areas"])[0], 8);
        }

        [Theory]
        [InlineData(9002, 131.233595800525)]
        public void LinearUnitsConvertMeters(int unit, double length)
        {
            // Measures the square's 40 m perimeter.
            Assert.Equal(length, Numbers(Json("areasAndLengths", "polygons=[" + SQ + "]", "lengthUnit=" + unit)["lengths"])[0], 8);
        }

        [Theory]
        [InlineData("areasAndLengths", "polygons=[{\"rings\":[[[0,0],[0,1],[1,1],[1,0],[0,0]]]}]", "areaUnit={\"areaUnit\":\"esriSquareMeters\"}", "areas", 1.2309e10)]
        [InlineData("lengths", "polylines=[{\"paths\":[[[0,0],[1,0]]]}]", "geodesic=true", "lengths", 111320)]
        public void MeasuresOnAGeographicReferenceAreInMeters(string operation, string geometries, string option, string result, double expected)
        {
            // A 1° square at the equator covers about 1.2309e10 m², and 1° of longitude there is
            // about 111320 m. Both may be off by 0.5%.
            Assert.InRange(Numbers(Json(operation, "sr=4326", geometries, option)[result])[0], expected * 0.995, expected * 1.005);
        }

        [Fact]
        public void GeodesicDistanceAndDensifyWorkInMeters()
        {
            Assert.InRange(Convert.ToDouble(Json("distance", "sr=4326", "geodesic=true", "geometry1={\"geometryType\":\"esriGeometryPoint\",\"geometry\":{\"x\":0,\"y\":0}}",
                "geometry2={\"geometryType\":\"esriGeometryPoint\",\"geometry\":{\"x\":1,\"y\":0}}")["distance"]), 110763, 111877);
            double[][] path = Array(Array(Geometry(Json("densify", "sr=4326", "geodesic=true", "lengthUnit=9036", "maxSegmentLength=50",
                "geometries=" + Points("esriGeometryPolyline", "{\"paths\":[[[0,0],[1,0]]]}")))["paths"])[0]).Select(Numbers).ToArray();
            // A 1° path of about 111 km must gain vertices, and each step, at 111.32 km per
            // degree, must be at most 50 km. The failure message lists the x values.
            Assert.True(path.Length > 2 && Enumerable.Range(1, path.Length - 1).All(i => (path[i][0] - path[i - 1][0]) * 111.32 <= 50), string.Join(" ", path.Select(p => p[0])));
        }

        [Fact]
        public void AHoleStaysAHole()
        {
            string withHole = "{\"rings\":[[[0,0],[0,10],[10,10],[10,0],[0,0]],[[2,2],[4,2],[4,4],[2,4],[2,2]]]}";
            // The square's 100 minus the 4 of the hole gives 96. The perimeter is 40 + 8 = 48.
            Assert.Equal("{\"areas\":[96],\"lengths\":[48]}", Call("areasAndLengths", "polygons=[" + withHole + "]"));
            var polygon = Geometry(Json("simplify", "geometries=" + Points("esriGeometryPolygon", withHole)));
            // Each ring is wrapped in its own single-ring polygon for Area. Simplify must keep the
            // outer ring clockwise (+100) and the hole counter-clockwise (-4).
            Assert.Equal(new[] { 100.0, -4.0 }, Array(polygon["rings"]).Select(r => Area(new Dictionary<string, object> { { "rings", new[] { r } } })));
        }

        [Theory]
        [InlineData("densify", "maxSegmentLength=4", "geometries=", 10)]
        [InlineData("generalize", "maxDeviation=1", "geometries=", 10)]
        [InlineData("offset", "offsetDistance=0", "geometries=", 10)]
        [InlineData("difference", "geometry={\"geometryType\":\"esriGeometryPolygon\",\"geometry\":{\"rings\":[[[20,20],[20,30],[30,30],[30,20],[20,20]]]}}", "geometries=", 10)]
        [InlineData("cut", "cutter=" + LN, "target=", 5)]
        public void EnvelopesComeBackAsExtents(string operation, string parameter, string input, int ymax)
        {
            // Every answer starts with the envelope's extent in the default reference, 102100.
            // Cutting at y=5 makes the first piece end at ymax 5. Densify, generalize, a zero
            // offset and a difference with a disjoint square leave the full 0..10 extent.
            Assert.Contains("\"geometries\":[{\"xmin\":0,\"ymin\":0,\"xmax\":10,\"ymax\":" + ymax + ",\"spatialReference\":{\"wkid\":102100}}", Call(operation, parameter, input + ENV));
        }

        [Theory]
        [InlineData("intersect", "esriGeometryPolygon")]
        [InlineData("union", "esriGeometryEnvelope")]
        [InlineData("convexHull", "esriGeometryEnvelope")]
        public void WrittenGeometriesIncludeExtents(string operation, string type)
        {
            // The same envelope is also sent as a single geometry, by rewriting ENV's array form
            // into its "geometry" form.
            string body = Call(operation, "geometries=" + ENV, "geometry=" + ENV.Replace("geometries\":[", "geometry\":").Replace("}]}", "}}"));
            Assert.Contains("\"xmin\":0,\"ymin\":0,\"xmax\":10,\"ymax\":10", body);
            Assert.Contains(type, body);
        }

        [Theory]
        [InlineData("labelPoints", "f=json", "{}")]
        [InlineData("relation", "f=json", "{\"error\":{\"code\":500,\"message\":\"Unable to compute the relation.\"")]
        [InlineData("relation", "relation=esriGeometryRelationRelation", "{\"error\":{\"code\":500,\"message\":\"Invalid value for the parameter relationparam.\"")]
        public void AMissingResultGivesAnEmptyObjectOrItsError(string operation, string parameter, string answer)
        {
            // Every case gets the same geometries1 and geometries2, and "f=json" only fills the
            // parameter slot. labelPoints, having no polygons, answers {}. relation without a
            // relation value, or with Relation but no relationParam, answers with its own 500
            // error.
            Assert.StartsWith(answer, Call(operation, parameter, "geometries1=" + PG, "geometries2=" + PG));
        }

        [Theory]
        [InlineData("bevelRatio=2&offsetHow=esriGeometryOffsetBevelled", "2")]
        [InlineData("offsetHow=esriGeometryOffsetBevelled", "1.1")]
        [InlineData("bevelRatio=2", "10")]
        public void OffsetDecidesTheBevelRatioAfterReadingOffsetHow(string query, string ratio)
        {
            // The query goes to host.Run unescaped and with its '&' separators intact. An explicit
            // bevelRatio is kept only when offsetHow is bevelled. Bevelled alone gives 1.1, and
            // bevelRatio alone gives 10.
            Assert.Equal(ratio, host.Run(typeof(InApp), "BevelRatio", "services/Geometry/GeometryServer/offset", "f=json&sr=3857&offsetDistance=1&" + query));
        }

        [Fact]
        public void DifferenceHelpIsAnHtmlPage()
        {
            // f=help answers with a redirect whose Location ends in the operation's HTML help
            // page.
            Assert.EndsWith("/difference.html", host.Send("GET", "services/Geometry/GeometryServer/difference?f=help", null).Header("Location"));
        }
    }
}
