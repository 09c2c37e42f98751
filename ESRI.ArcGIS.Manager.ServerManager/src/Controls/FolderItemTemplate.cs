using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// One entry per folder, in list order (the root first): clicking it shows the folder's
    /// services through the page script (ServicesManager.ShowServicesInFolder(name, true); the
    /// root's name is "").
    /// </summary>
    public class FolderItemTemplate : ITemplate
    {
        private readonly List<IFolderInfo> _folders;
        private int _ctr;

        public FolderItemTemplate(List<IFolderInfo> folders)
        {
            _folders = folders;
        }

        public void InstantiateIn(Control container)
        {
            IFolderInfo folder = _folders[_ctr];
            string name = _ctr == 0 ? string.Empty : folder.FolderName;
            HyperLink link = new HyperLink();
            link.CssClass = "folder-item";
            link.Text = HttpUtility.HtmlEncode(folder.FolderName);
            link.Attributes["name"] = string.Format("Folder_{0}", _ctr);
            link.Attributes["style"] = "cursor:pointer; display:block";
            link.Attributes["onclick"] = string.Format("ServicesManager.ShowServicesInFolder('{0}', true);return false;", HttpUtility.JavaScriptStringEncode(name));
            container.Controls.Add(link);
            _ctr++;
        }
    }
}
