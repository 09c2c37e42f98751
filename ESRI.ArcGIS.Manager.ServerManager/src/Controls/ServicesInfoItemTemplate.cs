/*
 * Renders a folder's services one table row per call, in list order, advancing a counter that
 * suffixes every cell's name attribute. Each row pairs a service with its server object type,
 * found by case-insensitive name, to show a display name. The service name and type together key
 * the check box, the wizard link and the permissions icon. LockType picks that icon from the
 * server's security state and the service's permissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// One row per service of a folder, in list order: a check box (named "name_type", as the
    /// page's commands take the selection), the name without its folder, the display name of its
    /// type, its status, its instances in use of those running, and the edit link to the service
    /// wizard.
    /// </summary>
    public class ServicesInfoItemTemplate : ITemplate
    {
        private readonly List<IServiceInfo> _services;
        private readonly string _folder;
        /// <summary>
        /// May be null; then every type column falls back to the raw type name.
        /// </summary>
        private readonly List<IServerObjectType> _types;
        private readonly string _serviceFolder;
        /// <summary>
        /// It is never reset, so calling past the list's end throws.
        /// </summary>
        private int _ctr;

        /// <summary>
        /// serviceFolder is the user directory the services' data lives under (may be empty).
        /// </summary>
        public ServicesInfoItemTemplate(List<IServiceInfo> services, string folder, List<IServerObjectType> types, string serviceFolder)
        {
            _services = services;
            _folder = folder;
            _types = types;
            _serviceFolder = serviceFolder;
        }

        public void InstantiateIn(Control container)
        {
            IServiceInfo service = _services[_ctr];
            IServerObjectType type = _types == null ? null : _types.FirstOrDefault(t => string.Compare(t.Name, service.TypeName, true) == 0);
            // Drops everything up to the last slash, so "Roads/Streets" gives "Streets"; a name
            // without a slash stays whole, since LastIndexOf returns -1.
            string shortName = service.Name.Substring(service.Name.LastIndexOf('/') + 1);
            TableRow row = new TableRow();

            // Raw markup is used instead of a CheckBox control so the field's name is exactly the
            // service name and type joined by an underscore, such as Roads/Streets_MapServer.
            LiteralControl check = new LiteralControl(string.Format("<input type=\"checkbox\" name=\"{0}_{1}\" />",
                HttpUtility.HtmlAttributeEncode(service.Name), HttpUtility.HtmlAttributeEncode(service.TypeName)));
            row.Cells.Add(Cell(check, 5, "CheckBox_Service"));

            Label name = new Label();
            name.Text = HttpUtility.HtmlEncode(shortName);
            // The tooltip shows the source when there is one, otherwise the description.
            name.ToolTip = string.IsNullOrEmpty(service.Source) ? service.Description : service.Source;
            row.Cells.Add(Cell(name, 250, "Name_Service"));

            row.Cells.Add(Cell(new LiteralControl(HttpUtility.HtmlEncode(type != null ? type.DisplayName : service.TypeName)), 150, "Type_Service"));
            // Looks up a localized status text keyed by the status value, falling back to the
            // value's own string when the resources have no entry.
            string status = Resources.ManagerResources.ResourceManager.GetString("ServiceStatus_" + service.Status) ?? service.Status.ToString();
            row.Cells.Add(Cell(new LiteralControl(HttpUtility.HtmlEncode(status)), 100, "Status_Service"));
            // Shows InstanceInUseCount over InstanceCount, for example 2 / 5.
            row.Cells.Add(Cell(new LiteralControl(string.Format("{0} / {1}", service.InstanceInUseCount, service.InstanceCount)), 100, "Instances_Service"));

            HyperLink edit = new HyperLink();
            edit.ImageUrl = "~/Framework/images/edit_16x16.gif";
            edit.ToolTip = Resources.ManagerResources.Edit;
            // Each query value is URL-encoded and a null folder is sent as empty, so the wizard
            // always gets Service, Type and Folder.
            edit.NavigateUrl = string.Format("~/Modules/Services/ServiceWizard.aspx?Service={0}&Type={1}&Folder={2}",
                HttpUtility.UrlEncode(service.Name), HttpUtility.UrlEncode(service.TypeName), HttpUtility.UrlEncode(_folder ?? string.Empty));
            row.Cells.Add(Cell(edit, 20, "Edit_Service"));

            Image permissions = new Image();
            // With no server ID, the rendered id comes only from the attribute set next, which is
            // built from the raw name and type.
            permissions.ID = null;
            permissions.Attributes["id"] = string.Format("ServiceRow_EditPermissions_{0}_{1}", service.Name, service.TypeName);
            permissions.ImageUrl = string.Format("~/Modules/Security/images/service-{0}_16x16.gif", LockType(service));
            permissions.AlternateText = "Permissions";
            permissions.CssClass = "lock-icon";
            permissions.ToolTip = "Permissions";
            permissions.Attributes["onclick"] = string.Format("ServicesManager.ShowServicePermissions('{0}', '{1}');",
                HttpUtility.JavaScriptStringEncode(service.Name), HttpUtility.JavaScriptStringEncode(service.TypeName));
            row.Cells.Add(Cell(permissions, 20, "Permissions_Service"));

            container.Controls.Add(row);
            _ctr++;
        }

        // "unlocked" with security off, "locked" when someone may use the service, else "problem".
        private static string LockType(IServiceInfo service)
        {
            if (!ESRI.ArcGIS.Manager.Framework.ServerSecurityHelper.IsSecurityEnabled())
                return "unlocked";
            // The permission key joins name and type with a dot, for example
            // Roads/Streets.MapServer.
            return ESRI.ArcGIS.Manager.Framework.ServerSecurityHelper.HasPermissions(string.Empty, service.Name + "." + service.TypeName) ? "locked" : "problem";
        }

        private TableCell Cell(Control content, int width, string name)
        {
            TableCell cell = new TableCell();
            cell.CssClass = "list-item";
            cell.Width = new Unit(width);
            cell.Attributes["name"] = string.Format("{0}_{1}", name, _ctr);
            cell.Controls.Add(content);
            return cell;
        }
    }
}
