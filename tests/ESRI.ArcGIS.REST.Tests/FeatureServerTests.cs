/*
 * The tests send HTTP requests through one static host that is built once for the class. They
 * check the exact JSON, HTML or AMF bodies, the status codes and headers, and the data files the
 * service writes. All tests share the site copy under host.SiteDir. Tests that change site.xml or
 * a data file put the seed value back in a finally block, then clear the app cache so later
 * requests see it. The edit tests delete the rows they add, and the data ends up with the rows it
 * started with.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using Xunit;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// The feature and mobile services' jobs on Map1, each a request through the REST app as its
    /// web.config joins RestModule, on a copy of the seed site with security off; then the rules they
    /// rest on (capabilities, extensions, attachments, upload size, popups, query errors).
    /// </summary>
    public class FeatureServerTests
    {
        /// <summary>
        /// Base path of the feature service. Each test appends a layer or table id, then an
        /// operation or a query string.
        /// </summary>
        private const string F = "services/Map1/FeatureServer";
        /// <summary>
        /// Separates the multipart parts in Upload. The uploaded texts ("hello", "bye", runs of
        /// 'x') never contain it.
        /// </summary>
        private const string Boundary = "b0undary";

        /// <summary>
        /// Static, so every test in the class shares the same host and site files. A change one
        /// test makes is visible to the others until it is put back.
        /// </summary>
        private static readonly WebHost host = CreateHost();

        /// <summary>The REST host with a low MaxUploadSize (1 KB) and the output directory served over HTTP.</summary>
        private static WebHost CreateHost()
        {
            // Inserts the element just before the closing Config tag. If the config had no
            // "</Config>", Replace would leave it unchanged and no limit would be added.
            return OutputHost.Create(config => config.Replace("</Config>", "<MaxUploadSize>1</MaxUploadSize></Config>"));
        }

        /// <summary>Changes the host's site.xml and clears the REST app's cache (it keeps the service infos).</summary>
        private static void EditSite(WebHost web, Action<XElement> edit)
        {
            // Saving site.xml alone is not enough: the app keeps service infos in its cache. Clear
            // must run after the save, or requests still answer from the old site.
            string file = Path.Combine(web.SiteDir, "site.xml");
            XElement site = XElement.Load(file);
            edit(site);
            site.Save(file);
            // An empty edit (s => { }) is used only to run this clear after some other data file
            // has changed.
            web.Run(typeof(AppCache), "Clear", "", "");
        }

        /// <summary>Run inside the app's domain (apart from the test class, whose initializer makes the host).</summary>
        private static class AppCache
        {
            /// <summary>
            /// The return value is null; callers use nothing from the result.
            /// </summary>
            public static string Clear()
            {
                foreach (DictionaryEntry entry in HttpRuntime.Cache)
                    HttpRuntime.Cache.Remove((string)entry.Key);
                return null;
            }
        }

        private static XElement Map1(XElement site)
        {
            // Single throws unless exactly one root-folder Map1 service exists. A Service with no
            // folder attribute casts to null and does not match "".
            return site.Elements("Service").Single(s => (string)s.Attribute("name") == "Map1" && (string)s.Attribute("folder") == "");
        }

        private static XElement Extension(XElement site, string type)
        {
            // Also throws unless Map1 has exactly one Extension of the given type.
            return Map1(site).Elements("Extension").Single(e => (string)e.Attribute("type") == type);
        }

        private static string Get(string pathAndQuery)
        {
            // Only the body is returned, so checks on errors read the error text rather than the
            // status.
            return host.Send("GET", pathAndQuery, null).Body;
        }

        private static string Post(string path, string form)
        {
            // The form is sent as written, so callers must URL-encode JSON values themselves.
            return host.Send("POST", path, form).Body;
        }

        private static string DataFile(string name)
        {
            // The feature service edits these same files, so tests read them to see whether edits
            // reached the disk.
            return Path.Combine(host.SiteDir, "services", "Map1.MapServer", name);
        }

        /// <summary>A multipart POST of a text file as "attachment", with more form fields.</summary>
        private static Response Upload(string path, string fileName, string text, params string[] fields)
        {
            // Each field is "name=value", split at '=': "attachmentId=5" gives a part named
            // attachmentId with body 5. A value containing another '=' would be cut at it. The
            // file part always comes last, followed by the closing boundary with its trailing
            // "--".
            string body = string.Concat(fields.Select(f => "--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Split('=')[0] + "\"\r\n\r\n" + f.Split('=')[1] + "\r\n"))
                + "--" + Boundary + "\r\nContent-Disposition: form-data; name=\"attachment\"; filename=\"" + fileName + "\"\r\nContent-Type: text/plain\r\n\r\n" + text + "\r\n--" + Boundary + "--\r\n";
            // The header tells the server which boundary splits the body.
            return host.Send("POST", path, body, "Content-Type: multipart/form-data; boundary=" + Boundary);
        }

        [Fact]
        public void ServiceListsItsLayersAndTables()
        {
            // Uses exact equality, so an extra key or a change in key order fails the test.
            Assert.Equal("{\"currentVersion\":10.01,\"serviceDescription\":\"Countries and cities of the world\",\"layers\":[{\"id\":1,\"name\":\"Cities\"}],\"tables\":[{\"id\":3,\"name\":\"Mayors\"}]}",
                Get(F + "?f=json"));
        }

        [Fact]
        public void LayerDescribesDomainsTypesTemplatesAndEdits()
        {
            string json = Get(F + "/1?f=json");
            Assert.Contains("\"domain\":{\"type\":\"range\",\"name\":\"Population\",\"range\":[0,50000000]}", json);
            Assert.Contains("\"codedValues\":[{\"name\":\"Oceanic\",\"code\":\"O\"}", json);
            // Type 1 (Capital) narrows the layer's POP range to 100000 and up, while CLIMATE keeps
            // the layer's coded-value domain through "inherited".
            Assert.Contains("\"types\":[{\"id\":1,\"name\":\"Capital\",\"domains\":{\"POP\":{\"type\":\"range\",\"name\":\"Capital population\",\"range\":[100000,50000000]},\"CLIMATE\":{\"type\":\"inherited\"}}", json);
            Assert.Contains("\"prototype\":{\"attributes\":{\"NAME\":\"New capital\",\"KIND\":1,\"CLIMATE\":\"C\"}}", json);
            Assert.Contains("\"hasAttachments\":true,\"htmlPopupType\":\"esriServerHTMLPopupTypeAsHTMLText\"", json);
            // Layer 3 is the Mayors table, whose relationship points back at Cities.
            Assert.Contains("\"relationships\":[{\"id\":0,\"name\":\"Cities\",\"relatedTableId\":1}]", Get(F + "/3?f=json"));
            string html = Get(F + "/1?f=html");
            // Each operation must appear as a link target ending in the operation name, followed
            // by the closing quote of the href.
            foreach (string operation in new[] { "query", "queryRelatedRecords", "addFeatures", "updateFeatures", "deleteFeatures", "applyEdits" })
                Assert.Contains("/" + operation + "\"", html);
        }

        [Fact]
        public void SymbolImageIsThePictureAndAnUnknownNameIsNotFound()
        {
            // Takes the first "url" value in the layer JSON as the symbol image name.
            string url = Regex.Match(Get(F + "/1?f=json"), "\"url\":\"([^\"]+)\"").Groups[1].Value;
            Response image = host.Send("GET", F + "/1/images/" + url, null);
            Assert.Equal("200 image/png", image.Status + " " + image.Header("Content-Type"));
            // The body is read as text, so the PNG signature's first byte, which is not valid
            // text, becomes U+FFFD before "PNG".
            Assert.StartsWith("\uFFFDPNG", image.Body);
            Assert.Equal(404, host.Send("GET", F + "/1/images/NOPE", null).Status);
        }

        /// <summary>
        /// Without returnGeometry=false, geometry is returned (third case). With outSR=3857, the
        /// Paris x comes back in that system's units, and only its leading digits are checked.
        /// </summary>
        [Theory]
        [InlineData("where=POP>3000000&outFields=NAME&returnGeometry=false&f=json", "\"features\":[{\"attributes\":{\"NAME\":\"Berlin\"}},{\"attributes\":{\"NAME\":\"Madrid\"}},{\"attributes\":{\"NAME\":\"Cairo\"}}]}")]
        [InlineData("objectIds=2&outFields=*&returnGeometry=false&f=json", "\"features\":[{\"attributes\":{\"OBJECTID\":2,\"NAME\":\"Berlin\",\"POP\":3645000,\"KIND\":1,\"CLIMATE\":\"C\"}}]}")]
        [InlineData("objectIds=2&outFields=NAME,KIND&f=json", "\"features\":[{\"attributes\":{\"NAME\":\"Berlin\",\"KIND\":1},\"geometry\":{\"x\":13.4,\"y\":52.52}}]}")]
        [InlineData("geometry=-10,40,10,50&geometryType=esriGeometryEnvelope&spatialRel=esriSpatialRelContains&inSR=4326&outSR=3857&outFields=NAME&f=json", "\"spatialReference\":{\"wkid\":3857},\"features\":[{\"attributes\":{\"NAME\":\"Paris\"},\"geometry\":{\"x\":261600.803")]
        [InlineData("where=CLIMATE='M'&returnIdsOnly=true&f=json", "{\"objectIdFieldName\":\"OBJECTID\",\"objectIds\":[3,4]}")]
        [InlineData("where=KIND=1&returnCountOnly=true&f=json", "{\"count\":5}")]
        [InlineData("where=KIND=2&outFields=NAME&f=html", "<i>NAME</i>: Lyon")]
        [InlineData("where=KIND=2&outFields=NAME&f=amf", "Lyon")]
        public void QuerySelectsAndAnswersInEachFormat(string query, string expected)
        {
            // Contains, so only the part of each response named in the data is checked.
            Assert.Contains(expected, Get(F + "/1/query?" + query));
        }

        [Fact]
        public void FeatureGivesItsAttributesAndGeometry()
        {
            Assert.Equal("{\"feature\":{\"attributes\":{\"OBJECTID\":3,\"NAME\":\"Rome\",\"POP\":2873000,\"KIND\":1,\"CLIMATE\":\"M\"},\"geometry\":{\"x\":12.5,\"y\":41.9}}}",
                Get(F + "/1/3?f=json"));
            Assert.Contains("<i>NAME</i>: Rome", Get(F + "/1/3?f=html"));
        }

        [Fact]
        public void RelatedRecordsAreTheMayorsOfTheCity()
        {
            // SINCE, a date field, comes back as a millisecond number.
            Assert.Equal("{\"relatedRecordGroups\":[{\"objectId\":2,\"relatedRecords\":[{\"attributes\":{\"OBJECTID\":3,\"CITY_ID\":2,\"NAME\":\"C. Schmidt\",\"SINCE\":1682553600000}}]}]}",
                Get(F + "/1/queryRelatedRecords?objectIds=2&relationshipId=0&outFields=*&f=json"));
            Assert.Contains("C. Schmidt", Get(F + "/1/queryRelatedRecords?objectIds=2&relationshipId=0&outFields=*&f=html"));
        }

        [Fact]
        public void EditsChangeTheRowsThatTheMapServiceQueries()
        {
            // The first feature uses "name" and "Pop" in other letter cases and is still stored.
            // The second gives POP a non-number and fails with code 1000 while the first succeeds.
            string added = Post(F + "/1/addFeatures", "f=json&features=" + HttpUtility.UrlEncode("[{\"geometry\":{\"x\":16.37,\"y\":48.21},\"attributes\":{\"name\":\"Vienna\",\"Pop\":1900000}},{\"attributes\":{\"POP\":\"many\"}}]"));
            // The pattern copies the service's spacing around "globalId" : null exactly.
            string id = Regex.Match(added, "\"objectId\":(\\d+),\"globalId\" : null,\"success\":true").Groups[1].Value;
            Assert.Contains("\"success\":false,\"error\":{\"code\":1000,", added);
            Assert.Contains("Vienna", File.ReadAllText(DataFile("Table1.xml")));
            Assert.Contains("\"updateResults\":[{\"objectId\":" + id + ",\"globalId\" : null,\"success\":true}",
                Post(F + "/1/updateFeatures", "f=json&features=" + HttpUtility.UrlEncode("[{\"attributes\":{\"OBJECTID\":" + id + ",\"POP\":1950000}}]")));
            // The map service reads the same rows, so the update shows there.
            Assert.Contains("\"NAME\":\"Vienna\",\"POP\":1950000", Get("services/Map1/MapServer/1/query?where=OBJECTID=" + id + "&outFields=NAME,POP&f=json"));
            // An attachment is added to the new feature so the delete below can be checked for
            // removing it.
            string attachment = Regex.Match(Upload(F + "/1/" + id + "/addAttachment", "note.txt", "hello", "f=json").Body, "\"objectId\":(\\d+)").Groups[1].Value;
            // A geometry that doesn't parse deletes nothing, not every row that the where clause selects.
            Assert.Contains("Invalid value for the parameter geometry.", Post(F + "/1/deleteFeatures", "f=json&where=NAME='Vienna'&geometry=abc&geometryType=esriGeometryPoint"));
            Assert.Contains("Vienna", File.ReadAllText(DataFile("Table1.xml")));
            // A where clause alone selects the rows to delete.
            Assert.Equal("{\"success\":true}", Post(F + "/1/deleteFeatures", "f=json&where=NAME='Vienna'"));
            // The deleted feature's attachments go with it.
            Assert.False(Directory.Exists(Path.Combine(DataFile("attachments"), "1", attachment)));
            // The attachment's row in Attachments1.xml is removed as well as its folder.
            Assert.DoesNotContain("<AttachmentID>" + attachment + "<", File.ReadAllText(DataFile("Attachments1.xml")));
            // The update of a missing id 99 fails only inside updateResults, with code 1019. The
            // empty adds and deletes still come back as empty arrays.
            Assert.Equal("{\"addResults\":[],\"updateResults\":[{\"objectId\":99,\"globalId\" : null,\"success\":false,\"error\":{\"code\":1019,\"description\":\"The Cities has no object 99.\"}}],\"deleteResults\":[]}",
                Post(F + "/1/applyEdits", "f=json&updates=" + HttpUtility.UrlEncode("[{\"attributes\":{\"OBJECTID\":99,\"POP\":1}}]")));
            // Confirms the data holds no Vienna again for the other tests.
            Assert.DoesNotContain("Vienna", Get(F + "/1/query?where=1=1&outFields=NAME&f=json"));
        }

        [Fact]
        public void TableWithoutAttachmentsIsEdited()
        {
            // The expected objectId 5 depends on the Mayors rows in the seed copy.
            Assert.Equal("{\"addResults\":[{\"objectId\":5,\"globalId\" : null,\"success\":true}],\"updateResults\":[],\"deleteResults\":[]}",
                Post(F + "/3/applyEdits", "f=json&adds=" + HttpUtility.UrlEncode("[{\"attributes\":{\"CITY_ID\":2,\"NAME\":\"E. Weber\"}}]")));
            // Removes the added row so the table is as seeded.
            Assert.Equal("{\"success\":true}", Post(F + "/3/deleteFeatures", "f=json&where=NAME='E. Weber'"));
        }

        [Fact]
        public void AttachmentsAreAddedUpdatedDownloadedAndDeleted()
        {
            // Attachment 1 of feature 1 is the seeded photo.
            Response photo = host.Send("GET", F + "/1/1/attachments/1", null);
            // Trim drops whitespace around the Content-Disposition value.
            Assert.Equal("image/png inline; filename=\"photo.png\";", photo.Header("Content-Type") + " " + photo.Header("Content-Disposition").Trim());
            string id = Regex.Match(Upload(F + "/1/4/addAttachment", "note.txt", "hello", "f=json").Body, "\"objectId\":(\\d+)").Groups[1].Value;
            string file = Path.Combine(DataFile("attachments"), "1", id, "note.txt");
            Assert.Equal("hello", File.ReadAllText(file));
            // size 5 is the length of "hello".
            Assert.Contains("{\"id\":" + id + ",\"contentType\":\"text/plain\",\"size\":5,\"name\":\"note.txt\"}", Get(F + "/1/4/attachments?f=json"));
            // Update needs the attachmentId field; it replaces the stored content.
            Assert.Contains("\"success\":true", Upload(F + "/1/4/updateAttachment", "note.txt", "bye", "attachmentId=" + id, "f=json").Body);
            // Without f, the attachment URL returns the raw content.
            Assert.Equal("bye", Get(F + "/1/4/attachments/" + id));
            Assert.Contains("\"success\":true", Post(F + "/1/4/deleteAttachments", "f=json&attachmentIds=" + id));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void PopupShowsItsTextOrItsLink()
        {
            // Fields appear under their display names, so NAME is shown as "City name".
            Assert.StartsWith("<table><tr><th>OBJECTID</th><td>1</td></tr><tr><th>City name</th><td>Paris</td></tr>", Get(F + "/1/1/htmlPopup?f=html"));
            // With no f, the page only frames the f=html popup.
            Assert.Contains("<iframe src=\"?f=html\">", Get(F + "/1/1/htmlPopup"));
            Assert.Contains("\"content\":\"\\u003ctable\\u003e", Get(F + "/1/1/htmlPopup?f=json"));
            // The Mayors popup is a link built from the row, with the space in the name encoded as
            // %20.
            Assert.Contains("<a href=\"https://example.com/mayors?name=A.%20Martin\">", Get(F + "/3/1/htmlPopup?f=html"));
        }

        [Fact]
        public void MobileServiceDescribesTheMapAndItsLayers()
        {
            // The mobile service lists every map layer, including ids 0 and 2 that the feature
            // service does not expose.
            Assert.Contains("\"mapName\":\"Layers\",\"description\":\"Countries and cities of the world\",\"layers\":[{\"id\":0,\"name\":\"Places\"},{\"id\":1,\"name\":\"Cities\"},{\"id\":2,\"name\":\"Countries\"}]",
                Get("services/Map1/MobileServer?f=json"));
            Assert.Contains("\"featureClassName\":\"Cities\",\"displayField\":\"NAME\",\"fields\":[{\"name\":\"OBJECTID\"", Get("services/Map1/MobileServer/1?f=json"));
            Assert.Contains(">Cities</a> (1)", Get("services/Map1/MobileServer?f=html"));
        }

        [Theory]
        [InlineData("addFeatures?features=[]", "Unable to add the features.")]
        [InlineData("updateFeatures?features=[]", "Unable to update the features.")]
        [InlineData("deleteFeatures?objectIds=1", "Unable to perform the delete.")]
        [InlineData("applyEdits?adds=[]", "Unable to apply the edits.")]
        public void EditsAreRefusedOverGet(string request, string error)
        {
            // Each request already has a '?', so f=json is joined with '&'. Each refusal names its
            // own operation.
            Assert.Contains(error, Get(F + "/1/" + request + "&f=json"));
        }

        [Theory]
        [InlineData("Query", "/1/addFeatures", "Add features")]
        [InlineData("Editing", "/1/query", "Query")]
        public void OperationsNeedTheirCapability(string capabilities, string operation, string refused)
        {
            // Leaving only one capability makes the other capability's operation refused.
            EditSite(host, s => Extension(s, "FeatureServer").Element("Info").SetElementValue("WebCapabilities", capabilities));
            try
            {
                // The double space in the message is part of the service's text.
                Assert.Equal("{\"error\":{\"code\":400,\"message\":\"Unable to complete the  operation.\",\"details\":[\"Unsupported operation: " + refused + "\"]}}",
                    Post(F + operation, "f=json&where=1=1&features=[]"));
            }
            finally
            {
                // In finally, so the shared host gets both capabilities back even when the
                // assertion fails.
                EditSite(host, s => Extension(s, "FeatureServer").Element("Info").SetElementValue("WebCapabilities", "Query,Editing"));
            }
        }

        [Theory]
        [InlineData("FeatureServer")]
        [InlineData("MobileServer")]
        public void DisabledExtensionIsNotAvailable(string type)
        {
            // A disabled extension stays in site.xml; only its enabled attribute changes.
            EditSite(host, s => Extension(s, type).SetAttributeValue("enabled", "false"));
            try
            {
                Assert.Contains("Service Map1 (" + type + ") is not available.", Get("services/Map1/" + type + "?f=json"));
            }
            finally
            {
                // Re-enables it even if the check failed, since later tests use both extensions.
                EditSite(host, s => Extension(s, type).SetAttributeValue("enabled", "true"));
            }
        }

        [Fact]
        public void TableTakesNoAttachment()
        {
            // Table 3 has no attachments, so the upload is refused before any file is stored.
            Assert.Contains("The layer doesn't have attachments.", Upload(F + "/3/1/addAttachment", "note.txt", "hello", "f=json").Body);
        }

        [Fact]
        public void UploadOverTheMaximumSizeIsTooLarge()
        {
            // 3000 characters plus the multipart headers exceed the MaxUploadSize of 1 set in
            // CreateHost.
            Response response = Upload(F + "/1/1/addAttachment", "big.txt", new string('x', 3000), "f=json");
            // Spaces are removed first because the service's JSON may space its keys, as with
            // "globalId" : null.
            Assert.Contains("\"code\":413", response.Body.Replace(" ", ""));
            Assert.Contains("\"code\":413", Upload(F + "/1/1/updateAttachment", "big.txt", new string('x', 3000), "attachmentId=1", "f=json").Body.Replace(" ", ""));
        }

        [Fact]
        public void PopupOfALayerWithoutPopupsIsNotFound()
        {
            string tables = DataFile("FeatureTables.xml");
            string seed = File.ReadAllText(tables);
            // Only the popup type in the table definitions changes; the seed text is kept for the
            // restore.
            File.WriteAllText(tables, seed.Replace("esriServerHTMLPopupTypeAsURL", "esriServerHTMLPopupTypeNone"));
            try
            {
                // Nothing in site.xml changes; the call only clears the cache so the new
                // FeatureTables.xml is read.
                EditSite(host, s => { });
                Assert.Contains("\"details\":[\"HTML popup not found\"]", Get(F + "/3/1/htmlPopup?f=json"));
            }
            finally
            {
                // Writes the seed text back, then clears the cache again so later popup tests see
                // the URL popup.
                File.WriteAllText(tables, seed);
                EditSite(host, s => { });
            }
        }

        [Theory]
        [InlineData("where=NOPE>1", "Unable to perform the query.")]
        [InlineData("where=POP>>1", "Unable to perform the query.")]
        [InlineData("geometry=abc&geometryType=esriGeometryPoint", "Invalid value for the parameter geometry.")]
        public void BadWhereClauseOrGeometryIsAQueryError(string query, string detail)
        {
            // A bad field name, bad syntax or an unparsable geometry each yield code 400 with its
            // own detail.
            Assert.Equal("{\"error\":{\"code\":400,\"message\":\"Unable to complete the  operation.\",\"details\":[\"" + detail + "\"]}}",
                Get(F + "/1/query?" + query + "&f=json"));
        }
    }
}
