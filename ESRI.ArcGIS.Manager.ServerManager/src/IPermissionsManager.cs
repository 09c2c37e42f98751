/*
 * Grants, denies and checks operations for a principal on a resource, lists permitted principals
 * and turns security on or off.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface IPermissionsManager
    {
        void AllowPermission(string principal, string resource, string operation);

        void DenyPermission(string principal, string resource, string operation);

        bool CheckPermission(string principal, string resource, string operation);

        string[] GetPrincipalsWithPermissionOnResource(string resource, string operation);

        /// <summary>
        /// Reports whether any resource beneath the given one carries permissions that differ for
        /// this principal and operation.
        /// </summary>
        bool CheckForDescendantsWithDifferentPermissions(string principal, string resource, string operation);

        bool IsSecurityEnabled();

        void EnableSecurity(bool enableSecurity);
    }
}
