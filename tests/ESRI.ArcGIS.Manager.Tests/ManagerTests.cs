/*
 * Runs the Manager app end to end through ManagerHost. Each test builds its own copy, logs in over
 * HTTP and checks statuses, redirects and page text. ManagerHost keeps the cookies it receives, so
 * the log-in must come first for later GETs and callbacks to run signed in. One test edits
 * Menu.xml through Create's hook, which runs before the app starts.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ESRI.ArcGIS.REST.Tests;
using Xunit;

namespace ESRI.ArcGIS.Manager.Tests
{
    /// <summary>
    /// The Manager's start: log-in, the shell's menu, the pages it opens and their callbacks.
    /// </summary>
    public class ManagerTests
    {
        [Fact]
        public void LogInWithSiteAdministratorOpensShellWithMenu()
        {
            ManagerHost manager = ManagerHost.Create();
            Response login = manager.LogIn("localhost", "gisadmin", "gisadmin");
            Assert.Equal(302, login.Status);
            // A good log-in answers with a redirect to the shell. The cookie it sets lets the next
            // GET render the menu.
            Assert.EndsWith("/ArcGIS/Manager/Default.aspx", login.Header("Location"));
            // the entry that ViewLogFiles opens with LoadPageForMenuItem('GISServer','ViewHostMachines')
            Assert.Contains("\"GISServer/ViewHostMachines\":\"/ArcGIS/Manager/Modules/GISServer/ViewHostMachines.aspx\"", manager.Send("GET", "Default.aspx").Body);
        }

        [Fact]
        public void LogInRefusesBadPassword()
        {
            ManagerHost manager = ManagerHost.Create();
            Response login = manager.LogIn("localhost", "gisadmin", "wrong");
            Assert.Equal(200, login.Status);
            Assert.Contains("The user name or password is not valid.", login.Body);
            // Without a session from a valid log-in, the shell itself redirects instead of
            // rendering.
            Assert.Equal(302, manager.Send("GET", "Default.aspx").Status);
        }

        [Fact]
        public void LogInRefusesUnknownServer()
        {
            Response login = ManagerHost.Create().LogIn("nosuchserver", "gisadmin", "gisadmin");
            Assert.Equal(200, login.Status);
            Assert.Contains("Unable to connect to the GIS server nosuchserver", login.Body);
        }

        [Fact]
        public void EveryMenuPageOpens()
        {
            ManagerHost manager = ManagerHost.Create();
            manager.LogIn("localhost", "gisadmin", "gisadmin");
            // Every MenuItem url is requested with its first two characters dropped. The failure
            // message carries both the url and the body.
            foreach (string url in XElement.Load(Path.Combine(manager.WebRoot, "App_Data", "Menu.xml")).Descendants("MenuItem").Select(i => (string)i.Attribute("url")))
            {
                Response page = manager.Send("GET", url.Substring(2));
                Assert.True(page.Status == 200, url + ": " + page.Body);
            }
        }

        [Fact]
        public void PageNeedingMoreThanTheServerReportsIsRefused()
        {
            ManagerHost manager = ManagerHost.Create(root =>
            {
                string menu = Path.Combine(root, "App_Data", "Menu.xml");
                // Giving the Directories entry serverLevel 1 makes it ask for more than the server
                // reports, with edition and level both Undefined, so the page answers 500.
                File.WriteAllText(menu, File.ReadAllText(menu).Replace("Directories.aspx\" somDependent=\"true\"", "Directories.aspx\" somDependent=\"true\" serverLevel=\"1\""));
            });
            manager.LogIn("localhost", "gisadmin", "gisadmin");
            Response page = manager.Send("GET", "Modules/GISServer/Directories.aspx");
            Assert.Equal(500, page.Status);
            Assert.Contains("(edition: Undefined, level: Undefined)", page.Body);
        }

        [Fact]
        public void CallbackReachesItsHandlerAndReturnsItsResults()
        {
            ManagerHost manager = ManagerHost.Create();
            manager.LogIn("localhost", "gisadmin", "gisadmin");
            Response page = manager.Send("GET", "Modules/Services/OrganizeServices.aspx");
            // The callback reuses this GET's hidden fields. The answer must carry inner content
            // for the page to place.
            Response callback = manager.Callback("Modules/Services/OrganizeServices.aspx", page, "btnShowServicesInFolder", "foldername=Folder1&pagenumber=1&sortexpression=Name");
            Assert.Equal(200, callback.Status);
            Assert.Contains("\"action\":\"innercontent\"", callback.Body);
            Assert.Contains("Image", callback.Body);
            Assert.Contains("updateFolderLockIcon", callback.Body);
        }
    }
}
