/*
 * Logs in as gisadmin to its own Manager copy and checks that the Users and Roles pages render
 * with an empty error label. Each page lists a known account or role and offers the other kind as
 * options: roles on the Users page, accounts on the Roles page.
 */
using ESRI.ArcGIS.REST.Tests;
using Xunit;

namespace ESRI.ArcGIS.Manager.Tests
{
    /// <summary>
    /// The Users and Roles pages over the store that the security web.config names.
    /// </summary>
    public class SecurityPagesTests
    {
        [Fact]
        public void UsersPageListsTheSiteAccountsWithTheirRoles()
        {
            ManagerHost manager = ManagerHost.Create();
            manager.LogIn("localhost", "gisadmin", "gisadmin");
            Response page = manager.Send("GET", "Modules/Security/Users.aspx");
            Assert.Equal(200, page.Status);
            Assert.Contains("<span id=\"usersListView_lblErrMsg\"></span>", page.Body);
            Assert.Contains("viewer", page.Body);
            Assert.Contains("<option value=\"users\">", page.Body);
        }

        [Fact]
        public void RolesPageListsTheSiteRolesWithTheirMembers()
        {
            ManagerHost manager = ManagerHost.Create();
            manager.LogIn("localhost", "gisadmin", "gisadmin");
            Response page = manager.Send("GET", "Modules/Security/Roles.aspx");
            Assert.Equal(200, page.Status);
            Assert.Contains("<span id=\"rolesListView_lblErrMsg\"></span>", page.Body);
            Assert.Contains("agsadmin", page.Body);
            Assert.Contains("<option value=\"gisadmin\">", page.Body);
        }
    }
}
