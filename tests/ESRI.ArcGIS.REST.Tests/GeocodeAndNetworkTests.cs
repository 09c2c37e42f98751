/*
 * Sends plain GET requests to the geocode and network services of a shared host and checks the
 * answer text, mostly by substring or through Candidates and Values, which flatten results into
 * short strings that can be compared. Network points are written as meter offsets from X0,Y0
 * through At, so an expected path coordinate is that offset after the point has snapped onto a
 * street of the grid. One static host serves every test; the only test that rewrites site files
 * makes its own host first.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// The GeocodeServer and NAServer jobs through the app as RestModule joins it, on the seed's
    /// Addresses locator (six addresses, WGS84) and Network map service (a 2 km grid of streets in
    /// Web Mercator, from X0,Y0), then the rules of the locator and network engines.
    /// </summary>
    public class GeocodeAndNetworkTests
    {
        /// <summary>
        /// Built once for the class and shared by every test in it; no test here edits its site
        /// files.
        /// </summary>
        private static readonly WebHost host = RestHost.Create();

        /// <summary>
        /// Relative service paths; each request adds an operation and a query to one of them.
        /// </summary>
        private const string G = "services/Addresses/GeocodeServer";
        private const string N = "services/Network/NAServer";
        /// <summary>
        /// Origin of the street grid in Web Mercator meters; the expected paths show points
        /// snapping to streets along offsets 0, 1000 and 2000, for instance (1900,950) becoming
        /// -9978100,4839000.
        /// </summary>
        private const int X0 = -9980000, Y0 = 4838000;

        /// <summary>
        /// Only the body is kept and status and headers are dropped, so callers recognize errors by
        /// the error text in the body.
        /// </summary>
        private static string Get(string pathAndQuery)
        {
            return host.Send("GET", pathAndQuery, null).Body;
        }

        /// <summary>
        /// A point of the network grid given as its offset in meters from X0,Y0.
        /// </summary>
        private static string At(int dx, int dy)
        {
            // Offsets are added to the origin and joined as "x,y", so At(100, 50) gives
            // "-9979900,4838050"; several are joined with ';' to make a stops, incidents or
            // facilities list.
            return (X0 + dx) + "," + (Y0 + dy);
        }

        /// <summary>
        /// "address score" of each candidate, best first.
        /// </summary>
        private static string Candidates(string json)
        {
            // A match needs address, a location object with no nested braces, and score, adjacent
            // and in that order, or the candidate is not picked up; an entry reads like "12 Main
            // St, Springfield, 62701 100", and entries are joined by "; " in answer order.
            return string.Join("; ", Regex.Matches(json, "\"address\":\"([^\"]*)\",\"location\":\\{[^}]*\\},\"score\":([0-9.]+)").Cast<Match>().Select(m => m.Groups[1].Value + " " + m.Groups[2].Value));
        }

        /// <summary>
        /// The values of one attribute of the features of a result, in order.
        /// </summary>
        private static string Values(string json, string attribute)
        {
            // The attribute name goes into the pattern as it stands and matches anywhere in the
            // text, nested or not, so a route's Name and its stops' Names come out together;
            // quoted values lose their quotes, numbers stay as written, and all are joined with
            // commas.
            return string.Join(",", Regex.Matches(json, "\"" + attribute + "\":(\"[^\"]*\"|[-0-9.]+)").Cast<Match>().Select(m => m.Groups[1].Value.Trim('"')));
        }

        /// <summary>
        /// The JSON description carries the single-line field and the WGS84 spatial reference, and
        /// the HTML page lists the same field with its type.
        /// </summary>
        [Fact]
        public void GeocodeServiceDescribesItsLocator()
        {
            string json = Get(G + "?f=json");
            Assert.Contains("\"serviceDescription\":\"Street addresses of Springfield and Riverside\"", json);
            Assert.Contains("\"singleLineAddressField\":{\"name\":\"SingleLine\"", json);
            Assert.Contains("\"spatialReference\":{\"wkid\":4326}", json);
            Assert.Contains("\"IntersectionConnectors\":\"& | @\"", json);
            Assert.Contains("<li>SingleLine <i>(Type: esriFieldTypeString", Get(G + "?f=html"));
        }

        [Fact]
        public void FindAddressCandidatesAnswersInEveryFormat()
        {
            // Street and City together match the seed address exactly, and outFields=* adds the
            // attribute set after the score.
            Assert.StartsWith("{\"spatialReference\":{\"wkid\":4326},\"candidates\":[{\"address\":\"12 Main St, Springfield, 62701\",\"location\":{\"x\":-89.65,\"y\":39.8},\"score\":100,"
                + "\"attributes\":{\"Score\":100,\"Match_addr\":\"12 Main St, Springfield, 62701\",\"Street\":\"12 Main St\",\"City\":\"Springfield\",\"Zip\":\"62701\"}}",
                Get(G + "/findAddressCandidates?Street=12+Main+St&City=Springfield&outFields=*&f=json"));
            // With outSR=3857 the same address comes back in meters: -89.65 degrees becomes x
            // -9979792.3496.
            Assert.Contains("{\"address\":\"12 Main St, Springfield, 62701\",\"location\":{\"x\":-9979792.3496",
                Get(G + "/findAddressCandidates?SingleLine=12+Main+St&outSR=3857&f=json"));
            Assert.Contains("Number of candidates found: 5", Get(G + "/findAddressCandidates?Street=12+Main+St&City=Springfield&f=html"));
            // With no address field the operation returns only its empty form and no candidate
            // list.
            string form = Get(G + "/findAddressCandidates");
            Assert.Contains("<input type=\"text\" name=\"Street\" value=\"\" />", form);
            Assert.DoesNotContain("Address Candidates:", form);
            Assert.StartsWith("application/vnd.google-earth.kmz", host.Send("GET", G + "/findAddressCandidates?Street=12+Main+St&f=kmz", null).Header("Content-Type"));
            // City alone is refused because Street is required, and the message is compared
            // character for character.
            Assert.Contains("\"code\":400,\"message\":\"Unable to complete the  operation.\",\"details\":[\"The field Street is required.\"]",
                Get(G + "/findAddressCandidates?City=Springfield&f=json"));
        }

        /// <summary>
        /// "12 Main St Springfield" has four words: 12 Main St, Springfield keeps 4/4 = 100, 40
        /// Main St keeps Main, St and Springfield = 75, 12 Oak Ave keeps 12 and Springfield = 50,
        /// and 7 Elm St and 3 Park Pl keep one word each = 25, while 100 Lake Rd shares none and is
        /// left out. The second request has three words and case is ignored, so 40 Main St scores
        /// 2/3 = 66.67.
        /// </summary>
        [Theory]
        [InlineData("Street=12+Main+St&City=Springfield", "12 Main St, Springfield, 62701 100; 40 Main St, Springfield, 62701 75; 12 Oak Ave, Springfield, 62702 50; 7 Elm St, Riverside, 62703 25; 3 Park Pl, Springfield, 62704 25")]
        [InlineData("SingleLine=40+MAIN,+Riverside", "40 Main St, Springfield, 62701 66.67; 12 Main St, Springfield, 62701 33.33; 7 Elm St, Riverside, 62703 33.33; 100 Lake Rd, Riverside, 62703 33.33")]
        public void CandidatesScoreTheShareOfRequestWordsFoundInTheAddress(string address, string expected)
        {
            Assert.Equal(expected, Candidates(Get(G + "/findAddressCandidates?" + address + "&f=json")));
        }

        [Fact]
        public void ReverseGeocodeAnswersInEveryFormat()
        {
            // A point 0.0001 degrees from 12 Main St, inside 100 meters, answers with the address
            // parts and the address's own location rather than the point that was asked.
            Assert.Equal("{\"address\":{\"Street\":\"12 Main St\",\"City\":\"Springfield\",\"Zip\":\"62701\"},\"location\":{\"x\":-89.65,\"y\":39.8,\"spatialReference\":{\"wkid\":4326}}}",
                Get(G + "/reverseGeocode?location=-89.6499,39.8001&distance=100&f=json"));
            // The location may also be a JSON point in another spatial reference, and with
            // outSR=3857 the answer location is in meters.
            Assert.Contains("\"location\":{\"x\":-9979792.3496",
                Get(G + "/reverseGeocode?location=" + System.Uri.EscapeDataString("{\"x\":-9979780,\"y\":4836930,\"spatialReference\":{\"wkid\":3857}}") + "&distance=100&outSR=3857&f=json"));
            Assert.Contains("<i>Street</i>: 12 Main St<br/>", Get(G + "/reverseGeocode?location=-89.6499,39.8001&distance=100&f=html"));
            Assert.StartsWith("application/vnd.google-earth.kmz", host.Send("GET", G + "/reverseGeocode?location=-89.6499,39.8001&f=kmz", null).Header("Content-Type"));
        }

        /// <summary>
        /// The second point has no address within 1000 meters, so the answer carries the not-found
        /// message.
        /// </summary>
        [Theory]
        [InlineData("-89.6499,39.8001", "100", "12 Main St")]
        [InlineData("-89.6,39.79", "1000", "Unable to find address for the specified location.")]
        public void ReverseGeocodeFindsTheNearestAddressWithinTheDistance(string location, string meters, string expected)
        {
            Assert.Contains(expected, Get(G + "/reverseGeocode?location=" + location + "&distance=" + meters + "&f=json"));
        }

        /// <summary>
        /// Each query ends with '&amp;' so that f=json can follow it, and the empty case sends only
        /// f=json; a missing location and one that does not parse give different details.
        /// </summary>
        [Theory]
        [InlineData("", "'location' parameter must be specified to reverse geocode.")]
        [InlineData("location=abc&", "Invalid value for the parameter location.")]
        public void ReverseGeocodeWithoutAUsableLocationSaysWhy(string query, string message)
        {
            Assert.Equal("{\"error\":{\"code\":400,\"message\":\"Unable to complete the  operation.\",\"details\":[\"" + message + "\"]}}",
                Get(G + "/reverseGeocode?" + query + "f=json"));
        }

        /// <summary>
        /// The KMZ is a zip whose first entry is the KML, and its snippet gives street and city
        /// without the zip code.
        /// </summary>
        [Fact]
        public void CandidatesKmzSnippetListsTheAddress()
        {
            byte[] kmz = host.Send("GET", G + "/findAddressCandidates?Street=12+Main+St&City=Springfield&f=kmz", null).Bytes;
            using (ZipArchive zip = new ZipArchive(new MemoryStream(kmz)))
            using (StreamReader kml = new StreamReader(zip.Entries[0].Open(), Encoding.UTF8))
                Assert.Contains("<Snippet><![CDATA[12 Main St, Springfield]]></Snippet>", kml.ReadToEnd());
        }

        /// <summary>
        /// The seed's Locator service is stopped, so each listed operation and format, even with a
        /// location such as 1,2, gets the same unavailable message.
        /// </summary>
        [Theory]
        [InlineData("?f=json")]
        [InlineData("/findAddressCandidates?Street=12+Main+St&f=json")]
        [InlineData("/findAddressCandidates?Street=12+Main+St&f=html")]
        [InlineData("/reverseGeocode?location=1,2&f=json")]
        [InlineData("/reverseGeocode?location=1,2&f=html")]
        public void StoppedLocatorIsNotAvailable(string operation)
        {
            Assert.Contains("Service Locator (GeocodeServer) is not available.", Get("services/Locator/GeocodeServer" + operation));
        }

        [Fact]
        public void LocatorWithoutReverseGeocodeOrPropertiesStillGeocodes()
        {
            // A host of its own, because the test rewrites site.xml and deletes the locator
            // properties file, which leaves the shared host as seeded.
            WebHost geocodeOnly = RestHost.Create();
            string siteXml = Path.Combine(geocodeOnly.SiteDir, "site.xml");
            // Replace changes the file only if the seed text matches exactly; otherwise
            // ReverseGeocode stays enabled and the last assertion fails.
            File.WriteAllText(siteXml, File.ReadAllText(siteXml).Replace("<WebCapabilities>Geocode,ReverseGeocode</WebCapabilities>", "<WebCapabilities>Geocode</WebCapabilities>"));
            File.Delete(Path.Combine(geocodeOnly.SiteDir, "services", "Addresses.GeocodeServer", "LocatorProperties.xml"));
            // Without the properties file the description still lists locatorProperties, as an
            // empty object.
            Assert.Contains("\"locatorProperties\":{}", geocodeOnly.Send("GET", G + "?f=json", null).Body);
            Assert.Contains("\"score\":100", geocodeOnly.Send("GET", G + "/findAddressCandidates?Street=12+Main+St&f=json", null).Body);
            Assert.Contains("Reverse geocode is not supported by this service.", geocodeOnly.Send("GET", G + "/reverseGeocode?location=-89.65,39.8&f=json", null).Body);
        }

        /// <summary>
        /// The service description is matched whole; each layer reports its type, impedance and
        /// defaults, and its HTML page names the layer.
        /// </summary>
        [Fact]
        public void NetworkServiceAndItsLayersDescribeThemselves()
        {
            Assert.Equal("{\"currentVersion\":10.01,\"serviceDescription\":\"Streets and facilities with their network\",\"routeLayers\":[\"Route\"],\"serviceAreaLayers\":[\"ServiceArea\"],\"closestFacilityLayers\":[\"ClosestFacility\"]}",
                Get(N + "?f=json"));
            Assert.Contains("Closest Facility Layers:", Get(N + "?f=html"));
            Assert.Contains("\"layerType\":\"esriNAServerRouteLayer\",\"impedance\":\"Length\"", Get(N + "/Route?f=json"));
            Assert.Contains("\"facilityCount\":1,\"travelDirection\":\"esriNATravelDirectionFromFacility\"", Get(N + "/ClosestFacility?f=json"));
            Assert.Contains("\"defaultBreaks\":[500,1000]", Get(N + "/ServiceArea?f=json"));
            Assert.Contains("\"networkAttributes\":[{\"name\":\"Length\",\"dataType\":\"esriNADTDouble\",\"units\":\"esriNAUMeters\",\"usageType\":\"esriNAUTCost\"", Get(N + "/ServiceArea?f=json"));
            foreach (string layer in new[] { "Route", "ClosestFacility", "ServiceArea" })
                Assert.Contains("<h2>Network Layer: " + layer, Get(N + "/" + layer + "?f=html"));
        }

        /// <summary>
        /// An unknown layer, a service that is not an NAServer, an operation that belongs to
        /// another layer type, or an impedance attribute the network lacks each produce a message
        /// that names the cause.
        /// </summary>
        [Theory]
        [InlineData("services/Network/NAServer/Nope?f=json", "Network Layer 'Nope' not found.")]
        [InlineData("services/Network/NAServer/Nope/solve?f=json", "Network Layer 'Nope' not found.")]
        [InlineData("services/Map1/NAServer/Route/solve?f=json", "Service Map1 (NAServer) is not available.")]
        [InlineData("services/Network/NAServer/ClosestFacility/solve?f=json", "The solve operation is not supported by this layer.")]
        [InlineData("services/Network/NAServer/Route/solveServiceArea?f=json", "The solve operation is not supported by this layer.")]
        [InlineData("services/Network/NAServer/ServiceArea/solveClosestFacility?f=html", "The solve operation is not supported by this layer.")]
        [InlineData("services/Network/NAServer/Route/solve?stops=-9979900,4838000;-9978100,4839000&impedanceAttributeName=Time&f=json", "The attribute Time is not part of the network Streets_ND.")]
        public void MissingServiceOrLayerAndOtherLayerTypesSayWhy(string url, string message)
        {
            Assert.Contains(message, Get(url));
        }

        [Fact]
        public void RouteSolvesInEveryForm()
        {
            // Three stops on three different streets, as the expected path shows: y offset 0, y
            // offset 1000 and x offset 1000.
            string stops = At(100, 50) + ";" + At(1900, 950) + ";" + At(1000, 1950);
            string json = Get(N + "/Route/solve?stops=" + stops + "&returnStops=true&f=json");
            // The route is named after its first and last stop, and each leg gets a direction such
            // as "Go from Location 1 to Location 2".
            Assert.Contains("\"routeName\":\"Location 1 - Location 3\",\"summary\":{\"totalLength\":", json);
            Assert.Contains("\"text\":\"Go from Location 1 to Location 2\"", json);
            Assert.Contains("\"Name\":\"Location 1 - Location 3\",\"Total_Length\":", json);
            Assert.Contains("\"paths\":[[[-9979900,4838000],[-9978100,4839000],[-9979000,4839950]]]", json);
            Assert.Equal("1,2,3", Values(json, "Sequence"));
            // With line output set to none the route feature's geometry is null; this answer puts
            // spaces around the colon, so the expected text keeps them.
            Assert.Contains("\"geometry\" : null", Get(N + "/Route/solveRoute?stops=" + stops + "&outputLines=esriNAOutputLineNone&returnDirections=false&f=json"));
            Assert.Contains("\"spatialReference\":{\"wkid\":4326}", Get(N + "/Route/solve?stops=" + stops + "&outSR=4326&f=json"));
            Assert.Contains("Go from Location 2 to Location 3", Get(N + "/Route/solve?stops=" + stops + "&f=html"));
            // Stops can be a query on another layer: the where clause drops Library, and the route
            // name comes from the NAME values of the stops.
            Assert.Contains("\"Name\":\"Fire Station - Hospital\"",
                Get(N + "/Route/solve?stops=" + System.Uri.EscapeDataString("{\"type\":\"layer\",\"layerName\":\"Facilities\",\"where\":\"NAME <> 'Library'\"}") + "&returnDirections=false&f=json"));
            // %7B%7D is an empty JSON object, which locates no stops.
            Assert.Equal("{\"error\":{\"code\":400,\"message\":\"Error solving the route.\",\"details\":[\"A route needs at least two located stops; 0 found.\"]}}",
                Get(N + "/Route/solve?stops=%7B%7D&f=json"));
            // A boolean parameter with any other value is refused by name.
            Assert.Contains("Invalid value for the parameter returnRoutes.", Get(N + "/Route/solve?stops=" + stops + "&returnRoutes=maybe&f=json"));
        }

        [Theory]
        [InlineData("false", "\"message\":\"Error solving the route.\",\"details\":[\"Location \\\"Far\\\" in \\\"Stops\\\" is unlocated")]
        [InlineData("true", "\"messages\":[{\"type\":50,\"description\":\"Location \\\"Far\\\" in \\\"Stops\\\" is unlocated")]
        public void LocationsSnapToTheNearestEdgeWithinTheTolerance(string ignoreInvalidLocations, string expected)
        {
            // Home is given in WGS84 and is projected before it snaps; the unnamed stop at
            // (1900,1500) moves 100 meters onto the street at x offset 2000, to -9978000,4839500;
            // Far at (3000,0) is beyond the tolerance and stays unlocated.
            string stops = "{\"features\":[{\"geometry\":{\"x\":-89.651,\"y\":39.8075,\"spatialReference\":{\"wkid\":4326}},\"attributes\":{\"Name\":\"Home\"}},"
                + "{\"geometry\":{\"x\":" + (X0 + 1900) + ",\"y\":" + (Y0 + 1500) + "}},{\"geometry\":{\"x\":" + (X0 + 3000) + ",\"y\":" + Y0 + "},\"attributes\":{\"Name\":\"Far\"}}]}";
            string json = Get(N + "/Route/solve?stops=" + System.Uri.EscapeDataString(stops) + "&ignoreInvalidLocations=" + ignoreInvalidLocations + "&returnStops=true&returnDirections=false&f=json");
            Assert.Contains(expected, json);
            // When invalid locations are ignored the route runs between the two located stops, Far
            // shows up only as a message, and the unnamed stop is called Location 2 after its
            // place in the input.
            if (ignoreInvalidLocations == "true")
            {
                Assert.Equal("Home - Location 2,Home,Location 2", Values(json, "Name"));
                Assert.Contains("\"x\":-9979903.669", json);
                Assert.Contains("\"x\":-9978000,\"y\":4839500", json);
            }
        }

        [Theory]
        [InlineData("false", "false", "false", "1,2,3,4")]
        [InlineData("true", "true", "true", "1,3,2,4")]
        public void BestSequenceVisitsTheNearestUnvisitedStopNext(string findBestSequence, string preserveFirst, string preserveLast, string sequence)
        {
            // With first and last kept in place, the best sequence visits the stop at (1800,1000)
            // second and the one at (0,300) third, so the Sequence values read in input order come
            // out as 1,3,2,4.
            string stops = At(1300, 0) + ";" + At(0, 300) + ";" + At(1800, 1000) + ";" + At(1000, 800);
            Assert.Equal(sequence, Values(Get(N + "/Route/solve?stops=" + stops + "&findBestSequence=" + findBestSequence + "&preserveFirstStop=" + preserveFirst
                + "&preserveLastStop=" + preserveLast + "&returnStops=true&returnRoutes=false&returnDirections=false&f=json"), "Sequence"));
        }

        [Fact]
        public void ClosestFacilitySolvesInEveryForm()
        {
            // Two incidents and three facilities; incident 1 at (100,50) snaps to (100,0), and
            // facility 1 at (0,500) lies on the street at x offset 0.
            string query = "incidents=" + At(100, 50) + ";" + At(1900, 1950) + "&facilities=" + At(0, 500) + ";" + At(2000, 0) + ";" + At(1000, 2000);
            string json = Get(N + "/ClosestFacility/solveClosestFacility?" + query + "&defaultTargetFacilityCount=2&returnFacilities=true&f=json");
            // Rows are grouped by incident, nearest facility first: incident 1 gets facilities 1
            // then 2, incident 2 gets 3 then 2, and each gets ranks 1 and 2.
            Assert.Equal("1,1,2,2", Values(json, "IncidentID"));
            Assert.Equal("1,2,3,2", Values(json, "FacilityID"));
            Assert.Equal("1,2,1,2", Values(json, "FacilityRank"));
            Assert.Contains("\"facilities\":{\"spatialReference\":{\"wkid\":102100}", json);
            // By default travel runs from the facility to the incident, so the path starts at
            // facility 1; ToFacility reverses its points.
            Assert.Contains("\"paths\":[[[-9980000,4838500],[-9979900,4838000]]]", json);
            Assert.Contains("\"paths\":[[[-9979900,4838000],[-9980000,4838500]]]",
                Get(N + "/ClosestFacility/solveClosestFacility?" + query + "&travelDirection=esriNATravelDirectionToFacility&f=json"));
            // Directions name each end by its number within its own list, so facility 1 to
            // incident 1 reads Location 1 to Location 1.
            Assert.Contains("Go from Location 1 to Location 1", Get(N + "/ClosestFacility/solveClosestFacility?" + query + "&f=html"));
        }

        [Theory]
        [InlineData("1", "", "1,3")]
        [InlineData("3", "1000", "1,3")]
        public void ClosestFacilityTakesTheNearestFacilitiesWithinTheCutoff(string count, string cutoff, string facilities)
        {
            // Incident 1 reaches facility 1 over 100 + 500 = 600 meters and facility 2 over 1900;
            // incident 2, snapped to (1900,2000), reaches facility 3 over 900 and facility 2 over
            // 100 + 2000 = 2100. A count of 1, or a count of 3 cut off at 1000 meters, therefore
            // both leave facilities 1 and 3.
            Assert.Equal(facilities, Values(Get(N + "/ClosestFacility/solveClosestFacility?incidents=" + At(100, 50) + ";" + At(1900, 1950) + "&facilities=" + At(0, 500) + ";" + At(2000, 0) + ";" + At(1000, 2000)
                + "&defaultTargetFacilityCount=" + count + "&defaultCutoff=" + cutoff + "&returnDirections=false&f=json"), "FacilityID"));
        }

        [Fact]
        public void ServiceAreaSolvesInEveryForm()
        {
            // One facility at the grid crossing (1000,1000) with breaks of 500 and 1000 meters;
            // each polygon is named after its facility and break range.
            string json = Get(N + "/ServiceArea/solveServiceArea?facilities=" + At(1000, 1000) + "&defaultBreaks=500,1000&returnFacilities=true&f=json");
            Assert.Contains("\"saPolygons\":{\"spatialReference\":{\"wkid\":102100},\"features\":[{\"attributes\":{\"ObjectID\":1,\"FacilityID\":1,\"Name\":\"Location 1 : 0 - 500\",\"FromBreak\":0,\"ToBreak\":500}", json);
            Assert.Contains("\"facilities\":{", json);
            // Lines appear only when outputLines asks for them, and here the answer is checked for
            // the saPolylines set.
            Assert.Contains("\"saPolylines\":{", Get(N + "/ServiceArea/solveServiceArea?facilities=" + At(1000, 1000) + "&outputLines=esriNAOutputLineTrueShape&f=json"));
            Assert.Contains("Location 1 : 0 - 1000", Get(N + "/ServiceArea/solveServiceArea?facilities=" + At(1000, 1000) + "&f=html"));
        }

        [Theory]
        [InlineData("false", "0-500:1,0-1000:1", "\"FromBreak\":0,\"ToBreak\":1000},\"geometry\":{\"paths\":[[[-9980000,4839000],[-9978000,4839000]]]")]
        [InlineData("true", "0-500:1,500-1000:2", "\"FromBreak\":500,\"ToBreak\":1000},\"geometry\":{\"paths\":[[[-9980000,4839000],[-9979500,4839000]],[[-9978500,4839000],[-9978000,4839000]]]")]
        public void ServiceAreasAreDisksOrRingsPerBreakWithTheEdgesInside(string split, string breaksAndRings, string lines)
        {
            // Breaks sent as 1000,500 come back in rising order. Unsplit, each break is a disk
            // from 0 with one ring; split, 500-1000 is a band whose polygon has two rings. The
            // line on the street at y offset 1000 reaches 1000 meters each way, x offsets 0 to
            // 2000, and in the band only the pieces from 0 to 500 and from 1500 to 2000 remain.
            string json = Get(N + "/ServiceArea/solveServiceArea?facilities=" + At(1000, 1000) + "&defaultBreaks=1000,500&splitPolygonsAtBreaks=" + split
                + "&outputLines=esriNAOutputLineTrueShape&f=json");
            // Only the text before saPolylines is searched, so the FromBreak values of the lines
            // don't mix with those of the polygons; if the answer has no saPolylines, IndexOf
            // returns -1 and Substring throws.
            string polygons = json.Substring(0, json.IndexOf("\"saPolylines\""));
            string[] from = Values(polygons, "FromBreak").Split(','), to = Values(polygons, "ToBreak").Split(',');
            // The lazy pattern stops at the first ]]] that closes each rings array, and the count
            // of [[ inside it is the number of rings: the opening [[[ counts once and each further
            // ring opens with [[.
            int[] rings = Regex.Matches(polygons, "\"rings\":(.*?\\]\\]\\])").Cast<Match>().Select(m => Regex.Matches(m.Groups[1].Value, "\\[\\[").Count).ToArray();
            Assert.Equal(breaksAndRings, string.Join(",", from.Select((f, i) => f + "-" + to[i] + ":" + rings[i])));
            Assert.Contains(lines, json.Substring(json.IndexOf("\"saPolylines\"")));
        }

        [Fact]
        public void RepeatedSolveMatchingItsTagIsNotModified()
        {
            string url = N + "/Route/solve?stops=" + At(100, 50) + ";" + At(1900, 950) + "&f=json";
            // The entity tag belongs to the request: the same URL sent with that tag gets 304,
            // while moving one stop gives a fresh 200 even with the old tag.
            string etag = host.Send("GET", url, null).Header("ETag");
            Assert.NotNull(etag);
            Assert.Equal(304, host.Send("GET", url, null, "If-None-Match: " + etag).Status);
            Assert.Equal(200, host.Send("GET", url.Replace(At(1900, 950), At(1500, 950)), null, "If-None-Match: " + etag).Status);
        }
    }
}
