using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls.Browsers
{
    /// <summary>
    /// Browses the shares of the GIS server's host: the server's input directories, and the folders
    /// and browsable files inside them.
    /// </summary>
    public class ShareBrowser : FileBrowser
    {
        public ShareBrowser()
        {
        }

        /// <summary>
        /// allowFolderPick lets a folder be picked as well as opened.
        /// </summary>
        public ShareBrowser(bool allowFolderPick)
        {
            AllowFolderPick = allowFolderPick;
        }

        /// <summary>
        /// The GIS server host whose shares are browsed.
        /// </summary>
        public string ShareHostName
        {
            get { return ViewState["ShareHostName"] as string ?? string.Empty; }
            set { ViewState["ShareHostName"] = value; }
        }

        protected override IEnumerable<BrowserItem> GetRoots()
        {
            return ServerManagerFactory.GetDirectoryManager().GetDirectories(DirectoryTypeEnum.CatalogDirectory)
                .Select(d => new BrowserItem(d.Path, d.Path, BrowserItemType.Share));
        }
    }
}
