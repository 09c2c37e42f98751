/*
 * Sends whole requests through the pipeline of an app that RestHost.Create builds once per class.
 * The tests check status codes, bodies, headers and cookies of the answers, and one test also
 * checks a file the app rewrites. Tests that change state, such as disabling the services
 * directory or saving a cache policy, do so on the shared host. The test that edits site.xml
 * builds its own host instead. A second class runs against an app that requires tokens on a site
 * with security on.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// The REST app's jobs, each a request through the app as its shipped web.config joins the
    /// module (RestModule), on a copy of the stand-in's seed site with security off.
    /// </summary>
    public class RestJobsTests
    {
        /// <summary>
        /// Static, so every test in the class shares one app domain and one copied site, and state
        /// one test leaves behind is seen by later tests.
        /// </summary>
        private static readonly WebHost host = RestHost.Create();

        /// <summary>
        /// Sent with admin requests so they appear to come from an admin page of the app.
        /// </summary>
        private const string AdminPage = "Referer: http://localhost/rest/admin";

        private static string AdminCookie()
        {
            // Logs in again as gisadmin on each call, posting from the login page. Returns a
            // Cookie header that carries the value the answer set for cookie a.
            return "Cookie: a=" + host.Send("POST", "admin/login", "username=gisadmin&password=gisadmin", "Referer: http://localhost/rest/admin/login").Cookie("a");
        }

        [Fact]
        public void ServicesDirectoryListsTheStartedWebServices()
        {
            // An exact match, so any change to the seed site's root folders, its root services or
            // their order breaks this test.
            Assert.Equal("{\"currentVersion\":10.01,\"folders\":[\"Folder1\",\"GP\",\"Secure\"],\"services\":["
                + "{\"name\":\"Map1\",\"type\":\"MapServer\"},{\"name\":\"Map1\",\"type\":\"FeatureServer\"},{\"name\":\"Map1\",\"type\":\"MobileServer\"},{\"name\":\"Geometry\",\"type\":\"GeometryServer\"},"
                + "{\"name\":\"Addresses\",\"type\":\"GeocodeServer\"},{\"name\":\"Network\",\"type\":\"MapServer\"},{\"name\":\"Network\",\"type\":\"NAServer\"}]}",
                host.Send("GET", "services?f=json", null).Body);
        }

        [Fact]
        public void UnknownFolderIsNotFound()
        {
            Response response = host.Send("GET", "services/Nope?f=json", null);
            Assert.Equal(404, response.Status);
            // The error JSON writes the code with spaces around the colon, unlike the directory
            // JSON.
            Assert.Contains("\"code\" : 404", response.Body);
        }

        [Fact]
        public void SslFolderRefusesPlainHttp()
        {
            Response response = host.Send("GET", "services/Secure?f=json", null);
            Assert.Equal(403, response.Status);
            Assert.Contains("\"code\" : 403", response.Body);
        }

        [Fact]
        public void SitemapLinksAServiceThroughItsOwnFolder()
        {
            // The sitemap still lists the Secure folder's Staff map service, with an https link
            // under that folder.
            Assert.Contains("<loc>https://localhost/rest/services/Secure/Staff/MapServer</loc>", host.Send("GET", "services?f=sitemap", null).Body);
        }

        [Fact]
        public void InfoGivesTheVersion()
        {
            Assert.Equal("{\"currentVersion\":10.01,\"soapUrl\" : null,\"secureSoapUrl\" : null,\"authInfo\":{\"isTokenBasedSecurity\":false}}",
                host.Send("GET", "info?f=json", null).Body);
        }

        [Fact]
        public void AdminAsksForALoginAndLetsOnlyAnAdminIn()
        {
            // In order: without a cookie, admin redirects to login; a viewer's login sets no a
            // cookie; an admin's cookie opens the page with the token link; and logout sets a to
            // an empty value.
            Assert.StartsWith("/rest/admin/login?redirect=", host.Send("GET", "admin", null).Header("Location"));
            Assert.Null(host.Send("POST", "admin/login", "username=viewer&password=viewer", "Referer: http://localhost/rest/admin/login").Cookie("a"));
            Assert.Contains("/rest/admin/generateToken", host.Send("GET", "admin", null, AdminCookie(), AdminPage).Body);
            Assert.Equal("", host.Send("GET", "admin/logout", null, AdminCookie(), AdminPage).Cookie("a"));
        }

        [Fact]
        public void CacheIsClearedForAnAdminAndItsPolicySaved()
        {
            // Without the admin cookie, clearing reports failure in the body instead of an HTTP
            // error.
            Assert.Equal("{\"success\":false}", host.Send("GET", "admin/cache/clear?f=json", null).Body);
            Assert.Equal("{\"success\":true}", host.Send("GET", "admin/cache/clear?f=json", null, AdminCookie(), AdminPage).Body);
            // The answer is ignored. The effect is read back from rest.config in the app folder,
            // where mode=periodic&delay=15 must appear as the mode attribute periodic and the
            // Period element 15, joined as "periodic 15".
            host.Send("GET", "admin/cache/policy?mode=periodic&delay=15", null, AdminCookie(), AdminPage);
            XElement cache = XElement.Parse(host.ReadFile("rest.config")).Element("Cache");
            Assert.Equal("periodic 15", (string)cache.Attribute("mode") + " " + (string)cache.Element("Period"));
        }

        [Fact]
        public void ServicesDirectoryCanBeDisabledAndEnabled()
        {
            // Enabling again at the end leaves the shared host serving the directory to the other
            // tests.
            host.Send("GET", "admin/sd/disable", null, AdminCookie(), AdminPage);
            Assert.Equal(403, host.Send("GET", "services", null).Status);
            host.Send("GET", "admin/sd/enable", null, AdminCookie(), AdminPage);
            Assert.Equal(200, host.Send("GET", "services", null).Status);
        }

        private static string AdminToken(string expiration)
        {
            string body = host.Send("GET", "admin/generateToken?f=json&username=gisadmin&password=gisadmin&client=requestip&expiration=" + expiration, null).Body;
            // Splits the JSON on double quotes and takes the fourth piece, so the token must be
            // the first string value. For example, {"token":"abc",...} splits into {, token, :,
            // abc.
            return body.Split('"')[3];
        }

        [Fact]
        public void GeneratedTokenOpensTheAdminPages()
        {
            Assert.Equal(200, host.Send("GET", "admin?token=" + AdminToken("60"), null).Status);
            // Without an expiration the token has the default lifetime, and says when it ends.
            string body = host.Send("GET", "admin/generateToken?f=json&username=gisadmin&password=gisadmin&client=requestip", null).Body;
            // expires is read as Unix milliseconds and must lie after now; the body is the failure
            // message.
            Assert.True(long.Parse(Regex.Match(body, "\"expires\":(\\d+)").Groups[1].Value) > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), body);
        }

        [Fact]
        public void ExpiredAdminTokenIsRefused()
        {
            // An expiration of -1 gives a token that has already ended, so admin answers with a
            // 302 redirect instead of the page.
            Assert.Equal(302, host.Send("GET", "admin?token=" + AdminToken("-1"), null).Status);
        }

        [Fact]
        public void UnknownResourceRedirectsToTheServicesRoot()
        {
            // Paths outside the known resources redirect to the services root of /rest.
            Assert.Equal("/rest/services", host.Send("GET", "nothing/here", null).Header("Location"));
        }

        [Fact]
        public void UnsupportedFormatGivesTheHtmlError()
        {
            // A format the app does not know gives 400 with the HTML error page rather than JSON,
            // and the page names that format.
            Response response = host.Send("GET", "services?f=bogus", null);
            Assert.Equal(400, response.Status);
            Assert.Contains("class=\"restException\"", response.Body);
            Assert.Contains("Unsupported format: bogus", response.Body);
        }

        [Fact]
        public void HandlerFailureReachesTheServerErrorHandler()
        {
            // A folder removed from the server while the cached root still lists it.
            WebHost web = RestHost.Create();
            // Made before the edit, so the root is read while Folder1 and its services are still
            // in site.xml.
            web.Send("GET", "services?f=json", null);
            string siteXml = Path.Combine(web.SiteDir, "site.xml");
            XElement site = XElement.Load(siteXml);
            // Removes the Folder1 element and each element whose folder attribute is Folder1.
            site.Elements().Where(e => (string)e.Attribute("name") == "Folder1" || (string)e.Attribute("folder") == "Folder1").Remove();
            site.Save(siteXml);

            // A fresh host is used because site.xml is edited. The sitemap request then answers
            // 500 with the HTML error page.
            Response response = web.Send("GET", "services?f=sitemap", null);
            Assert.Equal(500, response.Status);
            Assert.Contains("class=\"restException\"", response.Body);
        }

        [Fact]
        public void RepeatedRequestWithItsETagIsNotModified()
        {
            string etag = host.Send("GET", "services?f=json", null).Header("ETag");
            // The ETag from the first answer goes back in If-None-Match, so the unchanged content
            // answers 304 with an empty body.
            Response response = host.Send("GET", "services?f=json", null, "If-None-Match: " + etag);
            Assert.Equal(304, response.Status);
            Assert.Equal("", response.Body);
        }
    }

    /// <summary>
    /// The jobs of an app that requires tokens, on a site with security on.
    /// </summary>
    public class TokenJobsTests
    {
        /// <summary>
        /// Built with RequireToken set to true in web.config and securityEnabled set to true in
        /// site.xml.
        /// </summary>
        private static readonly WebHost host = RestHost.Create(requireToken: true, securityEnabled: true);

        [Fact]
        public void ServicesNeedAValidToken()
        {
            // Code 499 comes back in the body when no token is sent, and 498 when the token is
            // bad.
            Assert.Contains("\"code\":499", host.Send("GET", "services?f=json", null).Body);
            Assert.Contains("\"code\":498", host.Send("GET", "services?f=json&token=bad", null).Body);
        }

        [Fact]
        public void LoginGivesATokenForWhatTheAccountsRolesMaySee()
        {
            // The login token arrives as the agstoken cookie and is sent back as a cookie with a
            // Referer from the services page. The viewer account then sees only Folder1 and the
            // three Map1 services.
            string token = host.Send("POST", "login", "username=viewer&password=viewer").Cookie("agstoken");
            Assert.Equal("{\"currentVersion\":10.01,\"folders\":[\"Folder1\"],\"services\":[{\"name\":\"Map1\",\"type\":\"MapServer\"},{\"name\":\"Map1\",\"type\":\"FeatureServer\"},{\"name\":\"Map1\",\"type\":\"MobileServer\"}]}",
                host.Send("GET", "services?f=json", null, "Cookie: agstoken=" + token, "Referer: http://localhost/rest/services").Body);
            // Logout clears agstoken by setting it to an empty value.
            Assert.Equal("", host.Send("GET", "logout", null, "Cookie: agstoken=" + token).Cookie("agstoken"));
        }
    }
}
