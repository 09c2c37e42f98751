// Stand-in for the machine's account groups as an ASP.NET role provider: the roles of a user are
// the groups of its account in the GIS server stand-in's site (GISServerSite), and a role may also
// be made before any account is in it. A web app that checks roles (Roles.GetRolesForUser) names
// it in web.config, and the Manager manages the roles of the store that the security web.config
// names:
//   <roleManager enabled="true" defaultProvider="site"><providers>
//     <add name="site" type="GISServerSite.SiteRoleProvider, GISServerSite" /></providers></roleManager>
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
            return Site.Load().RoleNames.ToArray();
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
            Site site = Site.Load();
            if (string.IsNullOrEmpty(roleName) || roleName.Contains(","))
                throw new ProviderException("A role name must not be empty or contain a comma.");
            if (!site.CreateRole(roleName))
                throw new ProviderException("The role exists already: " + roleName);
            site.Save();
        }

        /// <summary>
        /// False when there is no such role; a role with members is removed only when the caller
        /// allows it.
        /// </summary>
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            Site site = Site.Load();
            if (!site.RoleNames.Contains(roleName, StringComparer.OrdinalIgnoreCase))
                return false;
            if (throwOnPopulatedRole && site.AccountNames.Any(a => site.IsInGroup(a, roleName)))
                throw new ProviderException("The role has members: " + roleName);
            site.DeleteRole(roleName);
            site.Save();
            return true;
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            Site site = Site.Load();
            foreach (string role in roleNames)
            {
                if (!site.RoleNames.Contains(role, StringComparer.OrdinalIgnoreCase))
                    throw new ProviderException("There is no such role: " + role);
                foreach (string user in usernames)
                    if (!site.AddToGroup(user, role))
                        throw new ProviderException("There is no such user: " + user);
            }
            site.Save();
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            Site site = Site.Load();
            foreach (string role in roleNames)
                foreach (string user in usernames)
                    site.RemoveFromGroup(user, role);
            site.Save();
        }
    }
}
