/*
 * Exposes another web application's user store through the standard MembershipProvider API, so
 * code here can list, create, check and change that application's users. The constructor reads the
 * folder's web.config through WebConfigHelper.CreateProvider, which creates the provider type
 * named by the default entry of system.web/membership and initialises it with that entry's other
 * attributes. The inner provider is kept for the object's lifetime, and each override passes its
 * arguments straight to it and returns its result unchanged, so behaviour, settings and errors are
 * those of the configured provider.
 */
using System.Web.Security;

namespace ESRI.ArcGIS.Manager.Security
{
    /// <summary>
    /// The user store of another web application of the instance: the default membership
    /// provider of the web.config in its folder, which every call goes to.
    /// </summary>
    public class MembershipHelper : MembershipProvider
    {
        /// <summary>
        /// Built once in the constructor and never replaced, so a later change to the web.config is
        /// seen only by a new MembershipHelper.
        /// </summary>
        private readonly MembershipProvider provider;

        /// <summary>
        /// Throws a ProviderException when the folder's membership section names no default
        /// provider, or lists no add entry with that name; CreateProvider also throws when the
        /// entry's type cannot be loaded.
        /// </summary>
        public MembershipHelper(string physicalPath, string virtualPath)
        {
            provider = WebConfigHelper.CreateProvider<MembershipProvider>(physicalPath, "membership");
        }

        /// <summary>
        /// The name CreateProvider passed to Initialize, which is the section's defaultProvider
        /// value.
        /// </summary>
        public override string Name
        {
            get { return provider.Name; }
        }

        /// <summary>
        /// Setting it changes the inner provider itself, so every later call through this helper
        /// works against the new application name.
        /// </summary>
        public override string ApplicationName
        {
            get { return provider.ApplicationName; }
            set { provider.ApplicationName = value; }
        }

        /// <summary>
        /// These read-only policy values come from the inner provider's Initialize, which received
        /// the add entry's attributes; an attribute the entry leaves out yields that provider
        /// type's own default.
        /// </summary>
        public override bool EnablePasswordRetrieval
        {
            get { return provider.EnablePasswordRetrieval; }
        }

        public override bool EnablePasswordReset
        {
            get { return provider.EnablePasswordReset; }
        }

        public override bool RequiresQuestionAndAnswer
        {
            get { return provider.RequiresQuestionAndAnswer; }
        }

        public override int MaxInvalidPasswordAttempts
        {
            get { return provider.MaxInvalidPasswordAttempts; }
        }

        public override int PasswordAttemptWindow
        {
            get { return provider.PasswordAttemptWindow; }
        }

        public override bool RequiresUniqueEmail
        {
            get { return provider.RequiresUniqueEmail; }
        }

        public override MembershipPasswordFormat PasswordFormat
        {
            get { return provider.PasswordFormat; }
        }

        public override int MinRequiredPasswordLength
        {
            get { return provider.MinRequiredPasswordLength; }
        }

        public override int MinRequiredNonAlphanumericCharacters
        {
            get { return provider.MinRequiredNonAlphanumericCharacters; }
        }

        public override string PasswordStrengthRegularExpression
        {
            get { return provider.PasswordStrengthRegularExpression; }
        }

        /// <summary>
        /// The inner provider fills status, for example with DuplicateUserName, and callers should
        /// read it rather than rely on the returned user alone.
        /// </summary>
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            return provider.CreateUser(username, password, email, passwordQuestion, passwordAnswer, isApproved, providerUserKey, out status);
        }

        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
        {
            return provider.ChangePasswordQuestionAndAnswer(username, password, newPasswordQuestion, newPasswordAnswer);
        }

        public override string GetPassword(string username, string answer)
        {
            return provider.GetPassword(username, answer);
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            return provider.ChangePassword(username, oldPassword, newPassword);
        }

        public override string ResetPassword(string username, string answer)
        {
            return provider.ResetPassword(username, answer);
        }

        public override void UpdateUser(MembershipUser user)
        {
            provider.UpdateUser(user);
        }

        /// <summary>
        /// Checks the credentials against the other application's store rather than the store
        /// configured for the running application.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            return provider.ValidateUser(username, password);
        }

        public override bool UnlockUser(string userName)
        {
            return provider.UnlockUser(userName);
        }

        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
        {
            return provider.GetUser(providerUserKey, userIsOnline);
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            return provider.GetUser(username, userIsOnline);
        }

        public override string GetUserNameByEmail(string email)
        {
            return provider.GetUserNameByEmail(email);
        }

        public override bool DeleteUser(string username, bool deleteAllRelatedData)
        {
            return provider.DeleteUser(username, deleteAllRelatedData);
        }

        /// <summary>
        /// pageIndex is zero-based and totalRecords counts all users, not only the page returned;
        /// for example, pageIndex 2 with pageSize 10 asks for users 21 to 30.
        /// </summary>
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            return provider.GetAllUsers(pageIndex, pageSize, out totalRecords);
        }

        public override int GetNumberOfUsersOnline()
        {
            return provider.GetNumberOfUsersOnline();
        }

        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            return provider.FindUsersByName(usernameToMatch, pageIndex, pageSize, out totalRecords);
        }

        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            return provider.FindUsersByEmail(emailToMatch, pageIndex, pageSize, out totalRecords);
        }
    }
}
