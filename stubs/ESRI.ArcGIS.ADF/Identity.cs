// Stand-in for the SDK's Identity: a user name, password and domain.
using System;
using System.Linq;
using System.Text;

namespace ESRI.ArcGIS.ADF
{
    [Serializable]
    public class Identity
    {
        // Encoded form: the three fields, each as base64 of its UTF-8 text ("-" for null), joined
        // by ':'; neither ':' nor '-' occurs in base64 text.
        private const char Separator = ':';
        private const string NullField = "-";

        public Identity(string userName, string password, string domain)
        {
            UserName = userName;
            Password = password;
            Domain = domain;
        }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        public override string ToString()
        {
            return Encode(UserName) + Separator + Encode(Password) + Separator + Encode(Domain);
        }

        public static Identity FromString(string encoded)
        {
            if (string.IsNullOrEmpty(encoded))
                return null;
            string[] fields = encoded.Split(Separator);
            if (fields.Length != 3)
                throw new FormatException("Not an encoded identity.");
            return new Identity(Decode(fields[0]), Decode(fields[1]), Decode(fields[2]));
        }

        private static string Encode(string field)
        {
            return field == null ? NullField : Convert.ToBase64String(Encoding.UTF8.GetBytes(field));
        }

        private static string Decode(string field)
        {
            return field == NullField ? null : Encoding.UTF8.GetString(Convert.FromBase64String(field));
        }
    }

    [Serializable]
    public class Impersonation
    {
        public enum LogonSessionType
        {
            Interactive,
        }

        /// <summary>
        /// Checks the name and password against the accounts of the GIS server stand-in's site.
        /// </summary>
        public static bool LogonUser(string userName, string password, string domain, LogonSessionType logonType, out IntPtr token)
        {
            token = IntPtr.Zero;
            return GISServerSite.Site.Load().CheckPassword(userName, password);
        }

        [NonSerialized]
        private System.Security.Principal.IPrincipal before;

        /// <summary>
        /// Logs on to a site account and runs the thread as it (its principal, with the account's
        /// groups) until UndoImpersonation; false, and nothing changes, for a bad name or password.
        /// </summary>
        public bool Impersonate(string userName, string password, string domain)
        {
            GISServerSite.Site site = GISServerSite.Site.Load();
            if (!site.CheckPassword(userName, password))
                return false;
            before = System.Threading.Thread.CurrentPrincipal;
            string name = string.IsNullOrEmpty(domain) ? userName : domain + "\\" + userName;
            System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.GenericPrincipal(
                new System.Security.Principal.GenericIdentity(name),
                site.GroupsOf(userName).Concat(site.IsMachineAdministrator(userName) ? new[] { "Administrators" } : new string[0]).ToArray());
            return true;
        }

        public void UndoImpersonation()
        {
            if (before != null)
                System.Threading.Thread.CurrentPrincipal = before;
            before = null;
        }
    }
}
