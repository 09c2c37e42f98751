// Stand-in for the GIS server's COM interfaces (ESRI.ArcGIS.Server): the permission manager's
// members that grant and deny principals a resource and list the principals granted one.
namespace ESRI.ArcGIS.Server
{
    public partial interface IPermissionsManager
    {
        void AllowPermission(string principal, string resource, string operation);

        void DenyPermission(string principal, string resource, string operation);

        string[] GetPrincipalsWithPermissionOnResource(string resource, string operation);
    }
}
