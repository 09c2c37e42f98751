using System.Text;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// Small helpers shared by the Manager's pages.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Escapes text for a quoted JavaScript string literal (either quote) inside a script
        /// block: quotes, backslashes, markup characters, line breaks and other control characters
        /// become \uXXXX escapes. Null gives "".
        /// </summary>
        public static string MakeStringJavascriptSafe(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < 0x20 || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A zero-based page number that still has items: one past the last page (after items were
        /// removed) gives the last page, e.g. 20 items, 10 a page, page 2 gives 1; no items give 0.
        /// </summary>
        public static int EnsureCorrectPagination(int totalCount, int pageSize, int pageNumber)
        {
            if (pageNumber < 0 || pageSize <= 0)
                return 0;
            int pages = (totalCount + pageSize - 1) / pageSize;
            if (pageNumber >= pages)
                return pages > 0 ? pages - 1 : 0;
            return pageNumber;
        }

        /// <summary>
        /// Selects the item with this value; the selection stays as it was when there is none.
        /// </summary>
        public static void SelectDropDownListItemByValue(ListControl list, string value)
        {
            ListItem item = list.Items.FindByValue(value ?? string.Empty);
            if (item == null)
                return;
            list.ClearSelection();
            item.Selected = true;
        }
    }
}
