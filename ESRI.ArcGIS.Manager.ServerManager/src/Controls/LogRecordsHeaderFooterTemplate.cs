using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// The header and footer of the log record list: the columns the mask shows (one character per
    /// column of Constants.GetLogColumnHeaders, '1' shown), titled LogColumn0 to LogColumn10. With
    /// forceDisconnected the header says the server could not be reached.
    /// </summary>
    public class LogRecordsHeaderFooterTemplate : PagedListTemplate
    {
        private readonly string _mask;
        private readonly bool _forceDisconnected;

        public LogRecordsHeaderFooterTemplate(bool hasRecords, int pageNumber, int pageCount, int pageSize, int totalItems, bool isHeader, string logColumnMask, bool forceDisconnected)
            : base(hasRecords, pageNumber, pageCount, pageSize, totalItems, isHeader)
        {
            _mask = (logColumnMask ?? string.Empty).Replace(",", string.Empty);
            _forceDisconnected = forceDisconnected;
        }

        /// <summary>
        /// The indexes of the columns the mask shows.
        /// </summary>
        internal static List<int> ShownColumns(string mask)
        {
            List<int> shown = new List<int>();
            for (int i = 0; i < mask.Length && i < Constants.GetLogColumnHeaders().Length; i++)
            {
                if (mask[i] == '1')
                    shown.Add(i);
            }
            return shown;
        }

        protected override string ClientManager
        {
            get { return "LogRecordsUIManager"; }
        }

        protected override string[] ColumnTitles
        {
            get
            {
                return ShownColumns(_mask).ConvertAll(i => HttpContext.GetGlobalResourceObject("ManagerResources", string.Format("LogColumn{0}", i)) as string
                    ?? Constants.GetLogColumnHeaders()[i]).ToArray();
            }
        }

        protected override int[] ColumnWidths
        {
            get { return ShownColumns(_mask).ConvertAll(i => Constants.GetLogColumnHeaders()[i] == "Msg_Text" ? 400 : 100).ToArray(); }
        }

        /// <summary>
        /// The column titles sort the list on their column (LogRecordsUIManager.SortBy).
        /// </summary>
        protected override TableRow CreateHeaderRow()
        {
            TableRow row = base.CreateHeaderRow();
            List<int> shown = ShownColumns(_mask);
            for (int i = 0; i < row.Cells.Count && i < shown.Count; i++)
            {
                row.Cells[i].CssClass = "list-header sortable";
                row.Cells[i].Attributes["onclick"] = string.Format("LogRecordsUIManager.SortBy('{0}');", Constants.GetLogColumnHeaders()[shown[i]]);
            }
            return row;
        }

        protected override string NoItemsMessage
        {
            get { return _forceDisconnected ? Resources.ManagerResources.LogServerNotReachable : Resources.ManagerResources.NoLogRecords; }
        }
    }
}
