// The GIS server stand-in's site store, its part for the user and role store that the web apps'
// membership and role providers manage (SiteMembershipProvider, SiteRoleProvider): an account's
// e-mail address and last login (attributes "email", "lastLogin" of <Account>), removing an account
// or its group, and roles that no account is in yet, kept as <Role name="..." /> elements of
// site.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GISServerSite
{
    public partial class Site
    {
        /// <summary>
        /// The account's name as the site keeps it, null for a name the site doesn't know.
        /// </summary>
        public string AccountName(string name)
        {
            XElement account = Account(name ?? string.Empty);
            return account == null ? null : (string)account.Attribute("name");
        }

        /// <summary>
        /// DateTime.MinValue when no login is on record.
        /// </summary>
        public DateTime LastLoginOf(string name)
        {
            XElement account = Account(name ?? string.Empty);
            return (account == null ? null : (DateTime?)account.Attribute("lastLogin")) ?? DateTime.MinValue;
        }

        public void SetLastLogin(string name, DateTime time)
        {
            XElement account = Account(name ?? string.Empty);
            if (account != null)
                account.SetAttributeValue("lastLogin", time);
        }

        public string EmailOf(string name)
        {
            XElement account = Account(name ?? string.Empty);
            return account == null ? null : (string)account.Attribute("email");
        }

        public void SetEmail(string name, string email)
        {
            XElement account = Account(name ?? string.Empty);
            if (account != null)
                account.SetAttributeValue("email", string.IsNullOrEmpty(email) ? null : email);
        }

        /// <summary>
        /// Removes an account (its roles stay); false when there is none of that name.
        /// </summary>
        public bool DeleteAccount(string name)
        {
            XElement account = Account(name ?? string.Empty);
            if (account == null)
                return false;
            string[] groups = GroupsOf(name);
            account.Remove();
            foreach (string group in groups)
                CreateRole(group);
            return true;
        }

        /// <summary>
        /// Takes the account out of the group; the role stays when its last member leaves.
        /// </summary>
        public void RemoveFromGroup(string name, string group)
        {
            XElement account = Account(name ?? string.Empty);
            if (account == null)
                return;
            account.SetAttributeValue("groups", string.Join(",", GroupsOf(name).Where(g => !string.Equals(g, group, StringComparison.OrdinalIgnoreCase))));
            CreateRole(group);
        }

        /// <summary>
        /// Every role: the groups of the accounts and the roles made without members.
        /// </summary>
        public IEnumerable<string> RoleNames
        {
            get
            {
                return root.Elements("Role").Select(r => (string)r.Attribute("name"))
                    .Concat(AccountNames.SelectMany(GroupsOf)).Distinct(StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Adds a role; false when one of that name exists.
        /// </summary>
        public bool CreateRole(string name)
        {
            if (RoleNames.Contains(name, StringComparer.OrdinalIgnoreCase))
                return false;
            root.Add(new XElement("Role", new XAttribute("name", name)));
            return true;
        }

        /// <summary>
        /// Takes every account out of a role and removes it.
        /// </summary>
        public void DeleteRole(string name)
        {
            foreach (string account in AccountNames.ToList())
                RemoveFromGroup(account, name);
            root.Elements("Role").Where(r => string.Equals((string)r.Attribute("name"), name, StringComparison.OrdinalIgnoreCase)).Remove();
        }
    }
}
