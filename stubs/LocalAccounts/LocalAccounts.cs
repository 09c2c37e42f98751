// Stand-in for the operating system's local accounts, groups and file access lists as a program
// changes them (on Windows through WinNT:// directory paths and file access control lists). They
// are kept in the GIS server stand-in's site store, with the accounts that LogonUser checks; the
// machine must be this one or the GIS server's, another can't be reached.
using System;
using System.IO;
using System.Runtime.InteropServices;
using GISServerSite;

namespace LocalAccounts
{
    public static class Machine
    {
        /// <summary>
        /// Creates the account on the machine; false when it exists.
        /// </summary>
        public static bool CreateUser(string machine, string name, string password)
        {
            Site site = Reach(machine);
            if (!site.CreateAccount(name, password))
                return false;
            site.Save();
            return true;
        }

        /// <summary>
        /// Adds a member ("DOMAIN/name" or "name") to a group of the machine; throws when there is
        /// no such account.
        /// </summary>
        public static void AddToGroup(string machine, string group, string member)
        {
            Site site = Reach(machine);
            string name = member.Substring(member.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            if (!site.AddToGroup(name, group))
                throw new COMException("There is no such account: " + member, unchecked((int)0x80070534));
            site.Save();
        }

        /// <summary>
        /// Grants the account access to a file or folder.
        /// </summary>
        public static void GrantAccess(string path, string account)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path) && !Directory.Exists(path))
                throw new FileNotFoundException("No such file or folder.", path);
            Site site = Site.Load();
            site.GrantAccess(Path.GetFullPath(path), account);
            site.Save();
        }

        private static Site Reach(string machine)
        {
            Site site = Site.Load();
            if (!site.IsServer(machine) && !string.Equals(machine, "localhost", StringComparison.OrdinalIgnoreCase) && !string.Equals(machine, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                throw new COMException("The network path was not found: " + machine, unchecked((int)0x80070035));
            return site;
        }
    }
}
