/*
 * Builds the HTML table rows of a server-directory list, one row per InstantiateIn call, for the
 * directory at the current counter position. Each row has a checkbox, the path, the URL, the
 * description and an edit icon. Every cell's name attribute and the icon's click handler carry
 * that same index. The counter only moves forward, so the template must be instantiated once per
 * directory, in list order.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    public class ServerDirectoryItemTemplate : ITemplate
    {
        private List<IServerDirectoryInfo> _directories;

        /// <summary>
        /// Index of the next directory to render. It starts at 0 and is raised at the end of each
        /// InstantiateIn call.
        /// </summary>
        private int _ctr;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="directories"></param>
        public ServerDirectoryItemTemplate(List<IServerDirectoryInfo> directories)
        {
            _directories = directories;
            _ctr = 0;
        }

        #region ITemplate Members

        public void InstantiateIn(Control container)
        {
            // The precondition is that _ctr is less than the list count; a call after the last
            // entry throws ArgumentOutOfRangeException from the list indexer.
            IServerDirectoryInfo dir = _directories[_ctr];

            TableRow row = new TableRow();

            // Checkbox
            TableCell cell = new TableCell();

            CheckBox cb = new CheckBox();
            
            cell.Controls.Add(cb);

            cell.CssClass = "list-item";
            cell.Width = new Unit(5);
            cell.Attributes["name"] = string.Format("CheckBox_Directory_{0}", _ctr);
            row.Cells.Add(cell);

            // Name
            cell = new TableCell();
            cell.CssClass = "list-item";
            Label label = new Label();            
            label.Text = System.Web.HttpUtility.HtmlEncode(dir.Path);
            cell.Controls.Add(label);

            cell.Width = new Unit(160);
            cell.Attributes["name"] = string.Format("Name_Directory_{0}", _ctr);
            row.Cells.Add(cell);

            // URL
            cell = new TableCell();
            cell.CssClass = "list-item";
            label = new Label();
            // A null or empty URL becomes a non-breaking space so the cell still renders. Real
            // values are HTML-encoded because a Label writes its Text unencoded.
            label.Text = !String.IsNullOrEmpty(dir.Url) ? System.Web.HttpUtility.HtmlEncode(dir.Url) : "&nbsp;";
            cell.Controls.Add(label);

            cell.Width = new Unit(200);
            cell.Attributes["name"] = string.Format("URL_Directory_{0}", _ctr);
            row.Cells.Add(cell);

            // Description
            cell = new TableCell();
            cell.CssClass = "list-item";
            label = new Label();
            string strdesc = !String.IsNullOrEmpty(dir.Description) ? System.Web.HttpUtility.HtmlEncode(dir.Description) : "&nbsp;";
            label.Text = strdesc;
            cell.Controls.Add(label);
            cell.Width = new Unit(300);
            cell.Attributes["name"] = string.Format("Description_Directory_{0}", _ctr);
            row.Cells.Add(cell);

            // Edit
            cell = new TableCell();
            cell.CssClass = "list-item";
            Image editimg = new Image();

            editimg.ImageUrl = "~/Framework/images/edit_16x16.gif";
            editimg.ToolTip = Resources.ManagerResources.Edit;
            editimg.Style[HtmlTextWriterStyle.Cursor] = "pointer";
            // The row index is passed as a quoted string. For example, the third directory (index
            // 2) gets ServerDirectoriesUIManager.EditServerDirectoryDetails('2').
            editimg.Attributes["onclick"] = String.Format ("ServerDirectoriesUIManager.EditServerDirectoryDetails('{0}')", 
                _ctr);
            cell.Controls.Add(editimg);
            cell.Width = new Unit(20);
            cell.Attributes["name"] = string.Format("Edit_Directory_{0}", _ctr);
            row.Cells.Add(cell);

            // add the row to container and inc the index
            container.Controls.Add(row);
            // The counter is raised only after the row is added, so the next call renders the next
            // directory.
            _ctr++;
        }
        #endregion
    }
}
