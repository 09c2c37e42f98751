/*
 * Fills in PagedListTemplate's hooks for a folder's service list. It defines seven columns
 * matching ServicesInfoItemTemplate's cells (check box, name, type, status, instances, edit,
 * permissions), pages through ServicesManager.GoToPage, and shows the no-services message. It also
 * turns four of the titles into sort triggers.
 */
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// The header and footer of a folder's service list (the columns of ServicesInfoItemTemplate).
    /// </summary>
    public class ServicesInfoHeaderFooterTemplate : PagedListTemplate
    {
        public ServicesInfoHeaderFooterTemplate(bool hasServices, int pageNumber, int pageCount, int pageSize, int totalItems, bool isHeader)
            : base(hasServices, pageNumber, pageCount, pageSize, totalItems, isHeader)
        {
        }

        protected override string ClientManager
        {
            get { return "ServicesManager"; }
        }

        protected override string[] ColumnTitles
        {
            get
            {
                return new[] { string.Empty, Resources.ManagerResources.Name, Resources.ManagerResources.Type, Resources.ManagerResources.Status,
                    Resources.ManagerResources.Instances, string.Empty, string.Empty };
            }
        }

        protected override int[] ColumnWidths
        {
            get { return new[] { 5, 250, 150, 100, 100, 20, 20 }; }
        }

        /// <summary>
        /// The name, type, status and instances titles sort the list (ServicesManager.SortBy).
        /// </summary>
        protected override TableRow CreateHeaderRow()
        {
            TableRow row = base.CreateHeaderRow();
            // These keys go to ServicesManager.SortBy and sit at cells 1 to 4, after the check box
            // column; Status, for example, sets cell 3's onclick to
            // ServicesManager.SortBy('Status');. The base row must hold at least five cells, which
            // the seven titles provide.
            string[] columns = { "Name", "Type", "Status", "Instances" };
            for (int i = 0; i < columns.Length; i++)
            {
                row.Cells[i + 1].CssClass = "list-header sortable";
                row.Cells[i + 1].Attributes["onclick"] = string.Format("ServicesManager.SortBy('{0}');", columns[i]);
            }
            return row;
        }

        protected override string NoItemsMessage
        {
            get { return Resources.ManagerResources.NoServices; }
        }
    }
}
