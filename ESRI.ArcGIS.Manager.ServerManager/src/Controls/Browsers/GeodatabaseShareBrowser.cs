using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls.Browsers
{
    /// <summary>
    /// A share browser that also shows file geodatabases (folders named *.gdb) as items to pick
    /// rather than folders to open, when .gdb is browsable.
    /// </summary>
    public class GeodatabaseShareBrowser : ShareBrowser
    {
        protected override IEnumerable<BrowserItem> GetChildren(string path)
        {
            return base.GetChildren(path).Select(item => item.ItemType == BrowserItemType.Folder && IsBrowsable(Path.GetExtension(item.ItemValue))
                ? new BrowserItem(item.DisplayText, item.ItemValue, BrowserItemType.GDB) : item);
        }
    }
}
