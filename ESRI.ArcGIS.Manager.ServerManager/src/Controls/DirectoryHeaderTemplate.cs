/*
 * Supplies the header and footer of the input directory list by filling in PagedListTemplate's
 * hooks. It gives three columns sized to match the cells DirectoryTemplate builds, pages through
 * ServerDirectoriesUIManager.GoToPage, and shows the no-directories message when the list is
 * empty.
 */
namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// The header and footer of the input directory list (the columns of DirectoryTemplate).
    /// </summary>
    public class DirectoryHeaderTemplate : PagedListTemplate
    {
        public DirectoryHeaderTemplate(bool hasDirectories, int pageNumber, int pageCount, int pageSize, int totalItems, bool isHeader)
            : base(hasDirectories, pageNumber, pageCount, pageSize, totalItems, isHeader)
        {
        }

        protected override string ClientManager
        {
            get { return "ServerDirectoriesUIManager"; }
        }

        protected override string[] ColumnTitles
        {
            get { return new[] { string.Empty, Resources.ManagerResources.Name, string.Empty }; }
        }

        protected override int[] ColumnWidths
        {
            // The 5 and 20 pixel widths match the check box and edit cells that DirectoryTemplate
            // sizes; the path column takes the rest.
            get { return new[] { 5, 660, 20 }; }
        }

        protected override string NoItemsMessage
        {
            get { return Resources.ManagerResources.NoDirectories; }
        }
    }
}
