using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using ESRI.ArcGIS.Manager.Framework.Controls;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls.Browsers
{
    /// <summary>
    /// Browses folders and files on the server machine. It renders a list in a div with its client
    /// id; clicking a folder lists it (a callback with action=list and the folder's path),
    /// clicking a file picks it (action=pick): the server raises ResourcePicked, and the page
    /// learns of the pick through the client function FileBrowser.Picked(clientId, path, type),
    /// which calls the handler a page script set with FileBrowser.SetHandler(clientId, handler).
    /// Only files with the browsable extensions are listed.
    /// </summary>
    public class FileBrowser : CompositeControl
    {
        public delegate void OnResourcePicked(CompositeControl sender, BrowserItem item);

        public event OnResourcePicked ResourcePicked;

        private const string ClientScript = @"
var FileBrowser = FileBrowser || {
    handlers: {},
    SetHandler: function (clientId, handler) { FileBrowser.handlers[clientId] = handler; },
    Picked: function (clientId, path, type) { var h = FileBrowser.handlers[clientId]; if (h) { h(path, type); } }
};";

        /// <summary>
        /// The file extensions listed (".mxd"); none lists folders only.
        /// </summary>
        public string[] BrowsableFileExtensions
        {
            get { return ViewState["BrowsableFileExtensions"] as string[] ?? new string[0]; }
            set { ViewState["BrowsableFileExtensions"] = value; }
        }

        /// <summary>
        /// The service type the picked item is for.
        /// </summary>
        public string ServiceType
        {
            get { return ViewState["ServiceType"] as string ?? string.Empty; }
            set { ViewState["ServiceType"] = value; }
        }

        /// <summary>
        /// Whether a folder can be picked as well as opened.
        /// </summary>
        protected bool AllowFolderPick { get; set; }

        /// <summary>
        /// The places browsing starts from: this machine's file system roots.
        /// </summary>
        protected virtual IEnumerable<BrowserItem> GetRoots()
        {
            return Directory.GetLogicalDrives().Select(d => new BrowserItem(d, d, BrowserItemType.Root));
        }

        /// <summary>
        /// The folders and the browsable files of a folder.
        /// </summary>
        protected virtual IEnumerable<BrowserItem> GetChildren(string path)
        {
            DirectoryInfo directory = new DirectoryInfo(path);
            foreach (DirectoryInfo folder in directory.GetDirectories().OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase))
                yield return ToItem(folder.FullName, true);
            foreach (FileInfo file in directory.GetFiles().OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
            {
                if (IsBrowsable(file.Extension))
                    yield return ToItem(file.FullName, false);
            }
        }

        protected bool IsBrowsable(string extension)
        {
            return BrowsableFileExtensions.Any(e => string.Compare(e, extension, true) == 0);
        }

        /// <summary>
        /// An item for a path, of the kind its extension names.
        /// </summary>
        protected virtual BrowserItem ToItem(string path, bool isFolder)
        {
            return new BrowserItem(Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar)), path, isFolder ? BrowserItemType.Folder : ItemTypeOf(path));
        }

        protected static BrowserItemType ItemTypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".mxd": return BrowserItemType.MXD;
                case ".msd": return BrowserItemType.MSD;
                case ".pmf": return BrowserItemType.PMF;
                case ".loc": return BrowserItemType.LOC;
                case ".gdb": return BrowserItemType.GDB;
                case ".mdb": return BrowserItemType.MDB;
                case ".sde": return BrowserItemType.SDE;
                case ".tbx": return BrowserItemType.TBX;
                case ".3dd": return BrowserItemType.ThreeDD;
                case ".lyr": return BrowserItemType.LYR;
                case ".xml": return BrowserItemType.XML;
                case ".ags": return BrowserItemType.AGS;
                case ".iscdef": return BrowserItemType.ISCDEF;
                default: return BrowserItemType.File;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page == null || Page.IsCallback)
                return;
            if (ScriptManager.GetCurrent(Page) != null)
                ScriptManager.RegisterClientScriptBlock(this, typeof(FileBrowser), "FileBrowser", ClientScript, true);
            else
                Page.ClientScript.RegisterClientScriptBlock(typeof(FileBrowser), "FileBrowser", ClientScript, true);
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(RenderList(string.Empty));
        }

        /// <summary>
        /// The list of a folder's items (the roots for an empty path), with a link up.
        /// </summary>
        private string RenderList(string path)
        {
            List<BrowserItem> items = (path.Length == 0 ? GetRoots() : GetChildren(path)).ToList();
            StringBuilder html = new StringBuilder();
            html.AppendFormat("<div class=\"browser-path\">{0}</div><ul class=\"browser-list\">", HttpUtility.HtmlEncode(path));
            if (path.Length > 0)
            {
                string parent = Parent(path);
                html.AppendFormat("<li><a href=\"#\" onclick=\"{0}\">..</a></li>", HttpUtility.HtmlAttributeEncode(Invoke("list", parent, null)));
            }
            foreach (BrowserItem item in items)
            {
                html.AppendFormat("<li class=\"browser-{0}\"><a href=\"#\" onclick=\"{1}\">{2}</a>", item.ItemType,
                    HttpUtility.HtmlAttributeEncode(Invoke(item.IsContainer ? "list" : "pick", item.ItemValue, item.ItemType)), HttpUtility.HtmlEncode(item.DisplayText));
                if (item.IsContainer && AllowFolderPick)
                    html.AppendFormat(" <a href=\"#\" onclick=\"{0}\">+</a>", HttpUtility.HtmlAttributeEncode(Invoke("pick", item.ItemValue, item.ItemType)));
                html.Append("</li>");
            }
            html.Append("</ul>");
            return html.ToString();
        }

        /// <summary>
        /// The parent to go up to; the roots above a root.
        /// </summary>
        protected virtual string Parent(string path)
        {
            if (GetRoots().Any(r => string.Compare(r.ItemValue.TrimEnd('\\', '/'), path.TrimEnd('\\', '/'), true) == 0))
                return string.Empty;
            return Path.GetDirectoryName(path.TrimEnd('\\', '/')) ?? string.Empty;
        }

        private string Invoke(string action, string path, BrowserItemType? type)
        {
            return string.Format("CallbackButton.Invoke('{0}', {{ action: '{1}', path: '{2}', type: '{3}' }}); return false;", ClientID, action,
                HttpUtility.JavaScriptStringEncode(path), type.HasValue ? ((int)type.Value).ToString() : string.Empty);
        }

        /// <summary>
        /// True for a root or a path inside one; nothing outside the roots is listed or picked.
        /// </summary>
        private bool IsUnderRoot(string path)
        {
            string full = Path.GetFullPath(path).TrimEnd('\\', '/');
            return GetRoots().Any(r =>
            {
                string root = Path.GetFullPath(r.ItemValue).TrimEnd('\\', '/');
                return string.Compare(full, root, true) == 0 || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                    || root.Length == 0;
            });
        }

        protected override void OnCallback()
        {
            string path = CallbackArguments["path"] ?? string.Empty;
            if (path.Length > 0 && !IsUnderRoot(path))
                path = string.Empty;
            if (CallbackArguments["action"] == "pick" && path.Length > 0)
            {
                BrowserItemType type = (BrowserItemType)int.Parse(CallbackArguments["type"]);
                BrowserItem item = new BrowserItem(Path.GetFileName(path.TrimEnd('\\', '/')), path, type);
                OnResourcePicked handler = ResourcePicked;
                if (handler != null)
                    handler(this, item);
                CallbackResults.Add(CallbackResult.CreateJavaScript(string.Format("FileBrowser.Picked('{0}', '{1}', {2});", ClientID,
                    HttpUtility.JavaScriptStringEncode(path), (int)type)));
            }
            else
            {
                CallbackResults.Add(new CallbackResult("div", ClientID, "innercontent", RenderList(path)));
            }
        }
    }
}
