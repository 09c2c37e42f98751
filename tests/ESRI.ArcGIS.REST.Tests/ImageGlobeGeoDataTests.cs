/*
 * Sends GET requests through the ASP.NET pipeline of one shared app and checks substrings of each
 * answer's body, headers or bytes for the image, globe and geodata services. The shared host is
 * built once for the class, and every test that uses Get works on the same site copy, so files
 * that exportImage writes to the output directory pile up across tests. Kml unzips a KMZ answer so
 * its KML text can be searched or parsed. Tests that need a changed Image service build their own
 * host through WithImageInfo on a fresh site copy, which leaves the shared host's site as it was.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// The image, globe and geodata services' jobs through the app as its web.config joins
    /// RestModule, on a copy of the seed site: Folder1/Image (a 4 by 2 grid over 10..14 E, 40..42 N
    /// with the catalog items West, East and Center), Folder1/Globe and Folder1/Geodata.
    /// </summary>
    public class ImageGlobeGeoDataTests
    {
        /// <summary>
        /// The app with the SOAP URL that layer files name (start.sh writes it into rest.config), and the
        /// site's output directory served over HTTP (the file formatter downloads what the service puts there).
        /// </summary>
        private static readonly WebHost host = OutputHost.Create(config => config.Replace("</ServerName>", "</ServerName><SoapUrl>http://localhost/services</SoapUrl>"));

        /// <summary>
        /// Paths are relative to the app root; the worker request puts the app's virtual path,
        /// /rest, in front of them.
        /// </summary>
        private const string Image = "services/Folder1/Image/ImageServer";
        private const string Globe = "services/Folder1/Globe/GlobeServer";
        private const string Geodata = "services/Folder1/Geodata/GeoDataServer";

        /// <summary>
        /// A bodiless GET on the shared host; the query string is split off at the first '?'.
        /// </summary>
        private static Response Get(string pathAndQuery)
        {
            return host.Send("GET", pathAndQuery, null);
        }

        /// <summary>
        /// The text of the first entry of a KMZ answer.
        /// </summary>
        private static string Kml(Response response)
        {
            // Only entry 0 is read, so this relies on the KML document being the archive's first
            // entry.
            using (ZipArchive zip = new ZipArchive(new MemoryStream(response.Bytes)))
            using (StreamReader reader = new StreamReader(zip.Entries[0].Open()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// One service, five formats: json, html, kmz, jsapi and a 9.3 layer file, plus the error
        /// for a service that does not exist.
        /// </summary>
        [Fact]
        public void ImageServiceDescribesItselfInEachFormat()
        {
            string json = Get(Image + "?f=json").Body;
            Assert.Contains("\"pixelType\":\"U8\"", json);
            Assert.Contains("\"objectIdField\":\"OBJECTID\"", json);
            Assert.Contains("\"name\":\"Year\"", json);
            string html = Get(Image + "?f=html").Body;
            Assert.Contains("?f=jsapi", html);
            // The html page links the JS API, query and download, but has no export link with
            // format=tiff.
            Assert.DoesNotContain("&format=tiff", html);
            Assert.Contains("/query", html);
            Assert.Contains("/download", html);
            Assert.Contains("<name>Folder1/Image (ImageServer)</name>", Kml(Get(Image + "?f=kmz")));
            Assert.Contains("Folder1/Image/ImageServer", Get(Image + "?f=jsapi").Body);
            // The layer file's lines are separated by a bare newline, so the whole block must
            // match exactly in this order.
            Assert.Contains("Version=esriArcGISVersion93\nName=Elevation\nServerObject=Folder1/Image\nType=ImageServer\n", Get(Image + "?f=lyr&v=9.3").Body);
            // An unknown service name is answered with a message that names its folder path and
            // service type.
            Assert.Contains("Service Folder1/Nope (ImageServer) is not available.", Get("services/Folder1/Nope/ImageServer?f=json").Body);
        }

        /// <summary>
        /// With f=image the answer is the PNG itself; with f=json it is a description whose href
        /// points into the site's output directory.
        /// </summary>
        [Fact]
        public void ExportImageGivesAnImageOfTheSizeAndItsExtent()
        {
            Response image = Get(Image + "/exportImage?bbox=10,40,14,42&size=200,100&format=png&f=image");
            Assert.Equal("image/png", image.Header("Content-Type"));
            // A PNG starts with an 8-byte signature and then the IHDR chunk's length and type, 8
            // more bytes, so bytes 16 to 23 are width and height as big-endian integers: 200 gives
            // 0,0,0,200 and 100 gives 0,0,0,100.
            Assert.Equal(new byte[] { 0, 0, 0, 200, 0, 0, 0, 100 }, image.Bytes.Skip(16).Take(8).ToArray());

            string json = Get(Image + "/exportImage?bbox=10,40,14,42&size=200,100&format=png&f=json").Body;
            Assert.Contains("\"width\":200", json);
            // The trailing comma makes the match exact, so a value such as 10.5 would fail.
            Assert.Contains("\"xmin\":10,", json);
            // Takes the text between "href":" and the next quote, and the file name is whatever
            // follows its last slash.
            string href = json.Split(new[] { "\"href\":\"" }, StringSplitOptions.None)[1].Split('"')[0];
            Assert.True(File.Exists(Path.Combine(host.SiteDir, "output", href.Substring(href.LastIndexOf('/') + 1))));

            // In Web Mercator on a 6378137 m sphere, 10° E maps to 6378137 × 10 × π / 180 ≈
            // 1113194.9 m.
            Assert.Contains("\"xmin\":1113194.9", Get(Image + "/exportImage?bbox=10,40,14,42&imageSR=3857&f=json").Body);
            // Matching on the local name skips the KML namespace.
            XElement box = XElement.Parse(Kml(Get(Image + "/exportImage?bbox=10,40,14,42&f=kmz"))).Descendants().First(e => e.Name.LocalName == "LatLonBox");
            // KML orders a LatLonBox as north, south, east, west, which for the bbox 10,40,14,42
            // gives 42 40 14 10.
            Assert.Equal("42 40 14 10", string.Join(" ", box.Elements().Select(e => e.Value)));
        }

        [Fact]
        public void ExportFormSentAsItStandsExportsTheImage()
        {
            // The form is requested first so its selected pixel type can be checked before the
            // submitted form is sent.
            string form = Get(Image + "/exportImage?bbox=10,40,14,42&f=html").Body;
            Assert.Contains("<option value=\"U8\" selected='true'>U8</option>", form);
            // The query is what the form sends unchanged: every blank field is present with an
            // empty value, and the comma in bbox is percent-encoded.
            string query = "bbox=10%2C40%2C14%2C42&bboxSR=&size=&imageSR=&time=&format=jpgpng&pixelType=U8&noData=&interpolation=RSP_BilinearInterpolation"
                + "&compressionQuality=&bandIds=&mosaicRule=&renderingRule=&f=html";
            string page = Get(Image + "/exportImage?" + query).Body;
            // Empty parameters must count as not given; otherwise the page would carry an
            // exception instead of the image.
            Assert.DoesNotContain("restException", page);
            Assert.Contains("<img", page);
        }

        [Fact]
        public void KmlNetworkLinkAsksForExportImage()
        {
            string kml = Kml(Get(Image + "/kml/image.kmz"));
            Assert.Contains("<NetworkLink>", kml);
            // The closing </href> makes sure the link ends at exportImage, so it has no fixed
            // query of its own.
            Assert.Contains("/Folder1/Image/ImageServer/exportImage</href>", kml);
        }

        [Fact]
        public void FootprintLinksTheKmlImage()
        {
            // The closing quote makes sure the footprint's link ends at image.kmz.
            Assert.Contains("/Folder1/Image/ImageServer/kml/image.kmz\"", Kml(Get(Image + "?f=kmz")));
            Assert.Contains("<NetworkLink>", Kml(Get(Image + "/kml/image.kmz")));
        }

        /// <summary>
        /// The grid has 4 columns and 2 rows over 4 by 2 degrees, so its cells are 1 degree; the
        /// point 11.5,41.5 falls in column 1, row 0 counted down from 42 N.
        /// </summary>
        [Fact]
        public void IdentifyGivesTheCellAndTheItemsHoldingIt()
        {
            string json = Get(Image + "/identify?geometry=11.5,41.5&geometryType=esriGeometryPoint&f=json").Body;
            Assert.Contains("\"value\":\"135\"", json);
            Assert.Contains("\"objectId\":1", json);
            // One value for each catalog item holding the point, here two.
            Assert.Contains("\"Values\":[\"135\",\"135\"]", json);
            Assert.Contains("\"Name\":\"Center\"", json);
            Assert.Contains("135", Get(Image + "/identify?geometry=11.5,41.5&geometryType=esriGeometryPoint&f=html").Body);
            // Without a geometry, identify answers with the parameter error instead of a result.
            Assert.Contains("The parameter geometry is not specified.", Get(Image + "/identify?f=json").Body);
        }

        [Fact]
        public void QuerySelectsCatalogItems()
        {
            // %3E is '>', so the filter is Year>2002, which keeps East and Center and leaves out
            // West.
            string json = Get(Image + "/query?where=Year%3E2002&outFields=Name&returnGeometry=false&f=json").Body;
            Assert.Contains("\"Name\":\"East\"", json);
            Assert.Contains("\"Name\":\"Center\"", json);
            Assert.DoesNotContain("West", json);
            Assert.Contains("OBJECTID", Get(Image + "/query?objectIds=1&f=html").Body);
            // The point lies in West, whose info gives xmax 12, and in Center, but not in East, so
            // ids 1 and 3 come back.
            Assert.Contains("\"objectIds\":[1,3]", Get(Image + "/query?geometry=11.5,41.5&geometryType=esriGeometryPoint&returnIdsOnly=true&f=json").Body);
            // The same filter as above, counted: East and Center make 2.
            Assert.Contains("\"count\":2", Get(Image + "/query?where=Year%3E2002&returnCountOnly=true&f=json").Body);
            // Projected the same way as 10° E, 12° E gives about 1335833.8 m, and the ring of item
            // 2 begins there.
            Assert.Contains("[[[1335833.8", Get(Image + "/query?objectIds=2&outSR=3857&f=json").Body);
        }

        /// <summary>
        /// With no where, objectIds, time or geometry, one answer names all four missing
        /// parameters.
        /// </summary>
        [Fact]
        public void QueryWithoutAFilterNamesTheFourParameters()
        {
            string json = Get(Image + "/query?outFields=Name&f=json").Body;
            foreach (string name in new[] { "where", "objectIds", "time", "geometry" })
                Assert.Contains("The parameter " + name + " is not specified.", json);
        }

        [Fact]
        public void CatalogItemGivesItsAttributesInfoThumbnailAndImage()
        {
            Assert.Contains("\"Name\":\"West\"", Get(Image + "/1?f=json").Body);
            Assert.Contains("West", Get(Image + "/1?f=html").Body);
            string info = Get(Image + "/1/info?f=json").Body;
            // The origin is the upper-left corner, so West starts at 10 E, 42 N, and its xmax of
            // 12 gives it the western half of the grid.
            Assert.Contains("\"origin\":{\"x\":10,\"y\":42}", info);
            Assert.Contains("\"xmax\":12,", info);
            // Only the status is checked for the thumbnail page.
            Assert.Equal(200, Get(Image + "/1/thumbnail?f=html").Status);
            Assert.Contains("\"width\":400", Get(Image + "/1/image?f=json").Body);
            Assert.Equal("image/png", Get(Image + "/1/image?f=image").Header("Content-Type"));
            Assert.Contains("<img", Get(Image + "/1/image?f=html").Body);
        }

        [Fact]
        public void DownloadListsTheItemsFiles()
        {
            // Two ids stay within the download limit; three fail, as a Theory row below shows.
            string json = Get(Image + "/download?rasterIds=1,2&f=json").Body;
            Assert.Contains("\"id\":\"West.tif\"", json);
            // The listed size matches the length of the file that FileComesAsAnAttachment
            // downloads.
            Assert.Contains("\"size\":126", json);
            Assert.Contains("file?id=East.tif", Get(Image + "/download?rasterIds=1,2&f=html").Body);
        }

        [Fact]
        public void FileComesAsAnAttachment()
        {
            Response response = Get(Image + "/file?id=West.tif");
            // The header value must match exactly, including the trailing "; ".
            Assert.Equal("attachment; filename=\"West.tif\"; ", response.Header("Content-Disposition"));
            Assert.Equal(126, response.Bytes.Length);
        }

        [Theory]
        // Pixel types in both spellings; image format names, size and mosaic rule errors.
        [InlineData("exportImage?f=json&pixelType=U8", "\"width\":400")]
        [InlineData("exportImage?f=json&pixelType=PT_UCHAR", "\"width\":400")]
        [InlineData("exportImage?f=json&pixelType=F32", "\"width\":400")]
        [InlineData("exportImage?f=json&pixelType=PT_FLOAT", "\"width\":400")]
        [InlineData("exportImage?f=json&pixelType=U9", "Invalid value for the parameter pixelType.")]
        [InlineData("exportImage?f=json&format=PNG", "Unsupported image format: PNG")]
        [InlineData("exportImage?f=json&size=0,10", "Invalid value for the parameter size.")]
        [InlineData("exportImage?f=json&size=a,10", "An invalid size was specified.")]
        [InlineData("exportImage?f=json&mosaicRule={\"mosaicMethod\":\"esriMosaicNone\"}", "Invalid value for the parameter mosaicRule.")]
        // A rendering rule without arguments uses the function's defaults.
        [InlineData("exportImage?f=json&renderingRule={\"rasterFunction\":\"Hillshade\"}", "\"width\":400")]
        // Identify: a point without its geometry type, outside the grid, a polygon's centroid, the mosaic rule.
        [InlineData("identify?f=json&geometry=11.5,41.5", "\"value\":\"135\"")]
        [InlineData("identify?f=json&geometry=20,41.5", "\"value\":\"NoData\"")]
        [InlineData("identify?f=json&geometry={\"rings\":[[[12,40],[12,41],[13,41],[13,40],[12,40]]]}&geometryType=esriGeometryPolygon", "\"value\":\"125\"")]
        [InlineData("identify?f=json&geometry=11.5,41.5&mosaicRule={\"where\":\"Year > 2002\"}", "\"objectId\":3")]
        // The query's spatial relation is Intersects unless given.
        [InlineData("query?geometry=11,40.5,13,41.5&returnIdsOnly=true&f=json", "\"objectIds\":[1,2,3]")]
        [InlineData("query?geometry=11,40.5,13,41.5&returnIdsOnly=true&f=json&spatialRel=esriSpatialRelWithin", "\"objectIds\":[3]")]
        // Download: at most MaxDownloadImageCount ids; the form's empty rasterIds is its error, not a failure.
        [InlineData("download?rasterIds=1,2,3&f=json", "Error downloading rasters.")]
        [InlineData("download?rasterIds=&f=html", "The parameter rasterIds is required.")]
        public void ImageRequestsFollowTheirRules(string request, string expected)
        {
            // Each row's request is sent under the Image service path, and only its body is
            // searched.
            Assert.Contains(expected, Get(Image + "/" + request).Body);
        }

        [Theory]
        [InlineData("query?where=1=1&f=json", "Image Service does not support catalog capability")]
        [InlineData("1?f=json", "Image Service does not support catalog capability")]
        [InlineData("download?rasterIds=1&f=json", "Download Rasters operation not supported for this service.")]
        [InlineData("file?id=West.tif", "Raster File requests not supported for this service")]
        public void ImageWithoutCatalogAndDownloadRefusesThem(string operation, string error)
        {
            // These requests use a host whose Image service has only the Map capability, so
            // catalog and download operations are refused.
            Assert.Contains(error, withoutCapabilities.Send("GET", Image + "/" + operation, null).Body);
        }

        /// <summary>
        /// Built once for the class on its own site copy, separate from the shared host.
        /// </summary>
        private static readonly WebHost withoutCapabilities = WithImageInfo(info => info.Element("WebCapabilities").Value = "Map");

        /// <summary>
        /// Makes a plain RestHost on a fresh site copy, lets the caller edit the Info element of
        /// the service named Image, and saves site.xml before returning, so every request through
        /// the returned host comes after the edit.
        /// </summary>
        private static WebHost WithImageInfo(Action<XElement> edit)
        {
            WebHost web = RestHost.Create();
            string siteXml = Path.Combine(web.SiteDir, "site.xml");
            XDocument site = XDocument.Load(siteXml);
            edit(site.Root.Elements("Service").First(s => (string)s.Attribute("name") == "Image").Element("Info"));
            site.Save(siteXml);
            return web;
        }

        [Fact]
        public void ImageWithoutTheCapabilitiesPropertyStillDescribesItself()
        {
            // Removing WebCapabilities, not emptying it, shows that the service description does
            // not depend on that property.
            WebHost web = WithImageInfo(info => info.Element("WebCapabilities").Remove());
            Assert.Contains("\"pixelType\":\"U8\"", web.Send("GET", Image + "?f=json", null).Body);
        }

        [Fact]
        public void GlobeListsItsLayersAndEachLayerItsParentAndSublayers()
        {
            // The layers are listed flat, in id order, with no grouping.
            Assert.Contains("\"layers\":[{\"id\":0,\"name\":\"Terrain\"},{\"id\":1,\"name\":\"Elevation\"},{\"id\":2,\"name\":\"Imagery\"},{\"id\":3,\"name\":\"Places\"}]", Get(Globe + "?f=json").Body);
            Assert.Contains("Terrain", Get(Globe + "?f=html").Body);
            string layer = Get(Globe + "/2?f=json").Body;
            Assert.Contains("\"parentLayer\":{\"id\":0,\"name\":\"Terrain\"},\"subLayers\":[]", layer);
            // Terrain is a top-level group whose sublayers are ids 1 and 2, and it has no parent.
            Assert.Contains("\"parentLayer\":null,\"subLayers\":[{\"id\":1,\"name\":\"Elevation\"},{\"id\":2,\"name\":\"Imagery\"}]", Get(Globe + "/0?f=json").Body);
            Assert.Contains("Imagery", Get(Globe + "/2?f=html").Body);
            Assert.Contains("<SubServiceName>Places</SubServiceName>", Get(Globe + "?f=nmf").Body);
            Assert.Contains("Name=Folder1_Globe\nServerObject=Folder1/Globe\nType=GlobeServer\n", Get(Globe + "/2?f=lyr").Body);
            // A layer id outside 0..3 gives a not-found message with that id.
            Assert.Contains("Layer 9 not found", Get(Globe + "/9?f=json").Body);
        }

        [Fact]
        public void GlobeLayerFileListsTheSublayersOfItsGroups()
        {
            // Keeps only the Name= lines: the service name, then the leaf layers, and the group
            // Terrain has no line of its own.
            string[] names = Get(Globe + "?f=lyr").Body.Split('\n').Where(l => l.StartsWith("Name=")).ToArray();
            Assert.Equal(new[] { "Name=Folder1_Globe", "Name=Elevation", "Name=Imagery", "Name=Places" }, names);
            // Three Name= lines, one more than Terrain's two sublayers.
            Assert.Equal(3, Get(Globe + "/0?f=lyr").Body.Split('\n').Count(l => l.StartsWith("Name=")));
        }

        [Fact]
        public void GeodataListsVersionsAndReplicas()
        {
            string json = Get(Geodata + "?f=json").Body;
            Assert.Contains("\"workspaceType\":\"esriRemoteDatabaseWorkspace\"", json);
            // The json names the workspace type and the default version; versions and replicas are
            // checked through their own paths below.
            Assert.Contains("\"defaultWorkingVersion\":\"gis.DEFAULT\"", json);
            Assert.Contains("gis.FieldCrew", Get(Geodata + "?f=html").Body);
            string version = Get(Geodata + "/versions/gis.Edits?f=json").Body;
            Assert.Contains("\"parentVersion\":\"gis.DEFAULT\"", version);
            Assert.Contains("\"access\":\"esriVersionAccessProtected\"", version);
            Assert.Contains("gis.Review", Get(Geodata + "/versions/gis.Edits?f=html").Body);
            string replica = Get(Geodata + "/replicas/gis.FieldCrew?f=json").Body;
            Assert.Contains("\"queryGeometryType\":\"esriGeometryPolygon\"", replica);
            Assert.Contains("\"replicaVersion\":\"gis.Edits\"", replica);
            Assert.Contains("gis.Edits", Get(Geodata + "/replicas/gis.FieldCrew?f=html").Body);
        }

        /// <summary>
        /// Lookups are case-sensitive and need the owner prefix, so gis.edits, Edits and
        /// gis.fieldcrew are all not found.
        /// </summary>
        [Theory]
        [InlineData("versions/gis.edits", "Version gis.edits not found")]
        [InlineData("versions/Edits", "Version Edits not found")]
        [InlineData("replicas/gis.fieldcrew", "Replica gis.fieldcrew not found")]
        public void GeodataNamesMustMatchExactly(string path, string error)
        {
            Response response = Get(Geodata + "/" + path + "?f=html");
            // The 404 status is checked only for html; for json, only the message is checked.
            Assert.Equal(404, response.Status);
            Assert.Contains(error, response.Body);
            Assert.Contains(error, Get(Geodata + "/" + path + "?f=json").Body);
        }
    }
}
