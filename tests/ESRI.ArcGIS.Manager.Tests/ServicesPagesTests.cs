/*
 * Drives the Manager's services pages end to end through a ManagerHost: each test logs in, loads a
 * page with GET, sends a script callback or form post against that page's response, then checks
 * both the unescaped answer and what changed on disk (site.xml, services.config, the kml folder, a
 * service's cache files). LoggedIn and Service are internal so the caching and parameters test
 * classes reuse them, while Callback, ChangeRootService and Hidden serve only this class. Some
 * tests edit site.xml directly before the request that has to see the change. Page JSON such as
 * ServiceWizard.ServiceInfo is altered with plain string Replace, so each replaced fragment must
 * match the page's serialisation character for character.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ESRI.ArcGIS.REST.Tests;
using Xunit;

namespace ESRI.ArcGIS.Manager.Tests
{
    /// <summary>
    /// The services pages' jobs as their page scripts send them (the callbacks, their answers and the
    /// site store they change), the service objects the Manager reads and the command rules.
    /// </summary>
    public class ServicesPagesTests
    {
        /// <summary>
        /// Relative path of the Manage Services page, used both as the GET target and as the
        /// callback page for the command, folder, paging and permissions jobs.
        /// </summary>
        private const string Organize = "Modules/Services/OrganizeServices.aspx";

        /// <summary>
        /// Creates a host and logs in as gisadmin on localhost; tests start with this call, and the
        /// caching and parameters tests in this namespace call it too.
        /// </summary>
        internal static ManagerHost LoggedIn()
        {
            ManagerHost manager = ManagerHost.Create();
            manager.LogIn("localhost", "gisadmin", "gisadmin");
            return manager;
        }

        /// <summary>
        /// GETs the page so the callback posts against that fresh response, then runs
        /// Regex.Unescape on the body so assertions can match quotes and slashes as plain text.
        /// Tests that send two callbacks against one page response call manager.Callback themselves
        /// with a shared Response instead.
        /// </summary>
        private static string Callback(ManagerHost manager, string page, string control, string argument)
        {
            return Regex.Unescape(manager.Callback(page, manager.Send("GET", page), control, argument).Body);
        }

        /// <summary>
        /// Reloads site.xml on each call, so it sees whatever the previous callback wrote. Name,
        /// type and folder must all match exactly; folder defaults to "" for root services, so
        /// Folder1's Map1 needs "Folder1" passed, and an element with no folder attribute never
        /// matches. Returns null when nothing matches, which the delete test relies on.
        /// </summary>
        internal static XElement Service(ManagerHost manager, string name, string type, string folder = "")
        {
            return XElement.Load(Path.Combine(manager.SiteDir, "site.xml")).Elements("Service").FirstOrDefault(s =>
                (string)s.Attribute("name") == name && (string)s.Attribute("type") == type && (string)s.Attribute("folder") == folder);
        }

        // Start only stopped or paused services, stop running or paused ones, pause running ones;
        // restart starts a service in any state; the list shows the status right after the change.
        [Theory]
        [InlineData("stop", "Map1_MapServer", "Started", "Stopped", "Stopped")]
        [InlineData("start", "Locator_GeocodeServer", "Stopped", "Started", "Running")]
        [InlineData("pause", "Geometry_GeometryServer", "Started", "Paused", "Paused")]
        [InlineData("pause", "Locator_GeocodeServer", "Stopped", "Stopped", "Stopped")]
        [InlineData("restart", "Locator_GeocodeServer", "Stopped", "Started", "Running")]
        public void ManageServicesRunsACommandOnTheTickedServices(string operation, string ticked, string before, string after, string shown)
        {
            ManagerHost manager = LoggedIn();
            // The ticked id is name_type, as the list's checkboxes name it: "Map1_MapServer"
            // splits into "Map1" and "MapServer".
            string[] nameType = ticked.Split('_');
            // Checks the seeded status first, so a change to the seed fails here instead of being
            // masked by the command.
            Assert.Equal(before, (string)Service(manager, nameType[0], nameType[1]).Attribute("status"));
            // foldername empty means the root folder; names carries the same id the list uses;
            // page 0 with no sort expression.
            string answer = Callback(manager, Organize, "btnExecuteCommand",
                "foldername=&operation=" + operation + "&names=" + ticked + "&pagenumber=0&sortexpression=");
            // The stored status after the command: pausing the stopped Locator, for example,
            // leaves it "Stopped".
            Assert.Equal(after, (string)Service(manager, nameType[0], nameType[1]).Attribute("status"));
            // The refreshed list row is found by its name attribute, then the service label, then
            // the first later cell holding the shown status; a stored "Started" shows as
            // "Running". Without Singleline, "." does not cross line breaks, so the row has to sit
            // on one line.
            Assert.Matches("name=\"" + ticked + "\".*?>" + nameType[0] + "<.*?<td[^>]*>" + shown + "</td>", answer);
        }

        [Fact]
        public void ManageServicesDeletesAService()
        {
            ManagerHost manager = LoggedIn();
            // Deletes Internal and asks for the refreshed list sorted by Name descending.
            string answer = Callback(manager, Organize, "btnExecuteCommand", "foldername=&operation=delete&names=Internal_MapServer&pagenumber=0&sortexpression=Name,DESC");
            Assert.Null(Service(manager, "Internal", "MapServer"));
            Assert.DoesNotContain("Internal_MapServer", answer);
            // Descending by name puts Map1 ("M") before Geometry ("G") in the answer.
            Assert.True(answer.IndexOf("Map1_MapServer") < answer.IndexOf("Geometry_GeometryServer"));
        }

        [Theory]
        [InlineData("", "ServicesManager.DisplayFolderCreationError('Enter a folder name.'")]
        [InlineData("Folder2", "ServicesManager.SyncFolders(")]
        public void ManageServicesCreatesAFolder(string name, string answer)
        {
            ManagerHost manager = LoggedIn();
            // An empty name gets the error script; "Folder2" gets the folder sync call.
            string callback = Callback(manager, Organize, "btnNewFolderOkCallback", "newfolder=" + name);
            Assert.Contains(answer, callback);
            // Folder2's presence in site.xml must equal name.Length > 0: "" gives false, "Folder2"
            // gives true. The check always looks for "Folder2", not for the name argument.
            Assert.Equal(name.Length > 0, XElement.Load(Path.Combine(manager.SiteDir, "site.xml")).Elements("Folder").Any(f => (string)f.Attribute("name") == "Folder2"));
        }

        [Fact]
        public void ManageServicesShowsTwelveServicesOnTwoPages()
        {
            ManagerHost manager = LoggedIn();
            string file = Path.Combine(manager.SiteDir, "site.xml");
            XElement site = XElement.Load(file);
            int root = site.Elements("Service").Count(s => (string)s.Attribute("folder") == "");
            // Tops the root folder up to twelve services: the loop adds 12 - root stopped
            // GeometryServer entries named Extra{i}; if the root already holds twelve or more, it
            // adds none.
            for (int i = root; i < 12; i++)
                site.Add(new XElement("Service", new XAttribute("name", "Extra" + i), new XAttribute("type", "GeometryServer"),
                    new XAttribute("folder", ""), new XAttribute("status", "Stopped"), new XAttribute("pooled", "true"), new XAttribute("description", "")));
            // Saved before the paging callback, so the list it builds includes the added services.
            site.Save(file);
            // pagenumber is zero-based, so 1 asks for the second page.
            string second = Callback(manager, Organize, "btnChangePage", "foldername=&pagenumber=1&sortexpression=Name");
            // The range text implies ten rows a page: the second page holds items 11 and 12 of 12.
            Assert.Contains(" 11 - 12 of 12 ", second);
            Assert.Contains("ServicesManager.GoToPage(0)", second);
        }

        // Folder1's users are denied on Image.ImageServer inside it: the save asks first, changing
        // nothing, and the confirmed save applies the roles to Folder1.
        [Fact]
        public void PermissionsDialogSavesAFolderAfterTheWarning()
        {
            ManagerHost manager = LoggedIn();
            // One GET whose response all three callbacks below post against.
            Response page = manager.Send("GET", Organize);
            // Shared suffix for both saves: Folder1 as the target resource, marked as a
            // service-list item, with app security off.
            string site = "&sitename=Folder1&siteid=Folder1&isservice=true&enableappsecurity=false";
            // Loads Folder1's current roles.
            string load = Regex.Unescape(manager.Callback(Organize, page, "Permissions1$loadPermissions", "sitename=Folder1&siteid=Folder1&isservice=true&domain=false").Body);
            // (?s) lets "." span lines; "users" has to fall between the allowed list's id and the
            // available list's id, so it sits in the allowed list.
            Assert.Matches("(?s)Permissions1_lstAllowedRoles.*users.*Permissions1_lstAvailableRoles", load);
            // The first save, with agsadmin in the allowed list box and updateDescendants false,
            // is answered with the warning dialog.
            string first = Regex.Unescape(manager.Callback(Organize, page, "Permissions1$btnSavePermissions", "listBox2=agsadmin&updateDescendants=false" + site).Body);
            Assert.Contains("showWarningModalDialog();", first);
            // Until the user confirms, nothing is saved.
            Assert.DoesNotContain("principal=\"agsadmin\" resource=\"Folder1\"", File.ReadAllText(Path.Combine(manager.SiteDir, "site.xml")));
            // The same save with updateDescendants=true stands for the save the user confirms
            // after the warning.
            string confirmed = Regex.Unescape(manager.Callback(Organize, page, "Permissions1$btnSavePermissions", "listBox2=agsadmin&updateDescendants=true" + site).Body);
            Assert.Contains("updateFolderLockIcon('unlocked');refreshServices();", confirmed);
            Assert.Contains("Permissions_Saved('');", confirmed);
            // All Permission elements on Folder1 after the confirmed save; agsadmin's new grant
            // and the users denial both have to be there.
            XElement[] permissions = XElement.Load(Path.Combine(manager.SiteDir, "site.xml")).Elements("Permission")
                .Where(p => (string)p.Attribute("resource") == "Folder1").ToArray();
            Assert.Contains(permissions, p => (string)p.Attribute("principal") == "agsadmin" && (string)p.Attribute("allow") == "true");
            Assert.Contains(permissions, p => (string)p.Attribute("principal") == "users" && (string)p.Attribute("allow") == "false");
        }

        // With security on, a service without a grant of its own takes its folder's: Folder1's Map1
        // is locked for Folder1's users and the root's agsadmin, no service shows the problem lock.
        [Fact]
        public void PermissionsOfAServiceAreItsFoldersWithoutItsOwn()
        {
            ManagerHost manager = LoggedIn();
            string file = Path.Combine(manager.SiteDir, "site.xml");
            XElement site = XElement.Load(file);
            // Security is turned on in site.xml before the page GET, so the lock icons and
            // inherited roles are worked out with it on.
            site.SetAttributeValue("securityEnabled", "true");
            site.Save(file);
            Response page = manager.Send("GET", Organize);
            // A service is addressed as folder/name.type, here Folder1/Map1.MapServer.
            string load = Regex.Unescape(manager.Callback(Organize, page, "Permissions1$loadPermissions", "sitename=Folder1/Map1.MapServer&siteid=Folder1/Map1.MapServer&isservice=true&domain=false").Body);
            // The alternation accepts users and agsadmin in either order inside the allowed list.
            Assert.Matches("(?s)Permissions1_lstAllowedRoles.*(users.*agsadmin|agsadmin.*users).*Permissions1_lstAvailableRoles", load);
            // Lists Folder1's services to check their lock icons.
            string list = Callback(manager, Organize, "btnChangePage", "foldername=Folder1&pagenumber=0&sortexpression=Name");
            Assert.Contains("service-locked_16x16.gif", list);
            Assert.DoesNotContain("problem", list);
        }

        [Theory]
        [InlineData("gisadmin", "showVEOperationFailure('No Bing Maps key was found.');")]
        [InlineData("viewer", "showVEOperationFailure('The account is not an administrator of this machine.');")]
        public void ServerSettingsMapKeyDialogChecksTheAccount(string user, string answer)
        {
            ManagerHost manager = LoggedIn();
            // The user name doubles as the password. gisadmin passes the account check and fails
            // only for the missing key; viewer fails the administrator check.
            Assert.Contains(answer, Callback(manager, "Modules/Services/Settings.aspx", "btnGetVEAccountDetails", "uName=" + user + "&password=" + user));
        }

        // Change (not held back by the password validator) opens the password row; OK saves a
        // valid account into services.config.
        [Theory]
        [InlineData("viewer", "dmlld2Vy:dmlld2Vy:")]
        [InlineData("wrong", null)]
        public void ServerSettingsChangesTheAccount(string password, string saved)
        {
            ManagerHost manager = LoggedIn();
            const string page = "Modules/Services/Settings.aspx";
            // A WebForms postback of btnChange: Hidden copies the view state and event validation
            // from the GET, and __EVENTTARGET names the button.
            Response change = manager.Send("POST", page, Hidden(manager.Send("GET", page)) + "&__EVENTTARGET=btnChange&__EVENTARGUMENT=");
            // The password input shows only after Change has been posted.
            Assert.Contains("id=\"txtPassword\"", change.Body);
            // Posts with the state from the Change response, not from the first GET, so the server
            // sees the password row open; btnOK=OK submits the OK button.
            Response ok = manager.Send("POST", page, Hidden(change) + "&txtUserName=viewer&txtPassword=" + password + "&btnOK=OK");
            // services.config sits in the web root's parent directory.
            string config = File.ReadAllText(Path.Combine(Path.GetDirectoryName(manager.WebRoot), "services.config"));
            if (saved != null)
            {
                // A valid account is saved and answered with a 302 redirect.
                Assert.Equal(302, ok.Status);
                // saved is the text the account is expected to appear as in the file.
                Assert.Contains(saved, config);
            }
            else
            {
                // An invalid password redisplays the page with the message, and the file keeps no
                // trace of the viewer account.
                Assert.Contains("The user name or password is not valid.", ok.Body);
                Assert.DoesNotContain("dmlld2Vy", config);
            }
        }

        // The upload frame's form posted with a file, as the browser sends it.
        [Theory]
        [InlineData("world.kmz", "UploadSuccess('The file was uploaded.');")]
        [InlineData("notes.txt", "UploadFailure('The file is not a valid KMZ file.');")]
        public void KmlUploadPublishesAKmzFile(string file, string answer)
        {
            ManagerHost manager = LoggedIn();
            const string page = "Modules/Services/ServiceInterfaces/KMLFileUpload.aspx";
            Response form = manager.Send("GET", page);
            // Builds the multipart body by hand with boundary "b": one part per view-state or
            // validation hidden input (HTML-decoded, not URL-encoded), then the file part with the
            // content "PK-kmz", then the Upload button. Every part opens with "--b" and the body
            // ends with "--b--".
            string body = string.Concat(Regex.Matches(form.Body, "<input type=\"hidden\" name=\"(__VIEWSTATE[A-Z]*|__EVENTVALIDATION)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                    .Select(m => "--b\r\nContent-Disposition: form-data; name=\"" + m.Groups[1].Value + "\"\r\n\r\n" + System.Web.HttpUtility.HtmlDecode(m.Groups[2].Value) + "\r\n"))
                + "--b\r\nContent-Disposition: form-data; name=\"uploadKMZ\"; filename=\"" + file + "\"\r\nContent-Type: application/octet-stream\r\n\r\nPK-kmz\r\n"
                + "--b\r\nContent-Disposition: form-data; name=\"btnUpload\"\r\n\r\nUpload\r\n--b--\r\n";
            // The Content-Type header has to name the same boundary "b" the body uses.
            Response upload = manager.Send("POST", page, body, "Content-Type: multipart/form-data; boundary=b");
            Assert.Contains(answer, upload.Body);
            // Uploaded files go to the kml folder beside the web root.
            string kml = Path.Combine(Path.GetDirectoryName(manager.WebRoot), "kml");
            // Only the .kmz upload leaves a file; the .txt one leaves none.
            Assert.Equal(file.EndsWith(".kmz"), File.Exists(Path.Combine(kml, file)));
            if (file.EndsWith(".kmz"))
                Assert.Contains("UploadFailure('A file of that name already exists.');", manager.Send("POST", page, body, "Content-Type: multipart/form-data; boundary=b").Body);
        }

        // The edit page's ServiceInfo with the description and maximum instances changed, as the
        // tabs' inputs write it, sent by "Save and Restart".
        [Fact]
        public void ServiceWizardEditsAndRestartsMap1()
        {
            ManagerHost manager = LoggedIn();
            const string page = "Modules/Services/ServiceWizard.aspx?Service=Map1&Type=MapServer&Folder=";
            Response wizard = manager.Send("GET", page);
            // ServiceInfo is the JSON the page script starts from; the greedy .* captures up to
            // the last ";" on that line.
            string info = Regex.Match(wizard.Body, "ServiceWizard.ServiceInfo = (.*);").Groups[1].Value;
            // Confirms the seed document path before editing anything.
            Assert.Contains("documents/World.mxd", info);
            // Replace needs exact text: if the seed's description or MaxInstances differed,
            // nothing would change and the assertions below would fail.
            info = info.Replace("\"Description\":\"Countries and cities of the world\"", "\"Description\":\"World countries\"").Replace("\"MaxInstances\":2", "\"MaxInstances\":4");
            // isEdit=true updates Map1 in place, start=true restarts it, and an empty
            // currentFolder means the root.
            string answer = Regex.Unescape(manager.Callback(page, wizard, "btnFinishWizard",
                "service=" + System.Web.HttpUtility.UrlEncode(info) + "&serviceType=MapServer&isEdit=true&start=true&currentFolder=").Body);
            Assert.Contains("ServiceWizard.OnSuccessfulPublish();", answer);
            XElement map1 = Service(manager, "Map1", "MapServer");
            // Description, instance count and status are read back from site.xml attributes.
            Assert.Equal(new[] { "World countries", "4", "Started" },
                new[] { (string)map1.Attribute("description"), (string)map1.Attribute("maxInstances"), (string)map1.Attribute("status") });
            // Back on Manage Services (the edit page was this session's first): the list shows.
            Assert.Contains("name=\"Map1_MapServer\"", Callback(manager, Organize, "btnShowServicesInFolder", "foldername=&pagenumber=0&sortexpression="));
        }

        [Theory]
        [InlineData("", "ServiceWizard.DisplayServiceNameError('Enter a name.');")]
        [InlineData("Map1", "ServiceWizard.DisplayServiceNameError('A service of that name and type already exists.');")]
        [InlineData("World", "ServiceWizard.GoToNextStepWithDelay();")]
        public void ServiceWizardChecksTheNewServiceName(string name, string answer)
        {
            // Three cases: an empty name, a name Map1 already uses, and the free name World.
            Assert.Contains(answer, Callback(LoggedIn(), "Modules/Services/ServiceWizard.aspx", "btnValidateServiceName", "name=" + name));
        }

        // A new map service over the seed map document, its data frame read from the document,
        // KML and WMS on.
        [Fact]
        public void ServiceWizardAddsAMapService()
        {
            ManagerHost manager = LoggedIn();
            const string page = "Modules/Services/ServiceWizard.aspx";
            string document = Path.Combine(manager.SiteDir, "documents", "World.mxd");
            Response wizard = manager.Send("GET", page);
            // Asks for the document's active data frame, which the edited JSON below then carries.
            Assert.Contains("ServiceWizard.ServiceInfo.DataFrame='Layers';", Regex.Unescape(manager.Callback(page, wizard, "btnRetrieveMapActiveDataFrame", "mappath=" + document).Body));
            // Only the first Name (null or a string) is replaced; backslashes in the document path
            // are doubled for JSON; the extension flags change only where their text matches
            // exactly.
            string info = new Regex("\"Name\":(null|\"[^\"]*\")").Replace(Regex.Match(wizard.Body, "ServiceWizard.ServiceInfo = (.*);").Groups[1].Value, "\"Name\":\"World\"", 1)
                .Replace("\"FilePath\":\"\"", "\"FilePath\":\"" + document.Replace("\\", "\\\\") + "\"").Replace("\"DataFrame\":\"\"", "\"DataFrame\":\"Layers\"")
                .Replace("\"TypeName\":\"KmlServer\",\"DisplayName\":\"KML\",\"Enabled\":false", "\"TypeName\":\"KmlServer\",\"DisplayName\":\"KML\",\"Enabled\":true")
                .Replace("\"TypeName\":\"WMSServer\",\"DisplayName\":\"WMS\",\"Enabled\":false", "\"TypeName\":\"WMSServer\",\"DisplayName\":\"WMS\",\"Enabled\":true");
            // isEdit=false creates a new service instead of editing one.
            string answer = Regex.Unescape(manager.Callback(page, wizard, "btnFinishWizard",
                "service=" + System.Web.HttpUtility.UrlEncode(info) + "&serviceType=MapServer&isEdit=false&start=true&currentFolder=").Body);
            Assert.Contains("ServiceWizard.OnSuccessfulPublish();", answer);
            XElement world = Service(manager, "World", "MapServer");
            Assert.Equal("Started", (string)world.Attribute("status"));
            // Each extension type has to appear exactly once (Single throws otherwise) and carry
            // enabled="true".
            Assert.Equal(new[] { "true", "true" }, new[] { "KmlServer", "WMSServer" }.Select(t => (string)world.Elements("Extension").Single(x => (string)x.Attribute("type") == t).Attribute("enabled")));
        }

        // The Summary tab: the service as the tabs' inputs give it, enabled extensions with their
        // properties.
        [Fact]
        public void ServiceWizardSummarisesTheNewService()
        {
            ManagerHost manager = LoggedIn();
            const string page = "Modules/Services/ServiceWizard.aspx";
            Response wizard = manager.Send("GET", page);
            string info = new Regex("\"Name\":(null|\"[^\"]*\")").Replace(Regex.Match(wizard.Body, "ServiceWizard.ServiceInfo = (.*);").Groups[1].Value, "\"Name\":\"World\"", 1)
                .Replace("\"MaxInstances\":2", "\"MaxInstances\":3")
                .Replace("\"TypeName\":\"KmlServer\",\"DisplayName\":\"KML\",\"Enabled\":false", "\"TypeName\":\"KmlServer\",\"DisplayName\":\"KML\",\"Enabled\":true");
            // btnGetServiceSummary only renders the summary; nothing is published.
            string answer = Regex.Unescape(manager.Callback(page, wizard, "btnGetServiceSummary",
                "service=" + System.Web.HttpUtility.UrlEncode(info) + "&serviceType=MapServer").Body);
            // Each label comes with its parameters as a JSON array: the edited name and the count
            // 3.
            Assert.Matches("\"lblName\".*\"params\":\\[\"World\"\\]", answer);
            Assert.Matches("\"lblMaxInstances\".*\"params\":\\[\"3\"\\]", answer);
            // Only enabled extensions are listed: KML switched on shows, WMS left off does not.
            Assert.Contains("<li>KML<ul", answer);
            Assert.DoesNotContain("<li>WMS<ul", answer);
        }

        // Opening another extension's panel saves the open one's inputs (WFS: its title), the
        // new one's panel coming back with the ids it reads.
        [Fact]
        public void ServiceWizardSavesAnExtensionsPanelAndOpensAnother()
        {
            // The closing panel's inputs keyed by element id, URL-encoded JSON.
            string request = System.Web.HttpUtility.UrlEncode("{\"WFSExtensionConfigurator_rbProperties\":\"checked\",\"WFSExtensionConfigurator_Property_Title\":\"World countries\"}");
            // extensionTypeName is the panel being opened and prevExt the one being closed;
            // finish=false keeps the wizard open.
            string answer = Callback(LoggedIn(), "Modules/Services/ServiceWizard.aspx", "btnLoadSaveConfigurator",
                "serviceName=World&serviceType=MapServer&extensionTypeName=WCSServer&enabled=true&prevExt=WFSServer&prevExtEnabled=true&request=" + request + "&finish=false");
            // The answer carries the WCS panel markup with its own input ids.
            Assert.Matches("(?s)\"ExtensionPropertyPage\".*WCSExtensionConfigurator_Property_Title", answer);
            // The client sends back the fields listed, the custom capabilities file's path among them.
            Assert.Matches("ExtensionConfigurator.IDsToMonitor = \\[\"WCSExtensionConfigurator_rbProperties\"[^\\]]*\"txtPathToCustomGetCapabilitiesFiles\"", answer);
            // The closed WFS panel's properties come back for the client to keep, Title taken from
            // its input.
            Assert.Matches("ExtensionConfigurator.SavePropertiesForExtension\\('WFSServer',\\{[^}]*\"Title\":\"World countries\"", answer);
            // With finish=false the answer has no finishing call.
            Assert.DoesNotContain("InitiateWizardFinish", answer);
        }

        // The resource path's browser (gdbBrowser) lists the site's input directory and picks a
        // document in it.
        [Fact]
        public void ServiceWizardBrowsesForTheResource()
        {
            ManagerHost manager = LoggedIn();
            string documents = Path.Combine(manager.SiteDir, "documents");
            // The list action renders the documents directory with a link per file.
            Assert.Contains(">World.mxd</a>", Callback(manager, "Modules/Services/ServiceWizard.aspx", "gb", "action=list&path=" + documents + "&type="));
            // The pick action echoes the control id, the full path and the type number 8.
            Assert.Contains(string.Format("FileBrowser.Picked('gb', '{0}', 8);", Path.Combine(documents, "World.mxd")),
                Callback(manager, "Modules/Services/ServiceWizard.aspx", "gb", "action=pick&path=" + Path.Combine(documents, "World.mxd") + "&type=8"));
        }

        // The map document's data frames; a file that isn't there answers none.
        [Theory]
        [InlineData("World.mxd", "ServiceWizard.AddMapLayerDataFrames('Layers,Inset');")]
        [InlineData("Missing.mxd", null)]
        public void ServiceWizardReadsTheMapDocumentsDataFrames(string file, string answer)
        {
            ManagerHost manager = LoggedIn();
            string callback = Callback(manager, "Modules/Services/ServiceWizard.aspx", "btnRetrieveMapDataFrames", "mappath=" + Path.Combine(manager.SiteDir, "documents", file));
            // Both cases re-enable the page's inputs.
            Assert.Contains("disabled=false;", callback);
            // For World.mxd the exact frame list has to appear; for the missing file, answer ??
            // "AddMapLayerDataFrames" checks that no frame call appears at all.
            Assert.Equal(answer != null, callback.Contains(answer ?? "AddMapLayerDataFrames"));
        }

        // Next1 checks the resource, name and folder; Finish publishes with the service JSON the
        // check gave.
        [Theory]
        [InlineData("World.mxd", "Countries", "Folder1", false, null)]
        [InlineData("", "Countries", "Folder1", false, "Enter the path of the resource to publish.")]
        [InlineData("World.mxd", "", "Folder1", false, "Enter a name for the service.")]
        [InlineData("World.mxd", "Countries", "Folder1", true, "A folder of that name already exists.")]
        public void PublishGISResourcePublishesAMapDocument(string file, string name, string folder, bool isNewFolder, string error)
        {
            ManagerHost manager = LoggedIn();
            const string page = "Modules/Services/PublishGISResource.aspx";
            Response wizard = manager.Send("GET", page);
            // An empty file gives an empty path, which triggers the resource error.
            string path = file.Length == 0 ? "" : Path.Combine(manager.SiteDir, "documents", file);
            // The same arguments go to the check and to Finish; isNewFolder=true with the existing
            // Folder1 triggers the folder error.
            string arguments = "name=" + name + "&path=" + System.Web.HttpUtility.UrlEncode(path) + "&folder=" + folder + "&isNewFolder=" + isNewFolder + "&isRDS=false&isToolbox=false";
            // The first check goes out with an empty serviceJSON.
            string check = Regex.Unescape(manager.Callback(page, wizard, "PublishWizard$btnValidateGISResource", arguments + "&serviceJSON=").Body);
            if (error != null)
            {
                Assert.Contains("PublishWizard.DisplayResourceError('" + error + "');", check);
                // Error cases stop after the check; nothing is published.
                return;
            }
            // Captures the JSON between "'MapServer'," and the last quoted argument, for Finish to
            // send back.
            string json = Regex.Match(check, "PublishWizard.OnValidationSuccess\\('MapServer',(.*), '[^']*'\\);").Groups[1].Value;
            Assert.Contains("\"DataFrame\":\"Layers\"", json);
            // Finish sends the checked JSON with the same name, path and folder.
            string answer = Regex.Unescape(manager.Callback(page, wizard, "PublishWizard$btnFinishWizard", arguments + "&serviceType=MapServer&serviceJSON=" + System.Web.HttpUtility.UrlEncode(json)).Body);
            Assert.Contains("PublishWizard.OnSuccessfulPublish(", answer);
            // The new service lands in Folder1 and is started.
            Assert.Equal("Started", (string)Service(manager, "Countries", "MapServer", "Folder1").Attribute("status"));
        }

        // Back from step 2, Next1 sends the service JSON with the capabilities chosen there: the check
        // hands it back as it is.
        [Fact]
        public void PublishGISResourceKeepsTheChosenCapabilities()
        {
            const string json = "{\"Extensions\":[{\"TypeName\":\"KmlServer\",\"Enabled\":false}]}";
            ManagerHost manager = LoggedIn();
            string check = Callback(manager, "Modules/Services/PublishGISResource.aspx", "PublishWizard$btnValidateGISResource",
                "name=Countries&path=" + System.Web.HttpUtility.UrlEncode(Path.Combine(manager.SiteDir, "documents", "World.mxd"))
                + "&folder=Folder1&isNewFolder=false&isRDS=false&isToolbox=false&serviceJSON=" + System.Web.HttpUtility.UrlEncode(json));
            // The check hands the sent JSON back verbatim, followed by a comma.
            Assert.Contains("PublishWizard.OnValidationSuccess('MapServer'," + json + ",", check);
        }

        // The Caching tab asks for the edited service's tiling scheme: Folder1/Map1's cache, Map1 none.
        [Theory]
        [InlineData("Folder1/Map1", "\"TileOriginX\":-20037508.342787,\"TileOriginY\":20037508.342787", "ServiceCachedCheck(true,false);")]
        [InlineData("Map1", "\"ScaleLevels\":[]", "ServiceCachedCheck(false,false);")]
        public void CachingTabShowsTheServicesTilingScheme(string service, string scheme, string check)
        {
            // servicename carries the folder path for Folder1's Map1.
            string answer = Callback(LoggedIn(), "Modules/Services/ServiceWizard.aspx", "btnGetTilingSchemeInfo", "servicename=" + service);
            Assert.Contains(scheme, answer);
            Assert.Contains(check, answer);
        }

        // "Suggest" asks for Map1's levels: the predefined scales from the one above its extent's in one
        // tile (about 1:73 million) down.
        [Fact]
        public void CachingTabSuggestsMap1sLevels()
        {
            string answer = Callback(LoggedIn(), "Modules/Services/ServiceWizard.aspx", "btnGetSuggestedScaleLevels", "servicename=Map1&numlevels=3");
            // numlevels=3 yields three scales, each half of the one before.
            Assert.Contains("OnSuggestedScaleLevelsLoad([125000000,64000000,32000000]);", answer);
        }

        // "Save and Restart" of Folder1/Map1 with a third level in its scheme: the cache settings go to
        // the service's properties and its cache configuration, which the restarted service serves (the
        // cache description that the REST app reads).
        [Fact]
        public void CachingTabSavesFolder1Map1sScheme()
        {
            ManagerHost manager = LoggedIn();
            // Service carries the folder path, while Folder names the folder itself.
            const string page = "Modules/Services/ServiceWizard.aspx?Service=Folder1/Map1&Type=MapServer&Folder=Folder1";
            Response wizard = manager.Send("GET", page);
            // Takes the scheme JSON between "TilingScheme = " and ";ServiceCachedCheck", then adds
            // a third scale after the second by matching its closing bracket.
            string scheme = Regex.Match(Regex.Unescape(manager.Callback(page, wizard, "btnGetTilingSchemeInfo", "servicename=Folder1/Map1").Body), "TilingScheme = (.*);ServiceCachedCheck").Groups[1].Value
                .Replace("295828763.795777]", "295828763.795777,147914381.897889]");
            string cache = Path.Combine(manager.SiteDir, "cache");
            // Sets the scheme and the cache directory, and puts IsCached first in Properties; the
            // Replace only matches while CacheDir is the first property.
            string info = Regex.Match(wizard.Body, "ServiceWizard.ServiceInfo = (.*);").Groups[1].Value
                .Replace("\"TilingScheme\":null", "\"TilingScheme\":" + scheme).Replace("\"SOMCacheDir\":\"\"", "\"SOMCacheDir\":\"" + cache + "\"")
                .Replace("\"Properties\":{\"CacheDir\"", "\"Properties\":{\"IsCached\":\"true\",\"CacheDir\"");
            // currentFolder=Folder1, since the edited service lives there.
            string answer = Regex.Unescape(manager.Callback(page, wizard, "btnFinishWizard",
                "service=" + System.Web.HttpUtility.UrlEncode(info) + "&serviceType=MapServer&isEdit=true&start=true&currentFolder=Folder1").Body);
            Assert.Contains("ServiceWizard.OnSuccessfulPublish();", answer);
            // Folder1's Map1, not the root Map1.
            XElement map1 = Service(manager, "Map1", "MapServer", "Folder1");
            Assert.Equal(new[] { "true", "Started" }, new[] { (string)map1.Element("Properties").Element("IsCached"), (string)map1.Attribute("status") });
            // The restarted service's cache description, under services/Folder1/Map1.MapServer.
            XElement served = XElement.Load(Path.Combine(manager.SiteDir, "services", "Folder1", "Map1.MapServer", "CacheDescriptionInfo.xml"));
            // Scales in level order; the added 147914381.897889 is half of 295828763.795777.
            Assert.Equal(new[] { "591657527.591555", "295828763.795777", "147914381.897889" }, served.Descendants("Scale").Select(e => e.Value));
        }

        // A well-known scheme checks the map's projection: Folder1/Map1 is in Web Mercator, Map1 in
        // geographic coordinates gets the message.
        [Theory]
        [InlineData("Folder1/Map1", "WellKnownTilingScheme_OnValidate(true,\"AGOL_VE_GM\",")]
        [InlineData("Map1", "WellKnownTilingScheme_OnValidate(false,\"AGOL_VE_GM\",'The tiling scheme does not match the projection of the map.');")]
        public void CachingTabChecksTheWellKnownSchemesProjection(string service, string answer)
        {
            // Validates the named well-known scheme type against each map's projection.
            string callback = Callback(LoggedIn(), "Modules/Services/ServiceWizard.aspx", "ServiceCachingUC$btnCheckProjectionForWellKnownTilingScheme", "serviceName=" + service + "&schemeType=AGOL_VE_GM");
            Assert.Contains(answer, callback);
        }

        // "Load tiling scheme" from a file picked in the share browser.
        [Fact]
        public void CachingTabLoadsASchemeFromAnXmlFile()
        {
            ManagerHost manager = LoggedIn();
            string file = Path.Combine(manager.SiteDir, "documents", "Scheme.xml");
            // Creates the documents directory if the site lacks it.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // A minimal cache file: origin (-180, 90), 512-pixel tiles at 96 DPI, two levels at
            // 8000 and 4000, JPEG at quality 75.
            File.WriteAllText(file, "<CacheInfo><TileCacheInfo><TileOrigin><X>-180</X><Y>90</Y></TileOrigin><TileCols>512</TileCols><TileRows>512</TileRows><DPI>96</DPI>"
                + "<LODInfos><LODInfo><LevelID>0</LevelID><Scale>8000</Scale></LODInfo><LODInfo><LevelID>1</LevelID><Scale>4000</Scale></LODInfo></LODInfos></TileCacheInfo>"
                + "<TileImageInfo><CacheTileFormat>JPEG</CacheTileFormat><CompressionQuality>75</CompressionQuality></TileImageInfo></CacheInfo>");
            // type=22 marks the pick as a tiling scheme file.
            string answer = Callback(manager, "Modules/Services/ServiceWizard.aspx", "ServiceCachingUC$shareBrowser", "action=pick&type=22&path=" + file);
            // Scales come back in level order, with the image format and quality taken from
            // TileImageInfo.
            Assert.Contains("TilingSchemeFromXmlFileOnLoad({\"ScaleLevels\":[8000,4000],\"TileImageInfo\":{\"ImageFormat\":\"JPEG\",\"CompressionQuality\":75", answer);
            Assert.Contains("\"TileOriginX\":-180,\"TileOriginY\":90,\"TileCols\":512", answer);
        }

        /// <summary>
        /// Loads site.xml, applies change to the first root service with the given name (any type),
        /// and saves it. First throws if no such service exists; name defaults to Map1.
        /// </summary>
        private static void ChangeRootService(ManagerHost manager, System.Action<XElement> change, string name = "Map1")
        {
            string file = Path.Combine(manager.SiteDir, "site.xml");
            XElement site = XElement.Load(file);
            change(site.Elements("Service").First(s => (string)s.Attribute("name") == name && (string)s.Attribute("folder") == ""));
            site.Save(file);
        }

        [Fact]
        public void OgcServicesListsMap1WithWms()
        {
            ManagerHost manager = LoggedIn();
            // Adds an enabled WMS extension to Map1 before the page GET, so the page lists it.
            ChangeRootService(manager, map1 => map1.Add(new XElement("Extension", new XAttribute("type", "WMSServer"), new XAttribute("enabled", "true"))));
            string page = manager.Send("GET", "Modules/Services/ServiceInterfaces/OGCServices.aspx").Body;
            Assert.Contains("OGCServicesUIManager.Services = [{\"ServiceName\":\"Map1\",\"ServiceType\":\"mapserver\",\"OGCType\":\"WMSServer\"}];", page);
            // Only the start of the services root is checked, since the host part varies.
            Assert.Contains("OGCServicesUIManager.ServicesRoot = 'http://", page);
        }

        // The KML page's service choice: the map server object's layers and the centre of its full
        // extent in degrees (Network's is in Web Mercator metres); a stopped service fails as the server does.
        [Theory]
        [InlineData("Map1", "Started", "(?s)Places.*Cities.*Countries.*Longitude='12.75';KmlWizard.KmlLinkInfo.Latitude='38.5';KmlWizard.KmlLinkInfo.Range='4953717.75';")]
        [InlineData("Network", "Started", "Longitude='-89.64\\d*';KmlWizard.KmlLinkInfo.Latitude='39.81\\d*';KmlWizard.KmlLinkInfo.Range='2000';")]
        [InlineData("Map1", "Stopped", "The service Map1 \\(MapServer\\) is not started.")]
        public void CreateKmlShowsTheMapServicesLayersAndCentre(string service, string status, string answerPattern)
        {
            ManagerHost manager = LoggedIn();
            // Replaces any KmlServer extension with a single enabled one before the page loads.
            ChangeRootService(manager, chosen =>
            {
                chosen.Elements("Extension").Where(e => (string)e.Attribute("type") == "KmlServer").Remove();
                chosen.Add(new XElement("Extension", new XAttribute("type", "KmlServer"), new XAttribute("enabled", "true")));
            }, service);
            const string page = "Modules/Services/ServiceInterfaces/CreateKML.aspx";
            Response kml = manager.Send("GET", page);
            // Collects the option values inside the services drop-down and takes the chosen
            // service's position; IndexOf gives -1 if it is not listed.
            int index = Regex.Matches(Regex.Match(kml.Body, "<select[^>]*ServicesAndLayers_ddlServices.*?</select>", RegexOptions.Singleline).Value, "<option[^>]*value=\"([^\"]*)\"")
                .Cast<Match>().Select(m => m.Groups[1].Value).ToList().IndexOf(service);
            // The status is set after the page loads, so the drop-down reflects the seed while the
            // callback sees the new status.
            ChangeRootService(manager, chosen => chosen.SetAttributeValue("status", status), service);
            // servicename carries the option's position, not the service name.
            string answer = Regex.Unescape(manager.Callback(page, kml, "ServicesAndLayers$btnShowLayersForService", "servicename=" + index).Body);
            Assert.Matches(answerPattern, answer);
            // Coordinates appear only for a started service.
            Assert.Equal(status == "Started", answer.Contains("KmlLinkInfo.Longitude"));
        }

        // Finish without a name (the written link's answer is a redirect to the links page, which
        // ends the request's thread; the browser check covers it).
        [Fact]
        public void CreateKmlRefusesALinkWithoutAName()
        {
            ManagerHost manager = LoggedIn();
            const string page = "Modules/Services/ServiceInterfaces/CreateKML.aspx";
            Response kml = manager.Send("GET", page);
            // An empty Name with drawing option 0 and the first service in the list.
            string answer = Regex.Unescape(manager.Callback(page, kml, "btnFinishWizard",
                "kmllink=" + System.Web.HttpUtility.UrlEncode("{\"Name\":\"\",\"Description\":\"The world\"}") + "&drawoption=0&servicename=0").Body);
            Assert.Contains("KmlWizard.OnFail('Enter a name for the KML network link, without a folder.');", answer);
            // The refused link writes no .kmz file into the kml folder.
            Assert.False(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(manager.WebRoot), "kml"), "*.kmz").Any());
        }

        /// <summary>
        /// Joins the view state and event validation inputs into URL-encoded form pairs: each value
        /// is HTML-decoded from the attribute, then URL-encoded. The pattern expects the attributes
        /// in the order type, name, id, value.
        /// </summary>
        private static string Hidden(Response page)
        {
            return string.Join("&", Regex.Matches(page.Body, "<input type=\"hidden\" name=\"(__VIEWSTATE[A-Z]*|__EVENTVALIDATION)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => m.Groups[1].Value + "=" + System.Web.HttpUtility.UrlEncode(System.Web.HttpUtility.HtmlDecode(m.Groups[2].Value))));
        }
    }
}
