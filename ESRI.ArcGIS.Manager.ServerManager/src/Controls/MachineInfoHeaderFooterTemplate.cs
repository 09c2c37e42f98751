/*
 * Gives the host machine list its header and footer through PagedListTemplate. It defines five
 * columns (check box, name, capacity, description, edit) whose widths equal those
 * MachineInfoItemTemplate sets, pages through HostMachinesUIManager.GoToPage, and shows the
 * no-host-machines message when the list is empty.
 */
namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// The header and footer of the host machine list (the columns of MachineInfoItemTemplate).
    /// </summary>
    public class MachineInfoHeaderFooterTemplate : PagedListTemplate
    {
        public MachineInfoHeaderFooterTemplate(bool hasMachines, int pageNumber, int pageCount, int pageSize, int totalItems, bool isHeader)
            : base(hasMachines, pageNumber, pageCount, pageSize, totalItems, isHeader)
        {
        }

        protected override string ClientManager
        {
            get { return "HostMachinesUIManager"; }
        }

        protected override string[] ColumnTitles
        {
            get { return new[] { string.Empty, Resources.ManagerResources.Name, Resources.ManagerResources.Capacity, Resources.ManagerResources.Description, string.Empty }; }
        }

        protected override int[] ColumnWidths
        {
            // Each width pairs with the title at the same index, because the base header reads
            // both arrays by position.
            get { return new[] { 5, 200, 80, 300, 20 }; }
        }

        protected override string NoItemsMessage
        {
            get { return Resources.ManagerResources.NoHostMachines; }
        }
    }
}
