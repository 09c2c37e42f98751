/*
 * Builds one host machine row per InstantiateIn call, taking machines in list order and advancing
 * a counter after each row. Text encodes each value, and Cell wraps each control in a sized cell
 * whose name attribute carries the current counter, so all cells of a row share one suffix. The
 * edit icon passes that same index to HostMachinesUIManager.EditHostMachineDetails.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// One row per host machine, in list order: a check box, the name, the capacity (0 shows as
    /// unlimited), the description and the edit button.
    /// </summary>
    public class MachineInfoItemTemplate : ITemplate
    {
        private readonly List<IMachineInfo> _machines;
        private int _ctr;

        public MachineInfoItemTemplate(List<IMachineInfo> machines)
        {
            _machines = machines;
        }

        public void InstantiateIn(Control container)
        {
            IMachineInfo machine = _machines[_ctr];
            TableRow row = new TableRow();
            row.Cells.Add(Cell(new CheckBox(), 5, "CheckBox_Machine"));
            row.Cells.Add(Cell(Text(machine.Name), 200, "Name_Machine"));
            // Only a positive capacity is printed; a capacity of 0 or below shows the Unlimited
            // text.
            row.Cells.Add(Cell(Text(machine.Capacity > 0 ? machine.Capacity.ToString() : Resources.ManagerResources.Unlimited), 80, "Capacity_Machine"));
            row.Cells.Add(Cell(Text(machine.Description), 300, "Description_Machine"));

            Image edit = new Image();
            edit.ImageUrl = "~/Framework/images/edit_16x16.gif";
            edit.ToolTip = Resources.ManagerResources.Edit;
            edit.Style[HtmlTextWriterStyle.Cursor] = "pointer";
            edit.Attributes["onclick"] = String.Format("HostMachinesUIManager.EditHostMachineDetails('{0}')", _ctr);
            row.Cells.Add(Cell(edit, 20, "Edit_Machine"));

            container.Controls.Add(row);
            _ctr++;
        }

        private static Label Text(string text)
        {
            Label label = new Label();
            // Null or empty text becomes a non-breaking space so the cell still has content; any
            // other text is HTML-encoded.
            label.Text = string.IsNullOrEmpty(text) ? "&nbsp;" : HttpUtility.HtmlEncode(text);
            return label;
        }

        private TableCell Cell(Control content, int width, string name)
        {
            TableCell cell = new TableCell();
            cell.CssClass = "list-item";
            cell.Width = new Unit(width);
            // This reads _ctr, so it must run before the increment at the end of InstantiateIn;
            // the first row's cells all end in _0.
            cell.Attributes["name"] = string.Format("{0}_{1}", name, _ctr);
            cell.Controls.Add(content);
            return cell;
        }
    }
}
