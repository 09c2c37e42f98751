using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using ESRI.ArcGIS.REST.Tests;
using Xunit;

namespace ESRI.ArcGIS.Manager.Tests
{
    /// <summary>
    /// A search service as the service wizard's search parameters send it: added with its data
    /// sources and indexing options (btnFinishWizard), which the running service keeps in its data
    /// file, and read back with its indexing status (btnSearchServiceSettings).
    /// </summary>
    public class SearchServiceTests
    {
        private const string Wizard = "Modules/Services/ServiceWizard.aspx";

        // "Search1" over the seed documents folder, incremental indexing every 30 minutes and a full
        // index every 2 days from 5 January 2030, 9:30 PM, as the page's ServiceInfo carries them.
        private static string AddSearch1(ManagerHost manager)
        {
            Response wizard = manager.Send("GET", Wizard + "?Type=SearchServer");
            string documents = Path.Combine(manager.SiteDir, "documents");
            string info = Regex.Match(wizard.Body, "ServiceWizard.ServiceInfo = (.*);").Groups[1].Value;
            info = new Regex("\"Name\":(null|\"[^\"]*\")").Replace(info, "\"Name\":\"Search1\"", 1);
            info = new Regex("\"DataSources\":null,\"IndexingOptions\":\\{[^}]*\\}").Replace(info, "\"DataSources\":[\"" + documents.Replace("\\", "\\\\") +
                "\"],\"IndexingOptions\":{\"RepeatIntervalStartTime\":\"09:30 PM\",\"RepeatIntervalStartDate\":\"2030-01-05\",\"IncrementalIndexIntervalInMinutes\":30,\"FullIndexRepeatIntervalInDays\":2}", 1);
            Assert.Contains("ServiceWizard.OnSuccessfulPublish();", Regex.Unescape(manager.Callback(Wizard, wizard, "btnFinishWizard",
                "service=" + HttpUtility.UrlEncode(info) + "&serviceType=SearchServer&isEdit=false&start=true&currentFolder=").Body));
            return documents;
        }

        [Fact]
        public void WizardAddsASearchServiceWithItsDataSourcesAndOptions()
        {
            ManagerHost manager = ServicesPagesTests.LoggedIn();
            string documents = AddSearch1(manager);
            XElement service = ServicesPagesTests.Service(manager, "Search1", "SearchServer");
            Assert.Equal("Started", (string)service.Attribute("status"));
            XElement data = XElement.Load(Path.Combine(manager.SiteDir, "services", "Search1.SearchServer.xml"));
            XElement source = data.Elements("DataSource").Single();
            Assert.Equal(new[] { documents, "esriDataSourceTypeDirectory", "true", "30", "2030-01-05T21:30:00" },
                new[] { "path", "type", "recursive", "repeatInterval", "startTime" }.Select(a => (string)source.Attribute(a)));
            XElement options = data.Element("IndexingOptions");
            Assert.Equal(new[] { "2", "30", "2030-01-05T21:30:00" },
                new[] { "fullIndexInterval", "incrementalIndexInterval", "startTime" }.Select(a => (string)options.Attribute(a)));
        }

        // The documents folder holds five indexable items (three map documents, a raster and a
        // geodatabase connection); the first full and incremental runs are both at the start, so
        // the next is the full one.
        [Fact]
        public void SettingsAnswerTheStoredSourcesOptionsAndStatus()
        {
            ManagerHost manager = ServicesPagesTests.LoggedIn();
            string documents = AddSearch1(manager);
            const string page = Wizard + "?Service=Search1&Type=SearchServer&Folder=";
            string answer = Regex.Unescape(manager.Callback(page, manager.Send("GET", page),
                "ServiceParametersUC$SearchServiceParameters$btnSearchServiceSettings", "servicename=Search1").Body);
            Assert.Contains("SearchServiceParameters.RegisteredFoldersAndConnections = [\"" + documents + "\"];", answer);
            Assert.Contains("SearchServiceParameters.IndexingOptions = {\"RepeatIntervalStartTime\":\"09:30 PM\",\"RepeatIntervalStartDate\":\"2030-01-05\",\"IncrementalIndexIntervalInMinutes\":30,\"FullIndexRepeatIntervalInDays\":2};", answer);
            Assert.Contains("SearchServiceParameters.IndexingStatus = {\"NextScheduledIndexing\":\"01/05/30 09:30 PM\",\"ItemsIndexed\":5,\"Status\":\"Idle\",\"NextIndexingType\":\"Full\"};SearchServiceParameters.PopulateSearchServiceSettings();", answer);
        }
    }
}
