/*
 * Carries one user's name, last login time and email as read-only values set once by the
 * constructor.
 */
using System;

namespace ESRI.ArcGIS.Manager.Security
{
    /// <summary>
    /// A user as the user list shows it.
    /// </summary>
    [Serializable]
    public class SecurityUser
    {
        public SecurityUser(string userName, DateTime lastLoginDate, string email)
        {
            UserName = userName;
            LastLoginDate = lastLoginDate;
            Email = email;
        }

        public string UserName { get; private set; }

        public DateTime LastLoginDate { get; private set; }

        public string Email { get; private set; }
    }
}
