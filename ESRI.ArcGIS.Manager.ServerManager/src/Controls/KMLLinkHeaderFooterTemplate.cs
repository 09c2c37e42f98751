/*
 * Builds the header and footer rows of a repeater that lists KML links page by page. Each instance
 * is configured once through the constructor, and InstantiateIn then adds rows to the container. A
 * header gets a pager row followed by a three-column heading row, or a single message row when
 * there are no links. A footer gets only a pager row, and only when there are links. The pager
 * links never post back; they call the client-side KMLLinksUIManager.GoToPage with a zero-based
 * page number.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls
{
    /// <summary>
    /// Template implementation for the repeater header and footer
    /// </summary>
    public class KMLLinkHeaderFooterTemplate : ITemplate
    {
        private bool _hasLinks = false;
        /// <summary>
        /// Zero-based index of the current page. Page 0 disables the back link, and page _PageCount
        /// - 1 or later disables the forward link.
        /// </summary>
        private int _PageNumber;
        private int _PageCount;
        /// <summary>
        /// Rows per page, used with _PageNumber to compute the first and last entry numbers shown
        /// in the pager label.
        /// </summary>
        private int _PageSize;
        private int _TotalItems;

        /// <summary>
        /// True when this instance renders the repeater header and false for the footer, so one
        /// class puts the pager both above and below the list.
        /// </summary>
        private bool _isHeader;

        public KMLLinkHeaderFooterTemplate(bool hasLinks,
                                           int pageNum,
                                           int pageCount,
                                           int pageSize,
                                           int totalItems,
                                           bool isHeader)
        {
            this._hasLinks = hasLinks;
            this._PageNumber = pageNum;
            this._PageCount = pageCount;
            this._PageSize = pageSize;
            this._TotalItems = totalItems;

            this._isHeader = isHeader;
        }

        /// <summary>
        /// Create the repeater header and footer
        /// </summary>
        /// <param name="container"></param>
        public void InstantiateIn(Control container)
        {
            if (_isHeader)
            {
                if (_hasLinks)
                {
                    // The pager is added first, so the page controls sit above the column heading
                    // row.
                    container.Controls.Add(CreatePagerRow());
                    container.Controls.Add(CreateHeaderRow());
                }
                else
                {
                    container.Controls.Add(CreateNoLinksRow());
                }
            }
            else// footer
            {
                // don't show the footer if there are no links
                if (_hasLinks)
                {
                    container.Controls.Add(CreatePagerRow());
                }
            }
        }
        /// <summary>
        /// Build the "no links" row, shown if there are no Kml links
        /// </summary>
        /// <returns></returns>
        private TableRow CreateNoLinksRow()
        {
            // A single header cell with no column span that holds both resource messages,
            // separated by a line break.
            TableHeaderRow headerRow = new TableHeaderRow();

            TableHeaderCell cell = new TableHeaderCell();
            cell.HorizontalAlign = HorizontalAlign.Center;

            HtmlGenericControl div = new HtmlGenericControl("div");
            div.Attributes["style"] = "font-weight:bold; color:Red";

            Label lblMessage1 = new Label();
            lblMessage1.Text = ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources.KmlLabel1;
            div.Controls.Add(lblMessage1);

            Label lblMessage2 = new Label();
            lblMessage2.Text = ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources.KmlLabel2;
            div.Controls.Add(new LiteralControl("<br />"));
            div.Controls.Add(lblMessage2);

            cell.Controls.Add(div);
            headerRow.Cells.Add(cell);

            return headerRow;
        }

         /// <summary>
        /// Create the pager header row
        /// </summary>
        /// <returns></returns>
        private TableRow CreateHeaderRow()
        {
            // Header row
            TableHeaderRow headerRow = new TableHeaderRow();

            // Start Column
            TableHeaderCell headerCell = new TableHeaderCell();
            headerCell.CssClass = "list-header";
            // Widths are 30, 200 and 500 for an unlabeled first column, the name column and the
            // URL column; the pager cell spans these three columns.
            headerCell.Width = new Unit(30);
            headerCell.Text = string.Empty;
            headerRow.Cells.Add(headerCell);

            // Start Name
            headerCell = new TableHeaderCell();
            headerCell.CssClass = "list-header";
            headerCell.Width = new Unit(200);
            headerCell.Text = ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources.Name;
            headerRow.Cells.Add(headerCell);

            // Start URL
            headerCell = new TableHeaderCell();
            headerCell.CssClass = "list-header";
            headerCell.Text = ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources.URL;
            headerCell.Width = new Unit(500);
            headerRow.Cells.Add(headerCell);

            return headerRow;
        }

        /// <summary>
        /// Build the pager row. It will be placed in the header or footer.
        /// </summary>
        /// <returns></returns>
        private TableRow CreatePagerRow()
        {
            // Pager row
            TableRow footerRow = new TableRow();
            footerRow.HorizontalAlign = HorizontalAlign.Right;
            TableCell cell = new TableCell();
            // Matches the three columns built by CreateHeaderRow, so changing the column count
            // there needs the same change here.
            cell.ColumnSpan = 3;

            // Back link
            HyperLink backPageLink = new HyperLink();
            // Encoded so the angle brackets display as text instead of being read as markup.
            backPageLink.Text = HttpUtility.HtmlEncode("<<");

            // On page 0 there is no previous page, so the link is disabled and shows the default
            // cursor. Otherwise its onclick calls GoToPage(_PageNumber - 1) and returns false,
            // which cancels the anchor's default action.
            if (_PageNumber == 0)
            {
                // disable back link
                backPageLink.Enabled = false;
                backPageLink.Attributes["style"] = "cursor:default";
            }
            else
            {
                // prev page
                backPageLink.Attributes["onclick"] = string.Format("KMLLinksUIManager.GoToPage({0});return false;", _PageNumber - 1);
                backPageLink.Attributes["style"] = "cursor:pointer";
            }
            cell.Controls.Add(backPageLink);

            Label pageNumLabel = new Label();
            // Worked example: page 2 with page size 10 gives entries 21 to 30. With 25 total items
            // the clamp below lowers the last entry to 25, so the label reads 21 - 25, then the Of
            // resource, then 25.
            int startEntries = (_PageNumber * _PageSize) + 1;
            int lastEntry = (startEntries + _PageSize) - 1;

            // do not display an entry number larger than the number of total items
            lastEntry = (lastEntry > _TotalItems) ? _TotalItems : lastEntry;

            // The placeholders put argument 3, the localized Of word, before argument 2, the
            // total, so the text reads start - last Of total.
            pageNumLabel.Text = string.Format("{0} - {1} {3} {2}", startEntries, lastEntry, _TotalItems, ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources.Of);

            cell.Controls.Add(pageNumLabel);

            // Forward link
            HyperLink forwardPageLink = new HyperLink();
            forwardPageLink.Text = HttpUtility.HtmlEncode(">>");

            // Forward is disabled on the last page. With _PageCount 3, pages 0 and 1 get a
            // GoToPage call for the next page and page 2 does not. The >= also disables it past
            // the end, and a _PageCount of 0 gives -1, which disables it on every page.
            if (_PageNumber >= (_PageCount - 1))
            {
                // disable forward link
                forwardPageLink.Enabled = false;
                forwardPageLink.Attributes["style"] = "cursor:default";
            }
            else
            {
                // next page
                forwardPageLink.Attributes["onclick"] = string.Format("KMLLinksUIManager.GoToPage({0});return false;", _PageNumber + 1);
                forwardPageLink.Attributes["style"] = "cursor:pointer";
            }
            cell.Controls.Add(forwardPageLink);

            footerRow.Cells.Add(cell);
            
            return footerRow;
        }
    }
}
