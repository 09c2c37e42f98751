/*
 * Sends GET requests for map service resources, operations, tiles and KML through a shared host
 * and checks each answer by substring, header, status or decoded image. The host comes from
 * OutputHost with a SOAP url added to the REST config, and files that exports write can be read
 * back from the site's output directory through OutputFile. EditSite rewrites site.xml in place;
 * the tests that stop a service or change a data file put it back in a finally block, while the
 * tests that need a changed cache or security settings build a host of their own.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// The map services' jobs (Map1, the cached Folder1/Map1), each a request through the REST app
    /// as its web.config joins RestModule, on a copy of the seed site with security off; then the
    /// rules of the map service stand-in and the slips mended in the REST app.
    /// </summary>
    public class MapServerTests
    {
        private const string M = "services/Map1/MapServer";
        private const string C = "services/Folder1/Map1/MapServer";
        /// <summary>
        /// The display is 800 pixels across a 40-degree extent, so one identify pixel spans 40 /
        /// 800 = 0.05 degrees.
        /// </summary>
        private const string Identify = M + "/identify?geometryType=esriGeometryPoint&mapExtent=-10,35,30,60&imageDisplay=800,600,96&f=json";

        /// <summary>
        /// Shared by every test in the class, so site edits made through it are seen by the tests
        /// that run after them.
        /// </summary>
        private static readonly WebHost host = CreateHost();

        /// <summary>
        /// The REST host as RestHost makes it, with the SOAP url that the post-install program writes
        /// into rest.config (layer files name it), and the site's output directory served over HTTP at
        /// the url site.xml gives it (the attachment formatter downloads what the map service puts there).
        /// </summary>
        private static WebHost CreateHost()
        {
            // The SoapUrl element goes right after the closing ServerName tag, and the lyr answer
            // repeats this url.
            return OutputHost.Create(config => config.Replace("</ServerName>", "</ServerName><SoapUrl>http://localhost/ArcGIS/services</SoapUrl>"));
        }

        private static void EditSite(WebHost web, Action<XElement> edit)
        {
            // The whole file is loaded, changed by the callback and saved back; nothing is undone
            // here, so a caller that needs the old state restores it itself.
            string file = Path.Combine(web.SiteDir, "site.xml");
            XElement site = XElement.Load(file);
            edit(site);
            site.Save(file);
        }

        private static string Get(string pathAndQuery)
        {
            return host.Send("GET", pathAndQuery, null).Body;
        }

        private static string DataFile(string name)
        {
            // Path of a data file of Map1 in the shared host's site.
            return Path.Combine(host.SiteDir, "services", "Map1.MapServer", name);
        }

        /// <summary>The bytes of the file that an answer's href names in the site's output directory.</summary>
        private static byte[] OutputFile(string json)
        {
            // Only the first href counts and only its last segment after '/', so the file is
            // looked up by name in output; with no href the name is empty and the read fails on
            // the directory path.
            string href = Regex.Match(json, "\"href\":\"([^\"]+)\"").Groups[1].Value;
            return File.ReadAllBytes(Path.Combine(host.SiteDir, "output", href.Substring(href.LastIndexOf('/') + 1)));
        }

        /// <summary>
        /// Each format is recognized by one marker in its answer; the lyr text for v=9.3 includes
        /// the SoapUrl that CreateHost adds.
        /// </summary>
        [Theory]
        [InlineData(M + "?f=json", "\"mapName\":\"Layers\"")]
        [InlineData(M + "?f=pjson", "\"Title\" : \"Countries and cities\"")]
        [InlineData(M + "?f=html", "Countries and cities of the world")]
        [InlineData(M + "?f=kmz", "Map1.kml")]
        [InlineData(M + "?f=nmf", "ArcGISExplorerDocument")]
        [InlineData(M + "?f=jsapi", "<html>")]
        [InlineData(M + "?f=lyr&v=9.3", "Version=esriArcGISVersion93\nName=Map1\nServerObject=Map1\nType=MapServer\nurl=http://localhost/ArcGIS/services\n")]
        [InlineData(C + "?f=json", "\"tileInfo\":{\"rows\":256,\"cols\":256,\"dpi\":96,\"format\":\"PNG\"")]
        [InlineData(C + "?f=ve", "<html>")]
        public void ServiceAnswersInEachFormat(string request, string expected)
        {
            Assert.Contains(expected, Get(request));
        }

        /// <summary>
        /// Layer 3 is a table, and layer 9 does not exist and gives a 400 error.
        /// </summary>
        [Theory]
        [InlineData(M + "/layers?f=json", "{\"id\":2,\"name\":\"Countries\"}")]
        [InlineData(M + "/1?f=html", "Cities")]
        [InlineData(M + "/3?f=json", "\"type\":\"Table\"")]
        [InlineData(M + "/9?f=json", "\"code\":400,\"message\":\"Layer 9 not found\"")]
        [InlineData(M + "/legend?f=html", "Europe")]
        // The layer's popup type is written with the spelling the other code uses.
        [InlineData(M + "/2?f=json", "\"htmlPopupType\":\"esriServerHTMLPopupTypeNone\"")]
        public void LayersAndLegendAnswerFromTheData(string request, string expected)
        {
            Assert.Contains(expected, Get(request));
        }

        [Fact]
        public void LayerSymbolImageIsItsPictureAndLegendSwatchesArePng()
        {
            // Layer 1 names NAME as its display field and gives its symbol image as an uppercase
            // hex key, which is then fetched under images.
            string layer = Get(M + "/1?f=json");
            Assert.Contains("\"displayField\":\"NAME\"", layer);
            string hash = Regex.Match(layer, "\"url\":\"([0-9A-F]+)\"").Groups[1].Value;
            Response image = host.Send("GET", M + "/1/images/" + hash, null);
            Assert.Equal("image/png", image.Header("Content-Type"));
            string legend = Get(M + "/legend?f=json");
            Assert.Contains("{\"label\":\"Africa\",\"url\":\"", legend);
            // Legend swatches are embedded as base64 data with the PNG content type, and no swatch
            // is labeled JPEG.
            Assert.DoesNotContain("\"contentType\":\"image/jpeg\"", legend);
            Assert.Matches("\"imageData\":\"iVBORw0KGgo[^\"]+\",\"contentType\":\"image/png\"", legend);
        }

        [Theory]
        [InlineData("format=png32&transparent=true&f=image", "image/png")]
        [InlineData("format=jpg&f=image", "image/jpeg")]
        [InlineData("f=html", "text/html")]
        [InlineData("f=kmz", "application/vnd.google-earth.kmz .kmz")]
        public void ExportGivesTheImageInTheFormatAsked(string query, string contentType)
        {
            // The KMZ content type carries the extension after a space, and the test compares the
            // header whole.
            Assert.Equal(contentType, host.Send("GET", M + "/export?bbox=-180,-90,180,90&size=400,300&" + query, null).Header("Content-Type"));
        }

        /// <summary>
        /// A box 360 by 180 degrees asked at 400 by 300 pixels is widened to the image's 4:3 shape:
        /// a width of 360 needs a height of 270, so ymin and ymax move to -135 and 135. An imageSR
        /// of 3857 is reported as wkid 102100.
        /// </summary>
        [Theory]
        [InlineData("", "\"extent\":{\"xmin\":-180,\"ymin\":-135,\"xmax\":180,\"ymax\":135,\"spatialReference\":{\"wkid\":4326}},\"scale\":378661574.98")]
        [InlineData("&imageSR=3857", "\"spatialReference\":{\"wkid\":102100}")]
        [InlineData("&layers=show:2", "\"width\":400,\"height\":300")]
        public void ExportAsJsonGivesTheExtentInTheImagesSpatialReference(string query, string expected)
        {
            Assert.Contains(expected, Get(M + "/export?bbox=-180,-90,180,90&size=400,300&f=json" + query));
        }

        [Fact]
        public void ExportAboveTheMaximumImageWidthIsRefused()
        {
            // A width of 3000 is over the 2048 limit, and the answer names the allowed range.
            Assert.Contains("The image width must be between 1 and 2048 pixels.", Get(M + "/export?bbox=-180,-90,180,90&size=3000,300&f=json"));
        }

        /// <summary>
        /// returnIdsOnly answers with ids only and returnCountOnly with a count only, and a query
        /// that sends nothing but f gets the where-not-specified message.
        /// </summary>
        [Theory]
        [InlineData("where=POP>1000000&outFields=NAME,POP&f=json", "\"fieldAliases\":{\"NAME\":\"City name\",\"POP\":\"Population\"},\"geometryType\":\"esriGeometryPoint\",\"spatialReference\":{\"wkid\":4326},\"features\":[{\"attributes\":{\"NAME\":\"Paris\",\"POP\":2148000},\"geometry\":{\"x\":2.35,\"y\":48.85}},")]
        [InlineData("text=Par&f=json", "\"features\":[{\"attributes\":{\"NAME\":\"Paris\"},\"geometry\":{\"x\":2.35,\"y\":48.85}}]")]
        [InlineData("objectIds=1,2&returnIdsOnly=true&f=json", "\"objectIds\":[1,2]")]
        [InlineData("geometry=-10,35,30,60&geometryType=esriGeometryEnvelope&returnIdsOnly=true&f=json", "\"objectIds\":[1,2,3,4,5]")]
        [InlineData("where=POP>1000000&returnCountOnly=true&f=json", "{\"count\":5}")]
        [InlineData("objectIds=1&outSR=3857&f=json", "\"spatialReference\":{\"wkid\":3857},\"features\":[{\"attributes\":{\"NAME\":\"Paris\"},\"geometry\":{\"x\":261600.8033")]
        [InlineData("where=POP>1000000&f=kmz", "doc.kml")]
        [InlineData("where=POP>1000000&outFields=POP&returnGeometry=false&f=kmz", "Cities.kml")]
        [InlineData("where=POP>1000000&f=amf", "displayFieldName")]
        [InlineData("where=POP>1000000&f=html", "Paris")]
        [InlineData("f=json", "The parameter where is not specified.")]
        public void QuerySelectsTheRowsAsked(string query, string expected)
        {
            Assert.Contains(expected, Get(M + "/1/query?" + query));
        }

        [Fact]
        public void TableQueryByTimeSelectsTheRowsInTheExtent()
        {
            // The time pair is two epoch-millisecond instants, and only the rows of table layer 3
            // within that span come back, with no geometry in the answer.
            Assert.Equal("{\"displayFieldName\":\"NAME\",\"fieldAliases\":{\"NAME\":\"Mayor\"},\"features\":[{\"attributes\":{\"NAME\":\"A. Martin\"}},{\"attributes\":{\"NAME\":\"C. Schmidt\"}},{\"attributes\":{\"NAME\":\"D. Rossi\"}}]}",
                Get(M + "/3/query?time=1000000000000,1700000000000&f=json"));
        }

        [Fact]
        public void QueryWithTheSameEntityTagIsNotModified()
        {
            // The first answer's ETag makes the same query 304, and a different where clause gets
            // 200 even with that tag.
            string query = M + "/1/query?where=POP>1000000&returnIdsOnly=true&f=json";
            string etag = host.Send("GET", query, null).Header("ETag");
            Assert.NotNull(etag);
            Assert.Equal(304, host.Send("GET", query, null, "If-None-Match: " + etag).Status);
            Assert.Equal(200, host.Send("GET", M + "/1/query?where=POP>5000000&returnIdsOnly=true&f=json", null, "If-None-Match: " + etag).Status);
        }

        /// <summary>
        /// Attachment size and name, a popup whose HTML content is JSON-escaped, and related
        /// records grouped by object id.
        /// </summary>
        [Theory]
        [InlineData("/1/1?f=json", "{\"feature\":{\"attributes\":{\"OBJECTID\":1,\"NAME\":\"Paris\",\"POP\":2148000,\"KIND\":1,\"CLIMATE\":\"O\"},\"geometry\":{\"x\":2.35,\"y\":48.85}}}")]
        [InlineData("/1/1/attachments?f=json", "{\"attachmentInfos\":[{\"id\":1,\"contentType\":\"image/png\",\"size\":75,\"name\":\"photo.png\"}]}")]
        [InlineData("/1/1/htmlPopup?f=json", "\"htmlPopupType\":\"esriServerHTMLPopupTypeAsHTMLText\",\"content\":\"\\u003ctable\\u003e")]
        [InlineData("/1/1/htmlPopup?f=html", "<tr><th>City name</th><td>Paris</td></tr>")]
        [InlineData("/1/queryRelatedRecords?objectIds=1,2&relationshipId=0&outFields=*&f=json", "{\"relatedRecordGroups\":[{\"objectId\":1,\"relatedRecords\":[{\"attributes\":{\"OBJECTID\":1,\"CITY_ID\":1,\"NAME\":\"A. Martin\",\"SINCE\":1396656000000}},{\"attributes\":{\"OBJECTID\":2,")]
        [InlineData("/1/queryRelatedRecords?objectIds=1,2&relationshipId=0&outFields=*&f=html", "C. Schmidt")]
        [InlineData("/1/queryRelatedRecords?objectIds=1,2&relationshipId=0&outFields=*&f=amf", "relatedRecordGroups")]
        public void FeatureItsAttachmentsPopupAndRelatedRecords(string request, string expected)
        {
            Assert.Contains(expected, Get(M + request));
        }

        [Fact]
        public void AttachmentDownloadsTheFileItsUrlNames()
        {
            // Each download closes its connection: more than the two a host allows follow one another.
            for (int i = 0; i < 3; i++)
            {
                Response response = host.Send("GET", M + "/1/1/attachments/1", null);
                Assert.Equal(200, response.Status);
                // Both sides are decoded as UTF-8, so the body is compared with the file bytes
                // read the same way.
                Assert.Equal(Encoding.UTF8.GetString(File.ReadAllBytes(DataFile(Path.Combine("attachments", "1", "1", "photo.png")))), response.Body);
            }
        }

        /// <summary>
        /// Point 2.5,48.85 is 0.15 degrees, or 3 pixels, from Paris at 2.35, so a 5-pixel tolerance
        /// finds it and a 1-pixel one does not; the layerDefs filter drops Paris by its population
        /// of 2148000, and layers=top keeps only Paris.
        /// </summary>
        [Theory]
        [InlineData("&geometry=2.35,48.85&sr=4326&tolerance=5&layers=all", "Paris,France")]
        [InlineData("&geometry=2.35,48.85&sr=4326&tolerance=5&layers=top", "Paris")]
        [InlineData("&geometry=2.35,48.85&sr=4326&tolerance=5&layers=all&layerDefs=1:POP>5000000", "France")]
        // Within the tolerance (5 pixels of 0.05 degrees) and outside it (1 pixel).
        [InlineData("&geometry=2.5,48.85&sr=4326&tolerance=5&layers=all:1", "Paris")]
        [InlineData("&geometry=2.5,48.85&sr=4326&tolerance=1&layers=all:1", "")]
        public void IdentifyFindsTheFeaturesWithinTheTolerance(string query, string values)
        {
            // Every value field is collected in answer order, and an empty expected string means
            // nothing matched.
            MatchCollection found = Regex.Matches(Get(Identify + query), "\"value\":\"([^\"]*)\"");
            Assert.Equal(values, string.Join(",", found.Cast<Match>().Select(m => m.Groups[1].Value)));
        }

        [Fact]
        public void IdentifyKeepsAnSrThatFollowsTheLayers()
        {
            // The geometry is Paris in Web Mercator meters, and sr comes after layers in the
            // query; the answer stays in that spatial reference and keys its attributes by field
            // alias.
            Assert.Contains("\"value\":\"Paris\",\"displayFieldName\":\"City name\",\"attributes\":{\"OBJECTID\":1,\"Shape\":\"Point\",\"City name\":\"Paris\",\"Population\":2148000,\"Kind\":1,\"Climate\":\"O\"},\"geometryType\":\"esriGeometryPoint\",\"geometry\":{\"x\":261600.8033",
                Get(Identify + "&layers=all:1&tolerance=5&sr=3857&geometry=261600.8,6249447.75"));
        }

        /// <summary>
        /// With contains=false the whole value has to match, so Par finds nothing while france
        /// finds France whatever the case; France is found with no searchFields given, and
        /// foundFieldName reports the alias.
        /// </summary>
        [Theory]
        [InlineData("searchText=Par&layers=1,2&searchFields=NAME", "\"foundFieldName\":\"City name\",\"value\":\"Paris\"")]
        [InlineData("searchText=Par&layers=1,2&searchFields=NAME&contains=false", "{\"results\":[]}")]
        [InlineData("searchText=france&layers=1,2&contains=false", "\"layerName\":\"Countries\",\"displayFieldName\":\"NAME\",\"foundFieldName\":\"Country name\",\"value\":\"France\"")]
        public void FindSearchesTheFieldsAsked(string query, string expected)
        {
            Assert.Contains(expected, Get(M + "/find?" + query + "&f=json"));
        }

        private static string Tile(int level, int row, int column)
        {
            // Exploded cache layout: the level as two decimal digits and row and column as eight
            // lowercase hex digits, so Tile(1, 0, 1) reads L01/R00000000/C00000001.png; the bytes
            // are decoded as UTF-8 so they can be compared with Body.
            string file = Path.Combine(host.SiteDir, "cache", "Folder1_Map1", "Layers", "_alllayers", "L" + level.ToString("00"), "R" + row.ToString("x8"), "C" + column.ToString("x8") + ".png");
            return Encoding.UTF8.GetString(File.ReadAllBytes(file));
        }

        [Fact]
        public void TilesComeFromTheExplodedCacheOrAreBlank()
        {
            Assert.Equal(Tile(1, 0, 1), Get(C + "/tile/1/0/1"));
            // vetile/1 answers the same tile as level 1, row 0, column 1.
            Assert.Equal(Tile(1, 0, 1), Get(C + "/vetile/1"));
            // Row 5, column 5 of level 1 has no tile file here, so the answer is blank.png sent as
            // PNG.
            Response blank = host.Send("GET", C + "/tile/1/5/5", null);
            Assert.Equal("image/png", blank.Header("Content-Type"));
            Assert.Equal(Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(host.SiteDir, "cache", "Folder1_Map1", "Layers", "_alllayers", "blank.png"))), blank.Body);
        }

        [Fact]
        public void CompactCacheTilesComeFromTheirBundle()
        {
            // A host of its own: the REST app keeps a map's cache storage once it has read it.
            WebHost compact = RestHost.Create();
            string layers = Path.Combine(compact.SiteDir, "cache", "Folder1_Map1", "Layers", "_alllayers");
            string storage = Path.Combine(compact.SiteDir, "services", "Folder1", "Map1.MapServer", "CacheStorageInfo.xml");
            // The storage format becomes compact with packets of 2, so one bundle holds a 2 by 2
            // block of tiles and R0000C0000 is the block at row 0, column 0.
            File.WriteAllText(storage, File.ReadAllText(storage).Replace("esriMapCacheStorageFormatExploded", "esriMapCacheStorageModeCompact").Replace("<PacketSize>128</PacketSize>", "<PacketSize>2</PacketSize>"));
            byte[] tile = File.ReadAllBytes(Path.Combine(layers, "L01", "R00000001", "C00000000.png"));
            // The bundle holds the four bytes BNDL and an int 2, then four index entries of an
            // 8-byte offset and a 4-byte length each, then the tile data.
            using (BinaryWriter bundle = new BinaryWriter(File.Create(Path.Combine(layers, "L01", "R0000C0000.bundle"))))
            {
                bundle.Write(Encoding.ASCII.GetBytes("BNDL"));
                bundle.Write(2);
                for (int i = 0; i < 4; i++)
                {
                    // Entries run row by row, so entry 2 is row 1, column 0; its data starts after
                    // the 8-byte header and 4 × 12 index bytes, at offset 56, and the other
                    // entries have length 0.
                    bundle.Write(i == 2 ? 8L + 4 * 12 : 0L);
                    bundle.Write(i == 2 ? tile.Length : 0);
                }
                bundle.Write(tile);
            }
            // Row 1, column 0 is read from the bundle and equals the tile copied in; row 0, column
            // 1 has an empty entry and gives blank.png even though its exploded file still exists.
            Assert.Equal(Encoding.UTF8.GetString(tile), compact.Send("GET", C + "/tile/1/1/0", null).Body);
            Assert.Equal(Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(layers, "blank.png"))), compact.Send("GET", C + "/tile/1/0/1", null).Body);
        }

        [Theory]
        [InlineData(M + "/kml/mapImage.kmz", "Map1.kml")]
        [InlineData(C + "/kml/mapImage.kmz", "Folder1_Map1.kml")]
        [InlineData(C + "/kml/regions/1-0-1.kmz", "1-0-1.kml")]
        [InlineData(M + "/kml/mapVectors.kmz", "Map1_vectors.kml")]
        [InlineData(M + "/generateKml?docName=x&layers=1", "x.kml")]
        public void KmlDocumentsAreZipped(string request, string entry)
        {
            // Each KML document comes zipped with the KMZ type; the entry name shows up in Body
            // because a zip stores entry names as plain text.
            Response response = host.Send("GET", request, null);
            Assert.Equal("application/vnd.google-earth.kmz .kmz", response.Header("Content-Type"));
            Assert.Contains(entry, response.Body);
        }

        [Fact]
        public void RegionLinksTheCachedTiles()
        {
            // Region 1-0-1 is level 1, row 0, column 1, and its KML links that tile's file in the
            // exploded cache.
            using (var zip = new System.IO.Compression.ZipArchive(new MemoryStream(host.Send("GET", C + "/kml/regions/1-0-1.kmz", null).Bytes)))
            using (var reader = new StreamReader(zip.Entries[0].Open()))
                Assert.Contains("/Folder1_Map1/Layers/_alllayers/L01/R00000000/C00000001.png</href>", reader.ReadToEnd());
        }

        /// <summary>
        /// Echo describes itself as JSON, schema and HTML, and its repeat operation gives back the
        /// fields of the query.
        /// </summary>
        [Theory]
        [InlineData("/exts/Echo?f=json", "{\"name\":\"Echo\",\"description\":\"Gives back what it is sent\"}")]
        [InlineData("/exts/Echo?f=schema", "\"name\" : \"repeat\"")]
        [InlineData("/exts/Echo?f=html", "Gives back what it is sent")]
        // The operation is the path's last segment after MapServer/; its input is the decoded query.
        [InlineData("/exts/Echo/repeat?text=hello+there&f=json", "{\"text\":\"hello there\"}")]
        // An empty object in the answer doesn't end the properties after it.
        [InlineData("/exts/Echo/repeat?text=%7B%7D&n=1&f=html", "n: 1<br/>")]
        public void ExtensionAnswersItsResourcesAndOperations(string request, string expected)
        {
            Assert.Contains(expected, Get(M + request));
        }

        [Theory]
        [InlineData("Nope", "Service Nope (MapServer) is not available.")]
        [InlineData("Geometry", "Service Geometry (MapServer) is not available.")]
        public void UnknownOrWrongTypeServiceIsNotAvailable(string service, string expected)
        {
            // Geometry exists but is not a map service, and it gets the same message as a name
            // that does not exist.
            Assert.Contains(expected, Get("services/" + service + "/MapServer?f=json"));
        }

        [Fact]
        public void ServiceOverAMapDocumentAnswersItsFramesLayersAndRowsOrIsNotAvailableWithoutIt()
        {
            // Two services are added to the shared site.xml, one load-and-save per name, each
            // reading documents/<name>.mxd with the data frame Inset, whose name becomes the
            // answer's mapName.
            foreach (string name in new[] { "World", "Lost" })
                EditSite(host, site => site.Add(new XElement("Service", new XAttribute("name", name), new XAttribute("type", "MapServer"), new XAttribute("folder", ""),
                    new XAttribute("status", "Started"), new XElement("Info", new XElement("WebEnabled", "true"), new XElement("WebCapabilities", "Map,Query")),
                    new XElement("Properties", new XElement("FilePath", "documents/" + name + ".mxd"), new XElement("DataFrame", "Inset")))));
            string json = Get("services/World/MapServer?f=json");
            Assert.Contains("\"mapName\":\"Inset\"", json);
            Assert.Contains("\"layers\":[{\"id\":0,\"name\":\"Boundaries\",\"parentLayerId\":-1,\"defaultVisibility\":true,\"subLayerIds\":[1]", json);
            // Layer 1 of the document is a sublayer of Boundaries and answers a where query on its
            // rows.
            Assert.Contains("{\"attributes\":{\"NAME\":\"Egypt\"}", Get("services/World/MapServer/1/query?where=REGION=2&f=json"));
            // Without data and without its document a service is not available.
            Assert.Contains("Service Lost (MapServer) is not available.", Get("services/Lost/MapServer?f=json"));
        }

        [Fact]
        public void StoppedServiceAnswersNoQuery()
        {
            Assert.Contains("Paris", Get(M + "/1/query?objectIds=1&f=json"));
            // Sets the status of the first Service element in site.xml, which the test takes to be
            // Map1; the finally block starts it again for the tests that follow on the shared
            // host.
            EditSite(host, site => site.Elements("Service").First().SetAttributeValue("status", "Stopped"));
            try
            {
                // The extra &stopped only makes this URL differ from the query asked before the
                // stop.
                Assert.Contains("\"code\":400", Get(M + "/1/query?objectIds=1&f=json&stopped"));
            }
            finally
            {
                EditSite(host, site => site.Elements("Service").First().SetAttributeValue("status", "Started"));
            }
        }

        [Fact]
        public void ServiceIsUnauthorizedToAUserWithoutPermission()
        {
            // A host of its own with tokens required and security on, which keeps the permission
            // change out of the shared host.
            WebHost secure = RestHost.Create(requireToken: true, securityEnabled: true);
            // Single needs exactly one Permission for Map1.MapServer, and allow=false denies it.
            EditSite(secure, site => site.Elements("Permission").Single(p => (string)p.Attribute("resource") == "Map1.MapServer").SetAttributeValue("allow", "false"));
            // The viewer login returns the token as the agstoken cookie, which is sent back with a
            // Referer header; the denied service answers with code 499.
            string token = secure.Send("POST", "login", "username=viewer&password=viewer").Cookie("agstoken");
            Assert.Contains("\"code\":499",
                secure.Send("GET", M + "?f=json", null, "Cookie: agstoken=" + token, "Referer: http://localhost/rest/services").Body);
        }

        [Fact]
        public void DataIsReadForEachAnswer()
        {
            string file = DataFile("Table1.xml");
            string seed = File.ReadAllText(file);
            // An Oslo record goes first in Table1's records: object id 7, a point, the name and a
            // population of 709000, under the query's million.
            File.WriteAllText(file, seed.Replace("<Records>", "<Records><Record><Values><anyType xsi:type=\"xsd:int\">7</anyType><anyType xsi:type=\"PointN\"><X>10.75</X><Y>59.91</Y></anyType>"
                + "<anyType xsi:type=\"xsd:string\">Oslo</anyType><anyType xsi:type=\"xsd:int\">709000</anyType></Values></Record>"));
            try
            {
                // The new row appears without restarting the host, and the finally block writes
                // the seed text back.
                Assert.Contains("{\"attributes\":{\"NAME\":\"Oslo\"},\"geometry\":{\"x\":10.75,\"y\":59.91}}", Get(M + "/1/query?where=POP<1000000&f=json"));
            }
            finally
            {
                File.WriteAllText(file, seed);
            }
        }

        [Theory]
        [InlineData("NAME<>'Paris' AND POP<3000000", "3,5")]
        public void WhereClauseSelectsTheRows(string where, string ids)
        {
            // Rows 3 and 5 are the cities other than Paris under three million; the clause is
            // URL-escaped because it holds spaces, quotes and '<'.
            Assert.Contains("\"objectIds\":[" + ids + "]", Get(M + "/1/query?returnIdsOnly=true&f=json&where=" + Uri.EscapeDataString(where)));
        }

        [Theory]
        [InlineData("POP >")]
        public void MalformedWhereClauseFails(string where)
        {
            // A comparison with no value on its right side is a 400 error.
            Assert.Contains("\"code\":400", Get(M + "/1/query?returnIdsOnly=true&f=json&where=" + Uri.EscapeDataString(where)));
        }

        [Theory]
        [InlineData(2, "0,45,2,47", "esriSpatialRelWithin", "1")]
        [InlineData(2, "0,45,2,47", "esriSpatialRelRelation&relationParam=T********", "1")]
        public void SpatialRelationSelectsTheFeatures(int layer, string envelope, string relation, string ids)
        {
            // Envelope 0,45 to 2,47 on Countries: Within, and the DE-9IM pattern T******** that
            // asks only for intersecting interiors, both select feature 1.
            Assert.Contains("\"objectIds\":[" + ids + "]", Get(M + "/" + layer + "/query?returnIdsOnly=true&f=json&geometryType=esriGeometryEnvelope&geometry=" + envelope + "&spatialRel=" + relation));
        }

        [Theory]
        [InlineData("png32", true, 0)]
        [InlineData("png24", false, 255)]
        [InlineData("jpg", true, 255)]
        public void BlankImageHasTheSizeFormatAndTransparencyAsked(string format, bool transparent, int alpha)
        {
            string json = Get(M + "/export?bbox=-180,-90,180,90&size=40,30&f=json&format=" + format + "&transparent=" + transparent.ToString().ToLowerInvariant());
            // The format sets the extension in the href: png32 and png24 give .png, and jpg keeps
            // .jpg.
            Assert.Contains("." + (format.StartsWith("png") ? "png" : format) + "\"", json);
            using (Bitmap image = new Bitmap(new MemoryStream(OutputFile(json))))
            {
                Assert.Equal(new Size(40, 30), image.Size);
                // Only pixel (5,5) is checked: png32 with transparency has alpha 0, png24 without
                // it has 255, and jpg has 255 even when transparency is asked, since JPEG has no
                // alpha channel.
                Assert.Equal(alpha, image.GetPixel(5, 5).A);
            }
        }

        [Theory]
        [InlineData("pdf", "%PDF-1.4\n", "/MediaBox [0 0 40 30]")]
        public void BlankDocumentHasTheSizeAsked(string format, string start, string size)
        {
            // Size 40,30 becomes a page MediaBox of 40 by 30 units, and the file starts with the
            // PDF 1.4 header.
            string document = Encoding.UTF8.GetString(OutputFile(Get(M + "/export?bbox=-180,-90,180,90&size=40,30&f=json&format=" + format)));
            Assert.StartsWith(start, document);
            Assert.Contains(size, document);
        }
    }
}
