/*
 * Builds the input directory list one table row per call. Each InstantiateIn takes the next
 * directory from the list, adds a row of check box, HTML-encoded path and edit icon, then advances
 * a counter. That counter also numbers every cell's name attribute and is the index the edit icon
 * hands to ServerDirectoriesUIManager.EditServerDirectoryDetails, so calls must come in list
 * order.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// One row per input directory, in list order (as ServerDirectoryItemTemplate does for the
    /// server directories): a check box, the path, and the edit button.
    /// </summary>
    public class DirectoryTemplate : ITemplate
    {
        private readonly List<IDirectoryInfo> _directories;
        /// <summary>
        /// Position of the next directory to render; it is never reset, so a call past the list's
        /// end throws ArgumentOutOfRangeException.
        /// </summary>
        private int _ctr;

        public DirectoryTemplate(List<IDirectoryInfo> directories)
        {
            _directories = directories;
        }

        public void InstantiateIn(Control container)
        {
            IDirectoryInfo dir = _directories[_ctr];
            TableRow row = new TableRow();

            TableCell cell = new TableCell();
            cell.CssClass = "list-item";
            cell.Width = new Unit(5);
            cell.Controls.Add(new CheckBox());
            cell.Attributes["name"] = string.Format("CheckBox_Directory_{0}", _ctr);
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.CssClass = "list-item";
            Label label = new Label();
            label.Text = HttpUtility.HtmlEncode(dir.Path);
            cell.Controls.Add(label);
            cell.Attributes["name"] = string.Format("Name_Directory_{0}", _ctr);
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.CssClass = "list-item";
            cell.Width = new Unit(20);
            Image edit = new Image();
            edit.ImageUrl = "~/Framework/images/edit_16x16.gif";
            edit.ToolTip = Resources.ManagerResources.Edit;
            edit.Style[HtmlTextWriterStyle.Cursor] = "pointer";
            // The row index, not the path, goes to the script, so the page must hold the
            // directories in this same order; the third row calls EditServerDirectoryDetails('2').
            edit.Attributes["onclick"] = String.Format("ServerDirectoriesUIManager.EditServerDirectoryDetails('{0}')", _ctr);
            cell.Controls.Add(edit);
            cell.Attributes["name"] = string.Format("Edit_Directory_{0}", _ctr);
            row.Cells.Add(cell);

            container.Controls.Add(row);
            _ctr++;
        }
    }
}
