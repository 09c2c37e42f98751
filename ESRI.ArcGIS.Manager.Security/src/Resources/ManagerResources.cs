/*
 * Looks up this library's localised strings by key from an embedded resource set, creating the
 * ResourceManager on first use and passing the shared Culture to every lookup.
 */
using System.Globalization;
using System.Resources;

namespace Resources
{
    /// <summary>
    /// The security library's own strings (embedded Resources/ManagerResources.resx).
    /// </summary>
    internal static class ManagerResources
    {
        /// <summary>
        /// Stays null until the first string is read; the ResourceManager getter creates it then
        /// and reuses it afterwards.
        /// </summary>
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the embedded resource's manifest name exactly, or
                // lookups fail with MissingManifestResourceException.
                if (resourceManager == null)
                    resourceManager = new ResourceManager("ESRI.ArcGIS.Manager.Security.Resources.ManagerResources", typeof(ManagerResources).Assembly);
                return resourceManager;
            }
        }

        /// <summary>
        /// Null by default, and ResourceManager.GetString treats a null culture as the current UI
        /// culture; setting it forces one culture for every property below.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string ConfirmRemoveRole
        {
            // GetString returns null when the resource set has no entry under the key, so each
            // property yields null rather than throwing for a key missing from the resources.
            get { return ResourceManager.GetString("ConfirmRemoveRole", Culture); }
        }

        internal static string ConfirmRemoveUser
        {
            get { return ResourceManager.GetString("ConfirmRemoveUser", Culture); }
        }

        internal static string Delete
        {
            get { return ResourceManager.GetString("Delete", Culture); }
        }

        internal static string Edit
        {
            get { return ResourceManager.GetString("Edit", Culture); }
        }

        internal static string Email
        {
            get { return ResourceManager.GetString("Email", Culture); }
        }

        internal static string LastLoginDate
        {
            get { return ResourceManager.GetString("LastLoginDate", Culture); }
        }

        internal static string MemberOf
        {
            get { return ResourceManager.GetString("MemberOf", Culture); }
        }

        internal static string Members
        {
            get { return ResourceManager.GetString("Members", Culture); }
        }

        internal static string Name
        {
            get { return ResourceManager.GetString("Name", Culture); }
        }

        internal static string NoRolesFound
        {
            get { return ResourceManager.GetString("NoRolesFound", Culture); }
        }

        internal static string NoUsersFound
        {
            get { return ResourceManager.GetString("NoUsersFound", Culture); }
        }

        internal static string Of
        {
            get { return ResourceManager.GetString("Of", Culture); }
        }
    }
}
