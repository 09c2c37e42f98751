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
                    Resources.ManagerResources.Instances, string.Empty };
            }
        }

        protected override int[] ColumnWidths
        {
            get { return new[] { 5, 250, 150, 100, 100, 20 }; }
        }

        protected override string NoItemsMessage
        {
            get { return Resources.ManagerResources.NoServices; }
        }
    }
}
