using System.IO;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using Xunit;
using ESRI.ArcGIS.REST.Tests;

namespace ESRI.ArcGIS.Manager.Tests
{
    /// <summary>
    /// The service wizard's Parameters tab as its script sends it: an image service's resource read
    /// through the mosaic definition (btnImageServiceParams), and a new image service over the seed
    /// raster added with its parameters.
    /// </summary>
    public class ServiceParametersTests
    {
        private const string Wizard = "Modules/Services/ServiceWizard.aspx";

        // The seed raster (8-bit, one band, georeferenced) allows JPEG and full item metadata; a
        // missing file fails as the server's mosaic definition does.
        [Theory]
        [InlineData("Elevation.tif", "ServiceParameters.CompressionMethods = 'None,JPEG,LZ77';")]
        [InlineData("Missing.tif", "The raster dataset ")]
        public void ImageParametersAreReadFromTheResource(string file, string answer)
        {
            ManagerHost manager = ServicesPagesTests.LoggedIn();
            string path = Path.Combine(manager.SiteDir, "documents", file);
            Response response = manager.Callback(Wizard, manager.Send("GET", Wizard + "?Type=ImageServer"), "btnImageServiceParams",
                "resourceFileName=" + path + "&serviceType=ImageServer");
            string body = Regex.Unescape(response.Body);
            Assert.Contains(answer, body);
            if (File.Exists(path))
            {
                Assert.Contains("ServiceParameters.ItemMetadataLevels = 'Full,Basic,None';", body);
                Assert.Contains("ServiceParameters.MaxMosaicImageCount = '1';", body);
                Assert.Contains("ServiceParameters.DefaultCompressionQuality = '75';", body);
                Assert.Contains("EnableDisableImageProperties('RasterDataset');PopulateResamplingDropdown();PopulateItemMetadataLevels();", body);
            }
            else
                Assert.Contains(path + " does not exist.", body);
        }

        // A new image service "Elevation2" over the seed raster (Path), its image parameters as the
        // tab's inputs write them, started by Finish.
        [Fact]
        public void WizardAddsAnImageService()
        {
            ManagerHost manager = ServicesPagesTests.LoggedIn();
            Response wizard = manager.Send("GET", Wizard + "?Type=ImageServer");
            string raster = Path.Combine(manager.SiteDir, "documents", "Elevation.tif").Replace("\\", "\\\\");
            string info = new Regex("\"Name\":(null|\"[^\"]*\")").Replace(Regex.Match(wizard.Body, "ServiceWizard.ServiceInfo = (.*);").Groups[1].Value, "\"Name\":\"Elevation2\"", 1);
            info = new Regex("\"Properties\":\\{\\}").Replace(info, "\"Properties\":{\"Path\":\"" + raster + "\",\"MaxImageHeight\":\"1000\",\"MaxImageWidth\":\"1200\",\"AllowedCompressions\":\"None,LZ77\",\"DefaultCompressionQuality\":\"75\",\"DefaultResamplingMethod\":\"1\"}", 1);
            string answer = Regex.Unescape(manager.Callback(Wizard, wizard, "btnFinishWizard",
                "service=" + System.Web.HttpUtility.UrlEncode(info) + "&serviceType=ImageServer&isEdit=false&start=true&currentFolder=").Body);
            Assert.Contains("ServiceWizard.OnSuccessfulPublish();", answer);
            XElement service = ServicesPagesTests.Service(manager, "Elevation2", "ImageServer");
            Assert.Equal("Started", (string)service.Attribute("status"));
            XElement properties = service.Element("Properties");
            Assert.Equal(new[] { raster.Replace("\\\\", "\\"), "1000", "None,LZ77" },
                new[] { (string)properties.Element("Path"), (string)properties.Element("MaxImageHeight"), (string)properties.Element("AllowedCompressions") });
        }
    }
}
