/*
 * Holds the paging state for a list's header or footer and builds its rows from hooks that
 * subclasses fill in: client script name, column titles and widths, and an empty-list message.
 * InstantiateIn chooses what to add. A header gets the pager row then the column titles, or only
 * the message row when the list is empty; a footer gets the pager row or nothing. Pager links call
 * GoToPage on the subclass's client manager with the target page.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// The header or footer of a paged list: the pager row (back, "first - last of total",
    /// forward, calling the page script's GoToPage of the list's client manager) and, in the
    /// header, the column titles, or a message when the list is empty.
    /// </summary>
    public abstract class PagedListTemplate : ITemplate
    {
        private readonly bool _hasItems;
        private readonly int _pageNumber;
        private readonly int _pageCount;
        private readonly int _pageSize;
        private readonly int _totalItems;
        /// <summary>
        /// True builds the header, false the footer.
        /// </summary>
        private readonly bool _isHeader;

        protected PagedListTemplate(bool hasItems, int pageNumber, int pageCount, int pageSize, int totalItems, bool isHeader)
        {
            _hasItems = hasItems;
            _pageNumber = pageNumber;
            _pageCount = pageCount;
            _pageSize = pageSize;
            _totalItems = totalItems;
            _isHeader = isHeader;
        }

        /// <summary>
        /// The page script object whose GoToPage(pageNumber) turns the page.
        /// </summary>
        protected abstract string ClientManager { get; }

        /// <summary>
        /// The column titles with their widths in pixels.
        /// </summary>
        protected abstract string[] ColumnTitles { get; }

        /// <summary>
        /// Widths in pixels, read by index alongside ColumnTitles; there must be at least as many
        /// widths as titles.
        /// </summary>
        protected abstract int[] ColumnWidths { get; }

        protected abstract string NoItemsMessage { get; }

        public virtual void InstantiateIn(Control container)
        {
            if (_isHeader)
            {
                if (_hasItems)
                {
                    container.Controls.Add(CreatePagerRow());
                    container.Controls.Add(CreateHeaderRow());
                }
                else
                {
                    container.Controls.Add(CreateNoItemsRow());
                }
            }
            else if (_hasItems)
            {
                container.Controls.Add(CreatePagerRow());
            }
        }

        private TableRow CreateNoItemsRow()
        {
            TableHeaderRow row = new TableHeaderRow();
            TableHeaderCell cell = new TableHeaderCell();
            cell.HorizontalAlign = HorizontalAlign.Center;
            // The message cell spans every column so it is centred over the whole table.
            cell.ColumnSpan = ColumnTitles.Length;
            HtmlGenericControl div = new HtmlGenericControl("div");
            div.Attributes["style"] = "font-weight:bold";
            div.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(NoItemsMessage)));
            cell.Controls.Add(div);
            row.Cells.Add(cell);
            return row;
        }

        protected virtual TableRow CreateHeaderRow()
        {
            TableHeaderRow row = new TableHeaderRow();
            string[] titles = ColumnTitles;
            int[] widths = ColumnWidths;
            for (int i = 0; i < titles.Length; i++)
            {
                TableHeaderCell cell = new TableHeaderCell();
                cell.CssClass = "list-header";
                cell.Width = new Unit(widths[i]);
                cell.Text = HttpUtility.HtmlEncode(titles[i]);
                row.Cells.Add(cell);
            }
            return row;
        }

        private TableRow CreatePagerRow()
        {
            TableRow row = new TableRow();
            row.HorizontalAlign = HorizontalAlign.Right;
            TableCell cell = new TableCell();
            cell.ColumnSpan = ColumnTitles.Length;

            // Back is disabled on page 0; otherwise it requests _pageNumber - 1.
            cell.Controls.Add(CreatePageLink("<<", _pageNumber == 0, _pageNumber - 1));

            // Pages count from 0. With page 2, size 10 and 25 items, first is 21 and last is 30,
            // clamped to 25, so the label reads 21 - 25, then the Of text, then 25.
            int first = (_pageNumber * _pageSize) + 1;
            int last = first + _pageSize - 1;
            last = last > _totalItems ? _totalItems : last;
            Label label = new Label();
            // The arguments are placed out of order so that the Of resource sits between last and
            // total.
            label.Text = string.Format(" {0} - {1} {3} {2} ", first, last, _totalItems, Resources.ManagerResources.Of);
            cell.Controls.Add(label);

            // Forward is disabled from page pageCount - 1 onward; with a page count of 0 it is
            // disabled as well.
            cell.Controls.Add(CreatePageLink(">>", _pageNumber >= _pageCount - 1, _pageNumber + 1));
            row.Cells.Add(cell);
            return row;
        }

        private HyperLink CreatePageLink(string text, bool disabled, int page)
        {
            HyperLink link = new HyperLink();
            link.Text = HttpUtility.HtmlEncode(text);
            if (disabled)
            {
                // A disabled link gets no onclick and a default cursor, so clicking it does
                // nothing.
                link.Enabled = false;
                link.Attributes["style"] = "cursor:default";
            }
            else
            {
                // Returning false stops the browser from following the link and leaves paging to
                // the script; ServicesManager with page 3 gives ServicesManager.GoToPage(3);return
                // false;.
                link.Attributes["onclick"] = string.Format("{0}.GoToPage({1});return false;", ClientManager, page);
                link.Attributes["style"] = "cursor:pointer";
            }
            return link;
        }
    }
}
