/*
 * Runs the WebPostInstall program end to end against a throwaway copy of the seed site and
 * instance folders, then checks what it wrote. Each test first builds a TestSite, which copies the
 * seed folders and points the program's site folder and event log at the copies through
 * environment variables. The test then starts the program's Main by reflection, in silent, usage
 * or wizard mode. Finally it reads back the instance's config files, the site's accounts, the
 * event log, or the text of the message boxes that the helpers closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ESRI.ArcGIS.REST;
using GISServerSite;
using WebPostInstall.Properties;
using Xunit;

namespace WebPostInstall.Tests
{
    using Identity = ESRI.ArcGIS.ADF.Identity;

    /// <summary>
    /// Tests run one at a time, because TestSite changes process-wide environment variables and
    /// they all share one event log.
    /// </summary>
    public class PostInstallTests
    {
        [Fact]
        public void UsageShowsEverySwitch()
        {
            // Built only for its side effect of setting the site and event-log folders; without it
            // Main would use whatever folders the environment already names.
            new TestSite();
            List<string> boxes = TestSite.MessageBoxes(delegate
            {
                TestSite.Run("/?");
                // Gives "/s" with too few arguments, and the test expects exactly the same usage
                // box as "/?".
                TestSite.Run("/s", "ArcGIS", "localhost", "svc");
            });

            Assert.Equal(2, boxes.Count);
            Assert.Equal(boxes[0], boxes[1]);
            // Each collected entry is caption, then ": ", then text, so the caption must be the
            // usage title.
            Assert.StartsWith(Resources.WebPostInstallUsage + ": ", boxes[0]);
            foreach (string usage in new[] { "/s <instance> <gisServer> <user> <password> <domain> y|n", "[port] [webServer] [virtualDir]", "/gui <instance> [port]", "/lang <LCID>", "/?" })
                Assert.Contains(usage, boxes[0]);
        }

        [Fact]
        public void SilentSetupCreatesTheAccountAndConfiguresTheInstance()
        {
            TestSite site = new TestSite();
            // Arguments in usage order: instance, GIS server, user, password, an empty domain,
            // "y", and port 8080.
            TestSite.Run("/s", "ArcGIS", "localhost", "svc", "secret", "", "y", "8080");

            // What the REST app reads from the instance.
            RestConfig rest = RestConfig.LoadRestConfig(site.Instance("rest/rest.config"));
            // The identity is stored encoded, so it is decoded to compare the user name and
            // password.
            Identity identity = Identity.FromString(rest.GISServer.Identity.EncodedString);
            Assert.Equal("localhost svc secret", rest.GISServer.ServerName + " " + identity.UserName + " " + identity.Password);
            Assert.Equal("http://" + Environment.MachineName + ":8080/ArcGIS/services", rest.GISServer.SoapUrl);
            Assert.Equal("10.03", rest.CurrentVersion);
            // services.config must hold the same encoded identity as rest.config.
            Assert.Equal(rest.GISServer.Identity.EncodedString, ServicesConfig.LoadServicesConfig(site.Instance("services.config")).GISServers[0].Identity.EncodedString);
            Assert.Contains("<add key=\"HttpPort\" value=\"8080\" />", File.ReadAllText(site.Instance("Security/web.config")));
            Assert.Contains("<add key=\"DeployPort\" value=\"8080\" />", File.ReadAllText(site.Instance("Manager/web.config")));
            Site gis = Site.Load();
            Assert.True(gis.CheckPassword("svc", "secret") && gis.IsInGroup("svc", "agsadmin") && gis.HasAccess(site.Instance("rest/rest.config"), "svc"));
            Assert.Contains(string.Format(Resources.WebPostInstallCompletedSuccessfullyCreatingInstance, "ArcGIS", "localhost"), site.EventLogMessages());
        }

        [Fact]
        public void SilentSetupRefusesAWrongPasswordAndLogsIt()
        {
            TestSite site = new TestSite();
            // Snapshot kept to prove the refused run wrote nothing.
            string before = File.ReadAllText(site.Instance("rest/rest.config"));

            // With "n" and a wrong password, the run must stop at validating the user.
            TestSite.Run("/s", "ArcGIS", "localhost", "gisadmin", "wrong", "", "n", "8080");

            Assert.Equal(before, File.ReadAllText(site.Instance("rest/rest.config")));
            Assert.Contains(string.Format(Resources.WebPostInstallCouldNotValidateUser, "gisadmin"), site.EventLogMessages());
        }

        [Fact]
        public void WizardRefusesBadEntriesAndConfiguresTheInstanceGuiNames()
        {
            TestSite site = new TestSite();
            // Two web sites map the ArcGIS virtual directory to the instance, so the port given to
            // "/gui" (8081) picks the second one.
            File.WriteAllText(Path.Combine(site.Root, "site", "websites.xml"), "<WebServer appAccount=\"www-data\">"
                + "<WebSite id=\"1\" name=\"Default Web Site\" bindings=\":8080:\"><VirtualDirectory name=\"ArcGIS\" path=\"../instance\" /></WebSite>"
                + "<WebSite id=\"2\" name=\"Second Site\" bindings=\":8081:\"><VirtualDirectory name=\"ArcGIS\" path=\"../instance\" /></WebSite></WebServer>");

            // RunWizard drives the form from a timer tick on the UI thread, while the MessageBoxes
            // timer closes each box the form raises.
            List<string> boxes = TestSite.MessageBoxes(() => TestSite.RunWizard(form =>
            {
                SOMPage som = (SOMPage)form.Controls["SOMPage"];
                IdentityPage account = (IdentityPage)form.Controls["IdentityPage"];
                // Next with no server entered gives boxes[0].
                Click(form, "btnNext");
                som.SOM = "localhost";
                Click(form, "btnNext");
                account.UIDControl.Text = "wizuser";
                account.PWDControl.Text = "pw";
                // A mismatched confirmation gives boxes[1]; the next Next succeeds once it
                // matches.
                account.ConfirmPWDControl.Text = "px";
                Click(form, "btnNext");
                account.ConfirmPWDControl.Text = "pw";
                Click(form, "btnNext");
                Click(form, "btnOK");
            }, "/gui", "ArcGIS", "8081"));

            Assert.Equal(3, boxes.Count);
            Assert.Contains(Resources.AValidEntryIsRequiredForTheArcGISServerInstance, boxes[0]);
            Assert.Contains(Resources.PasswordsDoNotMatch, boxes[1]);
            Assert.Contains(string.Format(Resources.SummaryConfiguringServices, Resources.SummaryComplete), boxes[2]);
            RestConfig rest = RestConfig.LoadRestConfig(site.Instance("rest/rest.config"));
            Assert.Equal("wizuser 8081", Identity.FromString(rest.GISServer.Identity.EncodedString).UserName + " " + rest.Port);
        }

        [Fact]
        public void ParseUserSplitsAtTheBackslashAndOtherwiseKeepsTheDomain()
        {
            // With a backslash, ParseUser splits the name into Domain and User; without one, it
            // keeps the earlier Domain, so ToUser gives "DOM\other".
            WebUser user = new WebUser();
            user.ParseUser(@"DOM\svc");
            Assert.Equal("DOM svc", user.Domain + " " + user.User);
            user.ParseUser("other");
            Assert.Equal(@"DOM\other", user.ToUser());
        }

        [Fact]
        public void ConfigureFailsForAnInstanceWithoutAFolder()
        {
            new TestSite();
            // The instance has no folder under the site, so Configure returns false.
            Assert.False(new WPISilentConfig().Configure(Environment.MachineName, "NoSuchInstance", "localhost", "gisadmin", "gisadmin", "", "8080"));
        }

        private static void Click(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }
    }
}
