/*
 * Renders log records one table row per call, in list order. Only the fields whose mask character
 * is '1' are kept, so the cells line up with the titles LogRecordsHeaderFooterTemplate derives
 * from the same mask.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// One row per log record, in list order, with the fields of the columns the mask shows.
    /// </summary>
    public class LogRecordsItemTemplate : ITemplate
    {
        private readonly List<LogRecord> _records;
        private readonly List<int> _shown;
        private int _ctr;

        public LogRecordsItemTemplate(List<LogRecord> records, string logColumnMask)
        {
            _records = records;
            // Commas are stripped before the mask is read, just as the header does: "1,0,1"
            // becomes "101" and shows fields 0 and 2, while a null mask shows none.
            _shown = LogRecordsHeaderFooterTemplate.ShownColumns((logColumnMask ?? string.Empty).Replace(",", string.Empty));
        }

        public void InstantiateIn(Control container)
        {
            LogRecord record = _records[_ctr];
            TableRow row = new TableRow();
            foreach (int column in _shown)
            {
                TableCell cell = new TableCell();
                cell.CssClass = "list-item";
                string field = record.LogRecordFields[column];
                // An empty field renders a non-breaking space instead of an empty cell; each
                // record must have a field at every shown index.
                cell.Text = string.IsNullOrEmpty(field) ? "&nbsp;" : HttpUtility.HtmlEncode(field);
                row.Cells.Add(cell);
            }
            container.Controls.Add(row);
            _ctr++;
        }
    }
}
