/*
 * Builds one table row per call for KML network links, taking them in list order. Each row holds a
 * check box, the encoded link name, and an anchor to the link's .kmz file under the instance's KML
 * virtual path. A counter, advanced after each row, numbers the cells' name attributes.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// One row per KML network link (a .kmz by name), in list order: a check box, the name, and the
    /// link's address in the instance's kml folder (the columns of KMLLinkHeaderFooterTemplate).
    /// </summary>
    public class KMLLinkItemTemplate : ITemplate
    {
        private readonly List<string> _links;
        /// <summary>
        /// Index of the next link to render; it is never reset, so calling past the list's end
        /// throws.
        /// </summary>
        private int _ctr;

        public KMLLinkItemTemplate(List<string> links)
        {
            _links = links;
        }

        public void InstantiateIn(Control container)
        {
            string link = _links[_ctr];
            // The name is appended straight to the virtual path with no separator added, so a link
            // named Parcels becomes that path followed by Parcels.kmz.
            string url = AGSInstanceUtil.GetKMLVirtualPath() + link + ".kmz";
            TableRow row = new TableRow();

            TableCell cell = new TableCell();
            cell.CssClass = "list-item";
            cell.Width = new Unit(30);
            cell.Attributes["name"] = string.Format("CheckBox_Link_{0}", _ctr);
            cell.Controls.Add(new CheckBox());
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.CssClass = "list-item";
            cell.Width = new Unit(200);
            cell.Attributes["name"] = string.Format("Name_Link_{0}", _ctr);
            cell.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(link)));
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.CssClass = "list-item";
            cell.Width = new Unit(500);
            HyperLink anchor = new HyperLink();
            anchor.NavigateUrl = url;
            anchor.Text = HttpUtility.HtmlEncode(url);
            cell.Controls.Add(anchor);
            row.Cells.Add(cell);

            container.Controls.Add(row);
            _ctr++;
        }
    }
}
