/*
 * Fills in PagedListTemplate's hooks for the server directory list. It defines five columns (check
 * box, name, URL, description, edit), pages through ServerDirectoriesUIManager.GoToPage, and shows
 * the no-directories message when the list is empty.
 */
namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// The header and footer of the server directory list (the columns of ServerDirectoryItemTemplate).
    /// </summary>
    public class ServerDirectoryHeaderFooterTemplate : PagedListTemplate
    {
        public ServerDirectoryHeaderFooterTemplate(bool hasDirectories, int pageNumber, int pageCount, int pageSize, int totalItems, bool isHeader)
            : base(hasDirectories, pageNumber, pageCount, pageSize, totalItems, isHeader)
        {
        }

        protected override string ClientManager
        {
            // DirectoryHeaderTemplate returns the same script object, so both directory lists page
            // through one GoToPage.
            get { return "ServerDirectoriesUIManager"; }
        }

        protected override string[] ColumnTitles
        {
            get { return new[] { string.Empty, Resources.ManagerResources.Name, Resources.ManagerResources.URL, Resources.ManagerResources.Description, string.Empty }; }
        }

        protected override int[] ColumnWidths
        {
            get { return new[] { 5, 160, 200, 300, 20 }; }
        }

        protected override string NoItemsMessage
        {
            get { return Resources.ManagerResources.NoDirectories; }
        }
    }
}
