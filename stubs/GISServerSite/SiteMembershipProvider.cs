// Stand-in for the machine's accounts as an ASP.NET membership provider: the users are the accounts
// of the GIS server stand-in's site (GISServerSite), with their passwords and e-mail addresses. The
// Manager manages the users of the store that the security web.config names:
//   <membership defaultProvider="site"><providers>
//     <add name="site" type="GISServerSite.SiteMembershipProvider, GISServerSite" /></providers></membership>
// Passwords can't be read back, reset or guarded by a question; the members no caller uses are not
// supported.
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Linq;
using System.Web.Security;

namespace GISServerSite
{
    public class SiteMembershipProvider : MembershipProvider
    {
        public override string ApplicationName { get; set; }

        public override bool EnablePasswordRetrieval
        {
            get { return false; }
        }

        public override bool EnablePasswordReset
        {
            get { return false; }
        }

        public override bool RequiresQuestionAndAnswer
        {
            get { return false; }
        }

        public override bool RequiresUniqueEmail
        {
            get { return false; }
        }

        public override MembershipPasswordFormat PasswordFormat
        {
            get { return MembershipPasswordFormat.Clear; }
        }

        public override int MaxInvalidPasswordAttempts
        {
            // Failed checks are never counted, so no user is locked out, unlike
            // SqlMembershipProvider.
            get { return int.MaxValue; }
        }

        public override int PasswordAttemptWindow
        {
            get { return 0; }
        }

        public override int MinRequiredPasswordLength
        {
            get { return 1; }
        }

        public override int MinRequiredNonAlphanumericCharacters
        {
            get { return 0; }
        }

        public override string PasswordStrengthRegularExpression
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// A successful check is kept as the account's last login.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            Site site = Site.Load();
            if (!site.CheckPassword(username, password))
                return false;
            site.SetLastLogin(username, DateTime.Now);
            site.Save();
            return true;
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            Site site = Site.Load();
            string name = site.AccountName(username);
            return name == null ? null : User(site, name);
        }

        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            return Page(Site.Load(), n => true, pageIndex, pageSize, out totalRecords);
        }

        /// <summary>
        /// The users whose names begin with the text, in any case.
        /// </summary>
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            return Page(Site.Load(), n => n.StartsWith(usernameToMatch ?? string.Empty, StringComparison.OrdinalIgnoreCase), pageIndex, pageSize, out totalRecords);
        }

        /// <summary>
        /// The isApproved, question, answer and key arguments are ignored here, unlike
        /// SqlMembershipProvider, which stores approval and the question and answer.
        /// </summary>
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            Site site = Site.Load();
            if (string.IsNullOrEmpty(username) || username.IndexOfAny(new[] { '\\', '/', ',' }) >= 0)
                status = MembershipCreateStatus.InvalidUserName;
            else if (string.IsNullOrEmpty(password))
                status = MembershipCreateStatus.InvalidPassword;
            else if (!site.CreateAccount(username, password))
                status = MembershipCreateStatus.DuplicateUserName;
            else
            {
                site.SetEmail(username, email);
                site.Save();
                status = MembershipCreateStatus.Success;
                return User(site, username);
            }
            return null;
        }

        /// <summary>
        /// Keeps the user's e-mail address, the one thing here a caller changes.
        /// </summary>
        public override void UpdateUser(MembershipUser user)
        {
            Site site = Site.Load();
            if (site.AccountName(user.UserName) == null)
                throw new ProviderException("There is no such user: " + user.UserName);
            site.SetEmail(user.UserName, user.Email);
            site.Save();
        }

        public override bool DeleteUser(string username, bool deleteAllRelatedData)
        {
            Site site = Site.Load();
            if (!site.DeleteAccount(username))
                return false;
            site.Save();
            return true;
        }

        private MembershipUser User(Site site, string name)
        {
            DateTime lastLogin = site.LastLoginOf(name);
            // Every user comes back approved and not locked out.
            return new MembershipUser(Name, name, name, site.EmailOf(name), null, null, true, false,
                DateTime.MinValue, lastLogin, lastLogin, DateTime.MinValue, DateTime.MinValue);
        }

        private MembershipUserCollection Page(Site site, Func<string, bool> match, int pageIndex, int pageSize, out int totalRecords)
        {
            List<string> names = site.AccountNames.Where(match).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
            totalRecords = names.Count;
            MembershipUserCollection users = new MembershipUserCollection();
            foreach (string name in names.Skip(pageIndex * pageSize).Take(pageSize))
                users.Add(User(site, name));
            return users;
        }

        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
        {
            throw new NotSupportedException();
        }

        public override string GetPassword(string username, string answer)
        {
            throw new NotSupportedException();
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            throw new NotSupportedException();
        }

        public override string ResetPassword(string username, string answer)
        {
            throw new NotSupportedException();
        }

        public override bool UnlockUser(string userName)
        {
            throw new NotSupportedException();
        }

        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
        {
            throw new NotSupportedException();
        }

        public override string GetUserNameByEmail(string email)
        {
            throw new NotSupportedException();
        }

        public override int GetNumberOfUsersOnline()
        {
            throw new NotSupportedException();
        }

        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            throw new NotSupportedException();
        }
    }
}
