// Stand-in for the machine's account groups as an ASP.NET role provider: the roles of a user are
// the groups of its account in the GIS server stand-in's site (GISServerSite). A web app that
// checks roles (Roles.GetRolesForUser) names it in web.config:
//   <roleManager enabled="true" defaultProvider="site"><providers>
//     <add name="site" type="GISServerSite.SiteRoleProvider, GISServerSite" /></providers></roleManager>
// Like a provider over operating-system groups it only reads; changes go through the site store.
using System;
using System.Configuration.Provider;
using System.Linq;
using System.Web.Security;

namespace GISServerSite
{
    public partial class SiteRoleProvider : RoleProvider
    {
        public override string ApplicationName { get; set; }

        /// <summary>
        /// The groups of an account, named with or without its domain ("HOST\\user").
        /// </summary>
        public override string[] GetRolesForUser(string username)
        {
            return Site.Load().GroupsOf(username);
        }

        public override bool IsUserInRole(string username, string roleName)
        {
            return Site.Load().IsInGroup(username, roleName);
        }

        public override bool RoleExists(string roleName)
        {
            return GetAllRoles().Contains(roleName, StringComparer.OrdinalIgnoreCase);
        }

        public override string[] GetAllRoles()
        {
            Site site = Site.Load();
            return site.AccountNames.SelectMany(site.GroupsOf).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public override string[] GetUsersInRole(string roleName)
        {
            Site site = Site.Load();
            return site.AccountNames.Where(a => site.IsInGroup(a, roleName)).ToArray();
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            return GetUsersInRole(roleName).Where(u => string.Equals(u, usernameToMatch, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        public override void CreateRole(string roleName)
        {
            throw new ProviderException("The site's groups are read-only here.");
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            throw new ProviderException("The site's groups are read-only here.");
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            throw new ProviderException("The site's groups are read-only here.");
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            throw new ProviderException("The site's groups are read-only here.");
        }
    }
}
