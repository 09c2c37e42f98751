/*
 * Builds the header or footer rows of a paged ASP.NET table of users or roles. The base class lays
 * out the rows and the pager, and each subclass supplies only its column titles, its column span
 * and its empty-list message. The page creates each template with the paging state already worked
 * out, and InstantiateIn adds TableRow controls to the container. The pager links only emit client
 * script; the page's own switchPageNumber does the paging.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Manager.Security.Controls
{
    /// <summary>
    /// Header or footer of a paged list of users or roles: the header shows the pager above the
    /// column titles (or a "none found" row), the footer the pager alone. The pager's links call
    /// the page's switchPageNumber(pageNumber) (zero-based); it shows e.g. "11 - 20 of 25".
    /// </summary>
    public abstract class ListHeaderFooterTemplate : ITemplate
    {
        /// <summary>
        /// When there are no items, the header shows only the message row and the footer adds
        /// nothing.
        /// </summary>
        private readonly bool hasItems;
        private readonly int pageNumber;
        /// <summary>
        /// pageCount only decides whether "&gt;&gt;" is active; the numbers in the label come from
        /// pageNumber, pageSize and totalItems.
        /// </summary>
        private readonly int pageCount;
        private readonly int pageSize;
        private readonly int totalItems;
        private readonly bool isHeader;

        protected ListHeaderFooterTemplate(bool hasItems, int pageNumber, int pageCount, int pageSize, int totalItems, bool isHeader)
        {
            this.hasItems = hasItems;
            this.pageNumber = pageNumber;
            this.pageCount = pageCount;
            this.pageSize = pageSize;
            this.totalItems = totalItems;
            this.isHeader = isHeader;
        }

        /// <summary>
        /// The titles of the list's columns.
        /// </summary>
        protected abstract string[] ColumnTitles { get; }

        /// <summary>
        /// The columns a row spans (a list row may hold cells without a title).
        /// </summary>
        protected abstract int ColumnCount { get; }

        protected abstract string NoItemsMessage { get; }

        public void InstantiateIn(Control container)
        {
            // An empty list gets no pager at all: the header adds the message row, and the footer
            // returns with nothing added.
            if (!hasItems)
            {
                if (isHeader)
                    container.Controls.Add(Row(new LiteralControl(HttpUtility.HtmlEncode(NoItemsMessage))));
                return;
            }
            // The pager is added first, so in the header it sits above the column titles.
            container.Controls.Add(PagerRow());
            if (isHeader)
            {
                TableHeaderRow header = new TableHeaderRow();
                // Titles are HTML-encoded because a header cell's Text is written out as markup.
                foreach (string title in ColumnTitles)
                {
                    TableHeaderCell cell = new TableHeaderCell();
                    cell.CssClass = "list-header";
                    cell.Text = HttpUtility.HtmlEncode(title);
                    header.Cells.Add(cell);
                }
                container.Controls.Add(header);
            }
        }

        private TableRow Row(Control content)
        {
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            // The single cell spans ColumnCount, so the message or pager stretches across the
            // whole row, including the columns without a title.
            cell.ColumnSpan = ColumnCount;
            cell.Controls.Add(content);
            row.Cells.Add(cell);
            return row;
        }

        private TableRow PagerRow()
        {
            PlaceHolder pager = new PlaceHolder();
            pager.Controls.Add(PageLink("<<", pageNumber - 1, pageNumber > 0));
            // Example: page 1, size 10 and 25 items give first 11 and last 20; page 2 gives first
            // 21 and last 30, clipped to 25, showing "21 - 25 of 25".
            int first = pageNumber * pageSize + 1;
            int last = first + pageSize - 1;
            if (last > totalItems)
                last = totalItems;
            Label label = new Label();
            label.Text = string.Format(" {0} - {1} {2} {3} ", first, last, HttpUtility.HtmlEncode(Resources.ManagerResources.Of), totalItems);
            pager.Controls.Add(label);
            // ">>" is active only before the last page: with pageCount 3 it works on pages 0 and 1
            // but not on page 2.
            pager.Controls.Add(PageLink(">>", pageNumber + 1, pageNumber < pageCount - 1));
            TableRow row = Row(pager);
            row.HorizontalAlign = HorizontalAlign.Right;
            return row;
        }

        private static HyperLink PageLink(string text, int page, bool enabled)
        {
            HyperLink link = new HyperLink();
            // HyperLink writes its Text as markup, so "<<" is encoded to show as plain characters.
            link.Text = HttpUtility.HtmlEncode(text);
            link.Enabled = enabled;
            link.Attributes["style"] = enabled ? "cursor:pointer" : "cursor:default";
            // A disabled link gets no onclick and so calls nothing; "return false" stops the click
            // from going any further.
            if (enabled)
                link.Attributes["onclick"] = string.Format("switchPageNumber({0});return false;", page);
            return link;
        }
    }

    /// <summary>
    /// Header and footer of the user list (name, e-mail, last login, edit, delete).
    /// </summary>
    public class UserListItemHeaderFooterTemplate : ListHeaderFooterTemplate
    {
        public UserListItemHeaderFooterTemplate(bool hasUsers, int pageNumber, int pageCount, int pageSize, int totalUsers, bool isHeader)
            : base(hasUsers, pageNumber, pageCount, pageSize, totalUsers, isHeader)
        {
        }

        protected override string[] ColumnTitles
        {
            get { return new[] { Resources.ManagerResources.Name, Resources.ManagerResources.Email, Resources.ManagerResources.LastLoginDate }; }
        }

        protected override int ColumnCount
        {
            // Three titled columns plus two without a title, so the header row has fewer cells
            // than the span.
            get { return 5; }
        }

        protected override string NoItemsMessage
        {
            get { return Resources.ManagerResources.NoUsersFound; }
        }
    }

    /// <summary>
    /// Header and footer of the role list (name, edit, delete).
    /// </summary>
    public class RolesListItemHeaderFooterTemplate : ListHeaderFooterTemplate
    {
        public RolesListItemHeaderFooterTemplate(bool hasRoles, int pageNumber, int pageCount, int pageSize, int totalRoles, bool isHeader)
            : base(hasRoles, pageNumber, pageCount, pageSize, totalRoles, isHeader)
        {
        }

        protected override string[] ColumnTitles
        {
            get { return new[] { Resources.ManagerResources.Name }; }
        }

        protected override int ColumnCount
        {
            // One titled column plus two without a title.
            get { return 3; }
        }

        protected override string NoItemsMessage
        {
            get { return Resources.ManagerResources.NoRolesFound; }
        }
    }
}
