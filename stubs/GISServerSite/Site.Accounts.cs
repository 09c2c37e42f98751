// The GIS server stand-in's site store, its part for the machine's accounts as the operating system
// keeps them (the accounts that LogonUser checks): creating an account, adding it to a group, and
// the file access granted to accounts, kept as <Access path="..." account="..." /> elements of
// site.xml.
using System;
using System.Linq;
using System.Xml.Linq;

namespace GISServerSite
{
    public partial class Site
    {
        /// <summary>
        /// Adds an account with no groups; false when one of that name exists.
        /// </summary>
        public bool CreateAccount(string name, string password)
        {
            if (Account(name) != null)
                return false;
            root.Add(new XElement("Account", new XAttribute("name", name), new XAttribute("password", password ?? string.Empty), new XAttribute("groups", string.Empty)));
            return true;
        }

        /// <summary>
        /// Adds the account to the group; false when there is no such account.
        /// </summary>
        public bool AddToGroup(string name, string group)
        {
            XElement account = Account(name);
            if (account == null)
                return false;
            if (!IsInGroup(name, group))
            {
                string groups = (string)account.Attribute("groups");
                account.SetAttributeValue("groups", string.IsNullOrEmpty(groups) ? group : groups + "," + group);
            }
            return true;
        }

        public void GrantAccess(string path, string account)
        {
            if (!HasAccess(path, account))
                root.Add(new XElement("Access", new XAttribute("path", path), new XAttribute("account", account)));
        }

        public bool HasAccess(string path, string account)
        {
            return root.Elements("Access").Any(a => (string)a.Attribute("path") == path
                && string.Equals((string)a.Attribute("account"), account, StringComparison.OrdinalIgnoreCase));
        }
    }
}
