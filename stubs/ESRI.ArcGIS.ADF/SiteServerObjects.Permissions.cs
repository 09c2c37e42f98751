// Stand-in for the SDK's connection to a GIS server: the permission changes of the stand-in's
// server objects (see AGSServerConnection.cs), written to the site store at once. Resources are
// named as in the store ("" the root folder, "Public", "Public/Parcels.MapServer"); the store
// keeps no operations, so a permission covers them all.
namespace ESRI.ArcGIS.ADF.Connection.AGS
{
    internal partial class SiteServerObjects
    {
        public void AllowPermission(string principal, string resource, string operation)
        {
            site.SetPermission(principal, resource, true);
            site.Save();
        }

        public void DenyPermission(string principal, string resource, string operation)
        {
            site.SetPermission(principal, resource, false);
            site.Save();
        }

        public string[] GetPrincipalsWithPermissionOnResource(string resource, string operation)
        {
            return site.PrincipalsAllowed(resource);
        }
    }
}
