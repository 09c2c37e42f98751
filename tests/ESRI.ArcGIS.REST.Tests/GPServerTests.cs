/*
 * Checks the REST app's geoprocessing endpoints by sending requests through a WebHost and reading
 * the JSON, HTML, KMZ, PNG and AMF answers. The helpers build the query values for the points and
 * the distance, turn JSON into dictionaries and object arrays, submit a job and poll until it
 * succeeds, take the first entry out of a zip, and read AMF3 bytes with the nested Amf3 reader.
 * Most tests share one static host, so jobs that earlier tests submitted stay in its site folder.
 * The two tests that need other files or another server create a host of their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Xunit;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// The REST app's geoprocessing services (GP/Buffer, synchronous; GP/BufferJob, asynchronous with
    /// the result map service GP/BufferJob), each request through the app as RestModule joins it.
    /// </summary>
    public class GPServerTests
    {
        /// <summary>
        /// Created once, when the class is first used. A test that edits service files or site.xml
        /// must make its own host so that this one keeps its seeded data.
        /// </summary>
        private static readonly WebHost host = RestHost.Create();

        private const string Buffer = "services/GP/Buffer/GPServer/BufferPoints/";
        private const string BufferJob = "services/GP/BufferJob/GPServer/BufferPoints/";

        /// <summary>
        /// Two points, (10, 50) and (11, 51), named A and B. Tests use the Name attribute to tell
        /// the output features apart.
        /// </summary>
        private const string PointsJson =
            "{\"features\":[{\"geometry\":{\"x\":10,\"y\":50},\"attributes\":{\"Name\":\"A\"}},{\"geometry\":{\"x\":11,\"y\":51},\"attributes\":{\"Name\":\"B\"}}]}";

        /// <summary>
        /// The JSON is escaped as one query value so that its braces, quotes and commas stay inside
        /// the parameter.
        /// </summary>
        private static readonly string Points = "Input_Points=" + Uri.EscapeDataString(PointsJson);

        private static readonly string Km = Distance("1", "esriKilometers");

        /// <summary>
        /// Two buffers of 1000 m in Web Mercator: 32-gons (8 segments a quadrant) of that radius.
        /// </summary>
        private const double TwoBuffers = 2 * 16 * 0.19509032201612825 * 1e6;

        /// <summary>
        /// Builds the linear unit JSON {"distance":d,"units":u}. The distance goes in unquoted, so
        /// it has to be written as a JSON number.
        /// </summary>
        private static string Distance(string distance, string units)
        {
            return "Distance=" + Uri.EscapeDataString("{\"distance\":" + distance + ",\"units\":\"" + units + "\"}");
        }

        /// <summary>
        /// DeserializeObject gives Dictionary&lt;string, object&gt; for JSON objects and object[]
        /// for arrays. That is why tests index by key and cast arrays to object[]. Being dynamic
        /// lets those indexings chain without casts.
        /// </summary>
        private static dynamic Json(string body)
        {
            return new JavaScriptSerializer().DeserializeObject(body);
        }

        /// <summary>
        /// Polls the job up to 100 times at 100 ms, about 10 s in all, by checking the body for the
        /// substring esriJobSucceeded. It returns the id either way, so a job that never succeeds
        /// only fails the caller's later assertions.
        /// </summary>
        private static string SubmitJob(WebHost web, string query)
        {
            string id = (string)Json(web.Send("GET", BufferJob + "submitJob?f=json&" + query, null).Body)["jobId"];
            for (int i = 0; i < 100 && !web.Send("GET", BufferJob + "jobs/" + id + "?f=json", null).Body.Contains("esriJobSucceeded"); i++)
                Thread.Sleep(100);
            return id;
        }

        /// <summary>
        /// Returns the bytes of the first entry only, which the tests read as the KML.
        /// </summary>
        private static byte[] Unzip(byte[] zip)
        {
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
            using (MemoryStream entry = new MemoryStream())
            {
                archive.Entries[0].Open().CopyTo(entry);
                return entry.ToArray();
            }
        }

        [Fact]
        public void ServiceGivesItsTasksExecutionTypeAndResultMapService()
        {
            // The whole body is compared as a string, so key order matters and any extra key would
            // fail the test.
            Assert.Equal("{\"serviceDescription\":\"Buffers points as a job\",\"tasks\":[\"BufferPoints\"],\"executionType\":\"esriExecutionTypeAsynchronous\",\"resultMapServerName\":\"GP/BufferJob\"}",
                host.Send("GET", "services/GP/BufferJob/GPServer?f=json", null).Body);
            Assert.Contains("<a href=\"/rest/services/GP/Buffer/GPServer/BufferPoints\">BufferPoints</a>", host.Send("GET", "services/GP/Buffer/GPServer?f=html", null).Body);
        }

        [Fact]
        public void TaskGivesItsParameters()
        {
            // TrimEnd('/') turns the operation prefix into the task resource itself.
            dynamic parameters = Json(host.Send("GET", Buffer.TrimEnd('/') + "?f=json", null).Body)["parameters"];
            // Parameter 0's default value is an empty feature set. Its geometry type, wkid and
            // field names are joined into one string so a single Equal covers them all.
            Assert.Equal("esriGeometryPoint 4326 OBJECTID,Shape,Name", parameters[0]["defaultValue"]["geometryType"] + " " + parameters[0]["defaultValue"]["spatialReference"]["wkid"] + " "
                + string.Join(",", ((object[])parameters[0]["defaultValue"]["fields"]).Select(f => ((dynamic)f)["name"])));
            Assert.Equal("GPLinearUnit esriGPParameterDirectionInput esriGPParameterTypeRequired", parameters[1]["dataType"] + " " + parameters[1]["direction"] + " " + parameters[1]["parameterType"]);
            Assert.Equal("esriGPParameterTypeOptional", parameters[2]["parameterType"]);
            Assert.Equal("esriGPParameterDirectionOutput GPDouble", parameters[4]["direction"] + " " + parameters[4]["dataType"]);
        }

        [Theory]
        [InlineData("GET")]
        [InlineData("POST")]
        public void ExecuteBuffersThePoints(string method)
        {
            string query = "f=json&" + Points + "&" + Km;
            // GET puts the query in the URL and POST sends the same string as the form body. Both
            // must give the same result.
            dynamic result = Json(method == "GET" ? host.Send("GET", Buffer + "execute?" + query, null).Body : host.Send("POST", Buffer + "execute", query).Body);
            // results[0] holds the polygons, one for each input point in input order. results[1]
            // holds the number that is compared with TwoBuffers.
            dynamic features = result["results"][0]["value"]["features"];
            Assert.Equal("A B", features[0]["attributes"]["Name"] + " " + features[1]["attributes"]["Name"]);
            // TwoBuffers is 2 × 16 × r² × sin(π/16) with r = 1000. That is the area
            // (n/2)·r²·sin(2π/n) of a regular 32-gon, about 3,121,445 for each buffer. Precision 0
            // rounds both sides to whole units.
            Assert.Equal(TwoBuffers, (double)result["results"][1]["value"], 0);
            Assert.Equal("Buffered 2 points by 1 Kilometers.", result["messages"][0]["description"]);
        }

        [Fact]
        public void ExecuteReadsNoRecordSetFromAnotherServerOnThisMachine()
        {
            // The points served from the site's output directory, on another local port than this web server's.
            WebHost web = OutputHost.Create(config => config);
            // Serve hands back a URL that answers with the points from another local port. The
            // task must not fetch a record set from it, so the test expects an error and no
            // Buffered message.
            string url = OutputHost.Serve(web, "points.json", PointsJson);
            string body = web.Send("GET", Buffer + "execute?f=json&Input_Points=" + Uri.EscapeDataString("{\"url\":\"" + url + "\"}") + "&" + Km, null).Body;
            Assert.Contains("\"error\"", body);
            Assert.DoesNotContain("Buffered", body);
        }

        [Fact]
        public void ExecuteAnswersInHtmlKmzAndAmf()
        {
            string html = host.Send("GET", Buffer + "execute?f=html&" + Points + "&" + Km, null).Body;
            Assert.Contains("esriKilometers", html);
            Assert.Contains("Buffered 2 points by 1 Kilometers.", html);

            string kml = Encoding.UTF8.GetString(Unzip(host.Send("GET", Buffer + "execute?f=kmz&" + Points + "&" + Km, null).Bytes));
            // Splitting on "<Placemark" gives one piece more than there are placemarks, so 3
            // pieces minus 1 gives the 2 buffers.
            Assert.Equal(2, kml.Split(new[] { "<Placemark" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("Total_Area", kml);

            // The AMF answer has the same shape as the JSON one, so the same results[1] value is
            // checked.
            dynamic amf = Amf3.Read(host.Send("GET", Buffer + "execute?f=amf&" + Points + "&" + Km, null).Bytes);
            Assert.Equal(TwoBuffers, (double)amf["results"][1]["value"], 0);
        }

        [Fact]
        public void SubmittedJobSucceedsWithItsResultsInputsAndMessages()
        {
            dynamic submitted = Json(host.Send("GET", BufferJob + "submitJob?f=json&" + Points + "&" + Km, null).Body);
            // A job id is j followed by 32 lowercase hex digits.
            Assert.Matches("^j[0-9a-f]{32}$", (string)submitted["jobId"]);
            // With f=html, submitJob answers with a Location header that points to the new job's
            // page instead of a JSON body.
            Assert.StartsWith("/rest/services/GP/BufferJob/GPServer/BufferPoints/jobs/j", host.Send("GET", BufferJob + "submitJob?f=html&" + Points + "&" + Km, null).Header("Location"));

            string id = SubmitJob(host, Points + "&" + Km);
            dynamic job = Json(host.Send("GET", BufferJob + "jobs/" + id + "?f=json", null).Body);
            // The paramUrl values are relative to the job resource.
            Assert.Equal("esriJobSucceeded results/Report inputs/Distance", job["jobStatus"] + " " + job["results"]["Report"]["paramUrl"] + " " + job["inputs"]["Distance"]["paramUrl"]);
            Assert.Equal("Buffered 2 points by 1 Kilometers.", job["messages"][0]["description"]);
            // returnMessages=false must still give a messages array, only an empty one. The cast
            // to object[] fails if the key is missing or null.
            Assert.Equal(0, ((object[])Json(host.Send("GET", BufferJob + "jobs/" + id + "?f=json&returnMessages=false", null).Body)["messages"]).Length);
            Assert.Contains("inputs/Input_Points", host.Send("GET", BufferJob + "jobs/" + id + "?f=html", null).Body);
        }

        [Fact]
        public void JobLinksItselfForKml()
        {
            string id = SubmitJob(host, Points + "&" + Km);
            string kml = Encoding.UTF8.GetString(Unzip(host.Send("GET", BufferJob + "jobs/" + id + "/kml/job.kmz", null).Bytes));
            Assert.Contains("/rest/services/GP/BufferJob/GPServer/BufferPoints/jobs/" + id + "?f=kmz</href>", kml);
        }

        [Fact]
        public void JobGivesEachResultAndInput()
        {
            string id = SubmitJob(host, Points + "&" + Km);
            string job = BufferJob + "jobs/" + id + "/";
            Assert.Equal(TwoBuffers, (double)Json(host.Send("GET", job + "results/Total_Area?f=json", null).Body)["value"], 0);
            Assert.Equal(TwoBuffers, (double)Amf3.Read(host.Send("GET", job + "results/Total_Area?f=amf", null).Bytes)["value"], 0);
            Assert.Equal(2, ((object[])Json(host.Send("GET", job + "results/Output_Polygons?f=json&returnType=data", null).Body)["value"]["features"]).Length);
            // The Report output is a file under the app's /ArcGIS/jobs/<id>/ path, given by URL
            // rather than inline.
            Assert.Equal("/ArcGIS/jobs/" + id + "/report.csv", Json(host.Send("GET", job + "results/Report?f=json", null).Body)["value"]["url"]);
            Assert.Equal(2, ((object[])Json(host.Send("GET", job + "inputs/Input_Points?f=json", null).Body)["value"]["features"]).Length);
            Assert.Equal("esriKilometers", Json(host.Send("GET", job + "inputs/Distance?f=json", null).Body)["value"]["units"]);
        }

        [Fact]
        public void JobWhoseRuleFailsEndsFailedAndSaysWhy()
        {
            // A point in wkid 27700. The job is expected to fail, and its status must name that
            // spatial reference.
            string points = "Input_Points=" + Uri.EscapeDataString("{\"features\":[{\"geometry\":{\"x\":10,\"y\":50}}],\"spatialReference\":{\"wkid\":27700}}");
            string id = (string)Json(host.Send("GET", BufferJob + "submitJob?f=json&" + points + "&" + Km, null).Body)["jobId"];
            string job = "";
            for (int i = 0; i < 100 && !job.Contains("esriJobFailed"); i++, Thread.Sleep(100))
                job = host.Send("GET", BufferJob + "jobs/" + id + "?f=json", null).Body;
            Assert.Contains("\"jobStatus\":\"esriJobFailed\"", job);
            Assert.Contains("27700", job);
        }

        [Fact]
        public void PolygonsResultIsTheResultMapServicesImage()
        {
            string polygons = BufferJob + "jobs/" + SubmitJob(host, Points + "&" + Km) + "/results/Output_Polygons";
            // A bbox asked once is not kept for the image asked without one.
            host.Send("GET", polygons + "?f=json&bbox=-5,39,12,51", null);
            dynamic image = Json(host.Send("GET", polygons + "?f=json", null).Body)["value"]["mapImage"];
            Assert.Equal("0 60 400", image["extent"]["xmin"] + " " + image["extent"]["ymax"] + " " + image["width"]);
            // size=width,height sets the pixel size of the PNG.
            Response png = host.Send("GET", polygons + "?f=image&size=300,200", null);
            // The PNG header's width and height, big-endian at bytes 16 and 20.
            Assert.Equal("image/png 300x200", png.Header("Content-Type") + " " + (png.Bytes[18] << 8 | png.Bytes[19]) + "x" + (png.Bytes[22] << 8 | png.Bytes[23]));
            Assert.Contains("<LatLonBox>", Encoding.UTF8.GetString(Unzip(host.Send("GET", polygons + "?f=kmz", null).Bytes)));
        }

        [Fact]
        public void PolygonsResultLinksTheMapImageForKml()
        {
            string id = SubmitJob(host, Points + "&" + Km);
            string kml = Encoding.UTF8.GetString(Unzip(host.Send("GET", BufferJob + "jobs/" + id + "/results/Output_Polygons/kml/mapImage.kmz?minLodPixels=64", null).Bytes));
            // Whitespace is stripped so the KML's layout does not matter. The LookAt sits on the
            // first input point, longitude 10 and latitude 50.
            Assert.Contains("<LookAt><longitude>10</longitude><latitude>50</latitude>", kml.Replace(" ", "").Replace("\n", "").Replace("\r", ""));
            // minLodPixels echoes the query's 64. maxLodPixels -1 and a whole-world LatLonAltBox
            // are what the app writes here.
            Assert.Contains("<LatLonAltBox><north>90</north><south>-90</south><east>180</east><west>-180</west></LatLonAltBox><Lod><minLodPixels>64</minLodPixels><maxLodPixels>-1</maxLodPixels>", kml.Replace(" ", "").Replace("\n", "").Replace("\r", ""));
            Assert.Contains("/jobs/" + id + "/results/Output_Polygons</href>", kml);
        }

        [Theory]
        [InlineData("BufferJob/GPServer/BufferPoints/execute?f=json", "Execute is not allowed on this task.")]
        [InlineData("Buffer/GPServer/BufferPoints/submitJob?f=json", "Submit job is not allowed on this task.")]
        [InlineData("Buffer/GPServer/Nope?f=json", "Task Nope is not available.")]
        [InlineData("Buffer/GPServer/Nope/execute?f=json", "Task Nope is not available.")]
        [InlineData("Buffer/GPServer/BufferPoints/nope?f=json", "Unsupported operation: nope")]
        [InlineData("BufferJob/GPServer/BufferPoints/jobs/jnope?f=json", "Job jnope is not available.")]
        [InlineData("Buffer/GPServer/BufferPoints/execute?f=json&Distance=%7B%22distance%22%3A1%7D", "Invalid value for the parameter Distance.")]
        public void ErrorsNameWhatIsWrong(string url, string error)
        {
            // Every URL is taken relative to services/GP/, and the message is looked for anywhere
            // in the body. The last case sends a Distance with no units.
            Assert.Contains(error, host.Send("GET", "services/GP/" + url, null).Body);
        }

        [Theory]
        [InlineData("1", "esriKilometers")]
        [InlineData("1000", "esriMeters")]
        [InlineData("3280.839895", "esriFeet")]
        public void BufferTakesTheDistanceInItsUnits(string distance, string units)
        {
            // 1 km, 1000 m and 3280.839895 ft (1000 / 0.3048) are the same length, so all three
            // cases must give TwoBuffers.
            dynamic result = Json(host.Send("GET", Buffer + "execute?f=json&" + Points + "&" + Distance(distance, units), null).Body);
            Assert.Equal(TwoBuffers, (double)result["results"][1]["value"], 0);
        }

        [Fact]
        public void BufferRefusesAUnitThatIsNoLength()
        {
            // esriDecimalDegrees measures angles, so the task refuses it with a 500 error inside
            // the JSON body.
            Assert.Contains("\"code\":500,\"message\":\"Error executing the task. The unit esriDecimalDegrees is not a linear unit.\"",
                host.Send("GET", Buffer + "execute?f=json&" + Points + "&" + Distance("1", "esriDecimalDegrees"), null).Body);
        }

        [Theory]
        [InlineData("", 10, 50, 0.01797)]
        [InlineData("&env:outSR=102100", 1113194.9, 6446275.8, 2000)]
        [InlineData("&env:processSR=32632", 10, 50, 0.02790)]
        public void BufferIsMadeInTheProcessingSpatialReferenceAndGivenInTheOutputOneElseTheInputs(string env, double x, double y, double width)
        {
            // Only the first polygon's first ring is used. Its bounding box centre must be the
            // first point, and its width must be the buffer's width in the output spatial
            // reference.
            dynamic result = Json(host.Send("GET", Buffer + "execute?f=json&" + Points + "&" + Km + env, null).Body);
            dynamic ring = result["results"][0]["value"]["features"][0]["geometry"]["rings"][0];
            double[] xs = ((object[])ring).Select(p => Convert.ToDouble(((object[])p)[0])).ToArray();
            double[] ys = ((object[])ring).Select(p => Convert.ToDouble(((object[])p)[1])).ToArray();
            // Precision 0 rounds to whole units. In degrees this only catches a centre that is off
            // by half a degree or more, while in Web Mercator it checks to the metre.
            Assert.Equal(x, (xs.Min() + xs.Max()) / 2, 0);
            Assert.Equal(y, (ys.Min() + ys.Max()) / 2, 0);
            // With outSR=102100 the width is 2000 map metres, and 1113194.9 is 10 × 111319.49, Web
            // Mercator's metres per degree of longitude. With no env, 0.01797 is 2000 / 111319.49.
            // With processSR=32632 the 2 km are true metres at latitude 50, so they span more
            // degrees of longitude.
            Assert.Equal(width, xs.Max() - xs.Min(), 5);
        }

        [Fact]
        public void BufferLeavesTheLabelOutWhenNoneIsGiven()
        {
            dynamic labelled = Json(host.Send("GET", Buffer + "execute?f=json&Label=near&" + Points + "&" + Km, null).Body);
            dynamic plain = Json(host.Send("GET", Buffer + "execute?f=json&" + Points + "&" + Km, null).Body);
            Assert.Equal("near", labelled["results"][0]["value"]["features"][0]["attributes"]["Label"]);
            // Indexing a Dictionary throws for a missing key. So this assertion passes only when
            // Label is present with a null value.
            Assert.Null(plain["results"][0]["value"]["features"][0]["attributes"]["Label"]);
        }

        [Fact]
        public void JobKeepsItsFilesInTheJobsDirectory()
        {
            // The job writes job.xml and report.csv into jobs/<id> under the site folder.
            string id = SubmitJob(host, "Label=near&" + Points + "&" + Km);
            string folder = Path.Combine(host.SiteDir, "jobs", id);
            XElement job = XElement.Load(Path.Combine(folder, "job.xml"));
            Assert.Equal("BufferPoints esriJobSucceeded", (string)job.Attribute("task") + " " + (string)job.Attribute("status"));
            // Each report line is cut after its last comma, so only the leading fields (Name and
            // Label) are compared.
            Assert.Equal(new[] { "A,near,", "B,near," }, File.ReadAllLines(Path.Combine(folder, "report.csv")).Select(l => l.Substring(0, l.LastIndexOf(',') + 1)));
        }

        [Fact]
        public void MissingInputsTakeTheirDefaultsAndAMissingRequiredOneRunsNothing()
        {
            // With Input_Points left out, the default empty feature set is buffered, which gives
            // zero features rather than an error.
            dynamic noPoints = Json(host.Send("GET", Buffer + "execute?f=json&" + Km, null).Body);
            Assert.Equal(0, ((object[])noPoints["results"][0]["value"]["features"]).Length);

            int jobs = Directory.Exists(Path.Combine(host.SiteDir, "jobs")) ? Directory.GetDirectories(Path.Combine(host.SiteDir, "jobs")).Length : 0;
            Assert.Contains("The parameter Distance is not specified.", host.Send("GET", Buffer + "execute?f=json&" + Points, null).Body);
            Assert.Contains("The parameter Distance is not specified.", host.Send("GET", BufferJob + "submitJob?f=json&" + Points, null).Body);
            Response form = host.Send("GET", BufferJob + "submitJob?f=html&" + Points, null);
            // With f=html and a missing parameter, there is no redirect; the form comes back with
            // the message instead.
            Assert.Null(form.Header("Location"));
            Assert.Contains("The parameter Distance is not specified.", form.Body);
            Assert.Equal(jobs, Directory.Exists(Path.Combine(host.SiteDir, "jobs")) ? Directory.GetDirectories(Path.Combine(host.SiteDir, "jobs")).Length : 0);
        }

        [Fact]
        public void ButtonsNameTheOperationAndTheJobFormChecksTheJobTyped()
        {
            // With no parameters, GET on an operation gives its HTML form, whose button names the
            // operation and the method.
            Assert.Contains("value=\"Execute Task (GET)\"", host.Send("GET", Buffer + "execute", null).Body);
            Assert.Contains("value=\"Submit Job (GET)\"", host.Send("GET", BufferJob + "submitJob", null).Body);
            string page = host.Send("GET", BufferJob + "jobs/" + SubmitJob(host, Points + "&" + Km), null).Body;
            // \r is removed so that the \n in the pattern match the line breaks whatever the
            // server sends. The job form's jobId box must hold the id of the job just shown.
            Assert.Matches("<form name=\"checkDetails\"[^\\n]*>\\n<table[^\\n]*>\\n<tr>\\n<td>.*</td>\\n<td>\\n<input type=\"text\" id=\"jobId\" name=\"jobId\" size=\"50\" value=\"j[0-9a-f]{32}\" />", page.Replace("\r", ""));
        }

        [Fact]
        public void TasksAreFoundByNameOrDisplayNameAndAStoppedServiceSaysSo()
        {
            // The tasks get a name of their own (the URL keeps the display name), and GP/Halted is
            // a stopped copy of GP/Buffer.
            WebHost web = RestHost.Create();
            string gp = Path.Combine(web.SiteDir, "services", "GP");
            // Each GPServer file gets the task name Buffer_Points_Tool, while URLs still use
            // BufferPoints. The later requests therefore only succeed if tasks are found by
            // display name.
            foreach (string file in Directory.GetFiles(gp, "*.GPServer.xml"))
                File.WriteAllText(file, File.ReadAllText(file).Replace("<Name>BufferPoints</Name>", "<Name>Buffer_Points_Tool</Name>"));
            File.Copy(Path.Combine(gp, "Buffer.GPServer.xml"), Path.Combine(gp, "Halted.GPServer.xml"));
            XElement site = XElement.Load(Path.Combine(web.SiteDir, "site.xml"));
            // The XElement copy constructor makes a new element, so the Buffer service entry in
            // site.xml stays as it was.
            XElement halted = new XElement(site.Elements("Service").First(s => (string)s.Attribute("name") == "Buffer"));
            halted.SetAttributeValue("name", "Halted");
            halted.SetAttributeValue("status", "Stopped");
            site.Add(halted);
            site.Save(Path.Combine(web.SiteDir, "site.xml"));

            Assert.Contains("Buffered 2 points", web.Send("GET", Buffer + "execute?f=json&" + Points + "&" + Km, null).Body);
            Assert.Contains("esriJobSucceeded", web.Send("GET", BufferJob + "jobs/" + SubmitJob(web, Points + "&" + Km) + "?f=json", null).Body);
            // Every level under a stopped service, down to a job id that was never made, answers
            // with the same not-available message.
            foreach (string url in new[] { "GPServer?f=json", "GPServer/BufferPoints?f=json", "GPServer/BufferPoints/execute?f=json", "GPServer/BufferPoints/jobs/j1?f=json" })
                Assert.Contains("Service GP/Halted (GPServer) is not available.", web.Send("GET", "services/GP/Halted/" + url, null).Body);
        }

        /// <summary>
        /// Reads AMF3 values back: null, booleans, integers, doubles, strings, dense arrays and
        /// anonymous dynamic objects, all inline.
        /// </summary>
        private class Amf3
        {
            /// <summary>
            /// All reads go forward through this one reader, so the order of the read calls follows
            /// the byte layout exactly.
            /// </summary>
            private readonly BinaryReader reader;

            private Amf3(byte[] data)
            {
                reader = new BinaryReader(new MemoryStream(data));
            }

            public static dynamic Read(byte[] data)
            {
                return new Amf3(data).Value();
            }

            /// <summary>
            /// Reads an AMF3 U29 integer. Each of the first three bytes gives 7 bits and says by
            /// its high bit whether more follow, and a fourth byte gives all 8 bits. For example,
            /// 0x81 0x00 gives 1, then (1 &lt;&lt; 7) | 0 = 128.
            /// </summary>
            private int U29()
            {
                int value = 0;
                for (int i = 0; i < 4; i++)
                {
                    byte b = reader.ReadByte();
                    if (i == 3)
                        return (value << 8) | b;
                    value = (value << 7) | (b & 0x7F);
                    if ((b & 0x80) == 0)
                        break;
                }
                return value;
            }

            private string Text()
            {
                // The U29 header's low bit marks an inline string, so shifting it away leaves the
                // length in bytes.
                return Encoding.UTF8.GetString(reader.ReadBytes(U29() >> 1));
            }

            private object Value()
            {
                // 0x04 is an integer, 0x05 a double, 0x06 a string, 0x09 an array and 0x0A an
                // object.
                switch (reader.ReadByte())
                {
                    case 0x01: return null;
                    case 0x02: return false;
                    case 0x03: return true;
                    case 0x04: return U29();
                    case 0x05:
                        byte[] bytes = reader.ReadBytes(8);
                        // AMF stores doubles big-endian. The reversal gives the byte order
                        // BitConverter reads on a little-endian machine.
                        Array.Reverse(bytes);
                        return BitConverter.ToDouble(bytes, 0);
                    case 0x06: return Text();
                    case 0x09:
                        int count = U29() >> 1;
                        // Reads the empty name that ends the array's associative part. Only the
                        // dense part is kept.
                        Text();
                        return Enumerable.Range(0, count).Select(i => Value()).ToArray();
                    case 0x0A:
                        // Skips the traits header and the class name (empty for an anonymous
                        // object). Dynamic members then follow as name and value pairs until an
                        // empty name.
                        U29();
                        Text();
                        Dictionary<string, object> members = new Dictionary<string, object>();
                        for (string name = Text(); name.Length > 0; name = Text())
                            members[name] = Value();
                        return members;
                    // Any other marker, such as a reference or a date, stops the read.
                    default: throw new InvalidDataException("AMF3 marker not read here");
                }
            }
        }
    }
}
