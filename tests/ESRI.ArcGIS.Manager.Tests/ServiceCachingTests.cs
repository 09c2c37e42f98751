using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ESRI.ArcGIS.REST.Tests;
using Xunit;

namespace ESRI.ArcGIS.Manager.Tests
{
    /// <summary>
    /// The Caching tab of the service wizard as its page script sends it: a tiling scheme loaded from
    /// a map service picked in the discovery list, and such a scheme, edited, saved onto a service
    /// that had no cache.
    /// </summary>
    public class ServiceCachingTests
    {
        private const string EditMap1 = "Modules/Services/ServiceWizard.aspx?Service=Map1&Type=MapServer&Folder=";

        private static string PickService(ManagerHost manager, Response wizard, string service)
        {
            return Regex.Unescape(manager.Callback(EditMap1, wizard, "ServiceCachingUC$dataSourceDiscovery$services", "action=pick&service=" + service).Body);
        }

        // Editing Map1, Folder1/Map1 is picked: its cache's scheme (exploded storage is 0, as the
        // tab and the cache configuration count it); Map1 itself has no cache and gives the message.
        [Theory]
        [InlineData("Folder1/Map1", "TilingSchemeFromMapServiceOnLoad({\"ScaleLevels\":[591657527.591555,295828763.795777],", "\"CacheStorageInfo\":{\"StorageFormat\":0,\"PacketSize\":128}", "},true,'');")]
        [InlineData("Map1", "TilingSchemeFromMapServiceOnLoad({\"ScaleLevels\":[],", "\"TileOriginX\":0", "},false,'The service has not been cached.');")]
        public void CachingTabLoadsTheSchemeOfAPickedMapService(string picked, string levels, string part, string end)
        {
            ManagerHost manager = ServicesPagesTests.LoggedIn();
            string answer = PickService(manager, manager.Send("GET", EditMap1), picked);
            Assert.Contains(levels, answer);
            Assert.Contains(part, answer);
            Assert.Contains(end, answer);
        }

        // Map1, not cached, takes Folder1/Map1's scheme with a third level, compact storage and JPEG
        // tiles; Save and Restart sends it with the cache folder the tab gives a service cached anew
        // (in the server's cache directory): the new cache's message, the properties in site.xml, and
        // the restarted service's cache description and storage, which the REST app serves.
        [Fact]
        public void CachingTabSavesAnEditedSchemeOntoAServiceWithoutCache()
        {
            ManagerHost manager = ServicesPagesTests.LoggedIn();
            Response wizard = manager.Send("GET", EditMap1);
            string scheme = Regex.Match(PickService(manager, wizard, "Folder1/Map1"), "TilingSchemeFromMapServiceOnLoad\\((.*),true,''\\);").Groups[1].Value
                .Replace("295828763.795777]", "295828763.795777,147914381.897889]").Replace("\"ImageFormat\":\"PNG\"", "\"ImageFormat\":\"JPEG\"")
                .Replace("\"StorageFormat\":0", "\"StorageFormat\":1");
            string cache = Path.Combine(manager.SiteDir, "cache");
            string info = Regex.Match(wizard.Body, "ServiceWizard.ServiceInfo = (.*);").Groups[1].Value
                .Replace("\"TilingScheme\":null", "\"TilingScheme\":" + scheme)
                .Replace("\"CacheDir\":\"\",\"SOMCacheDir\":\"\",\"Properties\":{", "\"CacheDir\":\"" + cache + "/Map1\",\"SOMCacheDir\":\"" + cache + "\",\"Properties\":{\"IsCached\":\"true\",");
            string answer = Regex.Unescape(manager.Callback(EditMap1, wizard, "btnFinishWizard",
                "service=" + System.Web.HttpUtility.UrlEncode(info) + "&serviceType=MapServer&isEdit=true&start=true&currentFolder=").Body);
            Assert.Contains("alert('Tiles are created only when the cache is built.');", answer);
            Assert.Contains("ServiceWizard.OnSuccessfulPublish();", answer);
            XElement properties = ServicesPagesTests.Service(manager, "Map1", "MapServer").Element("Properties");
            Assert.Equal(new[] { "true", cache + "/Map1" }, new[] { (string)properties.Element("IsCached"), (string)properties.Element("CacheDir") });
            string data = Path.Combine(manager.SiteDir, "services", "Map1.MapServer");
            XElement served = XElement.Load(Path.Combine(data, "CacheDescriptionInfo.xml"));
            Assert.Equal(new[] { "591657527.591555", "295828763.795777", "147914381.897889" }, served.Descendants("Scale").Select(e => e.Value));
            Assert.Equal("JPEG", (string)served.Descendants("CacheTileFormat").Single());
            Assert.Equal("esriMapCacheStorageModeCompact", (string)XElement.Load(Path.Combine(data, "CacheStorageInfo.xml")).Element("StorageFormat"));
        }
    }
}
