/*
 * Exposes another web application's role store through the standard RoleProvider API. The
 * constructor builds the provider named by the default of system.web/roleManager in that folder's
 * web.config via WebConfigHelper.CreateProvider, and each override forwards its arguments and
 * result unchanged to it.
 */
using System.Web.Security;

namespace ESRI.ArcGIS.Manager.Security
{
    /// <summary>
    /// The role store of another web application of the instance: the default role provider of
    /// the web.config in its folder, which every call goes to.
    /// </summary>
    public class RoleHelper : RoleProvider
    {
        /// <summary>
        /// Created once, so later edits to the web.config reach only a new RoleHelper.
        /// </summary>
        private readonly RoleProvider provider;

        /// <summary>
        /// Throws ProviderException when roleManager names no default provider with a matching add
        /// entry; the section's enabled attribute is not checked.
        /// </summary>
        public RoleHelper(string physicalPath, string virtualPath)
        {
            provider = WebConfigHelper.CreateProvider<RoleProvider>(physicalPath, "roleManager");
        }

        public override string Name
        {
            get { return provider.Name; }
        }

        public override string ApplicationName
        {
            get { return provider.ApplicationName; }
            set { provider.ApplicationName = value; }
        }

        public override bool IsUserInRole(string username, string roleName)
        {
            return provider.IsUserInRole(username, roleName);
        }

        public override string[] GetRolesForUser(string username)
        {
            return provider.GetRolesForUser(username);
        }

        public override void CreateRole(string roleName)
        {
            provider.CreateRole(roleName);
        }

        /// <summary>
        /// With throwOnPopulatedRole set, the inner provider is asked to refuse a role that still
        /// has members.
        /// </summary>
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            return provider.DeleteRole(roleName, throwOnPopulatedRole);
        }

        public override bool RoleExists(string roleName)
        {
            return provider.RoleExists(roleName);
        }

        /// <summary>
        /// Both arrays go through as given; the inner provider decides how duplicates, or names
        /// missing from its store, are handled.
        /// </summary>
        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            provider.AddUsersToRoles(usernames, roleNames);
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            provider.RemoveUsersFromRoles(usernames, roleNames);
        }

        public override string[] GetUsersInRole(string roleName)
        {
            return provider.GetUsersInRole(roleName);
        }

        public override string[] GetAllRoles()
        {
            return provider.GetAllRoles();
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            return provider.FindUsersInRole(roleName, usernameToMatch);
        }
    }
}
