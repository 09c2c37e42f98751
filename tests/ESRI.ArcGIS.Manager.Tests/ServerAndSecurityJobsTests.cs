/*
 * Drives the GIS server and security pages the way their page scripts do, then checks both the
 * answer text and what was written to disk. Each test starts its own copy through LoggedIn or
 * ManagerHost.Create, so no state carries from one test to the next. After each call the helpers
 * reread site.xml or an app's web.config from disk instead of keeping an earlier copy. Callback
 * and PostBack both GET the page first for its hidden fields, then send the job. Each Theory case
 * pairs one input with the success or failure call the page script should receive.
 */
using System.Collections.Generic;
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
    /// The GIS server and security pages' jobs as their page scripts send them: the callbacks and
    /// postbacks, their answers, and the site store or web.config they change.
    /// </summary>
    public class ServerAndSecurityJobsTests
    {
        /// <summary>
        /// A fresh copy of instance and site for every caller, already holding the session cookie
        /// from a good log-in, so later sends run as gisadmin.
        /// </summary>
        private static ManagerHost LoggedIn()
        {
            ManagerHost manager = ManagerHost.Create();
            manager.LogIn("localhost", "gisadmin", "gisadmin");
            return manager;
        }

        /// <summary>
        /// Loaded again on each call, so an assertion sees the site store as the app last saved it.
        /// </summary>
        private static XElement Site(ManagerHost manager)
        {
            return XElement.Load(Path.Combine(manager.SiteDir, "site.xml"));
        }

        /// <summary>
        /// WebRoot is the copied instance/Manager folder, so its parent is the instance folder that
        /// also holds the other apps, such as Security, tokens and rest.
        /// </summary>
        private static string InstanceFile(ManagerHost manager, string path)
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(manager.WebRoot), path));
        }

        /// <summary>
        /// Takes the first add element with that key anywhere in the app's web.config and gives its
        /// value, or null when no such key is present.
        /// </summary>
        private static string AppSetting(ManagerHost manager, string app, string key)
        {
            return XElement.Parse(InstanceFile(manager, app + "/web.config")).Descendants("add")
                .Where(a => (string)a.Attribute("key") == key).Select(a => (string)a.Attribute("value")).FirstOrDefault();
        }

        /// <summary>
        /// Posts a page's form back as the browser does when its button is clicked: the page's
        /// hidden fields and the given fields.
        /// </summary>
        private static Response PostBack(ManagerHost manager, string page, string button, string buttonText, IDictionary<string, string> fields)
        {
            // The GET supplies the current hidden fields. The regex takes only hidden inputs whose
            // name is two underscores and capitals, written with name, id and value in that order.
            // Each value is HTML-decoded, then URL-encoded for the form body.
            Response form = manager.Send("GET", page);
            List<string> values = Regex.Matches(form.Body, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().Select(m => m.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value))).ToList();
            values.AddRange(fields.Select(f => f.Key + "=" + HttpUtility.UrlEncode(f.Value)));
            // The button's name and text go last, as the clicked submit control. The page reads
            // the button text, OK or Update User, from this pair.
            values.Add(button + "=" + HttpUtility.UrlEncode(buttonText));
            return manager.Send("POST", page, string.Join("&", values));
        }

        /// <summary>
        /// The text of a callback's answer, its results' JSON unescaped.
        /// </summary>
        private static string Callback(ManagerHost manager, string page, string control, string argument)
        {
            // Unescape turns the JSON escapes in the answer into plain characters, so assertions
            // can match quotes and script calls as written.
            return Regex.Unescape(manager.Callback(page, manager.Send("GET", page), control, argument).Body);
        }

        /// <summary>
        /// A role counts as present if a Role element names it or if any account's comma-separated
        /// groups list contains it. So members alone keep a role visible here.
        /// </summary>
        private static bool RoleExists(ManagerHost manager, string role)
        {
            XElement site = Site(manager);
            return site.Elements("Role").Any(r => (string)r.Attribute("name") == role)
                || site.Elements("Account").Any(a => ((string)a.Attribute("groups") ?? "").Split(',').Contains(role));
        }

        /// <summary>
        /// Three cases: output2 is new and is stored; an empty path is refused as required; output
        /// already exists and is refused.
        /// </summary>
        [Theory]
        [InlineData("output2", "OnServerDirectoryOperationSuccess()")]
        [InlineData("", "OnServerDirectoryOperationFailure('The directory path is required.')")]
        [InlineData("output", "is already a server directory")]
        public void DirectoriesPageAddsAnOutputDirectory(string path, string answer)
        {
            ManagerHost manager = LoggedIn();
            // CleaningMode 1 is expected back as esriSDCSliding and MaxFileAge 20 as "20" in the
            // stored entry.
            string dir = "{\"Path\":\"" + path + "\",\"Type\":0,\"Url\":\"/ArcGIS/output2\",\"Description\":\"second\",\"CleaningMode\":1,\"MaxFileAge\":20}";
            string callback = Callback(manager, "Modules/GISServer/Directories.aspx", "btnEditDirectoryDetails",
                "dirtype=0&pageNum=0&isEdit=false&dir=" + HttpUtility.UrlEncode(dir));
            Assert.Contains(answer, callback);
            // Only the output2 case may leave a matching entry. The refused cases must write no
            // directory with that path and those details.
            Assert.Equal(path == "output2", Site(manager).Elements("ServerDirectory").Any(d => (string)d.Attribute("path") == "output2"
                && (string)d.Attribute("description") == "second" && (string)d.Attribute("cleaningMode") == "esriSDCSliding" && (string)d.Attribute("maxFileAge") == "20"));
        }

        // The page sends the path as it lists it, resolved: the edit keeps the site's relative path.
        [Fact]
        public void DirectoriesPageEditsAnOutputDirectoryKeepingItsPath()
        {
            ManagerHost manager = LoggedIn();
            // The path is sent absolute under SiteDir, as the page lists it.
            // JavaScriptStringEncode doubles any backslashes so the JSON stays valid.
            string dir = "{\"Path\":\"" + HttpUtility.JavaScriptStringEncode(Path.Combine(manager.SiteDir, "output")) + "\",\"Type\":0,\"Url\":\"/ArcGIS/output\",\"Description\":\"edited\",\"CleaningMode\":1,\"MaxFileAge\":20}";
            Assert.Contains("OnServerDirectoryOperationSuccess()", Callback(manager, "Modules/GISServer/Directories.aspx", "btnEditDirectoryDetails",
                "dirtype=0&pageNum=0&isEdit=true&dir=" + HttpUtility.UrlEncode(dir)));
            // The stored path stays the relative output, while the description takes the edited
            // value.
            Assert.Contains(Site(manager).Elements("ServerDirectory"), d => (string)d.Attribute("path") == "output" && (string)d.Attribute("description") == "edited");
        }

        /// <summary>
        /// Cases: host2 with capacity 4 is added. A capacity of abc, an empty name and the name
        /// localhost are each refused with their message.
        /// </summary>
        [Theory]
        [InlineData("host2", "4", null)]
        [InlineData("host3", "abc", "The capacity must be a whole number greater than zero.")]
        [InlineData("", "0", "Enter a host machine name.")]
        [InlineData("localhost", "0", "The name localhost cannot be added as a host machine.")]
        public void HostMachinesDialogAddsAMachine(string name, string capacity, string error)
        {
            ManagerHost manager = LoggedIn();
            string callback = Callback(manager, "Modules/GISServer/ViewHostMachines.aspx", "btnUpdateHostDetails",
                "name=" + name + "&capacity=" + capacity + "&description=second+host&pageNum=0&isAdd=true");
            // The name check leaves out localhost, so an existing localhost machine in the site is
            // never taken for an added one.
            XElement added = Site(manager).Elements("Machine").FirstOrDefault(m => (string)m.Attribute("name") == name && name != "localhost");
            if (error == null)
            {
                Assert.Contains("OnHostMachineOperationSuccess()", callback);
                Assert.Equal("4", (string)added.Attribute("capacity"));
            }
            else
            {
                Assert.Contains("OnHostMachineOperationFailure('" + error, callback);
                Assert.Null(added);
            }
        }

        [Fact]
        public void HostMachinesPageRegistersAnImageServer()
        {
            ManagerHost manager = LoggedIn();
            // Registering stores the host under the site's Properties. The reloaded page then
            // gives the port as a JSON number, 3982, not a string.
            string callback = Callback(manager, "Modules/GISServer/ViewHostMachines.aspx", "btnImageServerOperation", "operation=Register&host=imghost&port=3982");
            Assert.Contains("OnImageServerRegistrationSuccess()", callback);
            Assert.Equal("imghost", (string)Site(manager).Element("Properties").Element("ImageServerHost"));
            Assert.Contains("HostMachinesUIManager.ImageServer = {\"Host\":\"imghost\",\"Port\":3982}", manager.Send("GET", "Modules/GISServer/ViewHostMachines.aspx").Body);
        }

        /// <summary>
        /// Cases: an empty log path fails with the general save error; zero log files is refused;
        /// logs2 with 7 files is saved.
        /// </summary>
        [Theory]
        [InlineData("", "5", "OnLogSettingsSaveError('The log settings could not be saved.')")]
        [InlineData("logs2", "0", "OnLogSettingsSaveError('The maximum number of log files must be a whole number greater than zero.')")]
        [InlineData("logs2", "7", "OnLogSettingsSaveSuccess()")]
        public void LogsPageSavesTheLogSettings(string path, string maxFiles, string answer)
        {
            ManagerHost manager = LoggedIn();
            string callback = Callback(manager, "Modules/GISServer/ViewLogFiles.aspx", "btnSaveLogSettings",
                "logpath=" + path + "&logsize=12&loglevel=3&logMaxFiles=" + maxFiles);
            Assert.Contains(answer, callback);
            // Both refused cases must leave LogMaxFiles at its stored 10, so nothing of a failed
            // save is written.
            Assert.Equal(maxFiles == "7" ? "7" : "10", (string)Site(manager).Element("Properties").Element("LogMaxFiles"));
        }

        [Fact]
        public void LogsPageListsTheRecordsOfTheSiteMachineSortedWithLevelNames()
        {
            ManagerHost manager = LoggedIn();
            // Added in the order zeta then alpha, so the result below can only put alpha first by
            // sorting, not by insertion order.
            foreach (string host in new[] { "zeta", "alpha" })
                Callback(manager, "Modules/GISServer/ViewHostMachines.aspx", "btnUpdateHostDetails", "name=" + host + "&capacity=0&description=&pageNum=0&isAdd=true");
            string callback = Callback(manager, "Modules/GISServer/ViewLogFiles.aspx", "btnRefreshLog",
                "pageNum=0&logMask=11111100000&sort=target&sortorder=ASC&level=2&host=localhost&config=&option=L25");
            // HtmlDecode lets the checks match text the page encoded. IndexOf greater than zero
            // proves alpha is present before comparing its place with zeta.
            string body = HttpUtility.HtmlDecode(callback);
            Assert.Contains("Normal", body);
            Assert.True(body.IndexOf(">alpha<") > 0 && body.IndexOf(">alpha<") < body.IndexOf(">zeta<"), body);
            Assert.Contains("LogRecordsUIManager.SortBy('target')", body);
        }

        [Fact]
        public void UsersPageSearchesPagesAndDeletesUsers()
        {
            ManagerHost manager = LoggedIn();
            // The search for vi finds viewer but not gisadmin. The page switch with searchString *
            // then lists every account again.
            string search = Callback(manager, "Modules/Security/Users.aspx", "usersListView$cbtnSearch", "arg1=vi&arg2=false");
            Assert.Contains("viewer", search);
            Assert.DoesNotContain("gisadmin", search);
            string page = Callback(manager, "Modules/Security/Users.aspx", "usersListView$btnSwitchPageNumber", "pagenumber=0&searchString=*&arg2=false");
            Assert.Contains("gisadmin", page);
            string delete = Callback(manager, "Modules/Security/Users.aspx", "usersListView$cbtnDelete", "arg1=viewer");
            // A successful delete clears the error label with an empty message, and the account is
            // gone from the site store.
            Assert.Contains("setResultMessage('usersListView_lblErrMsg', '')", delete);
            Assert.DoesNotContain(Site(manager).Elements("Account"), a => (string)a.Attribute("name") == "viewer");
        }

        /// <summary>
        /// Cases: matching passwords create the user; different passwords and an empty name are
        /// refused with the shown messages.
        /// </summary>
        [Theory]
        [InlineData("alice", "pw", "pw", null)]
        [InlineData("alice", "pw", "other", "The passwords do not match.")]
        [InlineData("", "pw", "pw", "The user could not be created. InvalidUserName")]
        public void UserPageAddsAUserWithTheAssignedRoles(string name, string password, string verify, string error)
        {
            ManagerHost manager = LoggedIn();
            // listBox1Values holds agsadmin and listBox2Values holds users. The checks below show
            // that only the second list becomes the account's groups.
            Response post = PostBack(manager, "Modules/Security/User.aspx", "btnOK", "OK", new Dictionary<string, string>
            {
                { "txtUserName", name }, { "txtEmail", "" }, { "txtPassword", password }, { "txtVerifyPassword", verify },
                { "listBox1Values", "agsadmin" }, { "listBox2Values", "users" }
            });
            XElement alice = Site(manager).Elements("Account").FirstOrDefault(a => (string)a.Attribute("name") == "alice");
            if (error == null)
            {
                // Success redirects with 302, and the new account's groups are exactly users. A
                // refusal re-renders the page with the message and stores no account.
                Assert.Equal(302, post.Status);
                Assert.Equal("users", (string)alice.Attribute("groups"));
            }
            else
            {
                Assert.Contains(error, post.Body);
                Assert.Null(alice);
            }
        }

        [Fact]
        public void UserPageEditsRolesFromTheHiddenLists()
        {
            ManagerHost manager = LoggedIn();
            // The User query picks the viewer account to edit. Its groups become what
            // listBox2Values carries, agsadmin, replacing users.
            Response post = PostBack(manager, "Modules/Security/User.aspx?User=viewer", "btnOK", "Update User", new Dictionary<string, string>
            {
                { "txtEmail", "viewer@example.com" }, { "listBox1Values", "users" }, { "listBox2Values", "agsadmin" }
            });
            Assert.Equal(302, post.Status);
            XElement viewer = Site(manager).Elements("Account").Single(a => (string)a.Attribute("name") == "viewer");
            Assert.Equal("agsadmin", (string)viewer.Attribute("groups"));
            Assert.Equal("viewer@example.com", (string)viewer.Attribute("email"));
        }

        [Theory]
        [InlineData("editors", "setResultMessage('rolesListView_lblErrMsg', '')")]
        [InlineData("users", "The role has members: users")]
        public void RolesPageDeletesARole(string role, string answer)
        {
            ManagerHost manager = LoggedIn();
            // Role.aspx first creates editors with no members, so deleting it is allowed, while
            // users, which has members, is refused.
            PostBack(manager, "Modules/Security/Role.aspx", "btnOK", "OK", new Dictionary<string, string> { { "txtRoleName", "editors" }, { "listBox2Values", "" } });
            string delete = Callback(manager, "Modules/Security/Roles.aspx", "rolesListView$cbtnDelete", "arg1=" + role);
            Assert.Contains(answer, delete);
            // editors must be gone everywhere, including every account's groups, and users must
            // still exist.
            Assert.Equal(role == "users", RoleExists(manager, role));
        }

        [Fact]
        public void RolePageKeepsTheMembershipOfItsHiddenLists()
        {
            ManagerHost manager = LoggedIn();
            // The new role editors gets viewer and gisadmin. Editing users with the same member
            // list then must keep each account's other roles.
            Response add = PostBack(manager, "Modules/Security/Role.aspx", "btnOK", "OK", new Dictionary<string, string>
            {
                { "txtRoleName", "editors" }, { "listBox1Values", "" }, { "listBox2Values", "viewer,gisadmin" }
            });
            Assert.Equal(302, add.Status);
            Response edit = PostBack(manager, "Modules/Security/Role.aspx?Role=users", "btnOK", "Update Role", new Dictionary<string, string>
            {
                { "txtRoleName", "users" }, { "listBox1Values", "" }, { "listBox2Values", "viewer,gisadmin" }
            });
            Assert.Equal(302, edit.Status);
            Dictionary<string, string> groups = Site(manager).Elements("Account").ToDictionary(a => (string)a.Attribute("name"), a => (string)a.Attribute("groups"));
            // Sorted before comparing, so only the set of groups is checked, not the order they
            // are stored in. gisadmin keeps agsadmin alongside editors and users.
            Assert.Equal(new[] { "editors", "users" }, groups["viewer"].Split(',').OrderBy(g => g));
            Assert.Equal(new[] { "agsadmin", "editors", "users" }, groups["gisadmin"].Split(',').OrderBy(g => g));
        }

        [Fact]
        public void SecurityWizardFinishWritesTheSmtpSender()
        {
            ManagerHost manager = LoggedIn();
            Response page = manager.Send("GET", "Modules/Security/Settings.aspx");
            // The non-greedy match takes the SecurityInfo object up to the following
            // SecurityWizard call. Only the empty FromAddress is replaced, and the rest of the
            // info is sent back as the page gave it.
            string info = Regex.Match(page.Body, "SecurityWizard.SecurityInfo = (\\{.*?\\});SecurityWizard").Groups[1].Value
                .Replace("\"FromAddress\":\"\"", "\"FromAddress\":\"gis@example.com\"");
            Response finish = manager.Callback("Modules/Security/Settings.aspx", page, "SecuritySettings1$btnFinishWizard", "securityinfo=" + HttpUtility.UrlEncode(info));
            Assert.Contains("SecurityWizard.OnSuccessfulSave('site Users and Roles', false, false)", Regex.Unescape(finish.Body));
            Assert.Contains("<smtp from=\"gis@example.com\">", InstanceFile(manager, "Security/web.config"));
        }

        [Fact]
        public void EnableSecurityDialogSwitchesSecurityOn()
        {
            ManagerHost manager = LoggedIn();
            // Security starts disabled in the copied site. The dialog's OK callback, with an empty
            // argument, turns it on in site.xml, and the reloaded page says so.
            Assert.Contains("Security is disabled.", manager.Send("GET", "Modules/Security/Settings.aspx").Body);
            string ok = Callback(manager, "Modules/Security/Settings.aspx", "SecuritySettings2$EnableSecurity1$btnOk", "");
            Assert.Contains("hideEnableSecurityModalDialog('Security is enabled.')", ok);
            Assert.Equal("true", (string)Site(manager).Attribute("securityEnabled"));
            Assert.Contains("Security is enabled.", manager.Send("GET", "Modules/Security/Settings.aspx").Body);
        }

        [Fact]
        public void TokenSettingsDialogSavesToTheTokensAndRestApps()
        {
            // RequireToken is set to true in the tokens app's web.config before the app starts.
            // The checked box below then shows that the settings page reads that app.
            ManagerHost manager = ManagerHost.Create(root =>
            {
                string tokens = Path.Combine(Path.GetDirectoryName(root), "tokens", "web.config");
                File.WriteAllText(tokens, File.ReadAllText(tokens).Replace("\"RequireToken\" value=\"false\"", "\"RequireToken\" value=\"true\""));
            });
            manager.LogIn("localhost", "gisadmin", "gisadmin");
            Assert.Contains("checked=\"checked\"", Regex.Match(manager.Send("GET", "Modules/Security/Settings.aspx").Body, "<input id=\"SecuritySettings2_TokenSettings1_chkUseToken\"[^>]*>").Value);
            string save = Callback(manager, "Modules/Security/Settings.aspx", "SecuritySettings2$TokenSettings1$btnSaveTokenSettings", "shorttokentime=30&longtokentime=5&tokenkey=my-new-key");
            Assert.Contains("hideTokenSettingsModalDialog('')", save);
            foreach (string app in new[] { "tokens", "rest" })
            {
                // Both apps get the same values. The short time of 30 is stored as sent, while the
                // long time of 5 comes back as 7200, which is 5 × 24 × 60.
                Assert.Equal("30", AppSetting(manager, app, "ShortTokenTime"));
                Assert.Equal("7200", AppSetting(manager, app, "LongTokenTime"));
                Assert.Equal("my-new-key", AppSetting(manager, app, "TokenKey"));
            }
        }

        [Fact]
        public void FailedCallbackSendsItsMessageAlone()
        {
            ManagerHost manager = LoggedIn();
            string save = Callback(manager, "Modules/Security/Settings.aspx", "SecuritySettings2$TokenSettings1$btnSaveTokenSettings", "shorttokentime=30&longtokentime=x&tokenkey=k");
            // The long token time x fails to parse. In an ASP.NET callback answer a leading e
            // marks an error, and the whole body is that mark followed by the exception's message.
            Assert.Equal("eInput string was not in a correct format.", save);
        }
    }
}
